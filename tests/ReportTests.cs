/*
 * Exercises the page designer, page elements, record entry and listing, and the cross-tab
 * statistic through the shared test server. NewSchool builds an app with a class table of two
 * records and a student table of six fields, picks up the student table's form, list and statistic
 * pages by TYPE 1, 2 and 4, and saves four students; the filter, sort and sum expectations of
 * later facts are worked out from those four rows. The statistic facts fill the X and Y title
 * structures through add_report_elem before calling statistic, and the last fact runs against a
 * separate server in MySQL mode.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Dornelor;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.TableTests;

namespace Tests
{
    /// <summary>
    /// 页面（报表）、页面要素、数据录入与列表、统计，经服务器；扩展过程在 MySQL 模式的服务器上
    /// </summary>
    [Collection("server")]
    public class ReportTests
    {
        readonly TestServer server;

        public ReportTests(TestServer server)
        {
            this.server = server;
        }

        /// <summary>一个应用里的学生表（姓名 必填、年龄、成绩、入学、学历 字典、班级 外键）和班级表，各有几条记录</summary>
        class School
        {
            /// <summary>
            /// App and the class table id, plus the student table and its form, list and statistic
            /// pages.
            /// </summary>
            public int App, Table, Form, List, Stat, Class;
            /// <summary>
            /// Code is the student table's CODE from Tbl_table and serves as the SQL table name in
            /// the checks.
            /// </summary>
            public string Code, Name;
            /// <summary>
            /// The six student field ids in column order, so F[i] is the field behind FIELD_(i+1):
            /// F[2] the score, F[4] the dictionary field, F[5] the class reference.
            /// </summary>
            public int[] F;
        }

        /// <summary>
        /// An instance method so it can be passed as a delegate to NewField, the same way the MySQL
        /// fact passes its own server's Call.
        /// </summary>
        JObject Call(string optype, params string[] form)
        {
            return server.Call(optype, form);
        }

        /// <summary>
        /// Finds a table's page of one TYPE (1 form, 2 list, 4 statistic, as NewSchool uses them);
        /// int.Parse throws if there is none.
        /// </summary>
        static int Rpt(int table, int type)
        {
            return int.Parse(Scalar("select ID from Rpt_report where TABLEID = " + table + " and TYPE = " + type));
        }

        School NewSchool()
        {
            // Six hex digits make the name unique; Substring(2) below drops the first two
            // characters so the class table name carries the same suffix.
            School s = new School { Name = "学生" + Guid.NewGuid().ToString("N").Substring(0, 6) };
            s.App = Id(Call("add_resource", "NAME", "学校" + s.Name, "RESTYPE", "1"));
            s.Class = Id(Call("add_table", "NAME", "班级" + s.Name.Substring(2), "APPID", s.App.ToString()));
            NewField(Call, s.Class, "班名", "3");
            // Two class records; student rows refer to them by id, 1 and 2, in FIELD_6.
            foreach (string n in new[] { "一班", "二班" })
                Id(Call("add_form", "RPTID", Rpt(s.Class, 1).ToString(), "appid", s.App.ToString(), "FIELD_1", n));
            s.Table = Id(Call("add_table", "NAME", s.Name, "APPID", s.App.ToString()));
            s.Code = Scalar("select CODE from Tbl_table where ID = " + s.Table);
            // The order fixes FIELD_1 to FIELD_6: the name is required (REQ 1), the degree field
            // uses the dictionary with CODE edu_code, and the class field's WJ names the class
            // table.
            s.F = new[]
            {
                NewField(Call, s.Table, "姓名", "3", "REQ", "1"), NewField(Call, s.Table, "年龄", "1"),
                NewField(Call, s.Table, "成绩", "2"), NewField(Call, s.Table, "入学", "4"),
                NewField(Call, s.Table, "学历", "3", "ZDBS", Scalar("select ID from Sz_dictype where CODE = 'edu_code'")),
                NewField(Call, s.Table, "班级", "1", "WJ", s.Class.ToString())
            };
            s.Form = Rpt(s.Table, 1);
            s.List = Rpt(s.Table, 2);
            s.Stat = Rpt(s.Table, 4);
            // Four rows that later facts count on: two per class, two each with degree 4 and 5,
            // three entered in 2024, and scores 90, 75, 60 and 88.
            Save(s, "张三", "18", "90", "2024-09-01", "5", "1");
            Save(s, "李四", "20", "75", "2023-09-01", "4", "2");
            Save(s, "王五", "19", "60", "2024-03-01", "5", "1");
            Save(s, "赵六", "21", "88", "2024-05-05", "4", "2");
            return s;
        }

        /// <summary>add_form 新增一条，值依次为 FIELD_1..</summary>
        int Save(School s, params string[] values)
        {
            // Values pair with FIELD_1, FIELD_2 and so on in order, so Save(s, "x", "18") sends
            // FIELD_1=x and FIELD_2=18 and leaves the other fields out.
            return Id(Call("add_form", new[] { "RPTID", s.Form.ToString(), "appid", s.App.ToString() }
                .Concat(values.SelectMany((v, i) => new[] { "FIELD_" + (i + 1), v })).ToArray()));
        }

        JObject Data(School s, params string[] filters)
        {
            return Call("query_data", new[] { "RPTID", s.List.ToString(), "appid", s.App.ToString() }.Concat(filters).ToArray());
        }

        /// <summary>
        /// FIELD_1, the name, of every Model row, in the order returned.
        /// </summary>
        static string[] Names(JObject list)
        {
            return list["Model"].Select(r => (string)r["FIELD_1"]).ToArray();
        }

        /// <summary>
        /// Finds the page's structure of one TYPE whose parent has parentType; (11, 100) and (11,
        /// 10) give the X and Y title nodes the statistic facts fill. int.Parse throws if none
        /// matches.
        /// </summary>
        static int Structure(int rpt, int type, int parentType)
        {
            return int.Parse(Scalar("select s.ID from Rpt_reportstructure s join Rpt_reportstructure p on s.PID = p.ID where s.REPORTID = "
                + rpt + " and s.TYPE = " + type + " and p.TYPE = " + parentType));
        }

        /// <summary>表单页面上绑定字段的表单域</summary>
        static int FieldStructure(int rpt, int field)
        {
            // The underscore in the LIKE pattern matches any one character, so element names such
            // as HBDZD and DBDZD both match.
            return int.Parse(Scalar("select s.ID from Rpt_reportstructure s join Rpt_reportelement e on e.STRUCTUREID = s.ID where s.REPORTID = "
                + rpt + " and e.ELEMENTNAME like '_BDZD' and e.ELEMENTVALUE = '" + field + "'"));
        }

        [Fact]
        public void Add_report_makes_a_page_with_its_code_and_a_statistics_page_gets_its_axis_tree()
        {
            server.Login();
            School s = NewSchool();
            // BBLX 4 makes a statistic page whose CODE is the table code plus "_4"; it starts with
            // nine structure rows, listed here sorted by TYPE.
            int r = Id(Call("add_report", "NAME", "学生汇总2", "BBLX", "4", "BG", s.Table.ToString(), "SORT", "5"));
            Assert.Equal(s.Code + "_4", Scalar("select CODE from Rpt_report where ID = " + r));
            Assert.Equal("3,3,4,10,11,11,13,100,200", Scalar("select group_concat(TYPE) from (select TYPE from Rpt_reportstructure where REPORTID = " + r + " order by TYPE)"));
            // Passing ID renames the same page instead of adding another.
            Id(Call("add_report", "ID", r.ToString(), "NAME", "学生统计", "BBLX", "4"));
            Assert.Equal("学生统计", Scalar("select NAME from Rpt_report where ID = " + r));
        }

        [Fact]
        public void View_report_returns_the_page_and_its_table_name()
        {
            server.Login();
            School s = NewSchool();
            JObject r = Call("view_report", "ID", s.List.ToString());
            Assert.Equal(s.Name + "列表", (string)r["Data"][0]["NAME"]);
            // MSG is the table name followed by "###"; a page with BG 0 has no table and reads
            // just "###".
            Assert.Equal(s.Name + "###", (string)r["MSG"]);
            int none = Id(Call("add_report", "NAME", "无表页面", "BBLX", "1", "BG", "0"));
            Assert.Equal("###", (string)Call("view_report", "ID", none.ToString())["MSG"]);
        }

        [Fact]
        public void Query_report_lists_the_pages_of_an_app_with_type_table_and_app_names()
        {
            server.Login();
            School s = NewSchool();
            JObject r = Call("query_report", "APPID", s.App.ToString(), "KEYWORD", s.Name, "ORDERBY", "3", "ORDERTYPE", "1");
            // Three pages match the keyword, and ORDERBY 3 with ORDERTYPE 1 returns them as form,
            // list, statistic.
            Assert.Equal(3, (int)r["Total"]);
            Assert.Equal(new[] { "表单页面", "列表页面", "统计页面" }, r["Data"].Select(x => (string)x["TYPE_TEXT"]));
            Assert.All(r["Data"], x => Assert.Equal(s.Name + "|学校" + s.Name, x["TABLE_NAME"] + "|" + x["APPNAME"]));
            // Without a keyword the app has six pages, three per table, and ORDERBY 0 returns them
            // in ordinal CODE order.
            string[] codes = Call("query_report", "APPID", s.App.ToString(), "ORDERBY", "0")["Data"].Select(x => (string)x["CODE"]).ToArray();
            Assert.Equal(6, codes.Length);
            Assert.Equal(codes.OrderBy(c => c, StringComparer.Ordinal), codes);
        }

        [Fact]
        public void Fetch_app_rpt_tree_hangs_the_pages_under_their_app()
        {
            server.Login();
            School s = NewSchool();
            JToken[] nodes = Call("fetch_app_rpt_tree")["Data"].ToArray();
            // The app is a Type 1 node; its pages are Type 2 nodes with PID set to the app id and
            // BizID to the page id.
            Assert.Contains(nodes, n => (int)n["Id"] == s.App && (int)n["Type"] == 1);
            int[] pages = nodes.Where(n => (int)n["PID"] == s.App && (int)n["Type"] == 2).Select(n => (int)n["BizID"]).ToArray();
            Assert.Superset(new[] { Rpt(s.Class, 1), s.Form, s.List, s.Stat }.ToHashSet(), pages.ToHashSet());
        }

        [Fact]
        public void Del_report_deletes_the_page()
        {
            server.Login();
            School s = NewSchool();
            Assert.True((bool)Call("del_report", "ID", s.Stat.ToString())["Success"]);
            // Once deleted, view_report answers with the not-found text.
            Assert.Equal("未找到！", (string)Call("view_report", "ID", s.Stat.ToString())["ErrorString"]);
        }

        [Fact]
        public void Add_report_elem_adds_a_tab_page_and_edits_a_form_field_onto_it()
        {
            server.Login();
            School s = NewSchool();
            // The new tab page's id is used as HSZBQY in the edit below.
            int tab = Id(Call("add_report_elem", "RPTID", s.Form.ToString(), "TYPE", "form_tabpage", "IBQYMC", "基本信息", "ISORT", "1"));
            // The structure bound to the age field, found through its bind element.
            int st = FieldStructure(s.Form, s.F[1]);
            // The edit passes the existing structure id and gets the same id back; HKJBXXS becomes
            // the CONTROLTYPE that query_formfield reports.
            Assert.Equal(st, Id(Call("add_report_elem", "ID", st.ToString(), "RPTID", s.Form.ToString(), "TYPE", "form_field",
                "HKJBXXS", "2", "HSZBQY", tab.ToString(), "HKJTS", "周岁")));
            JToken age = Call("query_formfield", "RPTID", s.Form.ToString(), "appid", s.App.ToString())["Data"].Single(f => (string)f["FIELDCODE"] == "FIELD_2");
            Assert.Equal(2 + "|" + tab, age["CONTROLTYPE"] + "|" + age["TABPAGEID"]);
            Assert.Equal("周岁", Scalar("select ELEMENTVALUE from Rpt_reportelement where STRUCTUREID = " + st + " and ELEMENTNAME = 'HKJTS'"));
        }

        [Fact]
        public void Batch_add_report_elem_binds_every_new_field()
        {
            server.Login();
            School s = NewSchool();
            // A second form page on the student table; the structure count of 3 afterwards matches
            // the three fields bound by the batch call.
            int r = Id(Call("add_report", "NAME", "学生卡", "BBLX", "1", "BG", s.Table.ToString()));
            Assert.True((bool)Call("batch_add_report_elem", "RPTID", r.ToString(), "TYPE", "form_field", "FIELDIDS", s.F[0] + "," + s.F[1] + "," + s.F[3])["Success"]);
            // The control type follows the field: the name and age fields get 1, the entry date 8.
            Assert.Equal(new[] { "1", "1", "8" }, new[] { 0, 1, 3 }.Select(i => Scalar(
                "select ELEMENTVALUE from Rpt_reportelement where ELEMENTNAME = 'HKJBXXS' and STRUCTUREID = " + FieldStructure(r, s.F[i]))));
            Assert.Equal("3", Scalar("select count(1) from Rpt_reportstructure where REPORTID = " + r));
        }

        [Fact]
        public void View_report_elem_returns_the_elements_with_field_names()
        {
            server.Login();
            School s = NewSchool();
            // For the degree field's structure MSG names the element kind, Reserve holds the page
            // id, and the bind element reads id#field name.
            JObject r = Call("view_report_elem", "ID", FieldStructure(s.Form, s.F[4]).ToString());
            Assert.Equal("form_field", (string)r["MSG"]);
            Assert.Equal(s.Form.ToString(), (string)r["Reserve"]);
            Assert.Equal(s.F[4] + "#学历", (string)r["Data"].Single(e => (string)e["ELEMENTNAME"] == "HBDZD")["ELEMENTVALUE"]);
            // HKJBXXS 3 for the dictionary field is the CONTROLTYPE 3 the empty form shows at that
            // position.
            Assert.Equal("3", (string)r["Data"].Single(e => (string)e["ELEMENTNAME"] == "HKJBXXS")["ELEMENTVALUE"]);
        }

        [Fact]
        public void Query_report_elem_returns_the_layout_tree()
        {
            server.Login();
            School s = NewSchool();
            JObject r = Call("query_report_elem", "RPTID", s.List.ToString());
            Assert.Equal(s.Name + "列表|2", r["Data"][0]["Name"] + "|" + r["MSG"]);
            // Skip(1) drops the page node, leaving only element nodes to count.
            string[] names = r["Data"].Skip(1).Select(n => (string)n["Name"]).ToArray();
            Assert.Contains("查询条件_姓名", names);
            Assert.Contains("列标题_班级", names);
            Assert.Equal(12, names.Length);
        }

        [Fact]
        public void Del_report_elem_removes_the_field_from_the_form()
        {
            server.Login();
            School s = NewSchool();
            int st = FieldStructure(s.Form, s.F[2]);
            // Deleting the structure removes its elements as well, and FIELD_3 drops out of the
            // entry form.
            Assert.True((bool)Call("del_report_elem", "ID", st.ToString())["Success"]);
            Assert.Equal("0", Scalar("select count(1) from Rpt_reportelement where STRUCTUREID = " + st));
            Assert.DoesNotContain("FIELD_3", Call("query_formfield", "RPTID", s.Form.ToString(), "appid", s.App.ToString())["Data"].Select(f => (string)f["FIELDCODE"]));
        }

        [Fact]
        public void Fetch_all_key_lists_tab_pages_and_the_table_to_group_by()
        {
            server.Login();
            School s = NewSchool();
            int tab = Id(Call("add_report_elem", "RPTID", s.Form.ToString(), "TYPE", "form_tabpage", "IBQYMC", "其他"));
            // For form_fromlist the keys are the form's tab pages as Code|Name|Type with Type
            // "BQY"; this form has only the one new tab.
            Assert.Equal(tab + "|其他|BQY", string.Join("|", Call("fetch_all_key", "RPTID", s.Form.ToString(), "TYPE", "form_fromlist")["KeyList"]
                .Select(k => k["Code"] + "|" + k["Name"] + "|" + k["Type"])));
            // For a statistic title the single key is the student table, its id as Code and its
            // name as Name.
            JToken key = Call("fetch_all_key", "RPTID", s.Stat.ToString(), "TYPE", "group_fh_title")["KeyList"].Single();
            Assert.Equal(s.Table + "|" + s.Name, key["Code"] + "|" + key["Name"]);
        }

        [Fact]
        public void Query_formfield_returns_the_entry_form_empty_and_with_a_record()
        {
            server.Login();
            School s = NewSchool();
            JToken[] empty = Call("query_formfield", "RPTID", s.Form.ToString(), "appid", s.App.ToString())["Data"].ToArray();
            // Control types in field order: 1 for name, age and score, 8 for the date, 3 for the
            // dictionary field and 7 for the class reference.
            Assert.Equal("1,1,1,8,3,7", string.Join(",", empty.Select(f => f["CONTROLTYPE"])));
            Assert.True((bool)empty[0]["REQUIRED"]);
            // The dictionary field offers seven keys, the same count the column list and
            // query_groupval give below.
            Assert.Equal(7, empty[4]["KEYS"].Count());
            int id = Save(s, "钱八", "22", "66", "2022-01-02", "6", "2");
            JToken[] full = Call("query_formfield", "RPTID", s.Form.ToString(), "appid", s.App.ToString(), "ID", id.ToString())["Data"].ToArray();
            // With an ID the form comes filled: the class reference reads name#id, while the
            // dictionary field keeps its code 6.
            Assert.Equal("钱八|22|6|二班#2", string.Join("|", new[] { 0, 1, 4, 5 }.Select(i => full[i]["FIELDVALUE"])));
        }

        [Fact]
        public void Add_form_inserts_and_edits_a_record_through_its_extension_plugin()
        {
            server.Login();
            School s = NewSchool();
            // Attaches an extension plugin to the form with trigger 5; the saves below still have
            // to succeed.
            Id(Call("add_report_elem", "RPTID", s.Form.ToString(), "TYPE", "form_extendplugin",
                "QKZDLLMC", "DemoPlugin.dll", "QKZLXMC", "DemoPlugin.RequiredCheck", "QKZTRIGGER", "5"));
            int id = Save(s, "孙七", "17", "59.5", "2024-02-29", "3", "1");
            // Values are stored as sent, 59.5 kept with its fraction, and a new row has VER 1.
            Assert.Equal("孙七|17|59.5|3|1|1", Scalar("select FIELD_1 || '|' || FIELD_2 || '|' || FIELD_3 || '|' || FIELD_5 || '|' || FIELD_6 || '|' || VER from " + s.Code + " where ID = " + id));
            // The edit sends only FIELD_1 and FIELD_3, so the age keeps 17 and VER rises to 2.
            Assert.Equal(id, Id(Call("add_form", "RPTID", s.Form.ToString(), "appid", s.App.ToString(), "ID", id.ToString(), "FIELD_1", "孙七七", "FIELD_3", "61")));
            Assert.Equal("孙七七|17|61|2", Scalar("select FIELD_1 || '|' || FIELD_2 || '|' || FIELD_3 || '|' || VER from " + s.Code + " where ID = " + id));
        }

        [Fact]
        public void Query_queryfield_returns_the_list_filters_with_dictionary_items_and_years()
        {
            server.Login();
            School s = NewSchool();
            JToken[] q = Call("query_queryfield", "RPTID", s.List.ToString())["Data"].ToArray();
            // Filter control types differ from the form's: age and score become 2, the date 7, and
            // the class reference 1.
            Assert.Equal("FIELD_1:1,FIELD_2:2,FIELD_3:2,FIELD_4:7,FIELD_5:3,FIELD_6:1", string.Join(",", q.Select(f => f["FIELDCODE"] + ":" + f["CONTROLTYPE"])));
            // The date filter offers the years found in the data, ascending: 2023 and 2024.
            Assert.Equal("2023,2024", string.Join(",", q[3]["KEYS"].Select(k => k["Code"])));
            Assert.Equal("本科", (string)q[4]["KEYS"].Single(k => (string)k["Code"] == "5")["Name"]);
        }

        [Fact]
        public void Query_colfield_returns_the_list_columns()
        {
            server.Login();
            School s = NewSchool();
            JToken[] c = Call("query_colfield", "RPTID", s.List.ToString())["Data"].ToArray();
            // Columns come in field order with the same ids as F.
            Assert.Equal(s.F, c.Select(f => (int)f["FIELDID"]));
            Assert.Equal("姓名,年龄,成绩,入学,学历,班级", string.Join(",", c.Select(f => f["FIELDNAME"])));
            Assert.Equal(7, c[4]["KEYS"].Count());
        }

        [Fact]
        public void Query_data_pages_filters_sorts_and_keeps_to_the_own_rows()
        {
            server.Login();
            School s = NewSchool();
            // A row put straight into the table with another ADDUSERID; query_data leaves it out,
            // so Total stays 4.
            TableTests.Db.ExecuteSQLWithResult("insert into " + s.Code + " (FIELD_1, ADDUSERID) values ('外人', 999)");
            JObject all = Data(s);
            Assert.Equal(4, (int)all["Total"]);
            // The default order is newest first, the reverse of the Save order; the class column
            // shows the class name, not its id.
            Assert.Equal(new[] { "赵六", "王五", "李四", "张三" }, Names(all));
            Assert.Equal("二班", (string)all["Model"][0]["FIELD_6"]);
            // Part of a name finds its row.
            Assert.Equal(new[] { "张三" }, Names(Data(s, "FIELD_1", "张")));
            // min_ sets a lower bound that includes the bound itself: ages 20 and 21.
            Assert.Equal(new[] { "赵六", "李四" }, Names(Data(s, "min_FIELD_2", "20")));
            // year_ matches the year of a date: the three rows entered in 2024.
            Assert.Equal(new[] { "赵六", "王五", "张三" }, Names(Data(s, "year_FIELD_4", "2024")));
            // The dictionary filter matches the code exactly: degree 5 on two rows.
            Assert.Equal(new[] { "王五", "张三" }, Names(Data(s, "FIELD_5", "5")));
            // ORDERBY takes a field id; ORDERTYPE 1 sorts by score ascending: 60, 75, 88, 90.
            Assert.Equal(new[] { "王五", "李四", "赵六", "张三" }, Names(Data(s, "ORDERBY", s.F[2].ToString(), "ORDERTYPE", "1")));
            // All four rows fit on page 1, so page 2 is empty.
            Assert.Empty(Names(Data(s, "pageindex", "2")));
        }

        [Fact]
        public void Query_data_in_the_picker_finds_a_keyword_in_any_text_column()
        {
            server.Login();
            School s = NewSchool();
            // In picker mode the call takes TABLEID rather than a page, and rows come back with a
            // NAME key instead of FIELD_ columns.
            JObject r = Call("query_data", "TABLEID", s.Table.ToString(), "showinbox", "true", "KEYWORD", "张三");
            Assert.Equal(new[] { "张三" }, r["Model"].Select(x => (string)x["NAME"]));
        }

        [Fact]
        public void Query_data_lists_on_once_a_text_field_is_taken_off_the_form()
        {
            server.Login();
            School s = NewSchool();
            // The required name field is taken off the form; listing must still work and count all
            // four rows.
            Assert.True((bool)Call("del_report_elem", "ID", FieldStructure(s.Form, s.F[0]).ToString())["Success"]);
            JObject r = Data(s);
            Assert.True((bool)r["Success"], (string)r["ErrorString"]);
            Assert.Equal(4, (int)r["Total"]);
        }

        [Fact]
        public void Del_data_deletes_a_record()
        {
            server.Login();
            School s = NewSchool();
            int id = Save(s, "周九");
            // del_data goes through the form page; the list still shows the four rows from
            // NewSchool afterwards.
            Assert.True((bool)Call("del_data", "RPTID", s.Form.ToString(), "appid", s.App.ToString(), "ID", id.ToString())["Success"]);
            Assert.Equal("0", Scalar("select count(1) from " + s.Code + " where ID = " + id));
            Assert.Equal(4, (int)Data(s)["Total"]);
        }

        [Fact]
        public void Query_groupval_returns_the_values_of_a_dictionary_department_or_foreign_key_field()
        {
            server.Login();
            School s = NewSchool();
            Assert.Equal(7, Call("query_groupval", "FIELDID", s.F[4].ToString())["Data"].Count());
            // ORGKEY 1 makes a department field, whose values include the name that department 1
            // has.
            int dept = NewField(Call, s.Table, "部门", "1", "ORGKEY", "1");
            Assert.Contains("本单位", Call("query_groupval", "FIELDID", dept.ToString())["Data"].Select(d => (string)d["NAME"]));
            // For the class reference with showinbox the class records come back in Model, newest
            // first.
            JObject fk = Call("query_groupval", "FIELDID", s.F[5].ToString(), "TABLEID", s.Class.ToString(), "showinbox", "true");
            Assert.Equal(new[] { "二班", "一班" }, fk["Model"].Select(r => (string)r["NAME"]));
        }

        [Fact]
        public void Statistic_sums_by_class_and_degree_for_a_year_and_exports_them()
        {
            server.Login();
            School s = NewSchool();
            string r = s.Stat.ToString();
            // x and y are the X and Y title structures; subtotal is the TYPE 3 node under the X
            // root (TYPE 100).
            int x = Structure(s.Stat, 11, 100), y = Structure(s.Stat, 11, 10), subtotal = Structure(s.Stat, 3, 100);
            // X groups the students by degree, limited by MFZZ to 4 and 5, whose order also sets
            // the column order.
            Id(Call("add_report_elem", "ID", x.ToString(), "RPTID", r, "TYPE", "group_fh_title", "MLYSJB", s.Table.ToString(), "MFZZD", s.F[4].ToString(), "MFZZ", "4,5"));
            // The TYPE 13 structure sums (OHZFS 1) the score field.
            Id(Call("add_report_elem", "ID", Scalar("select ID from Rpt_reportstructure where TYPE = 13 and REPORTID = " + r), "RPTID", r,
                "TYPE", "cross_sum_element", "OHZFS", "1", "OHZZD", s.F[2].ToString()));
            // Y groups by class through the class reference, one row per class with keycode
            // y_classid.
            Id(Call("add_report_elem", "ID", y.ToString(), "RPTID", r, "TYPE", "group_fh_title", "MLYSJB", s.Class.ToString(), "MFZZD", s.F[5].ToString()));
            // A filter on the entry date, so FIELD_4=2024 below keeps only rows entered in 2024.
            Id(Call("add_report_elem", "RPTID", r, "TYPE", "query_where", "DBDZD", s.F[3].ToString(), "DKJBXXS", "3"));
            // Two more 2024 rows in class 2 with degree 5 and fractional scores.
            Save(s, "钱七", "22", "200.25", "2024-06-01", "5", "2");
            Save(s, "孙八", "23", "33.3", "2024-07-01", "5", "2");
            // Worked for 2024: class 1 has degree 5 scores 90 and 60, so 0 and 150; class 2 has 88
            // under degree 4 and 200.25 + 33.3 = 233.55 under degree 5, subtotal 321.55. The 2023
            // row is filtered out.
            JObject st = Call("statistic", "RPTID", r, "FIELD_4", "2024");
            Assert.True((bool)st["Success"], (string)st["ErrorString"]);
            // Obj holds the X column titles: the degree values in MFZZ order, then the subtotal.
            Assert.Equal("大专,本科,小计", string.Join(",", st["Obj"].Select(k => k["Name"])));
            // Cells are named f_ plus the column code: x_value for a degree column and the
            // structure id for the subtotal.
            Func<string, string> row = key => string.Join(",", new[] { x + "_4", x + "_5", subtotal.ToString() }
                .Select(c => ((decimal)st["Model"].Single(m => (string)m["keycode"] == key)["f_" + c]).ToString("0.##")));
            Assert.Equal("0,150,150", row(y + "_1"));
            Assert.Equal("88,233.55,321.55", row(y + "_2")); // the first row's sums are whole: SQLite's integer sums must not round the others
            // EXPORT=true answers with a file instead of JSON.
            byte[] xls = server.Http.PostAsync(server.Url + "handler.ashx?optype=statistic",
                new System.Net.Http.StringContent("RPTID=" + r + "&EXPORT=true", Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsByteArrayAsync().Result;
            // The OLE compound document signature that legacy .xls files begin with.
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, xls.Take(4));
            // The class name has to appear in the file as UTF-16 text.
            Assert.Contains(BitConverter.ToString(Encoding.Unicode.GetBytes("二班")), BitConverter.ToString(xls));

            // a class whose only record has no score yet sums to 0; a computed title (subtotal / 大专) whose divisor is 0 in a row leaves 0 in that cell only
            Id(Call("add_form", "RPTID", Rpt(s.Class, 1).ToString(), "appid", s.App.ToString(), "FIELD_1", "三班"));
            // FIELD_6 3 ties the record to the third class.
            Id(Call("add_form", "RPTID", s.Form.ToString(), "appid", s.App.ToString(), "FIELD_1", "周九", "FIELD_4", "2024-08-01", "FIELD_5", "5", "FIELD_6", "3"));
            string xroot = Scalar("select ID from Rpt_reportstructure where TYPE = 100 and REPORTID = " + r);
            // A computed title under the X root; the assert below reads it as the first entry of
            // Obj.
            Id(Call("add_report_elem", "PID", xroot, "RPTID", r, "TYPE", "calcu_title", "CBTMC", "小计比大专", "CJSFS", "1", "CJSEXP", "{4}/{2}"));
            st = Call("statistic", "RPTID", r, "FIELD_4", "2024");
            Assert.True((bool)st["Success"], (string)st["ErrorString"]);
            // Worked: class 2 gives 321.55 / 88 = 3.654..., shown as 3.65; classes 1 and 3 have 0
            // in the divisor column and read 0.
            Assert.Equal("0,3.65,0", string.Join(",", new[] { y + "_1", y + "_2", y + "_3" }.Select(key =>
                ((decimal)st["Model"].Single(m => (string)m["keycode"] == key)["f_" + st["Obj"][0]["Code"]]).ToString("0.##"))));

            // X also by month of the entry date (no group values); Y by degree under each class: each row keeps a code of its own
            int month = Id(Call("add_report_elem", "PID", xroot, "RPTID", r, "TYPE", "group_fh_title", "MLYSJB", s.Table.ToString(), "MFZZD", s.F[3].ToString(), "MFZFS", "1"));
            Id(Call("add_report_elem", "PID", month.ToString(), "RPTID", r, "TYPE", "cross_sum_element", "OHZFS", "1", "OHZZD", s.F[2].ToString()));
            // Degree groups under Y give one Obj2 row per class and degree, each with PCode
            // pointing at y_classid.
            Id(Call("add_report_elem", "PID", y.ToString(), "RPTID", r, "TYPE", "group_fh_title", "MLYSJB", s.Table.ToString(), "MFZZD", s.F[4].ToString(), "MFZZ", "4,5"));
            st = Call("statistic", "RPTID", r, "FIELD_4", "2024");
            Assert.True((bool)st["Success"], (string)st["ErrorString"]);
            // Finds the Obj2 row of the class and degree name, then the Model row with that code,
            // and reads the month cell.
            Func<int, string, int, string> cell = (cls, degree, m) => ((decimal)st["Model"].Single(row => (string)row["keycode"]
                == (string)st["Obj2"].Single(k => (string)k["PCode"] == y + "_" + cls && (string)k["Name"] == degree)["Code"])["f_" + month + "_" + m]).ToString("0.##");
            // Worked: class 1 degree 5 had 60 in March and 90 in September; class 2 degree 5 has 0
            // in May (the May row is degree 4), 200.25 in June and 33.3 in July.
            Assert.Equal("60,90,0,200.25,33.3", string.Join(",", cell(1, "本科", 3), cell(1, "本科", 9), cell(2, "本科", 5), cell(2, "本科", 6), cell(2, "本科", 7)));
            // The May row of class 2 carries degree 4 and score 88.
            Assert.Equal("88", cell(2, "大专", 5));
        }

        [Fact]
        public void Statistic_export_puts_each_column_title_over_its_figures()
        {
            server.Login();
            School s = NewSchool();
            string r = s.Stat.ToString();
            // MFZZ "5,4" puts the degree 5 column before degree 4, so the titles read in that
            // order.
            Id(Call("add_report_elem", "ID", Structure(s.Stat, 11, 100).ToString(), "RPTID", r, "TYPE", "group_fh_title", "MLYSJB", s.Table.ToString(), "MFZZD", s.F[4].ToString(), "MFZZ", "5,4"));
            Id(Call("add_report_elem", "ID", Scalar("select ID from Rpt_reportstructure where TYPE = 13 and REPORTID = " + r), "RPTID", r,
                "TYPE", "cross_sum_element", "OHZFS", "1", "OHZZD", s.F[2].ToString()));
            Id(Call("add_report_elem", "ID", Structure(s.Stat, 11, 10).ToString(), "RPTID", r, "TYPE", "group_fh_title", "MLYSJB", s.Class.ToString(), "MFZZD", s.F[5].ToString()));
            // GetTempFileName creates an empty file, and appending ".xls" names a separate path
            // for the export.
            string path = Path.GetTempFileName() + ".xls";
            // The export goes out as a GET with no year filter, so all rows count: class 1 has 90
            // + 60 under degree 5 and nothing under 4.
            File.WriteAllBytes(path, server.Http.GetByteArrayAsync(server.Url + "handler.ashx?optype=statistic&EXPORT=true&RPTID=" + r).Result);
            using (ExcelHelper excel = new ExcelHelper(path))
                Assert.Equal("|本科|大专|小计,一班|150|0|150", string.Join(",", excel.ExcelToDataTable("", false).Select().Take(2).Select(x => string.Join("|", x.ItemArray))));
        }

        [Fact]
        public void Report_and_form_jobs_refuse_missing_names_duplicates_and_unpermitted_calls()
        {
            server.Login();
            School s = NewSchool();
            string form = s.Form.ToString(), app = s.App.ToString();
            Assert.Equal("请输入报表名称!", (string)Call("add_report", "NAME", "", "BBLX", "1")["ErrorString"]);
            Assert.Equal("排序号格式不对!", (string)Call("add_report", "NAME", "甲", "SORT", "x")["ErrorString"]);
            Assert.Equal("请输入标题名称!", (string)Call("add_report_elem", "RPTID", s.Stat.ToString(), "TYPE", "calcu_title", "CJSFS", "1")["ErrorString"]);
            Assert.Equal("请选择计算方式!", (string)Call("add_report_elem", "RPTID", s.Stat.ToString(), "TYPE", "calcu_title", "CBTMC", "合计")["ErrorString"]);
            // The list page already has a filter bound to the name field, so binding it again is
            // refused.
            Assert.Equal("字段重复绑定！", (string)Call("add_report_elem", "RPTID", s.List.ToString(), "TYPE", "query_where", "DBDZD", s.F[0].ToString())["ErrorString"]);
            Assert.Equal("缺少参数RPTID！", (string)Call("fetch_all_key", "TYPE", "form_fromlist")["ErrorString"]);
            Assert.Equal("参数不全！", (string)Call("add_form", "FIELD_1", "甲")["ErrorString"]);
            // Adding or deleting through the list page instead of the form is refused; the message
            // begins with four spaces.
            Assert.Equal("    无权！", (string)Call("add_form", "RPTID", s.List.ToString(), "appid", app, "FIELD_1", "甲")["ErrorString"]);
            Assert.Equal("    无权！", (string)Call("del_data", "RPTID", s.List.ToString(), "appid", app, "ID", "1")["ErrorString"]);
            Assert.Equal("缺少参数id！", (string)Call("del_data", "RPTID", form, "appid", app)["ErrorString"]);
            Assert.Equal("无rptid", (string)Call("statistic")["ErrorString"]);
            // The statistic page's Y title has no grouping field yet.
            Assert.Equal("Y方向复合标题未定义分组字段，请完善~~", (string)Call("statistic", "RPTID", s.Stat.ToString())["ErrorString"]);
            // The plugin element itself is accepted; the save it triggers is what fails.
            Id(Call("add_report_elem", "RPTID", form, "TYPE", "form_extendplugin", "QKZDLLMC", "DemoPlugin.dll", "QKZLXMC", "DemoPlugin.Missing", "QKZTRIGGER", "1"));
            Assert.StartsWith("插件【", (string)Call("add_form", "RPTID", form, "appid", app, "FIELD_1", "甲")["ErrorString"]);
            // None of the refused saves stored a row: only the four from NewSchool remain.
            Assert.Equal("4", Scalar("select count(1) from " + s.Code));
        }

        [MysqlServer.Fact]
        public void Add_form_runs_the_extension_procedure_in_mysql_mode_which_refuses_a_missing_age()
        {
            // A separate server in MySQL mode, disposed when the using block ends.
            using (MysqlServer m = new MysqlServer("rpt"))
            {
                string app = Id(m.Call("add_resource", "NAME", "学校", "RESTYPE", "1")).ToString();
                int t = Id(m.Call("add_table", "NAME", "学生", "APPID", app));
                string code = m.Scalar("select CODE from Tbl_table where ID = " + t);
                foreach (string[] f in new[] { new[] { "姓名", "3" }, new[] { "年龄", "1" }, new[] { "分数", "2" } })
                    NewField(m.Call, t, f[0], f[1]);
                string form = m.Scalar("select ID from Rpt_report where TYPE = 1 and TABLEID = " + t);
                string list = m.Scalar("select ID from Rpt_report where TYPE = 2 and TABLEID = " + t);
                // If the form JSON lacks FIELD_2 the procedure sets result and leaves; otherwise
                // it sets FIELD_3 to ten times FIELD_2 for the saved row's ID.
                string body = "if JSON_EXTRACT(strin, '$.FIELD_2') is null then set result = '年龄不能为空'; leave pro_label; end if;"
                    + " update " + code + " set FIELD_3 = FIELD_2 * 10 where ID = JSON_VALUE(strin, '$.ID');";
                // A body containing delete is refused.
                Assert.Equal("扩展过程体中不能包含delete关键字！", (string)m.Call("add_report_elem", "RPTID", list, "TYPE", "form_extendpro",
                    "PKZGCMC", "fill_score", "PKZGCT", "delete from " + code + ";", "PKZTRIGGER", "2")["ErrorString"]);
                string other = m.Scalar("select CODE from Tbl_table where ID = " + Id(m.Call("add_table", "NAME", "班级", "APPID", app)));
                // Raising USERID makes the second table another user's, so a body that updates it
                // is refused even with a newline and a tab as separators; the message shows the
                // name lowercased.
                m.Scalar("update Tbl_table set USERID = USERID + 1 where CODE = '" + other + "'");
                Assert.Equal("扩展过程体无权对表【" + other.ToLower() + "】进行编辑操作！", (string)m.Call("add_report_elem", "RPTID", list, "TYPE", "form_extendpro",
                    "PKZGCMC", "fill_other", "PKZGCT", "update\n" + other + "\tset FIELD_1 = '甲';", "PKZTRIGGER", "2")["ErrorString"]);
                // Added on the form page with trigger 2; adding it creates the MySQL routine named
                // by PKZGCMC, which information_schema shows next.
                Id(m.Call("add_report_elem", "RPTID", form, "TYPE", "form_extendpro", "PKZGCMC", "fill_score", "PKZGCRC", "表单JSON",
                    "PKZGCCC", "错误信息", "PKZGCT", body, "PKZTRIGGER", "2"));
                Assert.Equal("1", m.Scalar("select count(1) from information_schema.ROUTINES where ROUTINE_SCHEMA = database() and ROUTINE_NAME = 'fill_score'"));
                int id = Id(m.Call("add_form", "RPTID", form, "appid", app, "FIELD_1", "甲", "FIELD_2", "7"));
                // Age 7 gives score 70, read back as "70.00".
                Assert.Equal("70.00", m.Scalar("select FIELD_3 from " + code + " where ID = " + id));
                // Without FIELD_2 the procedure's result text comes back as the ErrorString.
                Assert.Equal("年龄不能为空", (string)m.Call("add_form", "RPTID", form, "appid", app, "FIELD_1", "乙")["ErrorString"]);
            }
        }
    }
}
