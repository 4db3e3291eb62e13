/*
 * Serves requests for .html pages by mapping the lower-cased last URL segment to a directory. It
 * then either writes a static file through HttpHelper.ResponseWrite or runs the matching .aspx
 * page with Server.Execute. Paths under /demo/ or /plugins/ are written directly before any
 * lookup; otherwise the name must be registered in PageList. There, a Val of "*" serves the file
 * by bare name, "/demo/document/" serves it from that folder, and any other Val becomes an .aspx
 * path. Pages in the management folders, plus manage.html and portal.html, also require the
 * current session user to be an administrator, and any exception ends in a generic error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Dornelor;
using Model;
using System.IO;

namespace Business
{
    public class HtmlInterceptor : IHttpHandler
    {
        /// <summary>
        /// Maps a lower-case page file name to the directory its page lives in. Lookup is an exact,
        /// case-sensitive Equals on Key, so no entry acts as a wildcard pattern, and with duplicate
        /// keys the first one wins.
        /// </summary>
        public List<KeyValue> PageList = new List<KeyValue>() {
        
        new KeyValue{Key="*.html",Val="/demo/"},
        new KeyValue{Key="about.html",Val="*"},
        new KeyValue{Key="versiondl.html",Val="*"},
        new KeyValue{Key="history.html",Val="*"},
        new KeyValue{Key="middle.html",Val="*"},
        new KeyValue{Key="orm.html",Val="*"},
        new KeyValue{Key="start.html",Val="*"},
        new KeyValue{Key="test.html",Val="*"},
        new KeyValue{Key="apidoc.html",Val="*"},
        new KeyValue{Key="reportstudy.html",Val="*"},
        
        new KeyValue{Key="table.html",Val="/demo/document/"},
        new KeyValue{Key="formreport.html",Val="/demo/document/"},
        new KeyValue{Key="listreport.html",Val="/demo/document/"},
        new KeyValue{Key="crossreport.html",Val="/demo/document/"},
        new KeyValue{Key="flow.html",Val="/demo/document/"},
        new KeyValue{Key="authorize.html",Val="/demo/document/"},
        new KeyValue{Key="sync.html",Val="/demo/document/"},
        
        new KeyValue{Key="addforapp.html",Val="/biz/app/"},
        new KeyValue{Key="auditforapp.html",Val="/biz/app/"},
        new KeyValue{Key="importforapp.html",Val="/biz/app/"},
        new KeyValue{Key="listforapp.html",Val="/biz/app/"},
        new KeyValue{Key="manageforapp.html",Val="/biz/app/"},
        new KeyValue{Key="portalforapp.html",Val="/biz/app/"},
        new KeyValue{Key="reportforapp.html",Val="/biz/app/"},
        new KeyValue{Key="searchforapp.html",Val="/biz/app/"},
        new KeyValue{Key="viewforapp.html",Val="/biz/app/"},
        
        new KeyValue{Key="departadd.html",Val="/biz/depart/"},
        new KeyValue{Key="departlist.html",Val="/biz/depart/"},
        new KeyValue{Key="departtree.html",Val="/biz/depart/"},
        new KeyValue{Key="useradd.html",Val="/biz/depart/"},
        new KeyValue{Key="userlist.html",Val="/biz/depart/"},
        new KeyValue{Key="usertree.html",Val="/biz/depart/"},
        
        new KeyValue{Key="dicadd.html",Val="/biz/dic/"},
        new KeyValue{Key="dictree.html",Val="/biz/dic/"},
        new KeyValue{Key="dictypeadd.html",Val="/biz/dic/"},
        new KeyValue{Key="flowadd.html",Val="/biz/flow/"},
        new KeyValue{Key="flowlist.html",Val="/biz/flow/"},
        new KeyValue{Key="appflowtree.html",Val="/biz/flow/"},
        
        new KeyValue{Key="nodeadd.html",Val="/biz/flow/"},
        new KeyValue{Key="nodelist.html",Val="/biz/flow/"},
        new KeyValue{Key="applicationlist.html",Val="/biz/privilege/"},
        new KeyValue{Key="privilegeadd.html",Val="/biz/privilege/"},
        new KeyValue{Key="privilegetree.html",Val="/biz/privilege/"},
        new KeyValue{Key="roleadd.html",Val="/biz/privilege/"},
        
        new KeyValue{Key="rolelist.html",Val="/biz/privilege/"},
        new KeyValue{Key="apprpttree.html",Val="/biz/report/"},
        new KeyValue{Key="reportadd.html",Val="/biz/report/"},
        new KeyValue{Key="reportdesign.html",Val="/biz/report/"},
        new KeyValue{Key="reportelemadd.html",Val="/biz/report/"},
        new KeyValue{Key="reportlist.html",Val="/biz/report/"},
        
        new KeyValue{Key="reportpreview.html",Val="/biz/report/"},
        new KeyValue{Key="log.html",Val="/biz/setting/"},
        new KeyValue{Key="logview.html",Val="/biz/setting/"},
        new KeyValue{Key="pwdupdate.html",Val="/biz/setting/"},
        new KeyValue{Key="syncappadd.html",Val="/biz/setting/"},
        new KeyValue{Key="syncapplist.html",Val="/biz/setting/"},
        
        new KeyValue{Key="userinfo.html",Val="/biz/setting/"},
        new KeyValue{Key="fieldadd.html",Val="/biz/table/"},
        new KeyValue{Key="fieldlist.html",Val="/biz/table/"},
        new KeyValue{Key="tableadd.html",Val="/biz/table/"},
        new KeyValue{Key="tablelist.html",Val="/biz/table/"},
        new KeyValue{Key="apptbltree.html",Val="/biz/table/"},
        
        new KeyValue{Key="manage.html",Val="/biz/"},
        new KeyValue{Key="portal.html",Val="/biz/"},
        new KeyValue{Key="search.html",Val="/biz/"},

        new KeyValue{Key="download.html",Val="/"},
        new KeyValue{Key="duty.html",Val="/"},
        new KeyValue{Key="login.html",Val="/"},
        new KeyValue{Key="main.html",Val="/"},
        new KeyValue{Key="register.html",Val="/"},
        
        new KeyValue{Key="toapp.html",Val="/"}
        
        };
        private OrgBIZ _OrgBIZ = new OrgBIZ();

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Example: /biz/dic/DicAdd.html?id=3 gives the segment DicAdd.html, lower-cased to
                // dicadd.html; the query string is not part of Segments.
                var pageName = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];
                pageName = pageName.ToLower();
                // These prefixes are tested on the unlowered Path before the registry, so files
                // under /demo/ and /plugins/ skip both the PageList check and the admin check.
                if (context.Request.Path.StartsWith("/demo/"))
                {
                    HttpHelper.ResponseWrite(context, context.Request.Path);
                    return;
                }
                if (context.Request.Path.StartsWith("/plugins/"))
                {
                    HttpHelper.ResponseWrite(context, context.Request.Path);
                    return;
                }


                var keyval = PageList.FirstOrDefault(p => p.Key.Equals(pageName));
                if (keyval == null)
                {
                    context.Response.Write("页面未注册");
                    return;
                }
                if (keyval.Val.Equals("*"))
                {
                    HttpHelper.ResponseWrite(context, pageName);
                    return;
                }
                if ("/demo/document/".Equals(keyval.Val))
                {
                    // The folder is prefixed without a leading slash, so flow.html is written from
                    // demo/document/flow.html, while "*" pages are written by bare name, such as
                    // about.html.
                    HttpHelper.ResponseWrite(context, "demo/document/" + pageName);
                    return;
                }
                string aspxPageName = string.Empty;
                // A Val that names an .aspx page is executed as that page unchanged; none of the
                // current entries does so.
                if (keyval.Val.Contains(".aspx"))
                {
                    aspxPageName = keyval.Val;
                }
                else
                {
                    // Example: dicadd.html registered under /biz/dic/ becomes
                    // /biz/dic/dicadd.aspx.
                    aspxPageName = keyval.Val + pageName.Replace(".html", ".aspx");
                }

                // manage.html and portal.html sit under /biz/ alongside search.html, so they are
                // gated by Key. The /biz/app/ pages, search.html and the root pages need no admin
                // flag.
                if ("/biz/depart/".Equals(keyval.Val) ||
                    "/biz/dic/".Equals(keyval.Val) ||
                    "/biz/flow/".Equals(keyval.Val) ||
                    "/biz/privilege/".Equals(keyval.Val) ||
                    "/biz/report/".Equals(keyval.Val) ||
                    "/biz/setting/".Equals(keyval.Val) ||
                    "/biz/table/".Equals(keyval.Val) ||
                    "manage.html".Equals(keyval.Key) ||
                    "portal.html".Equals(keyval.Key))
                {
                    // Only ISADMIN equal to 1 passes; if fetching the session user throws, the
                    // catch below writes the generic message instead.
                    if (SessionBIZ.FetchCurrUser().ISADMIN != 1)
                    {
                        context.Response.Write("无权访问该页面 " + keyval.Key);
                        return;
                    }
                }
                // Server.Execute runs the page within this request and adds its output to the
                // current response. The "~" turns /biz/dic/dicadd.aspx into the app-relative
                // ~/biz/dic/dicadd.aspx.
                context.Server.Execute("~" + aspxPageName);//该功能只能二级目录及以内使用不了~表示根目录，比如biz/xxx.aspx
            }
            catch (Exception)
            {
                // Every exception, including one thrown inside the executed page, is swallowed
                // here, and its details are not written to the response.
                context.Response.Write("对不起，出现问题！请联系系统管理员。");
            }
        }


        /// <summary>
        /// Returning false makes ASP.NET use a fresh handler instance per request, so PageList and
        /// the other fields are never shared between requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }

}
