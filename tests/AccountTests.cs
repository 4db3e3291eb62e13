/*
 * End-to-end tests of the account operations on a running TestServer: sign-in, logout,
 * registration, feedback, forgotten password with a mailed check code, password change, and
 * editing the signed-in user. Call sends an operation with alternating name and value arguments
 * and returns the JSON answer. Db runs SQL directly against the database. Most tests create their
 * own randomly named user through Register. Outgoing mail is captured by a receiving process that
 * xUnit starts once for the class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Sign-in and account jobs (issue 6): login, logout, register, feedback, forgotpwd, changepwd, view_curruser,
    /// update_curruser, update_curruserpwd. The forgotpwd mail goes to the SMTP stand-in on 127.0.0.1:2525 (web.config).
    /// </summary>
    [Collection("server")]
    public class AccountTests : IClassFixture<AccountTests.SmtpStandIn>
    {
        /// <summary>
        /// xUnit creates this once for the class and disposes it after the last test. It runs
        /// SmtpStandIn.exe under mono on port 2525, and MailTo reads the captured mail from Folder.
        /// </summary>
        public class SmtpStandIn : IDisposable
        {
            public readonly string Folder = Path.Combine(Path.GetTempPath(), TestServer.AppCode + "-mail");
            readonly Process process;

            public SmtpStandIn()
            {
                process = Process.Start(new ProcessStartInfo("mono", "SmtpStandIn.exe 2525 " + Folder)
                { WorkingDirectory = TestServer.RunDir, UseShellExecute = false, RedirectStandardOutput = true });
                // Waiting for this first line keeps tests from sending mail before the receiver is
                // ready.
                process.StandardOutput.ReadLine(); // "SMTP stand-in on ...": listening
            }

            public void Dispose()
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        readonly TestServer server;
        readonly SmtpStandIn smtp;

        public AccountTests(TestServer server, SmtpStandIn smtp)
        {
            this.server = server;
            this.smtp = smtp;
        }

        /// <summary>Registers a new user (name a + 8 hex, e-mail name@x.cn, password abc123) and leaves it signed in.</summary>
        string Register()
        {
            // "a" plus 8 hex digits is a valid login name made only of letters and digits, and a
            // clash with an existing user is unlikely.
            string name = "a" + Guid.NewGuid().ToString("N").Substring(0, 8);
            server.Send("logout");
            Assert.True((bool)server.Call("register", "YHM", name, "NC", "N" + name, "PWD", "abc123", "PWD2", "abc123", "EMAIL", name + "@x.cn")["Success"]);
            return name;
        }

        string Db(string sql)
        {
            // Convert.ToString turns both null and DBNull into "", so a NULL column and an empty
            // one look the same in assertions.
            return Convert.ToString(server.Db(sql));
        }

        /// <summary>The decoded body of the mail the stand-in received for the user's address.</summary>
        string MailTo(string name)
        {
            // Single fails the test unless exactly one captured mail is addressed to this user.
            string mail = Directory.GetFiles(smtp.Folder, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("X-Rcpt-To: <" + name + "@x.cn>"));
            // Everything after the first blank line is treated as base64: line breaks are removed,
            // then the bytes are decoded as UTF-8.
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\r\n\r\n") + 4).Replace("\r\n", "")));
        }

        JToken Me()
        {
            // view_curruser answers with the current user as the first Data row.
            return server.Call("view_curruser")["Data"][0];
        }

        [Fact]
        public void Login_by_login_name_or_email()
        {
            string name = Register();
            Assert.True((bool)server.Login(name, "abc123")["Success"]);
            Assert.Equal(name, (string)Me()["LOGINNAME"]);
            // The same password signs in by login name and by e-mail, and both land on the same
            // user.
            Assert.True((bool)server.Login(name + "@x.cn", "abc123")["Success"]);
            Assert.Equal(name, (string)Me()["LOGINNAME"]);
        }

        [Fact]
        public void A_second_sign_in_or_a_registration_without_logout_is_the_one_that_counts()
        {
            server.Login();
            string name = "a" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Registering while admin is signed in switches the session to the new user without a
            // logout.
            server.Call("register", "YHM", name, "NC", name, "PWD", "abc123", "PWD2", "abc123", "EMAIL", name + "@x.cn");
            Assert.Equal(name, (string)Me()["LOGINNAME"]);
            server.Call("login", "YHM", "admin", "PWD", "123456");
            // Signing in twice in a row as admin leaves admin signed in, and the admin page still
            // opens.
            server.Call("login", "YHM", "admin", "PWD", "123456");
            Assert.Equal("admin", (string)Me()["LOGINNAME"]);
            Assert.Equal(HttpStatusCode.OK, server.Http.GetAsync(server.Url + "biz/manage.html").Result.StatusCode);
            server.Call("login", "YHM", name, "PWD", "abc123");
            Assert.Equal(name, (string)Me()["LOGINNAME"]);
        }

        [Fact]
        public void Logout_redirects_to_the_login_page_and_ends_the_login()
        {
            server.Login();
            var answer = server.Http.GetAsync(server.Url + "handler.ashx?optype=logout").Result;
            // Logout answers 302 to /login.html. After that, view_curruser is also redirected
            // instead of answered, which shows the sign-in has ended.
            Assert.Equal(HttpStatusCode.Found, answer.StatusCode);
            Assert.Equal("/login.html", answer.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.Found, server.Http.GetAsync(server.Url + "handler.ashx?optype=view_curruser").Result.StatusCode);
        }

        [Fact]
        public void Register_creates_an_active_admin_user_and_signs_it_in()
        {
            // Runs twice so the checks hold for a second new user as well as the first.
            for (int i = 0; i < 2; i++)
            {
                string name = Register();
                JToken me = Me();
                Assert.Equal(name, (string)me["LOGINNAME"]);
                Assert.Equal("N" + name, (string)me["CNNAME"]);
                // || is SQLite string concatenation, so "1|1" means ISADMIN = 1 and STATUS = 1.
                Assert.Equal("1|1", Db("select ISADMIN || '|' || STATUS from Org_user where LOGINNAME='" + name + "'"));
                // A new user's USERID equals its own ID.
                Assert.Equal(Db("select ID from Org_user where LOGINNAME='" + name + "'"), Db("select USERID from Org_user where LOGINNAME='" + name + "'"));
            }
        }

        [Fact]
        public void Feedback_stores_a_suggestion()
        {
            string content = "idea " + Guid.NewGuid();
            Assert.True((bool)server.Call("feedback", "XM", "Tom", "EMAIL", "tom@x.cn", "CONTENT", content)["Success"]);
            // XM is stored as USERNAME in Suggestion, and the random content finds this test's
            // row.
            Assert.Equal("Tom|tom@x.cn", Db("select USERNAME || '|' || EMAIL from Suggestion where CONTENT='" + content + "'"));
        }

        [Fact]
        public void Forgotpwd_stores_a_check_code_and_mails_the_user()
        {
            string name = Register();
            Assert.True((bool)server.Call("forgotpwd", "YHM", name, "EMAIL", name + "@x.cn")["Success"]);
            string code = Db("select EMAILTESTCODE from Org_user where LOGINNAME='" + name + "'");
            // The stored code has the 36-character upper-case GUID form, and the mail body
            // contains it.
            Assert.Matches("^[0-9A-F-]{36}$", code);
            Assert.Contains(code, MailTo(name));
        }

        [Fact]
        public void Changepwd_sets_the_password_with_the_check_code()
        {
            string name = Register();
            server.Call("forgotpwd", "YHM", name, "EMAIL", name + "@x.cn");
            // The code is taken from the mail, as the user receives it, not from the database.
            string code = System.Text.RegularExpressions.Regex.Match(MailTo(name), "[0-9A-F-]{36}").Value; // the code as the mail gives it
            Assert.True((bool)server.Call("changepwd", "YHM", name, "PWD", "new_12", "PWD2", "new_12", "CHECKCODE", code)["Success"]);
            // A successful change clears the stored code to empty or NULL, which look the same
            // through Db.
            Assert.Equal("", Db("select EMAILTESTCODE from Org_user where LOGINNAME='" + name + "'"));
            Assert.True((bool)server.Login(name, "new_12")["Success"]);
        }

        [Fact]
        public void View_curruser_shows_the_signed_in_user()
        {
            server.Login();
            Assert.Equal("admin", (string)Me()["LOGINNAME"]);
            string name = Register();
            Assert.Equal(name, (string)Me()["LOGINNAME"]);
        }

        [Fact]
        public void Update_curruser_saves_name_email_and_phone()
        {
            string name = Register();
            Assert.True((bool)server.Call("update_curruser", "ZWM", "Zed", "EMAIL", "z" + name + "@y.cn", "MOBILE", "555")["Success"]);
            // ZWM is saved as CNNAME and MOBILE as PHONE.
            Assert.Equal("Zed|z" + name + "@y.cn|555", Db("select CNNAME || '|' || EMAIL || '|' || PHONE from Org_user where LOGINNAME='" + name + "'"));
            Assert.Equal("Zed", (string)Me()["CNNAME"]);
        }

        [Fact]
        public void Update_curruserpwd_changes_the_password()
        {
            string name = Register();
            Assert.True((bool)server.Call("update_curruserpwd", "OLDPWD", "abc123", "NEWPWD1", "xyz789", "NEWPWD2", "xyz789")["Success"]);
            Assert.False((bool)server.Login(name, "abc123")["Success"]);
            Assert.True((bool)server.Login(name, "xyz789")["Success"]);
        }

        /// <summary>
        /// Asserts a refusal: Success is false and ErrorString is exactly this message.
        /// </summary>
        static void Refused(JObject answer, string message)
        {
            Assert.False((bool)answer["Success"]);
            Assert.Equal(message, (string)answer["ErrorString"]);
        }

        [Fact]
        public void Register_and_feedback_refuse_bad_input()
        {
            string name = Register();
            server.Send("logout");
            string[] good = { "YHM", "b" + name, "NC", "B", "PWD", "abc123", "PWD2", "abc123", "EMAIL", "b" + name + "@x.cn" };
            // with(i, v) resends the good registration with item i replaced. The odd indexes hold
            // values: 1 is the login name, 7 the repeated password, 9 the e-mail. For example,
            // with(7, "abc124") makes the two passwords differ.
            Func<int, string, JObject> with = (i, v) => server.Call("register", good.Select((g, j) => j == i ? v : g).ToArray());
            // name was registered above, so this login name is taken; the e-mail is still new, so
            // only the name check applies.
            Refused(with(1, name), "用户名已存在！");
            // A hyphen is not a letter, digit or underscore.
            Refused(with(1, "bad-name"), "用户名必须是字母，数字和下划线！");
            Refused(with(7, "abc124"), "两次密码输入不一致！");
            Refused(with(9, name + "@x.cn"), "邮箱已存在！");
            // feedback also checks e-mail format, and "tom.x.cn" has no @.
            Refused(server.Call("feedback", "XM", "Tom", "EMAIL", "tom.x.cn", "CONTENT", "c"), "邮箱格式不正确！");
        }

        [Fact]
        public void Password_jobs_refuse_a_wrong_email_code_or_password()
        {
            string name = Register();
            Refused(server.Call("update_curruserpwd", "OLDPWD", "abc999", "NEWPWD1", "xyz789", "NEWPWD2", "xyz789"), "原密码错误！");
            Refused(server.Call("update_curruserpwd", "OLDPWD", "abc123", "NEWPWD1", "xyz789", "NEWPWD2", "xyz780"), "两次密码输入不一致！");
            // forgotpwd refuses an e-mail that doesn't belong to the named user.
            Refused(server.Call("forgotpwd", "YHM", name, "EMAIL", "q" + name + "@x.cn"), "邮箱不正确！");
            server.Call("forgotpwd", "YHM", name, "EMAIL", name + "@x.cn");
            string code = Db("select EMAILTESTCODE from Org_user where LOGINNAME='" + name + "'");
            // A code with an extra leading character doesn't match the stored one.
            Refused(server.Call("changepwd", "YHM", name, "PWD", "new_12", "PWD2", "new_12", "CHECKCODE", "X" + code), "本次密码修改链接无效！");
            Refused(server.Call("changepwd", "YHM", name, "PWD", "new_12", "PWD2", "new_13", "CHECKCODE", code), "两次密码输入不一致！");
            // Backdating EMAILTESTTIME by three minutes makes the server treat the still-stored
            // code as expired.
            Db("update Org_user set EMAILTESTTIME='" + DateTime.Now.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss") + "' where LOGINNAME='" + name + "'");
            Refused(server.Call("changepwd", "YHM", name, "PWD", "new_12", "PWD2", "new_12", "CHECKCODE", code), "本次密码修改验证码已失效！");
            // None of the refused changes set the password, so new_12 still fails to sign in.
            Refused(server.Login(name, "new_12"), "用户名或密码错误，请重新输入。");
        }
    }
}
