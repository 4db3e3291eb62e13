/*
 * Implements the server side of sign-in, registration, feedback and password recovery, plus
 * management screens for departments, users, resources, roles and person records, and the
 * navigation and permission data the app pages use. Most methods that take only an HttpContext
 * read named request fields, hand them to a worker that returns a Result, and write that result
 * back as JSON through JsonHelper and HttpHelper. The workers share one Qy_Dbcontext field for
 * database access and read the signed-in user through SessionBIZ. LoginHND fills that user and
 * LogoutHND clears it, so the management and navigation calls depend on a login having set it
 * first. Permissions are checked against an in-memory tree that FetchAllResource rebuilds from the
 * user's apps, tables and reports on each ResourceIsPermit call. GetDataScopeWhere turns the
 * user's roles into a SQL filter fragment for callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Model;
using Dornelor;
using Fdb;
using System.Web;
using System.Web.Security;
using System.Text.RegularExpressions;
namespace Business
{
    /// <summary>
    /// Holds no state besides the three fields below. Several edit, view and delete methods compare
    /// a record's USERID with the current user's ID and return the same not-found message used for
    /// a missing record, so to the caller another user's records look absent.
    /// </summary>
    public class OrgBIZ
    {
        #region 公共变量
        //当前数据库对象[Start]
        public Qy_Dbcontext _Qy_Dbcontext = new Qy_Dbcontext("fyydbconn");

        //当前数据条数
        public int _PageSize = 15;

        //全局性参数设置
        public SettingBIZ _SettingBIZ = new SettingBIZ();
        #endregion

        #region 登陆

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="context"></param>
        public void LoginHND(HttpContext context)
        {
            // The login name comes from YHM and the plain password from PWD. The overload below
            // hashes the password, so it must arrive unhashed.
            Org_user user = new Org_user();
            user.LOGINNAME = context.Request["YHM"];
            user.PASSWORD = context.Request["PWD"];

            Result result = LoginHND(context,user);
            string outstr = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Signs a user in. It hashes the password, finds the account by login name or else by
        /// email, rejects inactive accounts, and stores a fresh token and the login times. It then
        /// sets the session user, the forms-authentication cookie and a token cookie. Any exception
        /// is caught and returned as a failure carrying the exception text, so callers only need to
        /// check Success.
        /// </summary>
        public Result LoginHND(HttpContext context, Org_user user)
        {
            Result result = new Result();
            try
            {

                ExecuteResult exeResult = new ExecuteResult();

                // FormsAuthentication's MD5 helper returns an uppercase hex digest. RegisterHND,
                // ChangePwdHND and AddUser hash with the same call, so stored passwords and this
                // value are in the same form and can be compared directly.
                user.PASSWORD = FormsAuthentication.HashPasswordForStoringInConfigFile(user.PASSWORD, "MD5");

                // fUser carries the typed login name in its EMAIL field together with the hashed
                // password, so the fallback lookup below tries that value as an email address. A
                // user can therefore sign in with either the login name or the email.
                Org_user fUser = new Org_user();

                fUser.EMAIL = user.LOGINNAME;
                fUser.PASSWORD = user.PASSWORD;


                // The first lookup uses the login name and the hashed password. user is replaced
                // by the stored record or by null, which is why the fallback queries with fUser
                // rather than user.
                user = _Qy_Dbcontext.Org_user.Fetch(user);
                if (user == null)
                {
                    user = _Qy_Dbcontext.Org_user.Fetch(fUser);
                    if (user == null)
                    {
                        result.Success = false;
                        result.ErrorString = "用户名或密码错误，请重新输入。";
                        return result;
                    }
                }

                // STATUS 0 marks an account that may not sign in yet. Registration and AddUser
                // both create accounts with STATUS 1, so this branch only applies to accounts set
                // to 0 elsewhere.
                if (user.STATUS == 0)
                {
                    result.Success = false;
                    result.ErrorString = "该用户名暂未激活";
                    return result;
                }

                // A new uppercase GUID serves as the login token. The same string is written to
                // the user's TOKEN field and to the token cookie below.
                string uid = Guid.NewGuid().ToString().ToUpper();

                // The previous LASTLOGINTIME is copied into BEFORELOGINTIME before being
                // overwritten, so after the update the record holds both the previous and the
                // current sign-in times.
                user.BEFORELOGINTIME = user.LASTLOGINTIME;
                user.LASTLOGINTIME = DateTime.Now;
                user.TOKEN = uid;

                exeResult = _Qy_Dbcontext.Org_user.Update(user);
               
                // If the update fails, the method returns before any session value or cookie is
                // set, and the user stays signed out.
                if (!exeResult.Success)
                {
                    result.Success = false;
                    result.ErrorString = "更新用户状态失败！" + exeResult.ResultString;
                    return result;
                }

                // The session user must be set before FetchAppList runs further down, because that
                // query filters apps by SessionBIZ.FetchCurrUser().
                SessionBIZ.SessionUser = user;

                // Passing true makes the forms-authentication cookie persistent, so it survives a
                // browser restart instead of living only for the browser session.
                FormsAuthentication.SetAuthCookie(user.LOGINNAME, true);

                HttpCookie fycookie = new HttpCookie("bralevan_cookie", uid);

                fycookie.HttpOnly = true;

                // HttpOnly keeps page scripts from reading the token cookie. The expiry is
                // midnight two days after today's date, not 48 hours after login. For example, a
                // login at 23:00 gets a cookie that lasts about 25 hours.
                fycookie.Expires = DateTime.Today.AddDays(2);

                context.Response.AppendCookie(fycookie);

                result.Success = true;

                // Self-registered users have ISADMIN 1 and skip this step. For everyone else, Obj2
                // carries the CODE of the first app FetchAppList returns, which is ordered by
                // SORT. With no apps, Obj2 is left unset.
                if (user.ISADMIN != 1)
                {
                    List<Org_resource> appres = FetchAppList();
                    if (appres.Count > 0)
                    {
                        result.Obj2 = appres.FirstOrDefault().CODE;
                    }
                }
            }
            catch (Exception ex)
            {
                // The whole exception text, stack trace included, goes into ErrorString after a
                // fixed prefix. A database or session error therefore reaches the client as a
                // failed Result, not as an HTTP error.
                result.Success = false;
                result.ErrorString = "发生错误：" + ex.ToString();
                return result;
            }

            return result;
        }

        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="context"></param>
        public void RegisterHND(HttpContext context)
        {
            // uname and email are kept in locals because the worker overload hashes user.PASSWORD
            // in place. The follow-up login needs the plain password, which it takes from pwd2;
            // validation has already required PWD and PWD2 to be equal.
            Org_user user = new Org_user();
            string uname = context.Request["YHM"];
            string email = context.Request["EMAIL"];

            user.LOGINNAME = context.Request["YHM"];
            user.CNNAME = context.Request["NC"];
            user.PASSWORD = context.Request["PWD"];
            user.EMAIL = email;
            string pwd2 = context.Request["PWD2"];

            Result result = RegisterHND(user, pwd2);
            if (result.Success)
            {
                // A fresh Org_user is built for the login because the registered object now holds
                // the hashed password, and LoginHND would otherwise hash it a second time and find
                // no match.
                user = new Org_user();
                user.LOGINNAME = uname;
                user.EMAIL = email;
                user.PASSWORD = pwd2;
                // On success the new account is signed in straight away, so the JSON written is
                // the login result, including its cookies and Obj2, not the bare registration
                // result.
                result = LoginHND(context, user);
            }
            string outstr = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Validates through RegisterTest, then inserts an active account flagged as admin, with a
        /// new GUID and the hashed password. The insert returns the new ID, and a second update
        /// stores that ID in USERID, so a self-registered user is recorded as its own owner.
        /// ErrorString carries the result string of the last database call made.
        /// </summary>
        public Result RegisterHND(Org_user user, string pwd2)
        {
            Result result = new Result();
         
            // RegisterTest returns at the first rule that fails, so the caller sees one message at
            // a time, in the order the checks are written.
            result = RegisterTest(user, pwd2);

            if (!result.Success)
            {
                return result;
            }

            ExecuteResult exeResult = new ExecuteResult();

            user.GUID = System.Guid.NewGuid().ToString();
            user.PASSWORD = FormsAuthentication.HashPasswordForStoringInConfigFile(user.PASSWORD, "MD5");
            user.STATUS = 1;
            // ISADMIN 1 also makes LoginHND skip its first-app lookup for accounts created here.
            user.ISADMIN = 1;

            user.ADDTIME = DateTime.Now;
            user.EDITTIME = DateTime.Now;

            exeResult = _Qy_Dbcontext.Org_user.Insert(user);

            if (exeResult.Success)
            {
                // USERID can only be filled once the insert has produced the ID, hence the extra
                // update. If the insert fails, the update is skipped and the insert's failure is
                // what is returned.
                user.USERID = exeResult.ID;
                exeResult = _Qy_Dbcontext.Org_user.Update(user);
            }

            result.Success = exeResult.Success;
            result.ErrorString = exeResult.ResultString;

            return result;
        }

        /// <summary>
        /// Checks fields in a fixed order and stops at the first failure. Login name: present, at
        /// most 20 characters, only letters, digits and underscore, not taken. Nickname: present,
        /// at most 20. Password: 6 to 10 characters and equal to pwd2. Email: present, at most 20,
        /// matching the address pattern, not taken. The two uniqueness checks are database lookups
        /// and run only after the format checks before them pass.
        /// </summary>
        public Result RegisterTest(Org_user user, string pwd2)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(user.LOGINNAME))
            {
                result.ErrorString = "请输入用户名！";
                result.Success = false;
                return result;
            }
            if (user.LOGINNAME.Length > 20)
            {
                result.ErrorString = "用户名不得超过20个字符！";
                result.Success = false;
                return result;
            }

            // The pattern is anchored at both ends, so 'user_01' passes while 'user-01', or a name
            // with a space or a non-Latin letter, fails.
            Regex loginre = new Regex(@"^[A-Za-z0-9_]+$");
            if (!loginre.IsMatch(user.LOGINNAME))
            {
                result.ErrorString = "用户名必须是字母，数字和下划线！";
                result.Success = false;
                return result;
            }

            Org_user tuser = _Qy_Dbcontext.Org_user.Fetch(new Org_user() { LOGINNAME = user.LOGINNAME });
            if (tuser != null)
            {
                result.ErrorString = "用户名已存在！";
                result.Success = false;
                return result;
            }

            if (string.IsNullOrEmpty(user.CNNAME))
            {
                result.ErrorString = "请输入昵称！";
                result.Success = false;
                return result;
            }
            if (user.CNNAME.Length > 20)
            {
                result.ErrorString = "昵称不得超过20个字符！";
                result.Success = false;
                return result;
            }

            if (string.IsNullOrEmpty(user.PASSWORD))
            {
                result.ErrorString = "请输入密码！";
                result.Success = false;
                return result;
            }
            // The bounds are inclusive: 6 and 10 characters pass, 5 and 11 fail. The length is
            // measured on the plain password before any hashing.
            if (user.PASSWORD.Length < 6 || user.PASSWORD.Length > 10)
            {
                result.ErrorString = "密码必须在6到10个字符之间！";
                result.Success = false;
                return result;
            }
            // Equals is an ordinal, case-sensitive comparison, so 'Abc123' and 'abc123' count as
            // different and registration fails.
            if (!user.PASSWORD.Equals(pwd2))
            {
                result.ErrorString = "两次密码输入不一致！";
                result.Success = false;
                return result;
            }

            if (string.IsNullOrEmpty(user.EMAIL))
            {
                result.ErrorString = "请输入邮箱！";
                result.Success = false;
                return result;
            }
            // The 20-character limit covers the whole address, so a well-formed address of 21
            // characters is still refused here before the pattern is tried.
            if (user.EMAIL.Length > 20)
            {
                result.ErrorString = "邮箱不得超过20个字符！";
                result.Success = false;
                return result;
            }

            // The pattern has no anchors, so it only needs one run of word characters, an '@',
            // word characters, a dot and word characters somewhere in the value. A value with no
            // dot after the '@' fails.
            loginre = new Regex(@"\w{1,}@\w{1,}\.\w{1,}");
            if (!loginre.IsMatch(user.EMAIL))
            {
                result.ErrorString = "邮箱格式不正确！";
                result.Success = false;
                return result;
            }
            // The email must not already belong to an account, so this path cannot create two
            // accounts with the same address.
            tuser = _Qy_Dbcontext.Org_user.Fetch(new Org_user() { EMAIL = user.EMAIL });
            if (tuser != null)
            {
                result.ErrorString = "邮箱已存在！";
                result.Success = false;
                return result;
            }

            result.Success = true;

            return result;
        }
        #endregion

        #region 意见反馈

        /// <summary>
        /// 反馈
        /// </summary>
        /// <param name="context"></param>
        public void FeedbackHND(HttpContext context)
        {
            // Name, email and message text come from XM, EMAIL and CONTENT. FeedbackTest does not
            // check CONTENT, so an empty message is accepted.
            Suggestion suggestion = new Suggestion();

            suggestion.USERNAME = context.Request["XM"];
            suggestion.EMAIL = context.Request["EMAIL"];
            suggestion.CONTENT = context.Request["CONTENT"];

            Result result = FeedbackHND(context, suggestion);

            string outstr = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Validates with FeedbackTest, stamps ADDTIME and inserts the suggestion. Success and
        /// ErrorString are copied from the insert result, so ErrorString holds the database result
        /// string even on success.
        /// </summary>
        public Result FeedbackHND(HttpContext context, Suggestion suggestion)
        {
            Result result = new Result();

            result = FeedbackTest(suggestion);

            if (!result.Success)
            {
                return result;
            }

            ExecuteResult exeResult = new ExecuteResult();

            suggestion.ADDTIME = DateTime.Now;

            exeResult = _Qy_Dbcontext.Suggestion.Insert(suggestion);

            result.Success = exeResult.Success;
            result.ErrorString = exeResult.ResultString;

            return result;
        }

        /// <summary>
        /// Unlike RegisterTest, both presence checks come before the length checks here, so a
        /// missing email is reported before an over-long name. A null USERNAME is caught by the
        /// first check before any Length call.
        /// </summary>
        public Result FeedbackTest(Suggestion suggestion)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(suggestion.USERNAME))
            {
                result.ErrorString = "请输入姓名！";
                result.Success = false;
                return result;
            }

            if (string.IsNullOrEmpty(suggestion.EMAIL))
            {
                result.ErrorString = "请输入邮箱！";
                result.Success = false;
                return result;
            }

            if (suggestion.USERNAME.Length > 20)
            {
                result.ErrorString = "姓名不得超过20个字符！";
                result.Success = false;
                return result;
            }
            if (suggestion.EMAIL.Length > 20)
            {
                result.ErrorString = "邮箱不得超过20个字符！";
                result.Success = false;
                return result;
            }

            // The same unanchored address pattern as in RegisterTest, applied after the
            // 20-character cap.
            Regex loginre = new Regex(@"\w{1,}@\w{1,}\.\w{1,}");
            if (!loginre.IsMatch(suggestion.EMAIL))
            {
                result.ErrorString = "邮箱格式不正确！";
                result.Success = false;
                return result;
            }

            result.Success = true;

            return result;
        }
        #endregion

        #region 忘记密码

        /// <summary>
        /// 找回密码
        /// </summary>
        /// <param name="context"></param>
        public void ForgotpwdHND(HttpContext context)
        {
            // Takes the login name from YHM and the email from EMAIL. ForgotPwdTest requires both
            // to belong to the same account before a code is sent.
            Org_user user = new Org_user();

            user.LOGINNAME = context.Request["YHM"];
            user.EMAIL = context.Request["EMAIL"];

            Result result = ForgotpwdHND(context, user);

            string outstr = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// 找回密码操作
        /// </summary>
        /// <param name="context"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public Result ForgotpwdHND(HttpContext context, Org_user user)
        {
            // Issues a password-change code. After ForgotPwdTest confirms the name and email
            // belong together, it reloads the account and stores a new uppercase GUID as
            // EMAILTESTCODE with the current time. It saves the account and mails the code to the
            // stored address, and ChangePwdTest accepts that code for two minutes. There is no try
            // block, so exceptions from the database, the configuration parsing or MailHelper
            // reach the caller.
            Result result = new Result();

            result = ForgotPwdTest(user);

            if (!result.Success)
            {
                return result;
            }

            // The account is read again by login name to get the full stored record, including the
            // email the code will be sent to.
            user = _Qy_Dbcontext.Org_user.Fetch(new Org_user() { LOGINNAME = user.LOGINNAME });

            if (user == null)
            {
                result.Success = false;
                result.ErrorString = "用户名不存在！";
                return result;
            }

            // Each request creates a new code, so a second request replaces the first code and
            // restarts the two-minute window.
            string changepwdcode = System.Guid.NewGuid().ToString().ToUpper();

            user.EMAILTESTCODE = changepwdcode;
            user.EMAILTESTTIME = DateTime.Now;

            user.EDITTIME = DateTime.Now;

            ExecuteResult exeresult = _Qy_Dbcontext.Org_user.Update(user);

            result.Success = exeresult.Success;
            result.ErrorString = exeresult.ResultString;

            // If saving the code fails, nothing is mailed and the database error is returned.
            if (!result.Success)
            {
                return result;
            }

            string fromemail = "noreply@mailhost.example";

            string to = user.EMAIL;

            string subject = "密码找回";

            string body = "";
            // The mail host and port come from the smtphost and smtpport app settings, with
            // built-in fallbacks when a key is missing. Convert.ToInt32 throws on a non-numeric
            // port setting.
            string SMTPAddress = System.Configuration.ConfigurationManager.AppSettings["smtphost"] ?? "smtp.126.com";
            Int32 port = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["smtpport"] ?? "25");
            string mailusername = "noreply@mailhost.example";
            string mailuserpwd = "MAIL_PASSWORD_PLACEHOLDER";

            // The message text states a two-minute validity, which matches the TotalMinutes > 2
            // check in ChangePwdTest.
            body = "您的密码修改验证码为：" + changepwdcode + "，2分钟内有效。";

            // result is replaced by MailHelper's result. On a send failure its error is returned
            // while the stored code stays in place and would still pass ChangePwdTest if obtained.
            result = MailHelper.Send(fromemail, to, subject, body, SMTPAddress, port, mailusername, mailuserpwd);

            if (!result.Success)
            {
                return result;
            }

            result.Success = true;

            return result;
        }

        /// <summary>
        /// Requires both fields, caps each at 20 characters and checks the email pattern. It then
        /// requires the account to exist and its stored EMAIL to equal the given one, using
        /// case-sensitive string equality.
        /// </summary>
        public Result ForgotPwdTest(Org_user user)
        {
            Result result = new Result();

            if (string.IsNullOrEmpty(user.LOGINNAME))
            {
                result.ErrorString = "请输入用户名！";
                result.Success = false;
                return result;
            }

            if (string.IsNullOrEmpty(user.EMAIL))
            {
                result.ErrorString = "请输入邮箱！";
                result.Success = false;
                return result;
            }

            if (user.LOGINNAME.Length > 20)
            {
                result.ErrorString = "用户名不得超过20个字符！";
                result.Success = false;
                return result;
            }
            if (user.EMAIL.Length > 20)
            {
                result.ErrorString = "邮箱不得超过20个字符！";
                result.Success = false;
                return result;
            }

            Regex loginre = new Regex(@"\w{1,}@\w{1,}\.\w{1,}");
            if (!loginre.IsMatch(user.EMAIL))
            {
                result.ErrorString = "邮箱格式不正确！";
                result.Success = false;
                return result;
            }

            Org_user tempUser = _Qy_Dbcontext.Org_user.Fetch(new Org_user() { LOGINNAME = user.LOGINNAME });
            if (tempUser == null)
            {
                result.ErrorString = "用户名不存在！";
                result.Success = false;
                return result;
            }
            if (tempUser.EMAIL != user.EMAIL)
            {
                result.ErrorString = "邮箱不正确！";
                result.Success = false;
                return result;
            }

            result.Success = true;

            return result;
        }

        #endregion

        #region 修改密码

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="context"></param>
        public void ChangePwdHND(HttpContext context)
        {
            // CHECKCODE carries the code mailed by ForgotpwdHND, and YHM names the account whose
            // password is changed. PWD and PWD2 are the new password and its confirmation.
            Org_user user = new Org_user();

            user.LOGINNAME = context.Request["YHM"];
            user.PASSWORD = context.Request["PWD"];

            user.EMAILTESTCODE = context.Request["CHECKCODE"];//修改链接唯一标识

            string pwd2 = context.Request["PWD2"];

            Result result = ChangePwdHND(context, user, pwd2);

            string outstr = JsonHelper.SerializeObject(result);
            HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// 修改密码操作
        /// </summary>
        /// <param name="context"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public Result ChangePwdHND(HttpContext context, Org_user user,string pwd2)
        {
            // Changes a password once ChangePwdTest has accepted the mailed code. It copies the
            // stored ID onto the request object, hashes the new password, and clears EMAILTESTCODE
            // and EMAILTESTTIME before updating. Submitting the same code again then fails the
            // empty-code check.
            Result result = new Result();

            result = ChangePwdTest(user, pwd2);

            if (!result.Success)
            {
                return result;
            }

            ExecuteResult exeResult = new ExecuteResult();

            Org_user rUser = new Org_user();

            // ChangePwdTest has already looked this user up. This second lookup supplies the ID
            // that the update needs on the request object.
            rUser = _Qy_Dbcontext.Org_user.Fetch(new Org_user() { LOGINNAME = user.LOGINNAME });
            if (rUser == null)
            {
                result.Success = false;
                result.ErrorString = "用户名不存在！";
                return result;
            }
            user.ID = rUser.ID;
            user.PASSWORD = FormsAuthentication.HashPasswordForStoringInConfigFile(user.PASSWORD, "MD5");
            user.EMAILTESTCODE = "";
            // DateTime.MinValue marks the time as cleared. Together with the emptied code,
            // ChangePwdTest rejects further changes for this account until ForgotpwdHND issues a
            // new code.
            user.EMAILTESTTIME = DateTime.MinValue;
            user.EDITTIME = DateTime.Now;

            exeResult = _Qy_Dbcontext.Org_user.Update(user);

            result.Success = exeResult.Success;
            result.ErrorString = exeResult.ResultString;

            return result;
        }

        /// <summary>
        /// Checks in order: the account exists; its stored code is non-empty and equal to the
        /// submitted one; the code is at most two minutes old; the new password is 6 to 10 letters,
        /// digits or underscores; and it equals pwd2. The first failing check decides the message.
        /// </summary>
        public Result ChangePwdTest(Org_user user, string pwd2)
        {
            Result result = new Result();

            Org_user tempUser = _Qy_Dbcontext.Org_user.Fetch(new Org_user() { LOGINNAME = user.LOGINNAME });
            if (tempUser == null)
            {
                result.ErrorString = "用户名不存在！";
                result.Success = false;
                return result;
            }
            if (string.IsNullOrEmpty(tempUser.EMAILTESTCODE) || tempUser.EMAILTESTCODE != user.EMAILTESTCODE)
            {
                result.ErrorString = "本次密码修改链接无效！";
                result.Success = false;
                return result;
            }
            // TotalMinutes keeps the fraction. A code issued at 10:00:00 still passes at exactly
            // 10:02:00 (2.0 is not above 2) and fails at 10:02:30 (2.5).
            TimeSpan ts = DateTime.Now - (DateTime)tempUser.EMAILTESTTIME;
            if (ts.TotalMinutes > 2)
            {
                result.ErrorString = "本次密码修改验证码已失效！";
                result.Success = false;
                return result;
            }

            if (string.IsNullOrEmpty(user.PASSWORD))
            {
                result.ErrorString = "请输入密码！";
                result.Success = false;
                return result;
            }
            if (user.PASSWORD.Length < 6 || user.PASSWORD.Length > 10)
            {
                result.ErrorString = "密码必须在6到10个字符之间！";
                result.Success = false;
                return result;
            }

            // The pattern is anchored at both ends: 'abc_123' passes and 'abc-123' fails. This
            // character rule is applied here, on password change.
            Regex loginre = new Regex(@"^[A-Za-z0-9_]+$");
            if (!loginre.IsMatch(user.PASSWORD))
            {
                result.ErrorString = "密码必须是字母，数字和下划线！";
                result.Success = false;
                return result;
            }
            if (!user.PASSWORD.Equals(pwd2))
            {
                result.ErrorString = "两次密码输入不一致！";
                result.Success = false;
                return result;
            }

            result.Success = true;

            return result;
        }
        #endregion

        #region 退出登陆
        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="context"></param>
        public void LogoutHND(HttpContext context)
        {
            // Clears the session user first, then signs out of forms authentication and abandons
            // and empties the session. The later session calls go through HttpContext.Current
            // rather than the context argument.
            SessionBIZ.SessionUser = null;
            FormsAuthentication.SignOut();
            context.Session.Abandon();

            System.Web.HttpContext.Current.Session.Clear();
            System.Web.HttpContext.Current.Session.RemoveAll();//清除所有Session 

            //使cookie作废
            context.Response.Cookies.Remove("bralevan_cookie");

            // Removing the cookie from the response collection does not delete it in the browser.
            // Instead, a cookie of the same name with a filler value and an expiry in the past is
            // sent, which makes the browser discard the token cookie.
            HttpCookie fycookie = new HttpCookie("bralevan_cookie");
            fycookie.Value = "$$$$$$$$$$$$$";
            fycookie.Expires = DateTime.Now.AddDays(-1);
            context.Response.Cookies.Add(fycookie);

            // Response.Redirect with a single argument ends the response, so nothing after it
            // runs. Unlike the other handlers, no JSON is written.
            context.Response.Redirect("~/login.html");
        }
        #endregion

        #region 部门管理

        //Ext／EasyUI树结构获取
        public void FetchDepartTree(HttpContext context)
        {
            // Returns all departments, or only those whose NAME contains the NAME filter, as tree
            // nodes ordered by SORT for a client-side tree.
            string name = context.Request["NAME"];
            NHashtable nht = new NHashtable();

            if (!string.IsNullOrEmpty(name))
            {
                // The filter is wrapped in % and passed as the @name parameter, so it matches
                // anywhere in the name; for example, 'Sales' becomes '%Sales%'.
                nht.Add("name", "%" + name + "%");
            }

            Result<fTreeNode> result = new Result<fTreeNode>();

            try
            {
                result.Data = new List<fTreeNode>();

                // The WHERE clause is added only when a filter was given, keeping the SQL in step
                // with whether the @name parameter exists in nht.
                string sqlcmd = "select * from org_depart " + (!string.IsNullOrEmpty(name) ? " where name like @name" : "") + " order by SORT asc";

                List<Org_depart> departList = _Qy_Dbcontext.Org_depart.FetchList(sqlcmd, nht);

                foreach (Org_depart info in departList)
                {
                    fTreeNode node = new fTreeNode();
                    node.Id = info.ID.ToInt();
                    node.BizID = info.ID.ToInt();
                    node.Type = 0;
                    node.Name = info.NAME;
                    // With a filter, a matching department's parent may not be in the result, so
                    // each node gets PID 0 and shows at top level. Without a filter, the stored
                    // PID builds the hierarchy.
                    node.PID = string.IsNullOrEmpty(name) ? info.PID.ToInt() : 0;
                    node.ParentType = 0;
                    node.Icon = "/images/tree_node.png";

                    result.Data.Add(node);
                }

                result.Reserve = "tree";

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        //获取部门列表
        public void FetchDepartList(HttpContext context)
        {
            // Pages departments, filtered either by the NAME and NOTE request values or by one
            // KEYWORD applied to both name and code. Any exception, including a bad page number,
            // comes back as a failure in the JSON.
            Result<Org_depart> result = new Result<Org_depart>();
            try
            {
                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                string pageindex = context.Request["PAGEINDEX"];
                string showinbox = context.Request["SHOWINBOX"];

                string name = context.Request["NAME"];
                string code = context.Request["NOTE"];
                string keyword = context.Request["KEYWORD"];

                PagedQuery pageinfo = new PagedQuery();

                pageinfo.IdField = "ID";
                // PAGEINDEX defaults to 1. A non-numeric value makes Convert.ToInt32 throw, which
                // the catch turns into a failure response.
                pageinfo.PageIndex = String.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);

                if (!String.IsNullOrEmpty(orderby))
                {
                    // ORDERBY '1' selects NAME. The suffix is 'desc' when ORDERTYPE is '0' and
                    // 'asc' otherwise, so ORDERBY=1&ORDERTYPE=0 gives 'NAME desc'.
                    switch (orderby)
                    {
                        case "1":
                            pageinfo.SortClause = "NAME ";
                            break;
                    }

                    pageinfo.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    pageinfo.SortClause = "ID desc";
                }

                Org_depart query = new Org_depart();
                // Without KEYWORD, the NAME and NOTE request values are wrapped in % for NAME and
                // CODE. A missing value gives '%%'.
                if (String.IsNullOrEmpty(keyword))
                {
                    query.NAME = "%" + name + "%";
                    query.CODE = "%" + code + "%";
                }
                else
                {
                    query.NAME = "%" + keyword + "%";
                    query.CODE = "%" + keyword + "%";
                }

                // Any non-empty SHOWINBOX value switches to 5 rows per page.
                pageinfo.PageSize = !String.IsNullOrEmpty(showinbox) ? 5 : _PageSize;

                result.Data = _Qy_Dbcontext.Org_depart.FetchPageList(query, pageinfo);

                result.Success = true;
                result.Total = _Qy_Dbcontext.Org_depart.FetchCount(pageinfo);
                result.PageSize = _PageSize;
                result.Reserve = "org_list";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        //新增或编辑部门
        public void AddDepartHND(HttpContext context)
        {
            // Thin wrapper over AddDepart. On success, the new or edited department's ID is the
            // single item in Data.
            Result<int> result = AddDepart(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Creates or updates a department from request fields. With an ID, it loads the record and
        /// requires the current user to own it. Without an ID, the parent comes from PID, or from
        /// the current user's own department when PID is absent. It then sets the name, code, note,
        /// optional sort, the computed FULLNAME and the owner. Finally it either bumps VER and
        /// updates, or sets GUID, STATUS 1 and VER 1 and inserts.
        /// </summary>
        public Result<int> AddDepart(HttpContext context)
        {
            Result<int> result = new Result<int>();
            try
            {
                string id = context.Request["ID"];
                string pid = context.Request["PID"];
                string name = context.Request["BMMC"];
                string code = context.Request["BMBM"];
                string sort = context.Request["SORT"];
                string note = context.Request["NOTE"];

                if (string.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入部门名称!";
                    return result;
                }
                Org_depart orgDepart = new Org_depart();

                if (!string.IsNullOrEmpty(id))
                {
                    orgDepart.ID = Convert.ToInt32(id);

                    // The stored record replaces the new object, so fields not in the request,
                    // such as PID, GUID and VER, come from the database.
                    orgDepart = _Qy_Dbcontext.Org_depart.Fetch(new Org_depart() { ID = orgDepart.ID });
                    if (orgDepart == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    // A department owned by another user gets the same not-found message as a
                    // missing one.
                    if (orgDepart.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(pid))
                    {
                        orgDepart.PID = Convert.ToInt32(pid);

                        // The parent must exist. Its GUID is copied to PGUID, so the new child
                        // records both the parent's ID and its GUID.
                        Org_depart tmp = _Qy_Dbcontext.Org_depart.Fetch(orgDepart.PID.ToInt());
                        if (tmp == null)
                        {
                            result.Success = false;
                            result.ErrorString = "无此PID!";
                            return result;
                        }
                        orgDepart.PGUID = tmp.GUID;
                    }
                    else
                    {
                        // With no PID, a new department is placed under the current user's own
                        // department, using its ID and GUID from the session user.
                        orgDepart.PID = SessionBIZ.FetchCurrUser().DEPARTID.ToInt();
                        orgDepart.PGUID = SessionBIZ.FetchCurrUser().DEPARTGUID;
                    }
                }

                orgDepart.NAME = name;
                orgDepart.CODE = code;
                orgDepart.NOTE = note;
                if (!string.IsNullOrEmpty(sort))
                {
                    if (!ValidateHelper.IsInt(sort))
                    {
                        result.Success = false;
                        result.ErrorString = "排序号格式不对!";
                        return result;
                    }
                    orgDepart.SORT = Convert.ToInt32(sort);
                }

                // FULLNAME is computed before saving and depends on PID, so it reflects the parent
                // chosen above. For an edit, it is recomputed from the stored PID and the new
                // name.
                orgDepart.FULLNAME = FetchDepartFullName(orgDepart);
                orgDepart.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                orgDepart.EDITTIME = DateTime.Now;

                ExecuteResult exeResult = new ExecuteResult();
                // An ID above 0 means the record was loaded from the database. A new object keeps
                // its default ID and takes the insert branch.
                if (orgDepart.ID > 0)
                {
                    orgDepart.VER += 1;
                    exeResult = _Qy_Dbcontext.Org_depart.Update(orgDepart);
                }
                else
                {
                    orgDepart.ADDTIME = DateTime.Now;
                    orgDepart.GUID = System.Guid.NewGuid().ToString();
                    orgDepart.STATUS = 1;
                    orgDepart.VER = 1;

                    exeResult = _Qy_Dbcontext.Org_depart.Insert(orgDepart);
                    if (exeResult.Success)
                    {
                        // The insert result supplies the new ID, which is returned to the client
                        // in Data.
                        orgDepart.ID = exeResult.ID;
                    }
                }

                result.Success = exeResult.Success;
                result.ErrorString = exeResult.ResultString;
                if (exeResult.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(orgDepart.ID.ToInt());
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }

        /// <summary>
        /// 获得指定部门的全名
        /// </summary>
        /// <param name="orgDepart"></param>
        /// <returns></returns>
        public string FetchDepartFullName(Org_depart orgDepart)
        {
            // Builds a backslash-separated path of department names down to this department.
            // Ancestors come from FetchParentDepartList nearest first, are reversed to root first,
            // and the department itself is appended; any entry with PID 0 is left out. Example: A
            // (ID 1, PID 0) above B (ID 2, PID 1), and a new C with PID 2. The ancestors [B, A]
            // reverse to [A, B], C is added, A is skipped, and the result is 'B\C'.
            string fullName = string.Empty;

            // A department with PID 0 is a top one, and its full name is just its NAME with no
            // path.
            if (orgDepart.PID == 0)
            {
                return orgDepart.NAME;
            }
            else
            {
                // All departments are loaded once, and the ancestor walk then runs in memory over
                // that list instead of querying per level.
                List<Org_depart> departList = _Qy_Dbcontext.Org_depart.FetchList();
                List<Org_depart> orgDepartList = FetchParentDepartList(departList, orgDepart.PID.ToInt());
                orgDepartList.Reverse();

                orgDepartList.Add(orgDepart);

                foreach (Org_depart item in orgDepartList)
                {
                    if (item.PID == 0)
                    {
                        continue;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(fullName))
                        {
                            fullName += @"\";
                        }
                        fullName += item.NAME;
                    }
                }

                return fullName;
            }
        }

        /// <summary>
        /// 获取父级部门列表
        /// </summary>
        /// <param name="departList"></param>
        /// <param name="pid"></param>
        private List<Org_depart> FetchParentDepartList(List<Org_depart> departList, int pid)
        {
            // Walks up from pid, collecting each department found, nearest parent first. The walk
            // stops when no department has the ID, or when the one found has PID -1. A department
            // with PID 0 is still added, and the walk then looks for ID 0, which ends it unless
            // such a department exists.
            List<Org_depart> orgDeptList = new List<Org_depart>();
           
            var target = departList.FirstOrDefault(p => p.ID == pid);

            if (target != null)
            {
                orgDeptList.Add(target);
            }

            if (target == null || target.PID == -1)
            {
                return orgDeptList;
            }

            List<Org_depart> tempList = FetchParentDepartList(departList, target.PID.ToInt());
            orgDeptList.AddRange(tempList);

            return orgDeptList;
        }

        //获取指定部门的信息
        public void ViewDepartHND(HttpContext context)
        {
            Result<Org_depart> result = FetchDepart(context);
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Loads one department by ID and returns it only if the current user owns it. A missing ID
        /// gives a missing-parameter failure, and a missing record gives not-found.
        /// </summary>
        public Result<Org_depart> FetchDepart(HttpContext context)
        {
            Result<Org_depart> result = new Result<Org_depart>();

            try
            {
                string id = context.Request["ID"];

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int intId = Dornelor.ConvertHelper.stringToInt(id);

                Org_depart orgDepart = _Qy_Dbcontext.Org_depart.Fetch(intId);
                if (orgDepart == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                // An ownership mismatch returns the same not-found message as a missing record, so
                // callers cannot tell the two apart.
                if (orgDepart.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                result.Success = true;
                result.Data = new List<Org_depart>();
                result.Data.Add(orgDepart);

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        //删除指定部门
        public void DelDepartHND(HttpContext context)
        {
            Result result = DelDepart(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        public Result DelDepart(HttpContext context)
        {
            // Deletes one department by ID after the same existence and ownership checks as
            // FetchDepart. Only that row is deleted by this call; child departments and users that
            // point at it are left as they are.
            Result result = new Result();

            try
            {
                string id = context.Request["ID"];

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int intId = Dornelor.ConvertHelper.stringToInt(id);

                Org_depart orgDepart = _Qy_Dbcontext.Org_depart.Fetch(intId);
                if (orgDepart == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                if (orgDepart.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                ExecuteResult exeResult = _Qy_Dbcontext.Org_depart.Delete(intId);

                result.Success = exeResult.Success;
                result.ErrorString = exeResult.ResultString;

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        /// <summary>
        /// 获取指定等级的子部门列表
        /// </summary>
        /// <param name="targetLevel"></param>
        /// <returns></returns>
        public List<Org_depart> FetchDepartListByLevel(List<Org_depart> departlist, int pid, int targetLevel, int currentLevel)
        {
            // Returns the departments that sit exactly targetLevel minus currentLevel levels below
            // pid, by recursing through children. Each call raises currentLevel by one before
            // comparing. Example: pid 0, targetLevel 2, currentLevel 0. The children of 0 are
            // level 1, which is not the target, so each child recurses with level 1; that becomes
            // 2 and returns the child's children, the grandchildren of 0. If targetLevel is not
            // above currentLevel, the test never matches and the result is empty.
            List<Org_depart> deptList = new List<Org_depart>();
            List<Org_depart> childList = departlist.Where(p => p.PID == pid).ToList();

            currentLevel++;
            if (targetLevel == currentLevel)
            {
                return childList;
            }
            foreach (Org_depart item in childList)
            {
                List<Org_depart> tempObj = FetchDepartListByLevel(departlist, item.ID.ToInt(), targetLevel, currentLevel);
                deptList.AddRange(tempObj);
            }

            return deptList;
        }
        #endregion

        #region 用户管理

        //新增或编辑用户
        public void AddUserHND(HttpContext context)
        {
            Result<int> result = AddUser(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Creates or updates a user from request fields. DLM, USERTYPE and ROLES are required. The
        /// department comes from PID, which must exist, or else from the current user's department.
        /// The login name must not belong to a different record, and the role list is reduced to
        /// IDs that exist. New users get STATUS 1, VER 1, a GUID and the hashed default password;
        /// edits bump VER.
        /// </summary>
        public Result<int> AddUser(HttpContext context)
        {
            Result<int> result = new Result<int>();
            try
            {
                string id = context.Request["ID"];
                string pid = context.Request["PID"];
                string loginName = context.Request["DLM"];
                string cnName = context.Request["ZWM"];
                string email = context.Request["EMAIL"];
                string mobile = context.Request["MOBILE"];
                string usertype = context.Request["USERTYPE"];

                string roleids = context.Request["ROLES"];
                string roles = context.Request["ROLE"];
                string sort = context.Request["SORT"];
                string note = context.Request["NOTE"];
                // guanlifanwei starts as the PID value and is replaced by the current user's
                // department ID when PID is absent. It ends up in DEPARTID.
                string guanlifanwei = pid;
                string departCode = string.Empty;
                if (string.IsNullOrEmpty(loginName))
                {
                    result.Success = false;
                    result.ErrorString = "请输入登录名!";
                    return result;
                }
                if (string.IsNullOrEmpty(usertype))
                {
                    result.Success = false;
                    result.ErrorString = "请选择用户类型!";
                    return result;
                }
                if (string.IsNullOrEmpty(roleids))
                {
                    result.Success = false;
                    result.ErrorString = "请选择角色!";
                    return result;
                }

                Org_user orgUser = new Org_user();
                if (!string.IsNullOrEmpty(pid))
                {
                    Org_depart tmp = _Qy_Dbcontext.Org_depart.Fetch(Convert.ToInt32(pid));
                    if (tmp == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此PID!";
                        return result;
                    }
                    // departCode holds the department GUID, stored in DEPARTGUID alongside the ID.
                    departCode = tmp.GUID;
                }
                else
                {
                    guanlifanwei = SessionBIZ.FetchCurrUser().DEPARTID.ToInt().ToString();
                    departCode = SessionBIZ.FetchCurrUser().DEPARTGUID;
                }

                if (!string.IsNullOrEmpty(id))
                {
                    orgUser.ID = Convert.ToInt32(id);

                    orgUser = _Qy_Dbcontext.Org_user.Fetch(new Org_user() { ID = orgUser.ID });
                    if (orgUser == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }

                // For a new user, orgUser.ID is still its default, so any existing record with
                // this login name fails. For an edit, finding the same record is allowed, so
                // saving user 7 with its own current login name passes.
                Org_user tempuser = _Qy_Dbcontext.Org_user.Fetch(new Org_user() { LOGINNAME = loginName });
                if (tempuser != null)
                {
                    if (orgUser.ID != tempuser.ID)
                    {
                        result.Success = false;
                        result.ErrorString = "登录名重复!";
                        return result;
                    }
                }

                orgUser.LOGINNAME = loginName;
                orgUser.CNNAME = cnName;

                orgUser.DEPARTID = guanlifanwei.ToInt();
                orgUser.DEPARTGUID = departCode;
                orgUser.EMAIL = email;

                string tempRoleids = string.Empty;
                // Only role IDs that resolve to a stored role are kept, in request order; for
                // example, ROLES '3,9' with no role 9 stores '3'.
                string[] tempRoleList = roleids.Split(',');
                foreach (string item in tempRoleList)
                {
                    Org_role tempItem = _Qy_Dbcontext.Org_role.Fetch(item.ToInt());
                    if (tempItem != null)
                    {
                        if (!string.IsNullOrEmpty(tempRoleids))
                        {
                            tempRoleids += ",";
                        }
                        tempRoleids += item;
                    }
                }

                // USERTYPE 2 makes the user an admin, and any other value clears the flag. This
                // matters at login, where admins skip the first-app lookup.
                orgUser.ISADMIN = usertype.ToInt() == 2 ? 1 : 0;
                orgUser.ROLEIDS = tempRoleids;
                orgUser.PHONE = mobile;
                orgUser.NOTE = note;
                if (!string.IsNullOrEmpty(sort))
                {
                    orgUser.SORT = Convert.ToInt32(sort);
                }
                // USERID records the current user as owner and is overwritten on every edit, not
                // only on creation.
                orgUser.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                orgUser.EDITTIME = DateTime.Now;

                ExecuteResult exeResult = new ExecuteResult();
                if (orgUser.ID > 0)
                {
                    orgUser.VER += 1;
                    exeResult = _Qy_Dbcontext.Org_user.Update(orgUser);
                }
                else
                {
                    orgUser.PASSWORD = FormsAuthentication.HashPasswordForStoringInConfigFile("123456", "MD5");//默认密码 "123456"
                    orgUser.STATUS = 1;
                    orgUser.VER = 1;

                    orgUser.ADDTIME = DateTime.Now;
                    orgUser.GUID = System.Guid.NewGuid().ToString();
                    
                    exeResult = _Qy_Dbcontext.Org_user.Insert(orgUser);
                    if (exeResult.Success)
                    {
                        orgUser.ID = exeResult.ID;
                    }
                }

                result.Success = exeResult.Success;
                result.ErrorString = exeResult.ResultString;
                if (exeResult.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(orgUser.ID.ToInt());
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }

        //获取用户列表（分页）
        public void FetchUserList(HttpContext context)
        {
            // Pages users, ordered by CNNAME when ORDERBY is '1' and newest ID first otherwise.
            // KEYWORD, when given, is wrapped in % and set on both CNNAME and LOGINNAME of the
            // query object.
            Result<Org_user> result = new Result<Org_user>();
            try
            {
                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                string pageindex = context.Request["PAGEINDEX"];

                string keyword = context.Request["KEYWORD"];


                PagedQuery pageinfo = new PagedQuery();

                pageinfo.IdField = "ID";
                pageinfo.PageIndex = String.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);

                if (!String.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            pageinfo.SortClause = "CNNAME ";
                            break;
                    }

                    pageinfo.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    pageinfo.SortClause = "ID desc";
                }

                Org_user query = new Org_user();
                if (!String.IsNullOrEmpty(keyword))
                {
                    query.CNNAME = "%" + keyword + "%";
                    query.LOGINNAME = "%" + keyword + "%";
                }

                pageinfo.PageSize = _PageSize;

                result.Data = _Qy_Dbcontext.Org_user.FetchPageList(query, pageinfo);

                result.Success = true;
                result.Total = _Qy_Dbcontext.Org_user.FetchCount(pageinfo);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        //获取用户列表（按部门分组）
        public void FetchDepartUserList(HttpContext context)
        {
            // Builds one tree holding all departments, ordered by SORT, followed by all users,
            // each user placed as a child of its department node.
            Result<fTreeNode> result = new Result<fTreeNode>();

            try
            {
                result.Data = new List<fTreeNode>();

                Org_depart query = new Org_depart();

                List<Org_depart> departList = _Qy_Dbcontext.Org_depart.FetchList(query);
                departList = departList.OrderBy(p => p.SORT).ToList();

                foreach (Org_depart info in departList)
                {
                    fTreeNode node = new fTreeNode();
                    node.Id = info.ID.ToInt();
                    node.BizID = info.ID.ToInt();
                    node.Type = 0;
                    node.Name = info.NAME;
                    node.PID = info.PID.ToInt();
                    node.ParentType = 0;
                    node.Icon = "/images/tree_node.png";

                    result.Data.Add(node);
                }

                // User node IDs are shifted by the largest department ID so they cannot clash with
                // department node IDs; with departments up to ID 40, user 3 gets node ID 43. The
                // node's PID keeps the department's real ID, which is that department's node ID.
                int maxDepId = departList.Count > 0 ? departList.Max(p => p.ID.ToInt()) : 0;

                List<Org_user> userList = _Qy_Dbcontext.Org_user.FetchList();

                foreach (var item in userList)
                {
                    fTreeNode node = new fTreeNode();
                    node.Id = maxDepId + item.ID.ToInt();
                    node.BizID = item.ID.ToInt();
                    node.Type = 1;
                    node.Name = item.CNNAME+"("+item.LOGINNAME+")";
                    node.PID = item.DEPARTID.ToInt();
                    node.ParentType = 0;
                    node.Icon = "/images/tree_node_yh.png";

                    node.More = (item.ID == SessionBIZ.FetchCurrUser().ID || "admin".Equals(item.LOGINNAME)) ? "0" : "1";//0：admin（LOGINNAME='admin'）或自身

                    result.Data.Add(node);
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        //获取指定用户的信息
        public void ViewUserHND(HttpContext context)
        {
            Result<Org_user> result = FetchUser(context);
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Loads a user by ID and adds display data. When ROLEIDS names existing roles, their names
        /// are appended after '#', so '3,5' becomes '3,5#Manager,Clerk'; the department name goes
        /// in MSG. The changed ROLEIDS exists only in the returned object and is not saved. A
        /// non-numeric role ID makes Convert.ToInt32 throw, which is returned as a failure.
        /// </summary>
        public Result<Org_user> FetchUser(HttpContext context)
        {
            Result<Org_user> result = new Result<Org_user>();

            try
            {
                string id = context.Request["ID"];

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int intId = Dornelor.ConvertHelper.stringToInt(id);

                Org_user user = _Qy_Dbcontext.Org_user.Fetch(intId);
                if (user == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                if (!string.IsNullOrEmpty(user.ROLEIDS))
                {
                    string tempRoles = "";
                    string[] roleids = user.ROLEIDS.Split(',');
                    foreach (var roleid in roleids)
                    {
                        Org_role tempItem = _Qy_Dbcontext.Org_role.Fetch(Convert.ToInt32(roleid));
                        if (tempItem != null)
                        {
                            if (!string.IsNullOrEmpty(tempRoles))
                            {
                                tempRoles += ",";
                            }
                            tempRoles += tempItem.NAME;
                        }
                    }
                    if (!string.IsNullOrEmpty(tempRoles))
                    {
                        user.ROLEIDS = user.ROLEIDS + "#" + tempRoles;
                    }
                }

                // A missing department leaves MSG unset instead of failing the call.
                Org_depart temp = _Qy_Dbcontext.Org_depart.Fetch(user.DEPARTID.ToInt());
                if (temp != null)
                {
                    result.MSG = temp.NAME;
                }

                result.Success = true;
                result.Data = new List<Org_user>();
                result.Data.Add(user);

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        //删除指定用户
        public void DelUserHND(HttpContext context)
        {
            Result result = DelUser(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Deletes a user by ID. It refuses the account whose login name is 'admin' and the current
        /// user's own account, each with its own message.
        /// </summary>
        public Result DelUser(HttpContext context)
        {
            Result result = new Result();

            try
            {
                string id = context.Request["ID"];

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int intId = Dornelor.ConvertHelper.stringToInt(id);

                Org_user user = _Qy_Dbcontext.Org_user.Fetch(intId);
                if (user == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                if ("admin".Equals(user.LOGINNAME))
                {
                    result.Success = false;
                    result.ErrorString = "超级管理员用户不能删除！";
                    return result;
                }
                if (user.ID == SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "当前用户不能删除自己！";
                    return result;
                }

                //直接删除
                ExecuteResult exeResult = _Qy_Dbcontext.Org_user.Delete(intId);

                result.Success = exeResult.Success;
                result.ErrorString = exeResult.ResultString;

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }
        #endregion

        #region 资源管理

        /// <summary>
        ///获取资源列表（分页）
        /// </summary>
        /// <param name="context"></param>
        public void FetchApplicationList(HttpContext context)
        {
            // Pages the current user's type-1 resources (apps). For each app on the page, it adds
            // the count of its tables and the count of reports built on those tables.
            Result<Model.ApplicationEx> result = new Result<Model.ApplicationEx>();
            try
            {
                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                string pageindex = context.Request["PAGEINDEX"];

                string keyword = context.Request["KEYWORD"];
                string showinbox = context.Request["SHOWINBOX"];

                PagedQuery pageinfo = new PagedQuery();

                pageinfo.IdField = "ID";
                pageinfo.PageIndex = String.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);

                if (!String.IsNullOrEmpty(orderby))
                {
                    // ORDERBY 1, 2 and 3 sort by NAME, NOTE or EDITTIME, with ORDERTYPE '0'
                    // meaning desc. Without ORDERBY the order is SORT, then NAME, then ID,
                    // ascending.
                    switch (orderby)
                    {
                        case "1":
                            pageinfo.SortClause = "NAME ";
                            break;
                        case "2":
                            pageinfo.SortClause = "NOTE ";
                            break;
                        case "3":
                            pageinfo.SortClause = "EDITTIME ";
                            break;
                    }

                    pageinfo.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    pageinfo.SortClause = "SORT asc,NAME asc,ID asc";
                }

                Org_resource query = new Org_resource();
                query.RESOURCETYPE = 1;

                if (!String.IsNullOrEmpty(keyword))
                {
                    query.NAME = "%" + keyword + "%";
                    query.NOTE = "%" + keyword + "%";
                }

                // Only the exact value 'true' for SHOWINBOX selects 5 rows, unlike
                // FetchDepartList, where any non-empty value does.
                pageinfo.PageSize = "true".Equals(showinbox) ? 5 : _PageSize;

                query.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                List<Org_resource> appList = _Qy_Dbcontext.Org_resource.FetchPageList(query, pageinfo);
                result.Data = new List<Model.ApplicationEx>();
                foreach (var app in appList)
                {
                    // Two count queries run per app on the page, so a full page of 15 apps issues
                    // 30 extra queries. Tables link to apps by PID, and reports link to tables by
                    // TABLEID.
                    int tablecount = _Qy_Dbcontext.FetchBaseDbLogic().FetchCount(@"select count(1) from Tbl_table where PID = " + app.ID, new NHashtable());

                    int rptcount = _Qy_Dbcontext.FetchBaseDbLogic().FetchCount(@"select count(1) from Rpt_report where TABLEID in ( select ID from Tbl_table where PID = " + app.ID + ")", new NHashtable());

                    Model.ApplicationEx info = new Model.ApplicationEx(app);
                    info.TBLCOUNT = tablecount;
                    info.RPTCOUNT = rptcount;

                    result.Data.Add(info);
                }

                result.Success = true;
                result.Total = _Qy_Dbcontext.Org_resource.FetchCount(query, pageinfo);
                // PageSize reports the size actually used, 5 or _PageSize, so the client can
                // compute page counts from Total.
                result.PageSize = pageinfo.PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Appends all descendants of pid to childList, first the direct children and then each
        /// child's own descendants, and returns that same list. Example: app 1 with children 2 and
        /// 3, and 4 under 2, gives [2, 3, 4].
        /// </summary>
        private List<Org_resource> FetchResourceChildNodeList(long pid, List<Org_resource> orgResourceList, List<Org_resource> childList)
        {
            List<Org_resource> resList = orgResourceList.Where(p => p.PID == pid).ToList();

            childList.AddRange(resList);

            foreach (Org_resource item in resList)
            {
                FetchResourceChildNodeList(item.ID, orgResourceList, childList);
            }
            return childList;
        }

        /// <summary>
        /// 获取应用、数据表节点树
        /// </summary>
        /// <param name="context"></param>
        public void FetchAppTblTreeHND(HttpContext context)
        {
            Result<fTreeNode> result = new Result<fTreeNode>();
            try
            {
                result.Data = FetchAppTblTree(context);

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Builds a tree of the current user's apps and their tables under a synthetic root with ID
        /// -1. Apps keep their own ID and PID, so top-level apps, which AddResource stores with PID
        /// -1, hang under the root. Table nodes are offset by the largest app ID to avoid clashes;
        /// with apps up to ID 12, table 5 becomes node 17. They keep PID equal to the app ID, so
        /// they hang under their app.
        /// </summary>
        public List<fTreeNode> FetchAppTblTree(HttpContext context)
        {
            List<fTreeNode> nodelist = new List<fTreeNode>();
            fTreeNode rootnode = new fTreeNode();
            rootnode.Id = -1;
            rootnode.BizID = 0;
            rootnode.Type = 0;
            rootnode.Name = "所有应用";
            rootnode.PID = 0;
            rootnode.ParentType = 0;
            rootnode.Icon = "/images/tree_node_yy.png";
            rootnode.IsOpen = "true";
            nodelist.Add(rootnode);

            Org_resource query = new Org_resource();
            query.RESOURCETYPE = 1;
            query.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();

            List<Org_resource> applist = _Qy_Dbcontext.Org_resource.FetchList(query);

            int maxappid = applist.Count == 0 ? 0 : applist.Max<Org_resource>(p => p.ID.ToInt());

            foreach (Org_resource item in applist)
            {
                fTreeNode appnode = new fTreeNode();
                appnode.Id = item.ID.ToInt();
                appnode.BizID = item.ID.ToInt();
                appnode.Type = 1;
                appnode.Name = item.NAME;
                appnode.PID = item.PID.ToInt();
                appnode.ParentType = 0;
                appnode.Icon = "/images/tree_node_yy.png";
                appnode.IsOpen = "true";
                nodelist.Add(appnode);

                // One table query runs per app, each filtered by PID equal to that app's ID.
                List<Tbl_table> tbllist = _Qy_Dbcontext.Tbl_table.FetchList(new Tbl_table() { PID = item.ID.ToInt() });

                foreach (Tbl_table item2 in tbllist)
                {
                    fTreeNode tblnode = new fTreeNode();
                    tblnode.Id = maxappid + item2.ID.ToInt();
                    tblnode.BizID = item2.ID.ToInt();
                    tblnode.Type = 2;
                    tblnode.Name = item2.NAME;
                    tblnode.PID = item2.PID.ToInt();
                    tblnode.ParentType = 0;
                    tblnode.Icon = "/images/tree_node_green.png";
                    tblnode.IsOpen = "true";
                    nodelist.Add(tblnode);
                }
            }
            return nodelist;
        }


        /// <summary>
        ///获取应用资源节点树
        /// </summary>
        /// <param name="context"></param>
        public List<fTreeNode> FetchResourceNodeList(HttpContext context)
        {
            // Returns resource tree nodes either for everything, under a synthetic root -1, or for
            // one app given by APPID, whose node becomes the root with PID 0, followed by all its
            // descendants. Icons follow RESOURCETYPE 1 to 4, and other types get none. An APPID
            // that names no resource throws, which both callers catch.
            string appid = context.Request["APPID"];
            int intappid = Dornelor.ConvertHelper.stringToInt(appid);

            List<fTreeNode> nodelist = new List<fTreeNode>();
            Org_resource query = new Org_resource();
            fTreeNode rootnode = new fTreeNode();

            if (string.IsNullOrEmpty(appid))
            {
                rootnode.Id = -1;
                rootnode.BizID = 0;
                rootnode.Type = 0;
                rootnode.Name = "所有应用";
                rootnode.PID = 0;
                rootnode.ParentType = 0;
                rootnode.Icon = "/images/tree_node_yy.png";
                nodelist.Add(rootnode);
            }
            else
            {
                Org_resource resinfo = _Qy_Dbcontext.Org_resource.Fetch(intappid);
                if (resinfo == null)
                {
                    throw new Exception("未找到id=" + intappid + "的记录");
                }

                rootnode.Id = intappid;
                rootnode.BizID = intappid;
                rootnode.Type = 1;
                rootnode.Name = resinfo.NAME;
                rootnode.PID = 0;
                rootnode.ParentType = 0;
                rootnode.Icon = "/images/tree_node_yy.png";
                nodelist.Add(rootnode);
            }

            // query has no fields set. When APPID is given, the loaded list is narrowed in memory
            // to the app's descendants.
            List<Org_resource> reslist = _Qy_Dbcontext.Org_resource.FetchList(query);

            List<Org_resource> childList = new List<Org_resource>();

            if (intappid > 0)
            {
                FetchResourceChildNodeList(intappid, reslist, childList);
            }
            else
            {
                childList = reslist;
            }

            foreach (Org_resource item in childList)
            {
                fTreeNode childnode = new fTreeNode();
                childnode.Id = item.ID.ToInt();
                childnode.BizID = item.ID.ToInt();
                childnode.Type = item.RESOURCETYPE.ToInt();
                childnode.Name = item.NAME;
                childnode.PID = item.PID.ToInt();
                childnode.ParentType = 0;

                if (item.RESOURCETYPE == 1)
                {
                    childnode.Icon = "/images/tree_node_yy.png";
                }
                else if (item.RESOURCETYPE == 2)
                {
                    childnode.Icon = "/images/tree_node_lm.png";
                }
                else if (item.RESOURCETYPE == 3)
                {
                    childnode.Icon = "/images/tree_node_cd.png";
                }
                else if (item.RESOURCETYPE == 4)
                {
                    childnode.Icon = "/images/tree_node_an.png";
                }

                nodelist.Add(childnode);
            }
            return nodelist;
        }


        /// <summary>
        ///获取资源列表（不分页,二级部门（资源类型是应用来确定））
        /// </summary>
        /// <param name="context"></param>
        public void FetchResourceList(HttpContext context)
        {
            Result<fTreeNode> result = new Result<fTreeNode>();
            try
            {
                result.Data = FetchResourceNodeList(context);

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        //新增或编辑资源
        public void AddResourceHND(HttpContext context)
        {
            Result<int> result = AddResource(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Creates or updates a resource. Edits require the current user to own the resource. New
        /// resources take PID from the request, or -1 for top level, a RESOURCETYPE from RESTYPE,
        /// and new CODE and GUID values. REPORTID, ACTIONTYPE and SORT are set only when sent.
        /// </summary>
        public Result<int> AddResource(HttpContext context)
        {
            Result<int> result = new Result<int>();
            try
            {
                string id = context.Request["ID"];
                string pid = context.Request["PID"];
                string name = context.Request["NAME"];
                string rptid = context.Request["RPTID"];
                string actionid = context.Request["ACTIONID"];

                string templatename = context.Request["TEMPLATENAME"];
                string funname = context.Request["FUNNAME"];

                string type = context.Request["RESTYPE"];
                string icon = context.Request["ICON"];
                string sort = context.Request["SORT"];
                string note = context.Request["NOTE"];

                Org_resource resource = new Org_resource();

                if (string.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入资源名称!";
                    return result;
                }

                if (!string.IsNullOrEmpty(id))
                {
                    resource.ID = Convert.ToInt32(id);
                    resource = _Qy_Dbcontext.Org_resource.Fetch(new Org_resource() { ID = resource.ID });
                    if (resource == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    if (resource.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }
                }
                else
                {
                    //添加树节点需要用到此代码
                    if (!string.IsNullOrEmpty(pid))
                    {
                        resource.PID = Convert.ToInt32(pid);
                    }
                    else
                    {
                        // PID -1 marks a top-level resource. FetchAppList only lists type-1
                        // resources with PID -1.
                        resource.PID = -1;
                    }
                }

                resource.NAME = name;
                if (!string.IsNullOrEmpty(rptid))
                {
                    resource.REPORTID = Convert.ToInt32(rptid);
                }

                if (!string.IsNullOrEmpty(actionid))
                {
                    resource.ACTIONTYPE = Convert.ToInt32(actionid);

                    // Action types below 100 clear TEMPLATENAME and FUNNAME, while 100 and above
                    // keep the request values; ACTIONID 101 stores them and 5 clears them.
                    resource.TEMPLATENAME = resource.ACTIONTYPE < 100 ? string.Empty : templatename;
                    resource.FUNNAME = resource.ACTIONTYPE < 100 ? string.Empty : funname;
                }

                resource.ICON = icon;
                resource.NOTE = note;
                if (!string.IsNullOrEmpty(sort))
                {
                    if (!ValidateHelper.IsInt(sort))
                    {
                        result.Success = false;
                        result.ErrorString = "排序号格式不对!";
                        return result;
                    }
                    resource.SORT = Convert.ToInt32(sort);
                }

                resource.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                resource.EDITTIME = DateTime.Now;

                ExecuteResult exeResult = new ExecuteResult();
                if (resource.ID > 0)
                {
                    exeResult = _Qy_Dbcontext.Org_resource.Update(resource);
                }
                else
                {
                    //添加树节点需要用到此代码
                    if (!string.IsNullOrEmpty(type))
                    {
                        // RESOURCETYPE is set only in the insert branch, so an edit cannot change
                        // a resource's type.
                        resource.RESOURCETYPE = Convert.ToInt32(type);
                    }

                    //方便查找解决方案所在应用编码
                    resource.CODE = System.Guid.NewGuid().ToString();

                    // CODE, filled just above, must be non-empty for FetchAppList to return a new
                    // app. GUID gets its own separate new value.
                    resource.ADDTIME = DateTime.Now;
                    resource.GUID = System.Guid.NewGuid().ToString();
                    exeResult = _Qy_Dbcontext.Org_resource.Insert(resource);
                    if (exeResult.Success)
                    {
                        resource.ID = exeResult.ID;
                    }
                }

                result.Success = exeResult.Success;
                result.ErrorString = exeResult.ResultString;
                if (exeResult.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(resource.ID.ToInt());
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }

        //获取指定资源的信息
        public void ViewResourceHND(HttpContext context)
        {
            Result<Org_resource> result = FetchResource(context);
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Loads a resource by ID. When it links to an existing report, it puts
        /// 'reportID#reportName' in MSG, for example '12#Orders'.
        /// </summary>
        public Result<Org_resource> FetchResource(HttpContext context)
        {
            Result<Org_resource> result = new Result<Org_resource>();

            try
            {
                string id = context.Request["ID"];

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int intId = Dornelor.ConvertHelper.stringToInt(id);

                Org_resource orgResource = _Qy_Dbcontext.Org_resource.Fetch(intId);
                if (orgResource == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                if (orgResource.REPORTID > 0)
                {
                    Rpt_report report = _Qy_Dbcontext.Rpt_report.Fetch(orgResource.REPORTID.ToInt());

                    if (report != null)
                    {
                        result.MSG = report.ID.ToInt() + "#" + report.NAME;
                    }
                }

                result.Success = true;
                result.Data = new List<Org_resource>();
                result.Data.Add(orgResource);

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        //删除指定资源
        public void DelResourceHND(HttpContext context)
        {
            Result result = DelResource(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Deletes one resource after existence and ownership checks. Only that row is removed by
        /// this call; descendants keep their PID.
        /// </summary>
        public Result DelResource(HttpContext context)
        {
            Result result = new Result();

            try
            {
                string id = context.Request["ID"];

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int intId = Dornelor.ConvertHelper.stringToInt(id);

                Org_resource resource = _Qy_Dbcontext.Org_resource.Fetch(intId);
                if (resource == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if (resource.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                ExecuteResult exeResult = _Qy_Dbcontext.Org_resource.Delete(intId);

                result.Success = exeResult.Success;
                result.ErrorString = exeResult.ResultString;

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }
        #endregion

        #region 角色管理

        //获取角色列表（分页）
        public void FetchRoleList(HttpContext context)
        {
            // Pages roles. With SHOWINBOX, the NAME and NOTE request values filter the list;
            // otherwise KEYWORD filters both columns. ORDERBY '1' sorts by NAME, and otherwise the
            // order is newest ID first.
            Result<Org_role> result = new Result<Org_role>();
            try
            {
                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                string pageindex = context.Request["PAGEINDEX"];
                string showinbox = context.Request["SHOWINBOX"];

                string name = context.Request["NAME"];
                string note = context.Request["NOTE"];

                string keyword = context.Request["KEYWORD"];

                PagedQuery pageinfo = new PagedQuery();

                pageinfo.IdField = "ID";
                pageinfo.PageIndex = String.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);

                if (!String.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            pageinfo.SortClause = "NAME ";
                            break;
                    }

                    pageinfo.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    pageinfo.SortClause = "ID desc";
                }

                Org_role query = new Org_role();
                if (!String.IsNullOrEmpty(showinbox))
                {
                    query.NAME = "%" + name + "%";
                    query.NOTE = "%" + note + "%";

                    _PageSize = 5;
                }
                else
                {
                    query.NAME = "%" + keyword + "%";
                    query.NOTE = "%" + keyword + "%";
                }

                pageinfo.PageSize = _PageSize;

                result.Data = _Qy_Dbcontext.Org_role.FetchPageList(query, pageinfo);

                result.Success = true;
                result.Total = _Qy_Dbcontext.Org_role.FetchCount(pageinfo);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        //新增或编辑角色
        public void AddRoleHND(HttpContext context)
        {
            Result<int> result = AddRole(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Creates or updates a role, then replaces its resource links. After the role is saved,
        /// all org_role_resource rows for it are deleted and one row is inserted per item in RES.
        /// RES is '#'-separated, and each item is comma-separated with the resource ID at position
        /// 1, the format FetchRole produces; '0,12,0#0,15,0' links resources 12 and 15. Processing
        /// stops at the first failed delete or insert and returns that error with the role ID
        /// already in Data.
        /// </summary>
        public Result<int> AddRole(HttpContext context)
        {
            Result<int> result = new Result<int>();
            try
            {
                string id = context.Request["ID"];
                string name = context.Request["NAME"];
                string note = context.Request["NOTE"];
                string res = context.Request["RES"];
                string dataScopeType = context.Request["DATASCOPETYPE"];

                if (string.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入角色名称!";
                    return result;
                }

                Org_role role = new Org_role();

                if (!string.IsNullOrEmpty(id))
                {
                    role.ID = Convert.ToInt32(id);

                    role = _Qy_Dbcontext.Org_role.Fetch(new Org_role() { ID = role.ID });
                    if (role == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                    if (role.USERID != SessionBIZ.FetchCurrUser().ID)
                    {
                        result.Success = false;
                        result.ErrorString = "未找到！";
                        return result;
                    }
                }

                role.NAME = name;
                role.NOTE = note;
                // DATASCOPETYPE is read by GetDataScopeWhere: 3 for all data, 2 for department and
                // sub-department data, and other values for own data.
                role.DATASCOPETYPE = Dornelor.ConvertExt.ToInt(dataScopeType);
                role.USERID = SessionBIZ.FetchCurrUser().ID.ToInt();
                role.EDITTIME = DateTime.Now;

                ExecuteResult exeResult = new ExecuteResult();

                if (role.ID > 0)
                {
                    exeResult = _Qy_Dbcontext.Org_role.Update(role);
                }
                else
                {
                    role.ADDTIME = DateTime.Now;
                    role.GUID = System.Guid.NewGuid().ToString();

                    exeResult = _Qy_Dbcontext.Org_role.Insert(role);
                    if (exeResult.Success)
                    {
                        role.ID = exeResult.ID;
                    }
                }

                result.Success = exeResult.Success;
                result.ErrorString = exeResult.ResultString;

                if (exeResult.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(role.ID.ToInt());

                    //角色对应的资源信息处理
                    exeResult = _Qy_Dbcontext.Org_role_resource.ExecuteSQLWithResult("delete from org_role_resource where ROLEID=" + role.ID.ToInt());
                    // Because links are deleted before inserting, an empty or missing RES leaves
                    // the role with no resources.
                    if (!exeResult.Success)
                    {
                        result.Success = exeResult.Success;
                        result.ErrorString = exeResult.ResultString;
                        return result;
                    }
                    if (!string.IsNullOrEmpty(res))
                    {
                        string[] resList = res.Split('#');
                        foreach (var item in resList)
                        {
                            if (!string.IsNullOrEmpty(item))
                            {
                                string[] itemInfo = item.Split(',');
                                Org_role_resource roleRes = new Org_role_resource();

                                roleRes.ROLEID = role.ID.ToInt();
                                // itemInfo[1] must exist and be numeric. An item without a comma
                                // throws IndexOutOfRangeException, and the catch below returns it
                                // as a failure.
                                roleRes.RESOURCEID = Convert.ToInt32(itemInfo[1]);
                                roleRes.USERID = SessionBIZ.FetchCurrUser().USERID;
                                roleRes.ADDTIME = DateTime.Now;

                                exeResult = _Qy_Dbcontext.Org_role_resource.Insert(roleRes);
                                if (!exeResult.Success)
                                {
                                    result.Success = exeResult.Success;
                                    result.ErrorString = exeResult.ResultString;
                                    return result;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        //获取指定角色的信息
        public void ViewRoleHND(HttpContext context)
        {
            Result<Org_role_ex> result = FetchRole(context);
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Returns a role together with the resource tree from FetchResourceNodeList, so the
        /// request's APPID selects which tree is sent. Nodes the role links to are marked Checked.
        /// Res is rebuilt in the format AddRole parses, so the client can send it back unchanged.
        /// </summary>
        public Result<Org_role_ex> FetchRole(HttpContext context)
        {
            Result<Org_role_ex> result = new Result<Org_role_ex>();

            try
            {
                Org_role_ex ret = new Org_role_ex();
                string id = context.Request["ID"];

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int intId = Dornelor.ConvertHelper.stringToInt(id);

                Org_role role = _Qy_Dbcontext.Org_role.Fetch(intId);
                if (role == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                ret.Org_role = role;
                ret.ResourceTree = FetchResourceNodeList(context);
                List<Org_role_resource> roleres = _Qy_Dbcontext.Org_role_resource.FetchList(new Org_role_resource() { ROLEID = intId });
                foreach (var node in ret.ResourceTree)
                {
                    // Nodes are matched on BizID, the resource ID. The synthetic root, with BizID
                    // 0, is checked only if a link to resource 0 exists.
                    if (roleres.FindIndex(p => p.RESOURCEID == node.BizID) > -1)
                    {
                        node.Checked = "true";
                    }
                }
                ret.Res = "";
                foreach (var _roleres in roleres)
                {
                    if (!String.IsNullOrEmpty(ret.Res))
                    {
                        ret.Res += "#";
                    }
                    ret.Res += "0," + _roleres.RESOURCEID + ",0";
                }
                result.Success = true;
                result.Data = new List<Org_role_ex>();
                result.Data.Add(ret);

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        //删除指定角色
        public void DelRoleHND(HttpContext context)
        {
            Result result = DelRole(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Deletes a role after existence and ownership checks. Its org_role_resource rows are not
        /// removed by this call.
        /// </summary>
        public Result DelRole(HttpContext context)
        {
            Result result = new Result();

            try
            {
                string id = context.Request["ID"];

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int intId = Dornelor.ConvertHelper.stringToInt(id);

                Org_role role = _Qy_Dbcontext.Org_role.Fetch(intId);
                if (role == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }
                if (role.USERID != SessionBIZ.FetchCurrUser().ID)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                ExecuteResult exeResult = _Qy_Dbcontext.Org_role.Delete(intId);

                result.Success = exeResult.Success;
                result.ErrorString = exeResult.ResultString;

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }
        #endregion

        #region 首页

        /// <summary>
        /// Writes the home-page object as JSON with minute-precision dates.
        /// </summary>
        public void FetchPortalOBJHND(HttpContext context)
        {
            Result<PORTAL_OBJ> result = FetchPortalOBJ(context);

            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");

            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }


        /// <summary>
        /// Wraps the current user's app list from FetchAppList in a PORTAL_OBJ inside a one-item
        /// Result list.
        /// </summary>
        public Result<PORTAL_OBJ> FetchPortalOBJ(HttpContext context)
        {
            Result<PORTAL_OBJ> result = new Result<PORTAL_OBJ>();
            try
            {
                PortalBIZ pBIZ = new PortalBIZ();

                PORTAL_OBJ portalOBJ = new PORTAL_OBJ();
                portalOBJ.Org_Resource_App_List = FetchAppList();

                result.Data = new List<PORTAL_OBJ>();
                result.Data.Add(portalOBJ);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }
        #endregion

        #region 应用

        public void FetchPortalOBJAppHND(HttpContext context)
        {
            Result<PORTAL_OBJ> result = FetchPortalOBJApp(context);

            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");

            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }


        /// <summary>
        /// For one app's page, returns the user's other apps plus PortalBIZ.FetchLastestApp for the
        /// app. The other apps are found by comparing each app ID's text with the raw APPID
        /// parameter. A missing or non-numeric APPID throws and comes back as a failure.
        /// </summary>
        public Result<PORTAL_OBJ> FetchPortalOBJApp(HttpContext context)
        {
            Result<PORTAL_OBJ> result = new Result<PORTAL_OBJ>();
            try
            {
                string appid = context.Request["APPID"];

                int _appid = -1;
                if (string.IsNullOrEmpty(appid))
                {
                    throw new Exception("appid为空");
                }
                else
                {
                    _appid = Convert.ToInt32(appid);
                }
                PortalBIZ pBIZ = new PortalBIZ();

                PORTAL_OBJ portalOBJ = new PORTAL_OBJ();
                portalOBJ.Org_Resource_App_List = FetchAppList();

                portalOBJ.Org_Resource_App_List = portalOBJ.Org_Resource_App_List.Where(p => !p.ID.ToInt().ToString().Equals(appid)).ToList();

                portalOBJ.Lastest = pBIZ.FetchLastestApp(_appid);

                result.Data = new List<PORTAL_OBJ>();
                result.Data.Add(portalOBJ);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns the current user's top-level apps (type 1, PID -1) in SORT order, leaving out
        /// any with an empty CODE. LoginHND, FetchPortalOBJ, FetchPortalOBJApp and FetchAllResource
        /// all build on this list.
        /// </summary>
        public List<Org_resource> FetchAppList()
        {
            string sqlcmd = @"select * from Org_resource where RESOURCETYPE = 1 and PID=-1 and USERID = " + SessionBIZ.FetchCurrUser().ID.ToInt() + " order by SORT asc";
            List<Org_resource> reslist = _Qy_Dbcontext.Org_resource.FetchList(sqlcmd);
            return reslist.Where(p=>!string.IsNullOrEmpty(p.CODE)).ToList();
        }
        #endregion

        #region 导航菜单

        public void FetchAppNAVListHND(HttpContext context)
        {
            Result<NAV> result = FetchAppNAVList(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Turns the resource list approved by ResourceIsPermit into navigation entries. Levels 1
        /// to 3 keep RESOURCETYPE as TYPE, while level-4 buttons get the negated ACTIONTYPE, so
        /// buttons have negative TYPE values. For entries with a known report, URL points at an app
        /// page chosen by the report type for menus or by the button type for buttons. Reserve and
        /// Reserve2 pass on the app ID and level-3 menu ID chosen by ResourceIsPermit.
        /// </summary>
        public Result<NAV> FetchAppNAVList(HttpContext context)
        {
            Result<NAV> result = new Result<NAV>();
            try
            {
                List<NAV> nav_appList = new List<NAV>();

                List<Org_resource> reslist = new List<Org_resource>();

                Result<Org_resource> sure = ResourceIsPermit(context);//资源权限检验

                //1.权限检验
                if (!sure.Success)
                {
                    result.Success = false;
                    result.ErrorString = sure.ErrorString;
                    return result;
                }

                //2.获取资源列表
                reslist = sure.Data;

                // All reports are loaded once and matched in memory for each entry, instead of one
                // query per entry.
                List<Rpt_report> rptlist = _Qy_Dbcontext.Rpt_report.FetchList();

                foreach (var res in reslist)
                {
                    NAV temp = new NAV();

                    temp.ID = res.ID.ToInt();
                    temp.PID = res.PID.ToInt();

                    temp.NAME = res.NAME;
                    temp.ICON = res.ICON;
                    if (res.RESOURCETYPE < 4)
                    {
                        temp.TYPE = res.RESOURCETYPE.ToInt();
                        if (temp.TYPE == 2)
                        {
                            // Type-2 and type-3 entries without an icon get the default icon names
                            // nav_zt and nav_cd0.
                            temp.ICON = string.IsNullOrEmpty(temp.ICON) ? "nav_zt" : "";
                        }
                        else if (temp.TYPE == 3)
                        {
                            temp.ICON = string.IsNullOrEmpty(temp.ICON) ? "nav_cd0" : "";
                        }
                    }
                    else
                    {
                        // A button with ACTIONTYPE 2, named as edit by FetchAllResource, gets TYPE
                        // -2, which the switch below sends to addforapp.html.
                        temp.TYPE = (-1) * res.ACTIONTYPE.ToInt();
                        temp.TEMPLATENAME = res.TEMPLATENAME;
                        temp.FUNNAME = res.FUNNAME;
                    }

                    if (res.REPORTID > 0)
                    {
                        Rpt_report sptreport = rptlist.FirstOrDefault(p => p.ID == res.REPORTID);
                        if (sptreport != null)
                        {
                            temp.URL = "/";
                            // For menu entries the report TYPE picks the page: 1 for entry, 2 for
                            // list, 4 for the report page, each with rptid and three_navid. TYPE 3
                            // adds nothing, leaving URL as '/'.
                            if (temp.TYPE > 0)
                            {
                                if (sptreport.TYPE == 1)//新建（录入）
                                {
                                    temp.URL += "addforapp.html?rptid=" + sptreport.ID + "&three_navid=" + temp.ID + "";
                                }
                                else if (sptreport.TYPE == 2)//列表
                                {
                                    temp.URL += "listforapp.html?rptid=" + sptreport.ID + "&three_navid=" + temp.ID + "";
                                }
                                else if (sptreport.TYPE == 3)//详情（已废弃）
                                {
                                }
                                else if (sptreport.TYPE == 4)//状态（固定报表，各状态固定，如流程表）
                                {
                                    temp.URL += "reportforapp.html?rptid=" + sptreport.ID + "&three_navid=" + temp.ID + "";
                                }
                            }
                            else
                            {
                                // Button pages carry only rptid. -3, -6, -8 and any unlisted value
                                // leave URL as '/'.
                                switch (temp.TYPE)
                                {
                                    case -2:
                                    case -1://添加
                                        temp.URL += "addforapp.html?rptid=" + sptreport.ID + "";
                                        break;
                                    case -3: break;//原view界面
                                    case -4://详情
                                        temp.URL += "viewforapp.html?rptid=" + sptreport.ID + "";
                                        break;
                                    case -5://修改
                                        temp.URL += "auditforapp.html?rptid=" + sptreport.ID + "";
                                        break;
                                    case -6://删除
                                        break;
                                    case -7://导入
                                        temp.URL += "importforapp.html?rptid=" + sptreport.ID + "";
                                        break;
                                    case -8://导出
                                        break;
                                    case -10://审核
                                        temp.URL += "auditforapp.html?rptid=" + sptreport.ID + "";
                                        break;
                                }
                            }
                        }
                    }
                    nav_appList.Add(temp);
                }

                result.Data = nav_appList;
                result.Reserve = sure.Reserve;
                result.Reserve2 = sure.Reserve2;
                result.Success = true;
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }
        #endregion

        #region 资源权限

        /// <summary>
        /// Checks that the request may use the given app or report and returns the permitted
        /// resources of that app. With appid, it lists that app directly. Without it, rptid is
        /// required: a level-3 menu is found from frptid, three_navid or the first resource whose
        /// REPORTID matches, then walked up through level 2 to the app, whose positive ID becomes
        /// appid. The app's level-2, 3 and 4 resources form Data; rptid, if given, must be among
        /// them, and the referrer page can demand a matching button.
        /// </summary>
        public Result<Org_resource> ResourceIsPermit(HttpContext context)
        {
            string rptid = context.Request["rptid"];
            string appid = context.Request["appid"];
            string three_navid = context.Request["three_navid"];
            string frptid = context.Request["frptid"];
            Result<Org_resource> result = new Result<Org_resource>();
            try
            {
                // The whole tree comes from FetchAllResource, so the IDs compared here are the
                // ones it assigns, with apps carrying their negated database IDs.
                List<Org_resource> orgres = FetchAllResource();

                if (string.IsNullOrEmpty(appid))
                {
                    if (string.IsNullOrEmpty(rptid))
                    {
                        result.Success = false;
                        result.ErrorString = "rptid为空";
                        return result;
                    }
                    // With frptid, three_navid is replaced by the first level-3 menu whose report
                    // is rptid, if one exists; otherwise the passed three_navid is kept.
                    if (!string.IsNullOrEmpty(frptid))
                    {
                        Org_resource three_org_navres = orgres.FirstOrDefault(p => p.REPORTID.ToInt().ToString() == rptid && p.RESOURCETYPE == 3);
                        if (three_org_navres != null)
                        {
                            three_navid = three_org_navres.ID.ToInt().ToString();
                        }
                    }
                    else
                    {
                        // Without frptid and three_navid, the first resource of any level whose
                        // REPORTID equals rptid is used. If that is a button rather than a menu,
                        // the type-3 check below rejects it.
                        if (string.IsNullOrEmpty(three_navid))
                        {
                            int _rptid = rptid.ToInt();
                            Org_resource three_org_res = orgres.FirstOrDefault(p => p.REPORTID.ToInt() == _rptid);
                            if (three_org_res == null)
                            {
                                result.Success = false;
                                result.ErrorString = "rptid没有对应的资源";
                                return result;
                            }
                            three_navid = three_org_res.ID.ToInt().ToString();
                        }
                    }

                    // Convert.ToInt32 throws on an empty or non-numeric three_navid, which the
                    // catch returns as a failure carrying the exception text. Reserve3, set
                    // further down, is filled only on this path.
                    Org_resource three_org_res1 = orgres.FirstOrDefault(p => p.ID.ToInt() == Convert.ToInt32(three_navid));
                    if (three_org_res1 == null || three_org_res1.RESOURCETYPE != 3)
                    {
                        result.Success = false;
                        result.ErrorString = "threenavid无效";
                        return result;
                    }

                    result.Reserve3 = three_org_res1.REPORTID.ToInt().ToString();

                    Org_resource two_org_res = orgres.FirstOrDefault(p => p.ID.ToInt() == three_org_res1.PID.ToInt());
                    if (two_org_res == null || two_org_res.RESOURCETYPE != 2)
                    {
                        result.Success = false;
                        result.ErrorString = "threenavid无效";
                        return result;
                    }

                    Org_resource app_org_res = orgres.FirstOrDefault(p => p.ID.ToInt() == two_org_res.PID.ToInt());
                    if (app_org_res == null || app_org_res.RESOURCETYPE != 1)
                    {
                        result.Success = false;
                        result.ErrorString = "threenavid无效";
                        return result;
                    }
                    // App nodes carry the negated database ID, so Math.Abs recovers it; node -7
                    // gives appid '7'.
                    appid = System.Math.Abs(app_org_res.ID.ToInt()).ToString();


                }

                List<Org_resource> res = new List<Org_resource>();
                
                // Level-2 nodes point at their app by negated ID, so the absolute PID is compared
                // with appid as text to select that app's level-2 nodes.
                List<Org_resource> tworesources = orgres.Where(p => System.Math.Abs(p.PID.ToInt()).ToString() == appid && p.RESOURCETYPE == 2).ToList();
                foreach (var tworesource in tworesources)
                {
                    res.Add(tworesource);
                    // Only three levels below the app are gathered: each level-2 node, then its
                    // children, then their children, in that order in the list.
                    List<Org_resource> threeresources = orgres.Where(p => p.PID == tworesource.ID).ToList();
                    foreach (var threeresource in threeresources)
                    {
                        res.Add(threeresource);

                        List<Org_resource> fourresources = orgres.Where(p => p.PID == threeresource.ID).ToList();
                        foreach (var fourresource in fourresources)
                        {
                            res.Add(fourresource);
                        }
                    }
                }

                Org_resource sptreport = new Org_resource();
                // When rptid is given, the report must be reachable in this app's tree, either as
                // a menu's report or as a button's entry report.
                if (!string.IsNullOrEmpty(rptid))
                {
                    sptreport = res.FirstOrDefault(p => p.REPORTID.ToInt().ToString() == rptid);
                    if (sptreport == null)
                    {
                        result.Success = false;
                        result.ErrorString = "rptid  无权";
                        return result;
                    }
                }

                // The last path segment of the referrer, with the query string removed, picks an
                // extra check. Other pages, or a request without a referrer, skip it.
                if (context.Request.UrlReferrer != null)
                {
                    var urltocs = context.Request.UrlReferrer.AbsoluteUri;

                    string urlpath = urltocs.Split('?')[0];
                    string[] lasttemp = urlpath.Split('/');

                    if (lasttemp.Length != 0)
                    {
                        var pagename = lasttemp[lasttemp.Length - 1];
                        switch (pagename)
                        {
                            case "add.aspx":
                                {
                                    int btntype = -1;
                                    // On add.aspx, a referrer with an id parameter counts as
                                    // editing and needs a resource with ACTIONTYPE 2 for rptid.
                                    // Without id, btntype stays -1 and no button is required.
                                    if (!string.IsNullOrEmpty(Dornelor.HttpHelper.GetParamValue(urltocs, "id")))
                                    {
                                        btntype = 2;
                                    }
                                    if (btntype > -1)
                                    {
                                        sptreport = res.FirstOrDefault(p => p.REPORTID.ToInt().ToString() == rptid && p.ACTIONTYPE == btntype);
                                        if (sptreport == null)
                                        {
                                            result.Success = false;
                                            result.ErrorString = "  无权";
                                            return result;
                                        }
                                    }
                                }
                                break;
                            case "audit.aspx":
                                {
                                    // audit.aspx requires a resource with ACTIONTYPE 5 for rptid
                                    // in the gathered list.
                                    int btntype = 5;
                                    {
                                        sptreport = res.FirstOrDefault(p => p.REPORTID.ToInt().ToString() == rptid && p.ACTIONTYPE == btntype);
                                        if (sptreport == null)
                                        {
                                            result.Success = false;
                                            result.ErrorString = "  无权";
                                            return result;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }

                result.Data = res;
                result.Reserve = appid;
                result.Reserve2 = three_navid;
                result.Success = true;
                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }

        //获取所有资源信息
        public List<Org_resource> FetchAllResource()
        {
            // Builds the permission tree in memory from the user's apps rather than from stored
            // resources. Each app becomes a type-1 node with its negated ID, plus a type-2 node
            // under it. Each list (TYPE 2) or state (TYPE 4) report on the app's tables becomes a
            // type-3 node. List reports also get four type-4 buttons (new, edit, delete, view;
            // ACTIONTYPE 1 to 4) whose REPORTID is the table's entry report (TYPE 1), if any.
            // Levels 2 to 4 take IDs from one counter that starts at 0 and is shared across apps.
            List<Org_resource> res = new List<Org_resource>();
            List<Org_resource> applist = FetchAppList();//获取当前用户关联的应用

            int resourceid = 0;
            foreach (var app in applist)
            {
                Org_resource app_org_resource = new Org_resource();

                app_org_resource.ID = app.ID * (-1);
                app_org_resource.NAME = app.NAME;
                app_org_resource.RESOURCETYPE = 1;
                res.Add(app_org_resource);

                Org_resource two_org_res = new Org_resource();
                two_org_res.ID = resourceid++;
                two_org_res.NAME = app.NAME;
                two_org_res.PID = app.ID.ToInt() * (-1);//借用应用前面的负号来标识二级目录
                two_org_res.RESOURCETYPE = 2;
                res.Add(two_org_res);

                List<Rpt_report> rptnavlist = _Qy_Dbcontext.Rpt_report.FetchList("select * from Rpt_report where (TYPE = 2 or TYPE=4) and TABLEID in (select ID from Tbl_table where PID=" + app.ID + ")");

                foreach (var rptnav in rptnavlist)
                {
                    //三级菜单栏
                    Org_resource three_org_res = new Org_resource();
                    three_org_res.ID = resourceid++;
                    // Worked numbering: app 7 with list reports 30 and 31 gives nodes -7; 0 with
                    // PID -7; 1 for report 30 with PID 0, and buttons 2 to 5; then 6 for report
                    // 31, and buttons 7 to 10.
                    three_org_res.NAME = rptnav.NAME;
                    three_org_res.PID = two_org_res.ID.ToInt();
                    three_org_res.RESOURCETYPE = 3;
                    three_org_res.REPORTID = rptnav.ID.ToInt();
                    res.Add(three_org_res);

                    if (rptnav.TYPE == 2)
                    {
                        //四级菜单按钮
                        for (int i = 1; i <= 4; i++)
                        {
                            Org_resource four_org_res = new Org_resource();
                            four_org_res.ID = resourceid++;
                            switch (i)
                            {
                                case 1:
                                    four_org_res.NAME = "新建";
                                    four_org_res.ACTIONTYPE = 1;
                                    break;
                                case 2:
                                    four_org_res.NAME = "编辑";
                                    four_org_res.ACTIONTYPE = 2;
                                    break;
                                case 3:
                                    four_org_res.NAME = "删除";
                                    four_org_res.ACTIONTYPE = 3;
                                    break;
                                case 4:
                                    four_org_res.NAME = "查看";
                                    four_org_res.ACTIONTYPE = 4;
                                    break;
                            }
                            four_org_res.PID = three_org_res.ID.ToInt();
                            four_org_res.RESOURCETYPE = 4;

                            // The entry-report lookup runs once per button, so each list report
                            // causes four identical queries.
                            Rpt_report tmpreport = _Qy_Dbcontext.Rpt_report.Fetch("select * from Rpt_report where TYPE = 1 and TABLEID = " + rptnav.TABLEID);//一个录入报表
                            if (tmpreport != null)
                            {
                                four_org_res.REPORTID = tmpreport.ID.ToInt();
                            }

                            res.Add(four_org_res);
                        }
                    }
                }

            }

            return res;
        }

        #endregion

        #region 自然人

        /// <summary>
        /// Pages person records, filtered by NAME wrapped in %, and ordered by NAME when ORDERBY is
        /// '1' or newest ID first otherwise.
        /// </summary>
        public void FetchPersonList(HttpContext context)
        {
            Result<Person> result = new Result<Person>();
            try
            {
                string orderby = context.Request["ORDERBY"];
                string ordertype = context.Request["ORDERTYPE"];
                string pageindex = context.Request["PAGEINDEX"];

                string name = context.Request["NAME"];

                PagedQuery pageinfo = new PagedQuery();

                pageinfo.IdField = "ID";
                pageinfo.PageIndex = String.IsNullOrEmpty(pageindex) ? 1 : Convert.ToInt32(pageindex);

                if (!String.IsNullOrEmpty(orderby))
                {
                    switch (orderby)
                    {
                        case "1":
                            pageinfo.SortClause = "NAME ";
                            break;
                    }

                    pageinfo.SortClause += ordertype == "0" ? "desc" : "asc";
                }
                else
                {
                    pageinfo.SortClause = "ID desc";
                }

                Person person = new Person();
                if (!String.IsNullOrEmpty(name))
                {
                    person.name = "%" + name + "%";
                }

                pageinfo.PageSize = _PageSize;

                result.Data = _Qy_Dbcontext.Person.FetchPageList(person, pageinfo);

                result.Success = true;
                result.Total = _Qy_Dbcontext.Person.FetchCount(pageinfo);
                result.PageSize = _PageSize;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm:ss");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        //新增或编辑人员
        public void AddPersonHND(HttpContext context)
        {
            Result<int> result = AddPerson(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Creates or updates a person record from lower-case request keys. name is required. edu
        /// and edu2 are parsed as integers only when sent, and bak1, bak2, bak3 and affixguid are
        /// stored as given, with bak3 URL-decoded first. New records get ADDTIME and a GUID, and
        /// the new ID is returned in Data.
        /// </summary>
        public Result<int> AddPerson(HttpContext context)
        {
            Result<int> result = new Result<int>();
            try
            {
                string id = context.Request["id"];
                string name = context.Request["name"];
                string edu = context.Request["edu"];
                string edu2 = context.Request["edu2"];
                string bak1 = context.Request["bak1"];
                string bak2 = context.Request["bak2"];
                string bak3 = context.Request["bak3"];
                string affixguid = context.Request["affixguid"];

                Person person = new Person();

                // bak3 is decoded once more after the request's own decoding. A value sent as
                // '%2520' arrives as '%20' and becomes a space here.
                bak3 = System.Web.HttpUtility.UrlDecode(bak3);

                if (string.IsNullOrEmpty(name))
                {
                    result.Success = false;
                    result.ErrorString = "请输入人员姓名!";
                    return result;
                }

                if (!string.IsNullOrEmpty(id))
                {
                    person.ID = Convert.ToInt32(id);

                    person = _Qy_Dbcontext.Person.Fetch(person.ID);
                    if (person == null)
                    {
                        result.Success = false;
                        result.ErrorString = "无此ID!";
                        return result;
                    }
                }

                person.name = name;
                if (!string.IsNullOrEmpty(edu))
                {
                    person.edu = Convert.ToInt32(edu);
                }
                if (!string.IsNullOrEmpty(edu2))
                {
                    person.edu2 = Convert.ToInt32(edu2);
                }
                person.bak1 = bak1;
                person.bak2 = bak2;
                person.bak3 = bak3;
                person.affixguid = affixguid;

                person.EDITTIME = DateTime.Now;

                ExecuteResult exeResult = new ExecuteResult();
                if (person.ID > 0)
                {
                    exeResult = _Qy_Dbcontext.Person.Update(person);
                }
                else
                {
                    person.ADDTIME = DateTime.Now;
                    person.GUID = System.Guid.NewGuid().ToString();

                    exeResult = _Qy_Dbcontext.Person.Insert(person);
                    if (exeResult.Success)
                    {
                        person.ID = exeResult.ID;
                    }
                }

                result.Success = exeResult.Success;
                result.ErrorString = exeResult.ResultString;
                if (exeResult.Success)
                {
                    result.Data = new List<int>();
                    result.Data.Add(person.ID.ToInt());
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
            }

            return result;
        }

        //获取指定人员的信息
        public void ViewPersonHND(HttpContext context)
        {
            Result<Person_ex> result = FetchPerson(context);
            string outstr = JsonHelper.SerializeObject(result, "yyyy-MM-dd HH:mm");
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Returns a person as Person_ex with display fields added. Education names come from the
        /// edu_code dictionary. bak1 is read as one department ID, whose name goes to departnames,
        /// and bak2 as a comma list of department IDs, whose names are joined in departnames2.
        /// filelist is built from the attachments that share affixguid.
        /// </summary>
        public Result<Person_ex> FetchPerson(HttpContext context)
        {
            Result<Person_ex> result = new Result<Person_ex>();

            try
            {
                Person_ex person_ex = new Person_ex();

                string id = context.Request["ID"];

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int intId = Dornelor.ConvertHelper.stringToInt(id);

                Person person = _Qy_Dbcontext.Person.Fetch(intId);
                if (person == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                person_ex = ReflectHelper.Convert<Person, Person_ex>(person);

                Sz_dic temp = _SettingBIZ.FetchDic("edu_code", person_ex.edu.ToString());
                person_ex.edu_text = temp == null ? "" : temp.NAME;

                Sz_dic temp2 = _SettingBIZ.FetchDic("edu_code", person_ex.edu2.ToString());
                person_ex.edu_text2 = temp2 == null ? "" : temp2.NAME;

                if (!string.IsNullOrEmpty(person_ex.bak1))
                {
                    // bak1 and each bak2 item must be numeric. Otherwise Convert.ToInt32 throws,
                    // and the whole call fails through the catch.
                    Org_depart departInfo = _Qy_Dbcontext.Org_depart.Fetch(Convert.ToInt32(person_ex.bak1));
                    if (departInfo != null)
                    {
                        person_ex.departnames = departInfo.NAME;
                    }
                }
                if (!string.IsNullOrEmpty(person_ex.bak2))
                {
                    string[] tempRoleList = person_ex.bak2.Split(',');
                    foreach (string item in tempRoleList)
                    {
                        Org_depart tempItem = _Qy_Dbcontext.Org_depart.Fetch(Convert.ToInt32(item));
                        if (tempItem != null)
                        {
                            if (!string.IsNullOrEmpty(person_ex.departnames2))
                            {
                                person_ex.departnames2 += ",";
                            }
                            person_ex.departnames2 += tempItem.NAME;
                        }
                    }
                }

                person_ex.filelist = new List<FileURL>();
                if (!string.IsNullOrEmpty(person.affixguid))
                {
                    List<Ot_Affix> temp3 = _Qy_Dbcontext.Ot_Affix.FetchList(new Ot_Affix() { AFFIXGUID = person.affixguid });
                    foreach (var item in temp3)
                    {
                        FileURL fu = new FileURL();
                        fu.id = item.ID.ToInt();
                        fu.currname = item.CURNAME;
                        fu.origname = item.ORINAME;
                        // url is a backslash path under the Affix file folder built from CURNAME.
                        // ext is taken from the mapped physical path, so a stored name ending in
                        // .pdf gives '.pdf'.
                        fu.url = @"\Affix\file\" + fu.currname;
                        fu.ext = System.IO.Path.GetExtension(context.Server.MapPath(@"~\" + fu.url));
                        fu.affixguid = item.AFFIXGUID;
                        person_ex.filelist.Add(fu);
                    }
                }

                result.Success = true;
                result.Data = new List<Person_ex>();
                result.Data.Add(person_ex);

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        //删除指定人员
        public void DelPersonHND(HttpContext context)
        {
            Result result = DelPerson(context);
            string outstr = JsonHelper.SerializeObject(result);
            Dornelor.HttpHelper.ResponseJsonWrite(outstr);
        }

        /// <summary>
        /// Deletes a person by ID after confirming it exists, and returns the delete result's
        /// success and message.
        /// </summary>
        public Result DelPerson(HttpContext context)
        {
            Result result = new Result();

            try
            {
                string id = context.Request["ID"];

                if (String.IsNullOrEmpty(id))
                {
                    result.Success = false;
                    result.ErrorString = "缺少参数！";
                    return result;
                }

                int intId = Dornelor.ConvertHelper.stringToInt(id);

                Person person = _Qy_Dbcontext.Person.Fetch(intId);
                if (person == null)
                {
                    result.Success = false;
                    result.ErrorString = "未找到！";
                    return result;
                }

                ExecuteResult exeResult = _Qy_Dbcontext.Person.Delete(intId);

                result.Success = exeResult.Success;
                result.ErrorString = exeResult.ResultString;

                return result;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorString = ex.ToString();
                return result;
            }
        }

        #endregion

        /// <summary>
        /// 获取当前角色下的用户树查询数据范围
        /// </summary>
        /// <returns></returns>
        public string GetDataScopeWhere()
        {
            // Returns a SQL condition that limits rows to what the current user's roles allow.
            // With no roles, or only scope-1 roles, it keeps rows whose adduserid is the user's
            // ID; scope 2 uses GetDeptScopeWhere; scope 3 returns '1=1'. Roles of scope 1 and 2
            // together give the department condition. The fragment uses alias t for the user cases
            // and u for the department case, so the caller's query must define the alias that
            // applies.
            string roleids = SessionBIZ.FetchCurrUser().ROLEIDS;
            if (string.IsNullOrEmpty(roleids))
            {
                return "t.adduserid=" + SessionBIZ.FetchCurrUser().ID.ToInt(); 
            }

            string[] roleidss = roleids.Split(',');

            // Role IDs that do not resolve to a stored role are skipped and do not affect the
            // scope.
            List<Org_role> roles = new List<Org_role>();
            foreach (string item in roleidss)
            {
                Org_role temp = _Qy_Dbcontext.Org_role.Fetch(Dornelor.ConvertExt.ToInt(item));
                if (temp != null)
                {
                    roles.Add(temp);
                }
            }
            //数据范围的优先级：全部数据 > 本部门及子部门数据 > 本人数据
            int scopetype = 1;
            // A role with DATASCOPETYPE 0, or any value other than 1 to 3, leaves scopetype at 1
            // and falls through to the own-data branch.
            if (roles.Count(p => p.DATASCOPETYPE == 3) > 0)
            {
                scopetype = 3;
            }else if (roles.Count(p => p.DATASCOPETYPE == 2) > 0)
            {
                scopetype = 2;
            }
            else if (roles.Count(p => p.DATASCOPETYPE == 1) > 0)
            {
                scopetype = 1;
            }
            switch (scopetype)
            {
                case 3: return "1=1";//all ： return "1=1"
                case 2: return GetDeptScopeWhere();//current and children ： return "adduserid in  (本部门及子部门ID)"
                default: return "t.adduserid=" + SessionBIZ.FetchCurrUser().ID.ToInt();//current ： return "t.adduserid = 当前用户ID"
            }
        }

        /// <summary>
        /// 获取当前用户可以查看的部门范围
        /// </summary>
        /// <returns></returns>
        public string GetDeptScopeWhere()
        {
            // Asks the database function FETCH_CHILD_DEPIDS for a comma list of department IDs for
            // the user's department. It then builds 'u.departid in (...)' groups of at most 100
            // IDs, joins them with 'or' and wraps the result in parentheses.
            string deptsqlwhere = string.Empty;

            object osql = _Qy_Dbcontext.FetchBaseDbLogic().FetchDataObject("select FETCH_CHILD_DEPIDS(" + SessionBIZ.FetchCurrUser().DEPARTID.ToInt() + ")");
            if (osql == null || string.IsNullOrEmpty(osql.ToString()))
            {
                // An empty or null answer becomes '-1', which gives the single group 'u.departid
                // in (-1)'.
                osql = "-1";
            }

            //oracle in 不能超过1000个值，所以转换为In (1,2,3,..100) or In(101....200)
            string[] temp = osql.ToString().Split(',');
            // The group count rounds up. 250 IDs give 250 / 100 = 2, plus 1 for the remainder of
            // 50, so three groups of 100, 100 and 50.
            int n = temp.Length / 100;
            if (temp.Length % 100 > 0)
            {
                n += 1;
            }
            for (int i = 0; i < n; i++)
            {
                string tempSql = "u.departid in (";
                string[] tempDeptids = temp.Skip(i * 100).Take(100).ToArray();
                tempSql += string.Join(",", tempDeptids);
                tempSql += ")";

                if (!string.IsNullOrEmpty(deptsqlwhere))
                {
                    deptsqlwhere += " or ";
                }
                deptsqlwhere += tempSql;
            }

            // osql is never empty here, so Split yields at least one element and n is at least 1.
            // The result is always parenthesised, for example '(u.departid in (4,9))'.
            if (n > 0)
            {
                deptsqlwhere = "(" + deptsqlwhere + ")";
            }

            return deptsqlwhere;
        }
        
    }
}
