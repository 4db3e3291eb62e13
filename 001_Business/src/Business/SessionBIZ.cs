/*
 * Records an access-log row for page and handler requests and resolves the signed-in user from the
 * session or a token cookie. Init hooks AcquireRequestState, and the handler skips anything not
 * ending in .aspx, .html or .ashx. For the rest it picks a module number from the handler's optype
 * or from the URL prefix, adds three_navid, client IP, referrer and user ID, and inserts the row.
 * The static FetchCurrUser overloads use the session slot "User" as a cache. They check the
 * session first, then look up the cookie token in Org_user and store the result back.
 */
using System;
using System.Web;
using Model;
using System.Web.SessionState;
using Dornelor;
using System.IO;

namespace Business
{
    public class SessionBIZ : IHttpModule
    {
        /// <summary>
        /// This instance connection serves only the module's log insert; the static methods create
        /// their own because they cannot reach an instance field.
        /// </summary>
        public Qy_Dbcontext _Qy_Dbcontext = new Qy_Dbcontext("fyydbconn");

        public int _PageSize = 20;

        public static object SessionUser
        {
            get
            {
                // Without a session, reads return a blank Org_user and writes are dropped. With a
                // session but no stored user, the getter returns null.
                if (HttpContext.Current.Session == null)
                {
                    return new Org_user();
                }
                return (HttpContext.Current.Session["User"]);
            }
            set
            {
                if (HttpContext.Current.Session == null)
                {
                    return;
                }
                HttpContext.Current.Session["User"] = value;
            }
        }

        /// <summary>
        /// The user whose TOKEN equals tokenValue is returned, or a blank Org_user when none
        /// matches, so callers test ID &gt; 0 rather than null.
        /// </summary>
        public static Org_user FetchCurrUser(string tokenValue)
        {
            //定义一个本地变量_Qy_Dbcontext为了不与已经定义好的数据库连接冲突
            Qy_Dbcontext _Qy_Dbcontext = new Qy_Dbcontext("fyydbconn");
            Org_user model = _Qy_Dbcontext.Org_user.Fetch(new Org_user()
            {
                TOKEN = tokenValue
            });
            if (model != null)
            {
                return (model);
            }
            else
            {
                return (new Org_user());
            }
        }

        /// <summary>
        /// Shorthand for the redirecting variant, which sends a caller with no valid session or
        /// cookie to the login page.
        /// </summary>
        public static Org_user FetchCurrUser()
        {
            return (FetchCurrUser(false));
        }

        /// <summary>
        /// The result counts whole 24-hour spans since ADDTIME plus one, so the registration day is
        /// day 1. ADDTIME at 10:00 yesterday and now at 09:00 today gives ts.Days 0 and a result of
        /// 1. At 10:00 two days ago and now at 11:00 today, the result is 2 + 1 = 3.
        /// </summary>
        public static int FetchDaysFromRegDay()
        {
            Org_user user = FetchCurrUser();
            DateTime begin = ConvertExt.ToDateTime(user.ADDTIME);
            DateTime end = DateTime.Now;
            TimeSpan ts = end - begin;
            int day = ts.Days;
            return (day + 1);
        }

        /// <summary>
        ///  
        /// </summary>
        /// <param name="fromLogHttp">是否来自于登录系统操作: true是， false不是</param>
        /// <returns></returns>
        public static Org_user FetchCurrUser(bool fromLogHttp)
        {
            Org_user model = new Org_user();

            // The cookie value is the user's token, matched against Org_user.TOKEN.
            HttpCookie cookie = HttpContext.Current.Request.Cookies["bralevan_cookie"];
            //这是为了防止有人在地址栏输入路径来访问页面，所以看一下session中是否存在此用户的信息，如果存在就赋值给本地定义的model变量
            if (SessionUser != null)
            {
                model = (Org_user)SessionUser;
                // A cached user with a non-positive ID, such as a blank user stored by an earlier
                // fromLogHttp call, is not returned, and the cookie is tried again.
                if (model.ID > 0)
                {
                    return (model);
                }
            }

            if (cookie != null)
            {
                // Single quotes are stripped from the token before the lookup.
                model = FetchCurrUser(cookie.Value.Replace("'", ""));
                //要是通过cookie找到的用户的id是空的 并且 不来自于log这个类的http的话，就转到登录的页面
                if (!(model.ID > 0))
                {
                    // With fromLogHttp true, a failed lookup does not redirect but falls through,
                    // so the blank user is cached in the session and returned.
                    if (!fromLogHttp)
                    {
                        // Passing true ends the response after the redirect, so the rest of this
                        // request does not run.
                        HttpContext.Current.Response.Redirect("~/login.html", true);
                        return (model);
                    }
                }
            }
            else
            {
                if (!fromLogHttp)
                {
                    HttpContext.Current.Response.Redirect("~/login.html", true);
                    return (model);
                }
            }
            // Once a user with a positive ID is cached, later calls in the same session return at
            // the session check without querying the database.
            SessionUser = model;
            return (model);
        }

        public void Init(HttpApplication context)
        {
            // AcquireRequestState is used because session state, which FetchCurrUser reads and
            // writes, is available at that stage.
            context.AcquireRequestState += new EventHandler(context_AcquireRequestState);
        }
        private void context_AcquireRequestState(object sender, EventArgs e)
        {
            //生成Sz_accesslog实体实例

            //权限：单位管理[1-部门]、用户管理[2-人员]、系统权限[3-资源]、功能权限[4-权限]、表单设计[5-表格]、流程设计[6-流程]、报表设计[7-报表]、基础字典[8-字典]、系统设置[9-个人信息]、修改密码[10-密码]、操作日志[11-日志]

            HttpApplication app = (HttpApplication)sender;
            HttpContext context = app.Context;

            #region

            // The path is lower-cased before the test, so .ASPX counts as well; static files and
            // other extensions are not logged.
            if (!HttpContext.Current.Request.Path.ToLower().EndsWith(".aspx")
                && !HttpContext.Current.Request.Path.ToLower().EndsWith(".html")
                && !HttpContext.Current.Request.Path.ToLower().EndsWith(".ashx"))
            {
                return;
            }

            Sz_accesslog model = new Sz_accesslog();
            //获取http的url 并且部分匹配 url中含有部分路径说明是含有模块，否则就匹配ashx结尾的 获取地址栏的路径
            model.URL = HttpContext.Current.Request.Url.Authority + HttpContext.Current.Request.RawUrl;
            //默认为9
            model.MODULE = 9;
            //获取3级导航栏的id值
            string three_navid = context.Request["three_navid"];

            //先判断是不是ashx, 再去从页面中的optype取值判断权限
            if (HttpContext.Current.Request.Path.ToLower().EndsWith(".ashx"))
            {
                string optype = context.Request["optype"];
                string id = context.Request["id"];
                //id不为空,说明是修改操作
                if (!string.IsNullOrEmpty(id))
                {
                    model.URL += "#";
                }
                // Each add_ or del_ operation maps to the module of the entity it changes, so
                // del_flownode gives 6. Any optype not listed, including a missing one, returns
                // without logging, so other handler calls leave no row.
                switch (optype)
                {
                    case "add_depart":
                        model.MODULE = 1;
                        break;
                    case "del_depart":
                        model.MODULE = 1;
                        break;
                    case "add_user":
                        model.MODULE = 2;
                        break;
                    case "del_user":
                        model.MODULE = 2;
                        break;
                    case "add_resource":
                        model.MODULE = 3;
                        break;
                    case "del_resource":
                        model.MODULE = 3;
                        break;
                    case "add_role":
                        model.MODULE = 4;
                        break;
                    case "del_role":
                        model.MODULE = 4;
                        break;
                    case "add_table":
                        model.MODULE = 5;
                        break;
                    case "del_table":
                        model.MODULE = 5;
                        break;
                    case "add_field":
                        model.MODULE = 5;
                        break;
                    case "del_field":
                        model.MODULE = 5;
                        break;
                    case "add_flow":
                        model.MODULE = 6;
                        break;
                    case "del_flow":
                        model.MODULE = 6;
                        break;
                    case "add_flownode":
                        model.MODULE = 6;
                        break;
                    case "del_flownode":
                        model.MODULE = 6;
                        break;
                    case "add_report":
                        model.MODULE = 7;
                        break;
                    case "del_report":
                        model.MODULE = 7;
                        break;
                    case "add_report_elem":
                        model.MODULE = 7;
                        break;
                    case "del_report_elem":
                        model.MODULE = 7;
                        break;
                    case "batch_add_report_elem":
                        model.MODULE = 7;
                        break;
                    case "add_dictype":
                        model.MODULE = 8;
                        break;
                    case "del_dictype":
                        model.MODULE = 8;
                        break;
                    case "add_dic":
                        model.MODULE = 8;
                        break;
                    case "del_dic":
                        model.MODULE = 8;
                        break;
                    case "update_curruser":
                        model.MODULE = 9;
                        break;
                    case "update_curruserpwd":
                        model.MODULE = 10;
                        break;
                    default:
                        return;
                }
            }
            else
            {
                // The prefixes are built from the request's own authority, so they line up with
                // model.URL, which starts with that same authority.
                string departStr = HttpContext.Current.Request.Url.Authority + "/biz/depart/depart";
                string userStr = HttpContext.Current.Request.Url.Authority + "/biz/depart/user";
                string roleStr = HttpContext.Current.Request.Url.Authority + "/biz/privilege/role";
                string privilegeStr = HttpContext.Current.Request.Url.Authority + "/biz/privilege/privilege";
                string tableStr = HttpContext.Current.Request.Url.Authority + "/biz/table";
                string flowStr = HttpContext.Current.Request.Url.Authority + "/biz/flow";
                string reportStr = HttpContext.Current.Request.Url.Authority + "/biz/report";
                string dicStr = HttpContext.Current.Request.Url.Authority + "/biz/dic";
                string currUserStr = HttpContext.Current.Request.Url.Authority + "/biz/setting/userinfo";
                string pwdStr = HttpContext.Current.Request.Url.Authority + "/biz/setting/pwd";
                string logStr = HttpContext.Current.Request.Url.Authority + "/biz/setting/log";
                // The first matching prefix wins and the test is case-sensitive. A RawUrl of
                // /biz/flow/edit.aspx gives 6, while /BIZ/flow/edit.aspx matches nothing and keeps
                // the default 9. Pages outside every prefix are still logged with module 9.
                if (model.URL.Length >= departStr.Length && model.URL.Substring(0, departStr.Length) == departStr)
                {
                    model.MODULE = 1;
                }
                else if (model.URL.Length >= userStr.Length && model.URL.Substring(0, userStr.Length) == userStr)
                {
                    model.MODULE = 2;
                }
                else if (model.URL.Length >= roleStr.Length && model.URL.Substring(0, roleStr.Length) == roleStr)
                {
                    model.MODULE = 3;
                }
                else if (model.URL.Length >= privilegeStr.Length && model.URL.Substring(0, privilegeStr.Length) == privilegeStr)
                {
                    model.MODULE = 4;
                }
                else if (model.URL.Length >= tableStr.Length && model.URL.Substring(0, tableStr.Length) == tableStr)
                {
                    model.MODULE = 5;
                }
                else if (model.URL.Length >= flowStr.Length && model.URL.Substring(0, flowStr.Length) == flowStr)
                {
                    model.MODULE = 6;
                }
                else if (model.URL.Length >= reportStr.Length && model.URL.Substring(0, reportStr.Length) == reportStr)
                {
                    model.MODULE = 7;
                }
                else if (model.URL.Length >= dicStr.Length && model.URL.Substring(0, dicStr.Length) == dicStr)
                {
                    model.MODULE = 8;
                }
                else if (model.URL.Length >= currUserStr.Length && model.URL.Substring(0, currUserStr.Length) == currUserStr)
                {
                    model.MODULE = 9;
                }
                else if (model.URL.Length >= pwdStr.Length && model.URL.Substring(0, pwdStr.Length) == pwdStr)
                {
                    model.MODULE = 10;
                }
                else if (model.URL.Length >= logStr.Length && model.URL.Substring(0, logStr.Length) == logStr)
                {
                    model.MODULE = 11;
                }
            }

            if (!string.IsNullOrEmpty(three_navid))
            {
                // A three_navid that is not an integer is ignored and THREE_NAVID keeps its
                // default.
                if (ValidateHelper.IsInt(three_navid))
                {
                    model.THREE_NAVID = Convert.ToInt32(three_navid);
                }
            }

            model.IP = IPAddress;
            model.ADDTIME = System.DateTime.Now;
            //referurl
            Uri _referUrl = HttpContext.Current.Request.UrlReferrer;
            if (_referUrl != null)
            {
                model.REFER_URL = (_referUrl.ToString());
                // FROMSS records which of three search-result link formats the referrer matched,
                // as 1 to 3 in the order tested. Other referrers leave it unset.
                if (model.REFER_URL.IndexOf("://www.baidu.com/link?url=") > -1)
                {
                    model.FROMSS = (1);
                }
                else if (model.REFER_URL.IndexOf("://www.sogou.com/link?url=") > -1)
                {
                    model.FROMSS = (2);
                }
                else if (model.REFER_URL.IndexOf("://www.so.com/link?m=") > -1)
                {
                    model.FROMSS = (3);
                }
            }

            // Passing true keeps this step from redirecting, so an anonymous request still gets a
            // row with its blank user's ID. As a side effect, the resolved user is cached in the
            // session before the page or handler runs.
            model.USERID = Dornelor.ConvertExt.ToInt(FetchCurrUser(true).ID);
            _Qy_Dbcontext.Sz_accesslog.Insert(model);
            #endregion

        }

        /// <summary>
        /// The X-Forwarded-For header is used when present and non-empty; otherwise the
        /// connection's address is used. The header text is returned as it is, so a request through
        /// several proxies yields a comma-separated list.
        /// </summary>
        public static string IPAddress
        {
            get
            {
                //资非代理IP  
                string _realIp = string.Empty;
                //得到HTTP的请求信息  
                HttpRequest request = HttpContext.Current.Request;
                //资非代理  
                if (request.ServerVariables["HTTP_X_FORWARDED_FOR"] != "") _realIp = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
                //DMZ  
                if (_realIp == null || _realIp == "") _realIp = request.UserHostAddress;
                return _realIp;
            }

        }

        /// <summary>
        /// This method is required by IHttpModule and is left empty.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
