/*
 * Drives the designer calls for dictionaries, sync apps, the access log and plugins through the
 * shared TestServer, plus the /api interface that outside apps call with an AppID. Helpers build
 * what each test needs: AddDictype and AddDic create dictionary rows and look up their ids,
 * AddSyncApp registers an app so Api calls get past authorization, and AddTable makes a table
 * whose report codes feed the data and flow calls. Names come from Uniq, so tests sharing one
 * server process don't collide and keyword searches match exactly one row.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Dictionaries, sync apps and /api, access log, plugins, pages, demo data (JOBS G14, G15, G17, G26, §4).</summary>
    [Collection("server")]
    public class SettingTests
    {
        readonly TestServer server;

        public SettingTests(TestServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, so "dt" becomes something like
        /// "dt3f9a0c1b". Keyword queries rely on that random tail to match a single row.
        /// </summary>
        static string Uniq(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// Casts the first row of Data and throws when the call returned no rows, so a missing
        /// record fails the calling test at this point.
        /// </summary>
        JObject First(string optype, params string[] form) { return (JObject)server.Call(optype, form)["Data"][0]; }

        string AddDictype(string name)
        {
            // The id is read back by keyword rather than taken from the add result, so the helper
            // also shows that the new type can be found.
            Assert.True((bool)server.Call("add_dictype", "NAME", name, "CODE", name)["Success"]);
            return (string)First("query_dictype", "KEYWORD", name)["ID"];
        }

        string AddDic(string typeId, string name)
        {
            JObject added = server.Call("add_dic", "TYPEID", typeId, "NAME", name, "CODE", name);
            Assert.True((bool)added["Success"]);
            // The tree labels an item as its name followed by its code in brackets, which gives
            // name[name] here because both are equal. Single fails if that label is absent or
            // repeated, and the BizID found must equal the id that add_dic returned.
            string id = (string)server.Call("query_dic_tree")["Data"].Single(n => (string)n["Name"] == name + "[" + name + "]")["BizID"];
            Assert.Equal(id, (string)added["Data"][0]);
            return id;
        }

        string AddSyncApp(string appId, string status = "1")
        {
            // The default STATUS "1" makes the app usable through Api. Passing "0" stores a
            // disabled app, which Api answers differently from an unknown one. The secret is
            // always "s".
            JObject added = server.Call("add_syncapp", "TBFMC", "三方", "YYMC", "应用", "YYID", appId, "MY", "s", "STATUS", status);
            Assert.True((bool)added["Success"]);
            string id = (string)First("query_syncapp", "KEYWORD", appId)["ID"];
            Assert.Equal(id, (string)added["Data"][0]);
            return id;
        }

        /// <summary>App + table with a text field and a dictionary field, as a designer makes them; returns the table code.</summary>
        string AddTable(string dictypeId = "")
        {
            string app = (string)server.Call("add_resource", "NAME", Uniq("app"), "RESTYPE", "1")["Data"][0];
            string table = (string)server.Call("add_table", "NAME", Uniq("tbl"), "APPID", app)["Data"][0];
            server.Call("add_field", "PID", table, "NAME", "名称", "TYPE", "3");
            // The second field is the dictionary-bound one: ZDBS carries the dictionary type id,
            // which is empty when no type is passed.
            server.Call("add_field", "PID", table, "NAME", "类别", "TYPE", "1", "ZDBS", dictypeId);
            // Callers append "_1" or "_2" to this code to address the table's reports in api and
            // query_report calls.
            return (string)First("view_table", "ID", table)["CODE"];
        }

        JObject Api(string appId, string function, object data)
        {
            // Data goes out as a JSON string nested inside the envelope, not as an object: new {
            // RptCode = "none" } becomes a string value holding the serialized object. The reply's
            // own Data is also a string, which the Data helper parses.
            string body = new JObject { ["AppID"] = appId, ["FunctionName"] = function, ["Data"] = JObject.FromObject(data).ToString() }.ToString();
            return JObject.Parse(server.Post("api", body, "application/json"));
        }

        static JToken Data(JObject response) { return JToken.Parse((string)response["Data"]); }

        string Page(string path)
        {
            HttpResponseMessage response = server.Http.GetAsync(server.Url + path).Result;
            Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
            Stream body = response.Content.ReadAsStreamAsync().Result;
            // The body is unzipped only when the response declares gzip, so callers get text
            // either way. The 200 check above fails any other status before the body is read.
            if (response.Content.Headers.ContentEncoding.Contains("gzip")) body = new GZipStream(body, CompressionMode.Decompress);
            return new StreamReader(body).ReadToEnd();
        }

        // ---- dictionaries

        [Fact]
        public void Add_dictype_creates_a_type_of_the_user()
        {
            server.Login();
            string name = Uniq("dt");
            JObject added = server.Call("add_dictype", "NAME", name, "CODE", name, "SORT", "2", "NOTE", "n");
            Assert.True((bool)added["Success"]);
            JObject type = First("query_dictype", "KEYWORD", name);
            Assert.Equal((string)type["ID"], (string)added["Data"][0]);
            Assert.Equal(2, (int)type["SORT"]);
            // The new type must be owned by user id 1, the account server.Login signs in as. The
            // ownership test further down builds on that.
            Assert.Equal(1, (int)type["USERID"]);
        }

        [Fact]
        public void View_dictype_shows_one_type()
        {
            server.Login();
            string name = Uniq("dt");
            Assert.Equal(name, (string)First("view_dictype", "ID", AddDictype(name))["NAME"]);
        }

        [Fact]
        public void Query_dictype_finds_by_keyword_in_name_or_code()
        {
            server.Login();
            string name = Uniq("dt");
            AddDictype(name);
            // Dropping the "dt" prefix searches on the 8 random characters alone, which shows a
            // partial match. Total stays 1 with the sort arguments present.
            JObject result = server.Call("query_dictype", "KEYWORD", name.Substring(2), "ORDERBY", "2", "ORDERTYPE", "0");
            Assert.Equal(1, (int)result["Total"]);
            Assert.Equal(name, (string)result["Data"][0]["CODE"]);
        }

        [Fact]
        public void Del_dictype_removes_the_type()
        {
            server.Login();
            string id = AddDictype(Uniq("dt"));
            Assert.True((bool)server.Call("del_dictype", "ID", id)["Success"]);
            // Once the type is deleted, viewing the same id returns the not-found error text
            // instead of a row.
            Assert.Equal("未找到！", (string)server.Call("view_dictype", "ID", id)["ErrorString"]);
        }

        [Fact]
        public void Add_dic_adds_items_and_children()
        {
            server.Login();
            string type = AddDictype(Uniq("dt")), name = Uniq("d");
            string parent = AddDic(type, name);
            // The child names its parent through PID instead of TYPEID, and fetch_all_dic then
            // reports the parent's code as its PCode.
            Assert.True((bool)server.Call("add_dic", "PID", parent, "NAME", name + "c", "CODE", name + "c")["Success"]);
            JToken child = server.Call("fetch_all_dic")["Data"].Single(k => (string)k["Code"] == name + "c");
            Assert.Equal(name, (string)child["PCode"]);
        }

        [Fact]
        public void View_dic_shows_one_item()
        {
            server.Login();
            string name = Uniq("d");
            JObject dic = First("view_dic", "ID", AddDic(AddDictype(Uniq("dt")), name));
            Assert.Equal(name, (string)dic["CODE"]);
        }

        [Fact]
        public void Query_dic_lists_the_items_of_a_fields_dictionary()
        {
            server.Login();
            string type = AddDictype(Uniq("dt")), name = Uniq("d");
            AddDic(type, name);
            AddDic(type, name + "x");
            string table = AddTable(type);
            // The table id is found by its code, then its fields are listed and the
            // dictionary-bound one named 类别 is picked out.
            string field = (string)server.Call("query_field", "PID", (string)First("query_table", "KEYWORD", table)["ID"])["Data"]
                .Single(f => (string)f["NAME"] == "类别")["ID"];
            // Both items start with name, so only the keyword name + "x" tells them apart. The
            // query goes through the field's id rather than the type id, and Reserve must come
            // back as "list".
            JObject result = server.Call("query_dic", "FIELDID", field, "KEYWORD", name + "x");
            Assert.Equal("list", (string)result["Reserve"]);
            Assert.Equal(name + "x", (string)result["Data"].Single()["CODE"]);
        }

        [Fact]
        public void Del_dic_removes_the_item()
        {
            server.Login();
            string id = AddDic(AddDictype(Uniq("dt")), Uniq("d"));
            Assert.True((bool)server.Call("del_dic", "ID", id)["Success"]);
            Assert.Equal("未找到！", (string)server.Call("view_dic", "ID", id)["ErrorString"]);
        }

        [Fact]
        public void Query_dic_tree_hangs_items_under_their_type()
        {
            server.Login();
            string type = AddDictype(Uniq("dt")), name = Uniq("d");
            AddDic(type, name);
            JToken item = server.Call("query_dic_tree")["Data"].Single(n => (string)n["Name"] == name + "[" + name + "]");
            // The item's PID in the tree is the type id, so items hang directly under their type
            // node.
            Assert.Equal(type, (string)item["PID"]);
        }

        [Fact]
        public void Fetch_all_dic_gives_each_item_with_its_type_code()
        {
            server.Login();
            string typeName = Uniq("dt"), name = Uniq("d");
            AddDic(AddDictype(typeName), name);
            JToken item = server.Call("fetch_all_dic")["Data"].Single(k => (string)k["Code"] == name);
            Assert.Equal(typeName, (string)item["Type"]);
            // A top-level item reports PCode "0", while a child reports its parent's code, as the
            // test for children above shows.
            Assert.Equal("0", (string)item["PCode"]);
        }

        [Fact]
        public void Dictionary_entries_are_checked()
        {
            server.Login();
            string type = AddDictype(Uniq("dt")), name = Uniq("d");
            AddDic(type, name);
            // Each call leaves out exactly one required input. The last add_dic reuses an existing
            // CODE in the same type, and del_dictype is sent with no ID at all.
            Assert.Equal("请输入分类名称!", (string)server.Call("add_dictype", "CODE", "x")["ErrorString"]);
            Assert.Equal("请输入项名称!", (string)server.Call("add_dic", "TYPEID", type, "CODE", "x")["ErrorString"]);
            Assert.Equal("请输入项标识!", (string)server.Call("add_dic", "TYPEID", type, "NAME", "x")["ErrorString"]);
            Assert.Equal("无 TYPEID或PID!", (string)server.Call("add_dic", "NAME", "x", "CODE", "x")["ErrorString"]);
            Assert.Equal("字典项标识重复!", (string)server.Call("add_dic", "TYPEID", type, "NAME", "y", "CODE", name)["ErrorString"]);
            Assert.Equal("缺少参数！", (string)server.Call("del_dictype")["ErrorString"]);
        }

        // ---- sync apps and the /api interface

        [Fact]
        public void Add_syncapp_stores_the_credentials()
        {
            server.Login();
            string appId = Uniq("app");
            JObject app = First("view_syncapp", "ID", AddSyncApp(appId, "0"));
            Assert.Equal(appId, (string)app["APPID"]);
            Assert.Equal("s", (string)app["APPSECRET"]);
            // STATUS was sent as the string "0" and comes back as the number 0.
            Assert.Equal(0, (int)app["STATUS"]);
        }

        [Fact]
        public void View_syncapp_shows_one_app()
        {
            server.Login();
            string appId = Uniq("app");
            Assert.Equal("三方", (string)First("view_syncapp", "ID", AddSyncApp(appId))["THIRDNAME"]);
        }

        [Fact]
        public void Query_syncapp_finds_by_keyword()
        {
            server.Login();
            string appId = Uniq("app");
            AddSyncApp(appId);
            // Total 1 rests on the unique appId; ORDERBY "3" only exercises the sort argument.
            JObject result = server.Call("query_syncapp", "KEYWORD", appId, "ORDERBY", "3");
            Assert.Equal(1, (int)result["Total"]);
        }

        [Fact]
        public void Del_syncapp_closes_the_api_to_the_app()
        {
            server.Login();
            string appId = Uniq("app");
            Assert.True((bool)server.Call("del_syncapp", "ID", AddSyncApp(appId))["Success"]);
            // A deleted app gets the same reply as an app that was never registered.
            Assert.Equal("未授权", (string)Api(appId, "getdepart", new { })["Message"]);
        }

        [Fact]
        public void Syncapp_entries_are_checked_and_the_api_refuses_unknown_callers()
        {
            server.Login();
            Assert.Equal("请输入同步方名称!", (string)server.Call("add_syncapp", "YYMC", "y", "YYID", "i")["ErrorString"]);
            Assert.Equal("请输入应用名称!", (string)server.Call("add_syncapp", "TBFMC", "t", "YYID", "i")["ErrorString"]);
            Assert.Equal("请输入应用ID!", (string)server.Call("add_syncapp", "TBFMC", "t", "YYMC", "y")["ErrorString"]);
            string off = Uniq("app"), on = Uniq("app");
            AddSyncApp(off, "0");
            AddSyncApp(on);
            // Each call fails one check at a time: an unknown AppID, a disabled app, an unknown
            // function name, then per-function arguments such as an unknown RptCode, a missing
            // GUID, or a report with no flow bound.
            Assert.Equal("未授权", (string)Api(Uniq("nope"), "getdepart", new { })["Message"]);
            Assert.Equal("授权失效", (string)Api(off, "getdepart", new { })["Message"]);
            Assert.Equal("接口方法不存在", (string)Api(on, "nothing", new { })["Message"]);
            Assert.Equal("列表编码不存在", (string)Api(on, "getdata", new { RptCode = "none" })["Message"]);
            Assert.Equal("GUID空", (string)Api(on, "addorupdatedata", new { RptCode = "x" })["Message"]);
            // AddTable creates a fresh table with no flow, so its _2 report exists but is unbound.
            Assert.Equal("该列表未绑定流程", (string)Api(on, "getflowstatus", new { RptCode = AddTable() + "_2" })["Message"]);
        }

        [Fact]
        public void Api_getdepart_lists_the_departments()
        {
            server.Login();
            string appId = Uniq("app");
            AddSyncApp(appId);
            JObject response = Api(appId, "getdepart", new { });
            Assert.Equal(0, (int)response["Status"]);
            // A department named 本单位 must exist before this test adds any. Later tests find the
            // root by that name.
            Assert.Contains(Data(response), d => (string)d["DeptName"] == "本单位");
        }

        [Fact]
        public void Api_getuser_lists_users_above_a_version()
        {
            server.Login();
            string appId = Uniq("app");
            AddSyncApp(appId);
            // Ver 0 asks for users above version 0, so the admin account is included.
            JToken users = Data(Api(appId, "getuser", new { Ver = 0 }));
            Assert.Contains(users, u => (string)u["Code"] == "admin");
        }

        [Fact]
        public void Api_addorupdatedepart_adds_then_updates_a_department()
        {
            server.Login();
            string appId = Uniq("app"), guid = Uniq("g");
            AddSyncApp(appId);
            Assert.Equal("成功", (string)Api(appId, "addorupdatedepart", new { DeptGUID = guid, DeptName = "甲", DeptCode = "J", Status = 1 })["Message"]);
            Assert.Equal("成功", (string)Api(appId, "addorupdatedepart", new { DeptGUID = guid, DeptName = "乙", DeptCode = "J", Status = 1 })["Message"]);
            JToken depart = Data(Api(appId, "getdepart", new { })).Single(d => (string)d["DeptGUID"] == guid);
            Assert.Equal("乙", (string)depart["DeptName"]);
            // Saving the same DeptGUID twice updates one row rather than adding a second. The
            // version counts the saves: 2 after the add and one update.
            Assert.Equal(2, (int)depart["Ver"]);

            // a move to another parent and a status-only change are saved
            string parent = Uniq("g");
            // This add is not checked; it only has to exist as a parent for the next two calls.
            Api(appId, "addorupdatedepart", new { DeptGUID = parent, DeptName = "丁", Status = 1 });
            Assert.Equal("成功", (string)Api(appId, "addorupdatedepart", new { DeptGUID = guid, DeptName = "乙", DeptCode = "J", PDeptGUID = parent, Status = 1 })["Message"]);
            Assert.Equal("成功", (string)Api(appId, "addorupdatedepart", new { DeptGUID = guid, DeptName = "乙", DeptCode = "J", PDeptGUID = parent, Status = 0 })["Message"]);
            depart = Data(Api(appId, "getdepart", new { })).Single(d => (string)d["DeptGUID"] == guid);
            Assert.Equal(parent, (string)depart["PDeptGUID"]);
            Assert.Equal(0, (int)depart["Status"]);

            // the root edited with an empty or no parent stays the root, and departments can still be added below it
            JToken root = Data(Api(appId, "getdepart", new { })).Single(d => (string)d["DeptName"] == "本单位");
            string rootGuid = (string)root["DeptGUID"];
            // Sending PDeptGUID as "" and then leaving it out must both keep the root's parent
            // empty. The second call also restores the root's original DeptCode, because other
            // tests share this server and its root.
            Assert.Equal("成功", (string)Api(appId, "addorupdatedepart", new { DeptGUID = rootGuid, DeptName = "本单位", DeptCode = "R", PDeptGUID = "", Status = 1 })["Message"]);
            Assert.Equal("成功", (string)Api(appId, "addorupdatedepart", new { DeptGUID = rootGuid, DeptName = "本单位", DeptCode = (string)root["DeptCode"], Status = 1 })["Message"]);
            Assert.Equal("", (string)Data(Api(appId, "getdepart", new { })).Single(d => (string)d["DeptGUID"] == rootGuid)["PDeptGUID"]);
            // Adding a department with no parent must still succeed after the root has been
            // edited.
            Assert.Equal("成功", (string)Api(appId, "addorupdatedepart", new { DeptGUID = Uniq("g"), DeptName = "戊", Status = 1 })["Message"]);
        }

        [Fact]
        public void Api_addorupdateuser_adds_a_user_in_a_department()
        {
            server.Login();
            string appId = Uniq("app"), dept = Uniq("g"), guid = Uniq("g");
            AddSyncApp(appId);
            Api(appId, "addorupdatedepart", new { DeptGUID = dept, DeptName = "丙", Status = 1 });
            var user = new { GUID = guid, DeptGUID = dept, Code = guid, Name = "张三", Email = "z@x", Phone = "1", Status = 1 };
            Assert.Equal("成功", (string)Api(appId, "addorupdateuser", user)["Message"]);
            // Resending identical user data is reported as 未变化 rather than as a save.
            Assert.Equal("未变化", (string)Api(appId, "addorupdateuser", user)["Message"]);
            JToken synced = Data(Api(appId, "getuser", new { Ver = 0 })).Single(u => (string)u["UserGUID"] == guid);
            Assert.Equal(dept, (string)synced["DeptGUID"]);

            // a move to another department is saved
            string other = Uniq("g");
            Api(appId, "addorupdatedepart", new { DeptGUID = other, DeptName = "丁", Status = 1 });
            // Only DeptGUID differs from the first payload, which is enough for the call to count
            // as a change and return 成功.
            Assert.Equal("成功", (string)Api(appId, "addorupdateuser", new { GUID = guid, DeptGUID = other, Code = guid, Name = "张三", Email = "z@x", Phone = "1", Status = 1 })["Message"]);
            Assert.Equal(other, (string)Data(Api(appId, "getuser", new { Ver = 0 })).Single(u => (string)u["UserGUID"] == guid)["DeptGUID"]);
        }

        [Fact]
        public void Api_getdata_pulls_the_rows_of_a_list_report()
        {
            server.Login();
            string appId = Uniq("app"), table = AddTable();
            AddSyncApp(appId);
            // The key is sent in lower case here, and the value is read back under FIELD_1.
            Api(appId, "addorupdatedata", new { RptCode = table + "_1", GUID = "r1", DataList = new[] { new { Key = "field_1", Val = "甲" } } });
            // Rows are written through the _1 report code and read through _2; PageIndex starts at
            // 1.
            JToken data = Data(Api(appId, "getdata", new { RptCode = table + "_2", PageIndex = 1, Ver = 0 }));
            Assert.Equal(1, (int)data["Total"]);
            Assert.Equal("甲", (string)data["Model"][0]["FIELD_1"]);
        }

        [Fact]
        public void Api_addorupdatedata_inserts_then_updates_by_guid()
        {
            server.Login();
            string appId = Uniq("app"), table = AddTable();
            AddSyncApp(appId);
            // Both rows use GUID "r1", so the second call must find and edit the first row instead
            // of inserting a new one.
            object Row(string v) { return new { RptCode = table + "_1", GUID = "r1", DataList = new[] { new { Key = "FIELD_1", Val = v } } }; }
            Assert.Equal("新建成功", (string)Api(appId, "addorupdatedata", Row("甲"))["Message"]);
            Assert.Equal("编辑成功", (string)Api(appId, "addorupdatedata", Row("乙"))["Message"]);
            // Single shows that the edit added no second row, and the edited row is still returned
            // for Ver 1.
            JToken rows = Data(Api(appId, "getdata", new { RptCode = table + "_2", PageIndex = 1, Ver = 1 }))["Model"];
            Assert.Equal("乙", (string)rows.Single()["FIELD_1"]);
        }

        [Fact]
        public void Api_getflowstatus_gives_status_and_latest_node_message()
        {
            server.Login();
            string appId = Uniq("app"), table = AddTable();
            AddSyncApp(appId);
            Api(appId, "addorupdatedata", new { RptCode = table + "_1", GUID = "r1", DataList = new[] { new { Key = "FIELD_1", Val = "甲" } } });
            // query_report by the table's _2 code gives the report id that add_flow binds the flow
            // to and that submit_process targets.
            string rpt = (string)First("query_report", "KEYWORD", table + "_2")["ID"];
            string flow = (string)server.Call("add_flow", "NAME", "审批", "CODE", Uniq("fl"), "RPTID", rpt)["Data"][0];
            // The node's OKMSG is what getflowstatus must report as StatusTxt once the row has
            // been submitted.
            server.Call("add_flownode", "PID", flow, "NAME", "提交", "SN", "1", "OKMSG", "已提交", "REMSG", "退回");
            // submit_process takes the row's server-side ID, not the api GUID "r1", so the ID is
            // read through getdata first.
            string id = (string)Data(Api(appId, "getdata", new { RptCode = table + "_2", PageIndex = 1 }))["Model"][0]["ID"];
            Assert.True((bool)server.Call("submit_process", "RPTID", rpt, "ID", id)["Success"]);
            JToken status = Data(Api(appId, "getflowstatus", new { RptCode = table + "_2", GUID = "r1" })).Single();
            Assert.Equal("已提交", (string)status["StatusTxt"]);
            Assert.Equal("管理员提交", (string)status["Message"]);
        }

        // ---- access log

        [Fact]
        public void Each_page_and_designer_call_writes_a_log_row()
        {
            server.Login();
            string mark = Uniq("m");
            // The mark rides in the page's query string and in the add_dictype NAME, so a keyword
            // search for it under MODULE 8 finds exactly these two log rows.
            Page("biz/dic/dictree.html?x=" + mark);
            server.Call("add_dictype", "NAME", mark);
            JToken rows = server.Call("query_log", "KEYWORD", mark, "MODULE", "8")["Data"];
            // The page view and the designer call each wrote one row. add_dictype ran second but
            // is expected first, so the list runs newest first.
            Assert.Equal(2, rows.Count());
            Assert.Contains(rows, r => ((string)r["URL"]).EndsWith("/biz/dic/dictree.html?x=" + mark));
            Assert.Equal(new[] { "字典类新建", "字典列表页面" }, rows.Select(r => (string)r["PAGENAME"])); // each by its own entry
        }

        [Fact]
        public void Query_log_filters_by_date()
        {
            server.Login();
            string mark = Uniq("m");
            server.Call("add_dictype", "NAME", mark);
            // DATE is a day in yyyy-MM-dd form taken from the local clock, and 2001-01-01 matches
            // no row written by this test.
            Assert.Equal(1, (int)server.Call("query_log", "KEYWORD", mark, "DATE", DateTime.Now.ToString("yyyy-MM-dd"))["Total"]);
            Assert.Equal(0, (int)server.Call("query_log", "KEYWORD", mark, "DATE", "2001-01-01")["Total"]);
        }

        [Fact]
        public void View_log_shows_one_row_of_the_user()
        {
            server.Login();
            string mark = Uniq("m");
            server.Call("add_role", "NAME", mark, "DATASCOPETYPE", "1");
            // The log row is reached through query_log by the role name. add_role is logged as
            // MODULE 4 under its own page name.
            JObject row = First("view_log", "ID", (string)First("query_log", "KEYWORD", mark)["ID"]);
            Assert.Equal("角色新建", (string)row["PAGENAME"]);
            Assert.Equal(4, (int)row["MODULE"]);
        }

        [Fact]
        public void Another_user_can_neither_delete_nor_view_what_is_not_theirs()
        {
            server.Login();
            string mark = Uniq("m");
            string type = AddDictype(mark), dic = AddDic(type, mark), app = AddSyncApp(mark);
            string log = (string)First("query_log", "KEYWORD", mark)["ID"];
            // From here on, calls run as a different account, while every record created above
            // belongs to the first one.
            server.LoginAsNewUser();
            Assert.Equal("未找到！", (string)server.Call("del_dictype", "ID", type)["ErrorString"]);
            Assert.Equal("未找到！", (string)server.Call("del_dic", "ID", dic)["ErrorString"]);
            Assert.Equal("未找到！", (string)server.Call("del_syncapp", "ID", app)["ErrorString"]);
            Assert.Equal("未找到！", (string)server.Call("view_log", "ID", log)["ErrorString"]);
            Assert.DoesNotContain(server.Call("query_dictype")["Data"], t => (string)t["NAME"] == mark);
            Assert.DoesNotContain(server.Call("query_dic_tree")["Data"], n => (string)n["Name"] == mark + "[" + mark + "]");
            // An add call that carries an ID edits that record. Editing another user's record
            // fails with the same not-found text as deleting or viewing it.
            Assert.Equal("未找到！", (string)server.Call("add_dictype", "ID", type, "NAME", "x")["ErrorString"]);
            Assert.Equal("未找到！", (string)server.Call("add_dic", "ID", dic, "NAME", "x", "CODE", "x")["ErrorString"]);
            Assert.Equal("未找到！", (string)server.Call("add_syncapp", "ID", app, "TBFMC", "x", "YYMC", "x", "YYID", "x", "MY", "x")["ErrorString"]);
        }

        // ---- plugins, pages, demo data

        [Fact]
        public void Post_to_plugins_runs_the_plugin()
        {
            // The JSON goes URL-encoded in the form field STRIN. The plugin answers in plain text
            // naming the empty key, or with an empty string when every key has a value.
            string Check(string json) { return server.Post("plugins/DemoPlugin/RequiredCheck", "STRIN=" + HttpUtility.UrlEncode(json), "application/x-www-form-urlencoded"); }
            Assert.Equal("不能为空: b", Check("{\"a\":\"1\",\"b\":\"\"}"));
            Assert.Equal("", Check("{\"a\":\"1\",\"b\":\"2\"}"));
        }

        [Fact]
        public void Pages_open_through_the_server_and_designer_pages_only_for_an_admin()
        {
            // PageList pairs a file name (Key) with a directory (Val). For example, Key
            // "dictree.html" and Val "/biz/dic/" give the path biz/dic/dictree.html, and only
            // entries starting with / are kept.
            string[] pages = new Business.HtmlInterceptor().PageList.Where(p => p.Val.StartsWith("/") && !p.Val.StartsWith("/demo/"))
                .Select(p => p.Val.Substring(1) + p.Key).ToArray(); // every page the app registers, the product's documents aside
            string[] designer = { "biz/depart/", "biz/dic/", "biz/flow/", "biz/privilege/", "biz/report/", "biz/setting/", "biz/table/", "biz/manage.", "biz/portal." };
            server.Login();
            foreach (string page in pages)
                Assert.DoesNotMatch("页面未注册|无权访问|出现问题", Page(page));
            Assert.Equal("对不起，出现问题！请联系系统管理员。", Page("about.html")); // a listed page whose file is missing: no error details
            server.LoginAsNewUser();
            foreach (string page in pages)
                if (designer.Any(page.StartsWith)) Assert.Equal("无权访问该页面 " + Path.GetFileName(page), Page(page));
                else Assert.DoesNotMatch("页面未注册|无权访问|出现问题", Page(page));
        }

        [Fact]
        public void Fetchcld1_gives_events_of_the_current_month_only()
        {
            // Two events are expected in the current month and none in January 2001, so the result
            // depends on the year and month passed.
            Assert.Equal(2, server.Call("fetchcld1", "year", DateTime.Now.Year.ToString(), "month", DateTime.Now.Month.ToString())["Data"].Count());
            Assert.Empty(server.Call("fetchcld1", "year", "2001", "month", "1")["Data"]);
        }

        [Fact]
        public void Fetchcld2_gives_the_cells_of_a_month()
        {
            JToken cells = server.Call("fetchcld2", "year", DateTime.Now.Year.ToString(), "month", DateTime.Now.Month.ToString())["Data"];
            // Each cell carries a planCldCellDataList, and at least one cell in the current month
            // must hold the named plan.
            Assert.Contains(cells, c => c["planCldCellDataList"].Any(p => (string)p["PLANNAME"] == "你好，世界！1"));
        }

        [Fact]
        public void Fetchtreetable_gives_tree_rows()
        {
            JToken rows = server.Call("fetchtreetable")["Data"];
            // Single fails if no row, or more than one row, has both PID 0 and ID 1.
            Assert.Equal("泛依UI框架", (string)rows.Single(r => (int)r["PID"] == 0 && (int)r["ID"] == 1)["NAME"]);
        }

        [Fact]
        public void Fetchmultiheadertable_gives_a_cross_table_sample()
        {
            JToken table = server.Call("fetchmultiheadertable")["Data"][0];
            // The sample must report two header levels across in max_x_level, while x_header only
            // has to be non-empty.
            Assert.Equal(2, (int)table["max_x_level"]);
            Assert.NotEmpty(table["x_header"]);
        }
    }
}
