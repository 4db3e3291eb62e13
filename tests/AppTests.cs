/*
 * Drives applications, resources, roles, the portal, application menus and in-application search
 * through calls to a live server. Uniq adds random suffixes so names and keywords do not collide
 * with rows from other tests on the shared server. Id asserts a call succeeded and returns the
 * first Data element, and View sends an ID followed by extra pairs. AddAppWithTable builds an
 * application with one table and one text field, finds its form and list reports and menu entry,
 * and adds the given rows through the form. Several tests log in as a second user to check that
 * another user's roles, resources and menus are refused.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 应用、资源、角色、门户与应用菜单、应用内检索（issue 8），经真实服务器调用
    /// </summary>
    [Collection("server")]
    public class AppTests
    {
        /// <summary>
        /// Shared fixture of the "server" collection; tests log in first because its session
        /// carries over.
        /// </summary>
        readonly TestServer server;

        public AppTests(TestServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Adds the first 8 hex characters of a new GUID, for example 应用 becomes 应用 plus 8 hex
        /// digits.
        /// </summary>
        static string Uniq(string name) { return name + Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// On failure the assertion reports the server's ErrorString; on success Data[0] holds the
        /// id.
        /// </summary>
        int Id(JObject r)
        {
            Assert.True((bool)r["Success"], (string)r["ErrorString"]);
            return (int)r["Data"][0];
        }

        /// <summary>
        /// RESTYPE 1 makes an application, which a later test shows has PID -1.
        /// </summary>
        int AddApp(string name, string note = "") { return Id(server.Call("add_resource", "NAME", name, "RESTYPE", "1", "NOTE", note)); }

        /// <summary>
        /// Sends ID first, then the extra name/value pairs.
        /// </summary>
        JObject View(string optype, int id, params string[] more)
        {
            return server.Call(optype, new[] { "ID", id.ToString() }.Concat(more).ToArray());
        }

        /// <summary>An application with a table and one text field, as the designer makes them; with rows when given.</summary>
        class App { public int Id, Table, Form, List, Nav; public string Code, Field; }

        App AddAppWithTable(string name, params string[] rows)
        {
            var a = new App { Id = AddApp(name) };
            a.Code = (string)View("view_resource", a.Id)["Data"][0]["CODE"];
            a.Table = Id(server.Call("add_table", "NAME", name + "表", "APPID", a.Id.ToString()));
            int field = Id(server.Call("add_field", "PID", a.Table.ToString(), "NAME", "名称", "TYPE", "3"));
            // The field CODE is also the form key under which add_form takes a value.
            a.Field = (string)View("view_field", field)["Data"][0]["CODE"];
            // Reports of TYPE 1 are forms and those of TYPE 2 are lists; the first of each is
            // used.
            JArray rpts = (JArray)server.Call("query_report", "APPID", a.Id.ToString())["Data"];
            a.Form = (int)rpts.First(r => (int)r["TYPE"] == 1)["ID"];
            a.List = (int)rpts.First(r => (int)r["TYPE"] == 2)["ID"];
            // The menu entry whose URL opens the list report with that entry's own ID as
            // three_navid.
            a.Nav = (int)server.Call("fetch_app_nav", "appid", a.Id.ToString())["Data"]
                .First(n => (string)n["URL"] == "/listforapp.html?rptid=" + a.List + "&three_navid=" + n["ID"])["ID"];
            foreach (string row in rows)
                Id(server.Call("add_form", "RPTID", a.Form.ToString(), "three_navid", a.Nav.ToString(), a.Field, row));
            return a;
        }

        [Fact]
        public void AddResource_adds_an_application_and_a_child_and_edits_the_child()
        {
            server.Login();
            int app = AddApp(Uniq("应用"));
            // RESTYPE 2 under the application, with SORT 3.
            int child = Id(server.Call("add_resource", "NAME", "栏目", "PID", app.ToString(), "RESTYPE", "2", "SORT", "3"));
            // Editing with ID answers the same id.
            Assert.Equal(child, Id(server.Call("add_resource", "ID", child.ToString(), "NAME", "栏目改")));
            JToken c = View("view_resource", child)["Data"][0], a = View("view_resource", app)["Data"][0];
            // The edit changed only NAME; PID, type and sort keep their earlier values.
            Assert.Equal(new object[] { "栏目改", app, 2, 3 }, new object[] { (string)c["NAME"], (int)c["PID"], (int)c["RESOURCETYPE"], (int)c["SORT"] });
            // The application itself has PID -1, type 1 and a GUID as CODE.
            Assert.Equal(new object[] { -1, 1 }, new object[] { (int)a["PID"], (int)a["RESOURCETYPE"] });
            Assert.True(Guid.TryParse((string)a["CODE"], out _));
        }

        [Fact]
        public void FetchResourceList_gives_the_tree_of_one_application()
        {
            server.Login();
            int app = AddApp(Uniq("应用")), other = AddApp(Uniq("应用"));
            int child = Id(server.Call("add_resource", "NAME", "栏目", "PID", app.ToString(), "RESTYPE", "2"));
            int leaf = Id(server.Call("add_resource", "NAME", "菜单", "PID", child.ToString(), "RESTYPE", "3"));
            JArray nodes = (JArray)server.Call("fetch_resource_list", "APPID", app.ToString())["Data"];
            // Nodes come in order application, child, leaf, with types 1, 2 and 3.
            Assert.Equal(new[] { app, child, leaf }, nodes.Select(n => (int)n["Id"]));
            Assert.Equal(new[] { 1, 2, 3 }, nodes.Select(n => (int)n["Type"]));
            // Without APPID the list includes other applications too.
            Assert.Contains(server.Call("fetch_resource_list")["Data"], n => (int)n["Id"] == other);
        }

        [Fact]
        public void ViewResource_gives_the_resource_and_its_report()
        {
            server.Login();
            App a = AddAppWithTable(Uniq("应用"));
            int res = Id(server.Call("add_resource", "NAME", "录入", "PID", a.Id.ToString(), "RESTYPE", "3", "RPTID", a.Form.ToString()));
            JObject r = View("view_resource", res);
            Assert.Equal("录入", (string)r["Data"][0]["NAME"]);
            // MSG has the form "<form id>#<report name>".
            Assert.Equal(a.Form + "#" + View("view_report", a.Form)["Data"][0]["NAME"], (string)r["MSG"]);
        }

        [Fact]
        public void DelResource_deletes_the_resource()
        {
            server.Login();
            int app = AddApp(Uniq("应用")), keep = AddApp(Uniq("应用"));
            Assert.True((bool)View("del_resource", app)["Success"]);
            Assert.Equal("未找到！", (string)View("view_resource", app)["ErrorString"]);
            // Deleting one application leaves the other.
            Assert.True((bool)View("view_resource", keep)["Success"]);
        }

        [Fact]
        public void QueryApplication_lists_own_applications_with_table_and_report_counts()
        {
            server.Login();
            string note = Uniq("备注");
            // The shared random note lets the KEYWORD query find exactly these two applications.
            int a = AddApp(Uniq("应用"), note), b = AddApp(Uniq("应用"), note);
            Id(server.Call("add_table", "NAME", Uniq("表"), "APPID", a.ToString()));
            JObject r = server.Call("query_application", "KEYWORD", note);
            Assert.Equal(2, (int)r["Total"]);
            // Each entry reads as ID:TBLCOUNT:RPTCOUNT; one table gives 1 table and 3 reports,
            // none gives 0 and 0.
            Assert.Equal(new[] { a + ":1:3", b + ":0:0" }, r["Data"].OrderBy(x => (int)x["ID"]).Select(x => x["ID"] + ":" + x["TBLCOUNT"] + ":" + x["RPTCOUNT"]));
        }

        [Fact]
        public void DelApplication_removes_the_application_from_the_list()
        {
            server.Login();
            string note = Uniq("备注");
            int a = AddApp(Uniq("应用"), note), b = AddApp(Uniq("应用"), note);
            Assert.True((bool)View("del_application", a)["Success"]);
            Assert.Equal(new[] { b }, server.Call("query_application", "KEYWORD", note)["Data"].Select(x => (int)x["ID"]));
        }

        [Fact]
        public void FetchAppTblTree_gives_applications_with_their_tables()
        {
            server.Login();
            int a = AddApp(Uniq("应用")), b = AddApp(Uniq("应用"));
            int t = Id(server.Call("add_table", "NAME", Uniq("表"), "APPID", a.ToString()));
            JArray nodes = (JArray)server.Call("fetch_app_tbl_tree")["Data"];
            Assert.Contains(nodes, n => (int)n["Type"] == 1 && (int)n["Id"] == b);
            // Table nodes have Type 2, BizID set to the table id and PID set to the application
            // id.
            JToken tn = nodes.Single(n => (int)n["Type"] == 2 && (int)n["BizID"] == t);
            Assert.Equal(a, (int)tn["PID"]);
        }

        [Fact]
        public void FetchAppTblTree_gives_a_new_user_without_applications_the_root()
        {
            string user = Uniq("u");
            // Logs out first so the tree is asked for the newly registered user.
            server.Send("logout");
            Assert.True((bool)server.Call("register", "YHM", user, "NC", user, "PWD", "abc123", "PWD2", "abc123", "EMAIL", user + "@x.cn")["Success"]);
            // A user without applications gets only the root node 所有应用.
            Assert.Equal("所有应用", (string)server.Call("fetch_app_tbl_tree")["Data"].Single()["Name"]);
        }

        [Fact]
        public void AddRole_adds_a_role_with_its_resources_and_edits_them()
        {
            server.Login();
            int a = AddApp(Uniq("应用")), b = AddApp(Uniq("应用"));
            // RES lists resources as "0,<id>,0" entries joined by '#'; view_role answers the
            // string unchanged.
            int role = Id(server.Call("add_role", "NAME", Uniq("角色"), "DATASCOPETYPE", "3", "RES", "0," + a + ",0#0," + b + ",0"));
            Assert.Equal("0," + a + ",0#0," + b + ",0", (string)View("view_role", role)["Data"][0]["Res"]);
            // Editing with a new RES replaces the list, and the name change shows in
            // Org_role.NAME.
            Assert.Equal(role, Id(server.Call("add_role", "ID", role.ToString(), "NAME", "改名", "RES", "0," + b + ",0")));
            JToken r = View("view_role", role)["Data"][0];
            Assert.Equal("0," + b + ",0", (string)r["Res"]);
            Assert.Equal("改名", (string)r["Org_role"]["NAME"]);
        }

        [Fact]
        public void ViewRole_marks_the_role_resources_in_the_application_tree()
        {
            server.Login();
            int app = AddApp(Uniq("应用"));
            int c1 = Id(server.Call("add_resource", "NAME", "栏目1", "PID", app.ToString(), "RESTYPE", "2"));
            int c2 = Id(server.Call("add_resource", "NAME", "栏目2", "PID", app.ToString(), "RESTYPE", "2"));
            int role = Id(server.Call("add_role", "NAME", Uniq("角色"), "RES", "0," + c2 + ",0"));
            // With APPID, view_role also answers the tree of that application.
            JArray tree = (JArray)View("view_role", role, "APPID", app.ToString())["Data"][0]["ResourceTree"];
            Assert.Equal(new[] { app, c1, c2 }, tree.Select(n => (int)n["Id"]));
            // Checked is the string "true" only on resources in the role, here just c2.
            Assert.Equal(new[] { c2 }, tree.Where(n => (string)n["Checked"] == "true").Select(n => (int)n["Id"]));
        }

        [Fact]
        public void QueryRole_finds_roles_by_keyword()
        {
            server.Login();
            string note = Uniq("备注");
            string n1 = Uniq("角色"), n2 = Uniq("角色");
            Id(server.Call("add_role", "NAME", n1, "NOTE", note));
            Id(server.Call("add_role", "NAME", n2, "NOTE", note));
            // With ORDERBY 1 and ORDERTYPE 0, names come back in descending ordinal order.
            JObject r = server.Call("query_role", "KEYWORD", note, "ORDERBY", "1", "ORDERTYPE", "0");
            Assert.Equal(2, (int)r["Total"]);
            Assert.Equal(new[] { n1, n2 }.OrderByDescending(x => x, StringComparer.Ordinal), r["Data"].Select(x => (string)x["NAME"]));
        }

        [Fact]
        public void DelRole_deletes_an_own_role()
        {
            server.Login();
            int role = Id(server.Call("add_role", "NAME", Uniq("角色")));
            Assert.True((bool)View("del_role", role)["Success"]);
            Assert.Equal("未找到！", (string)View("view_role", role)["ErrorString"]);
        }

        [Fact]
        public void FetchPortalObj_lists_the_user_applications()
        {
            server.Login();
            int a = AddApp(Uniq("应用")), b = AddApp(Uniq("应用"));
            // The portal object lists the user's applications under Org_Resource_App_List.
            var ids = server.Call("fetch_portal_obj")["Data"][0]["Org_Resource_App_List"].Select(x => (int)x["ID"]);
            Assert.Contains(a, ids);
            Assert.Contains(b, ids);
        }

        [Fact]
        public void FetchPortalObjApp_lists_the_other_applications_and_the_latest_rows()
        {
            server.Login();
            App a = AddAppWithTable(Uniq("应用"), "甲行", "乙行", "丙行");
            // Moves 丙行's EDITTIME 20 days back so it falls out of the latest rows.
            server.Db("update " + server.Db("select CODE from Tbl_table where ID = " + a.Table) + " set EDITTIME = '"
                + DateTime.Now.AddDays(-20).ToString("yyyy-MM-dd HH:mm:ss") + "' where " + a.Field + " = '丙行'");
            int b = AddApp(Uniq("应用"));
            JToken p = server.Call("fetch_portal_obj_app", "APPID", a.Id.ToString())["Data"][0];
            var ids = p["Org_Resource_App_List"].Select(x => (int)x["ID"]).ToList();
            Assert.Contains(b, ids);
            // The list holds the other applications and leaves out the current one.
            Assert.DoesNotContain(a.Id, ids);
            // Lastest holds only the two recently edited rows; they are sorted here because their
            // order is not checked.
            Assert.Equal(new[] { "乙行", "甲行" }, p["Lastest"].Select(x => (string)x["name"]).OrderBy(x => x, StringComparer.Ordinal));
            // type is a path beginning with '/', cut off so it joins server.Url.
            Assert.Equal(HttpStatusCode.OK, server.Http.GetAsync(server.Url + ((string)p["Lastest"][0]["type"]).Substring(1)).Result.StatusCode);
        }

        [Fact]
        public void FetchAppNav_gives_the_menu_and_accepts_its_own_links()
        {
            server.Login();
            App a = AddAppWithTable(Uniq("应用"));
            JObject byApp = server.Call("fetch_app_nav", "appid", a.Id.ToString());
            // Menu entry TYPE values in the order the server answers them for a fresh application.
            Assert.Equal(new[] { 2, 3, -1, -2, -3, -4, 3 }, byApp["Data"].Select(n => (int)n["TYPE"]));
            // the entry page of the menu's list: rptid=<form>, with the three_navid of the list link
            JObject byLink = server.Call("fetch_app_nav", "rptid", a.Form.ToString(), "three_navid", a.Nav.ToString());
            Assert.True((bool)byLink["Success"], (string)byLink["ErrorString"]);
            // Opened from a link, the menu names the application in Reserve and the entry in
            // Reserve2, with the same Data as by appid.
            Assert.Equal(new[] { a.Id.ToString(), a.Nav.ToString() }, new[] { (string)byLink["Reserve"], (string)byLink["Reserve2"] });
            Assert.Equal(byApp["Data"].ToString(), byLink["Data"].ToString());
        }

        [Fact]
        public void Get_of_the_application_code_opens_its_page()
        {
            server.Login();
            int app = AddApp(Uniq("应用"));
            string code = (string)View("view_resource", app)["Data"][0]["CODE"];
            // The application CODE works as a path; an unknown GUID gives 404.
            Assert.Equal(HttpStatusCode.OK, server.Http.GetAsync(server.Url + code).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, server.Http.GetAsync(server.Url + Guid.NewGuid()).Result.StatusCode);
        }

        [Fact]
        public void SearchApp_finds_business_rows_of_the_application()
        {
            server.Login();
            string kw = Uniq("客户");
            // Both applications hold a row with the keyword, but the search is limited to the
            // given APPID.
            App a = AddAppWithTable(Uniq("应用"), kw + "公司", "别的行"), b = AddAppWithTable(Uniq("应用"), kw + "商行");
            JObject r = server.Call("search_app", "APPID", a.Id.ToString(), "KEYWORD", kw);
            Assert.Equal(1, (int)r["Total"]);
            JToken item = r["Data"][0];
            // A hit carries the row text with the form report and menu entry that open it.
            Assert.Equal(new object[] { kw + "公司", a.Form, a.Nav }, new object[] { (string)item["Content"], (int)item["RPTID"], (int)item["THREE_NAVID"] });
            Assert.Equal(kw + "商行", (string)server.Call("search_app", "APPID", b.Id.ToString(), "KEYWORD", kw)["Data"][0]["Content"]);
        }

        [Fact]
        public void SearchApp_searches_the_tables_that_have_fields()
        {
            server.Login();
            string kw = Uniq("客户");
            App a = AddAppWithTable(Uniq("应用"), kw + "公司");
            // A second table without fields is added; the search still succeeds and finds the one
            // row.
            Id(server.Call("add_table", "NAME", Uniq("表"), "APPID", a.Id.ToString()));
            JObject r = server.Call("search_app", "APPID", a.Id.ToString(), "KEYWORD", kw);
            Assert.True((bool)r["Success"], (string)r["ErrorString"]);
            Assert.Equal(kw + "公司", (string)r["Data"].Single()["Content"]);
        }

        [Fact]
        public void Resource_and_role_jobs_refuse_missing_names_unknown_ids_and_others_roles()
        {
            server.Login();
            // Checks in turn: missing name, unknown ID, a non-numeric SORT.
            Assert.Equal("请输入资源名称!", (string)server.Call("add_resource", "RESTYPE", "1")["ErrorString"]);
            Assert.Equal("无此ID!", (string)server.Call("add_resource", "ID", "999999", "NAME", "x")["ErrorString"]);
            Assert.Equal("排序号格式不对!", (string)server.Call("add_resource", "NAME", "x", "SORT", "一")["ErrorString"]);
            Assert.Equal("缺少参数！", (string)server.Call("view_resource")["ErrorString"]);
            Assert.Equal("未找到！", (string)View("del_application", 999999)["ErrorString"]);
            // An unknown APPID answers a message containing the id it could not find.
            Assert.Contains("未找到id=999999的记录", (string)server.Call("fetch_resource_list", "APPID", "999999")["ErrorString"]);
            Assert.Equal("请输入角色名称!", (string)server.Call("add_role", "NOTE", "x")["ErrorString"]);
            Assert.Equal("无此ID!", (string)server.Call("add_role", "ID", "999999", "NAME", "x")["ErrorString"]);
            int role = Id(server.Call("add_role", "NAME", Uniq("角色")));
            int app = AddApp(Uniq("应用"));
            string user = Uniq("u");
            // A user of type 1 holding the role, created by the owner.
            Id(server.Call("add_user", "DLM", user, "ZWM", user, "USERTYPE", "1", "ROLES", role.ToString()));
            server.Login(user);
            // That user cannot delete or edit the owner's role or application.
            Assert.Equal("未找到！", (string)View("del_role", role)["ErrorString"]);
            Assert.Equal("未找到！", (string)View("add_role", role, "NAME", "x")["ErrorString"]);
            Assert.Equal("未找到！", (string)View("del_resource", app)["ErrorString"]);
            Assert.Equal("未找到！", (string)View("add_resource", app, "NAME", "x")["ErrorString"]);
            // Back as the owner, both are still present.
            server.Login();
            Assert.True((bool)View("view_role", role)["Success"]);
            Assert.True((bool)View("view_resource", app)["Success"]);
        }

        [Fact]
        public void Menu_and_search_refuse_missing_ids_and_others_menus()
        {
            server.Login();
            App a = AddAppWithTable(Uniq("应用"));
            Assert.Equal("rptid为空", (string)server.Call("fetch_app_nav")["ErrorString"]);
            Assert.Equal("threenavid无效", (string)server.Call("fetch_app_nav", "rptid", a.List.ToString(), "three_navid", "999999")["ErrorString"]);
            // A list report asked for under an application it does not belong to is refused.
            Assert.Equal("rptid  无权", (string)server.Call("fetch_app_nav", "appid", AddApp(Uniq("应用")).ToString(), "rptid", a.List.ToString())["ErrorString"]);
            Assert.Contains("appid为空", (string)server.Call("fetch_portal_obj_app")["ErrorString"]);
            Assert.Equal("appid为空", (string)server.Call("search_app", "KEYWORD", "x")["ErrorString"]);
            string user = Uniq("u"), role = Id(server.Call("add_role", "NAME", Uniq("角色"))).ToString();
            Id(server.Call("add_user", "DLM", user, "ZWM", user, "USERTYPE", "1", "ROLES", role));
            server.Login(user);
            // A user without rights to the menu gets the same answer as for an unknown
            // three_navid.
            Assert.Equal("threenavid无效", (string)server.Call("fetch_app_nav", "rptid", a.List.ToString(), "three_navid", a.Nav.ToString())["ErrorString"]);
        }
    }
}
