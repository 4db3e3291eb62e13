/*
 * Drives the server's table and field design jobs over HTTP, then checks the physical tables and
 * columns they produce by querying the database directly. NewTable, NewField and Id take the call
 * as a delegate, so the same helpers work against the shared SQLite server and against
 * MysqlServer. Deletes go through DropTable and DropField, which first remove the reports or
 * report elements that block them. MysqlServer copies the run directory, rewrites its config to
 * use MariaDB, starts a second server process and logs in as admin before any call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Fdb;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 数据表与字段设计（add/view/query/del_table, add/view/query/del_field）经服务器，核对库中的物理表和列
    /// </summary>
    [Collection("server")]
    public class TableTests
    {
        /// <summary>
        /// The xUnit "server" collection fixture supplies this, so the tests share one running
        /// server, and each test logs in itself rather than relying on test order.
        /// </summary>
        readonly TestServer server;

        public TableTests(TestServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Opens the same SQLite file the server writes, so assertions see the real schema rather
        /// than what the jobs report; every query here is raw SQL.
        /// </summary>
        internal static readonly DBHandler<Model.Tbl_table> Db = DBHandlerFactory.GetHandlerByConnString<Model.Tbl_table>(
            "Data Source=/" + TestServer.AppCode + "_data/" + TestServer.AppCode + ".db", DatabaseType.SQLite);

        internal static string Scalar(string sql)
        {
            // Convert.ToString turns a null or DBNull result into "", so a query that finds no row
            // yields "" and tests compare against that.
            return Convert.ToString(Db.GetDataObject(sql));
        }

        /// <summary>列类型，无此列时为 ""</summary>
        static string ColumnType(string table, string column)
        {
            // lower() makes the declared type compare case-insensitively, e.g. "VARCHAR(50)" and
            // "varchar(50)" both match.
            return Scalar("select lower(type) from pragma_table_info('" + table + "') where name = '" + column + "'");
        }

        internal static int Id(JObject r)
        {
            // A failed call fails the assertion with the server's ErrorString as its message; on
            // success Data[0] holds the new row's ID.
            Assert.True((bool)r["Success"], (string)r["ErrorString"]);
            return (int)r["Data"][0];
        }

        /// <summary>新建数据表，返回 ID 和物理表名</summary>
        internal static Tuple<int, string> NewTable(Func<string, string[], JObject> call, string name)
        {
            // A six-hex-digit random suffix keeps names unique across runs that share the
            // database, so keyword queries match only this test's table.
            int id = Id(call("add_table", new[] { "NAME", name + Guid.NewGuid().ToString("N").Substring(0, 6) }));
            // The physical table name is not in the add reply, so it is read back as CODE from
            // view_table.
            return Tuple.Create(id, (string)call("view_table", new[] { "ID", id.ToString() })["Data"][0]["CODE"]);
        }

        internal static int NewField(Func<string, string[], JObject> call, int table, string name, string type, params string[] more)
        {
            // The form is a flat key/value array; optional pairs such as "LEN","20" are appended
            // after the required ones.
            return Id(call("add_field", new[] { "PID", table.ToString(), "NAME", name, "TYPE", type }.Concat(more).ToArray()));
        }

        /// <summary>
        /// Matches Func&lt;string, string[], JObject&gt;, so it can be passed to NewTable and
        /// NewField like MysqlServer.Call.
        /// </summary>
        JObject Call(string optype, string[] form)
        {
            return server.Call(optype, form);
        }

        [Fact]
        public void Add_table_creates_the_physical_table_and_its_form_list_and_statistics_reports()
        {
            server.Login();
            Tuple<int, string> t = NewTable(Call, "学生");
            Assert.Equal("integer,varchar(50)", ColumnType(t.Item2, "ID") + "," + ColumnType(t.Item2, "GUID"));
            // Each new table gets three reports, of TYPE 1, 2 and 4; the ordered subquery makes
            // group_concat's output stable.
            Assert.Equal("1,2,4", Scalar("select group_concat(TYPE) from (select TYPE from Rpt_report where TABLEID = " + t.Item1 + " order by TYPE)"));
            // Passing ID makes add_table edit the existing row instead of creating one.
            Assert.True((bool)server.Call("add_table", "ID", t.Item1.ToString(), "NAME", "学生改")["Success"]);
            Assert.Equal("学生改", Scalar("select NAME from Tbl_table where ID = " + t.Item1));
            server.LoginAsNewUser();
            // Another user's table is reported as not found, and the next line checks that its
            // name and USERID are unchanged.
            Assert.Equal("未找到！", (string)server.Call("add_table", "ID", t.Item1.ToString(), "NAME", "他人改")["ErrorString"]);
            Assert.Equal("学生改|1", Scalar("select NAME || '|' || USERID from Tbl_table where ID = " + t.Item1));
        }

        [Fact]
        public void View_table_returns_the_table()
        {
            server.Login();
            Tuple<int, string> t = NewTable(Call, "班级");
            JObject r = server.Call("view_table", "ID", t.Item1.ToString());
            Assert.StartsWith("班级", (string)r["Data"][0]["NAME"]);
            Assert.StartsWith("TBL_", t.Item2);
        }

        [Fact]
        public void Query_table_lists_the_own_tables_by_keyword_with_their_field_count()
        {
            server.Login();
            string key = Guid.NewGuid().ToString("N").Substring(0, 8);
            int a = NewTable(Call, "课程" + key).Item1;
            int b = NewTable(Call, "教师").Item1;
            NewField(Call, a, "名称", "3");
            NewField(Call, a, "学分", "2");
            // Only table a carries the key in its name, so the total is 1 and its FieldCount is 2.
            JObject r = server.Call("query_table", "KEYWORD", key);
            Assert.Equal(1, (int)r["Total"]);
            Assert.Equal(a, (int)r["Data"][0]["ID"]);
            Assert.Equal(2, (int)r["Data"][0]["FieldCount"]);
            // tables whose foreign keys point at each other: the related tables of a page
            NewField(Call, a, "教师", "1", "WJ", b.ToString());
            // A "WJ" pair links a field to another table; with the two links the query for a's
            // TYPE 2 report returns both tables.
            NewField(Call, b, "课程", "1", "WJ", a.ToString());
            string rpt = Scalar("select ID from Rpt_report where TYPE = 2 and TABLEID = " + a);
            // The reply order is not asserted, so IDs are sorted before comparing with {a, b}.
            Assert.Equal(new[] { a, b }, server.Call("query_table", "SHOWINBOX", "true", "RPT_ID", rpt)["Data"].Select(x => (int)x["ID"]).OrderBy(x => x));
        }

        [Fact]
        public void Query_table_names_no_app_for_a_table_without_one()
        {
            server.Login();
            string key = Guid.NewGuid().ToString("N").Substring(0, 8);
            Id(server.Call("add_resource", "NAME", "应用" + key, "RESTYPE", "1"));
            NewTable(Call, "无应用" + key);
            // A resource named with the same key exists, yet the table row still comes back with a
            // null APPNAME.
            Assert.Null((string)server.Call("query_table", "KEYWORD", key)["Data"][0]["APPNAME"]);
        }

        [Fact]
        public void Del_table_drops_the_physical_table_once_its_reports_are_deleted()
        {
            server.Login();
            Tuple<int, string> t = NewTable(Call, "临时");
            // The reports created with the table block del_table; DropTable deletes them first.
            Assert.Equal("存在关联页面，暂不能删除！", (string)server.Call("del_table", "ID", t.Item1.ToString())["ErrorString"]);
            DropTable(t.Item1);
            Assert.False(Db.IsTableExist(t.Item2));
            // "" means the Tbl_table row is gone, since Scalar maps no row to "".
            Assert.Equal("", Scalar("select ID from Tbl_table where ID = " + t.Item1));
        }

        [Fact]
        public void Add_field_adds_each_type_of_column_and_editing_changes_it()
        {
            server.Login();
            Tuple<int, string> t = NewTable(Call, "成绩");
            int name = NewField(Call, t.Item1, "姓名", "3", "LEN", "20", "REQ", "1");
            NewField(Call, t.Item1, "年龄", "1");
            NewField(Call, t.Item1, "分数", "2", "LEN", "10", "DECI", "1");
            NewField(Call, t.Item1, "生日", "4");
            NewField(Call, t.Item1, "简介", "5");
            // Codes follow add order: FIELD_1 to FIELD_5 map types 3, 1, 2, 4, 5 to varchar(LEN),
            // int, decimal(LEN,DECI), datetime and text.
            Assert.Equal(new[] { "varchar(20)", "int", "decimal(10,1)", "datetime", "text" },
                Enumerable.Range(1, 5).Select(i => ColumnType(t.Item2, "FIELD_" + i)));
            // Editing with LEN 40 alters the existing column from varchar(20) to varchar(40).
            Id(server.Call("add_field", "ID", name.ToString(), "NAME", "全名", "TYPE", "3", "LEN", "40"));
            Assert.Equal("varchar(40)", ColumnType(t.Item2, "FIELD_1"));
            Assert.Equal("全名", Scalar("select NAME from Tbl_field where ID = " + name));
            server.LoginAsNewUser();
            Assert.Equal("未找到！", (string)server.Call("add_field", "ID", name.ToString(), "NAME", "他人改", "TYPE", "3", "LEN", "60")["ErrorString"]);
            // The other user's edit with LEN 60 must leave the name, the owner and the column at
            // varchar(40).
            Assert.Equal("全名|1|varchar(40)", Scalar("select NAME || '|' || USERID from Tbl_field where ID = " + name) + "|" + ColumnType(t.Item2, "FIELD_1"));
        }

        [Fact]
        public void View_field_returns_the_field()
        {
            server.Login();
            int f = NewField(Call, NewTable(Call, "图书").Item1, "价格", "2");
            JObject r = server.Call("view_field", "ID", f.ToString());
            // It is the table's first field, so its code is FIELD_1; DECIMALS is 2 although no
            // DECI was sent.
            Assert.Equal("FIELD_1", (string)r["Data"][0]["CODE"]);
            Assert.Equal(2, (int)r["Data"][0]["DECIMALS"]);
        }

        [Fact]
        public void Query_field_lists_the_fields_of_a_table()
        {
            server.Login();
            int t = NewTable(Call, "订单").Item1;
            int a = NewField(Call, t, "单号", "3"), b = NewField(Call, t, "金额", "2");
            JObject r = server.Call("query_field", "PID", t.ToString(), "ORDERBY", "2", "ORDERTYPE", "1");
            // With these ORDERBY and ORDERTYPE values the rows come back in creation order, and
            // Reserve carries the same IDs comma-joined.
            Assert.Equal(new[] { a, b }, r["Data"].Select(x => (int)x["ID"]));
            Assert.Equal(a + "," + b, (string)r["Reserve"]);
            Assert.Equal(b, (int)server.Call("query_field", "PID", t.ToString(), "KEYWORD", "金")["Data"].Single()["ID"]);
        }

        [Fact]
        public void Del_field_drops_the_column_once_its_report_elements_are_deleted()
        {
            server.Login();
            Tuple<int, string> t = NewTable(Call, "库存");
            NewField(Call, t.Item1, "品名", "3");
            int f = NewField(Call, t.Item1, "数量", "1");
            // The field has report elements bound to it, which makes del_field refuse until
            // DropField removes them.
            Assert.Equal("字段存在报表要素，暂不可删除！", (string)server.Call("del_field", "ID", f.ToString())["ErrorString"]);
            DropField(f);
            Assert.Equal("", ColumnType(t.Item2, "FIELD_2"));
            // Only FIELD_2 is dropped; FIELD_1 keeps its default varchar(50).
            Assert.Equal("varchar(50)", ColumnType(t.Item2, "FIELD_1"));
        }

        /// <summary>删去表的页面后删表</summary>
        void DropTable(int table)
        {
            // DataTable.Select() with no filter returns every row; each report must be deleted
            // through the server before del_table succeeds.
            foreach (var rpt in Db.GetDataTable("select ID from Rpt_report where TABLEID = " + table).Select())
                Assert.True((bool)server.Call("del_report", "ID", rpt[0].ToString())["Success"]);
            Assert.True((bool)server.Call("del_table", "ID", table.ToString())["Success"]);
        }

        /// <summary>删去绑定字段的页面要素后删字段</summary>
        void DropField(int field)
        {
            // In LIKE, "_" matches any single character before BDZD; STRUCTUREID is the ID that
            // del_report_elem takes.
            foreach (var s in Db.GetDataTable("select STRUCTUREID from Rpt_reportelement where ELEMENTNAME like '_BDZD' and ELEMENTVALUE = '" + field + "'").Select())
                Assert.True((bool)server.Call("del_report_elem", "ID", s[0].ToString())["Success"]);
            Assert.True((bool)server.Call("del_field", "ID", field.ToString())["Success"]);
        }

        [Fact]
        public void New_table_and_field_codes_skip_those_still_in_use_after_a_delete()
        {
            server.Login();
            Tuple<int, string> a = NewTable(Call, "甲"), b = NewTable(Call, "乙");
            int f1 = NewField(Call, b.Item1, "一", "3");
            NewField(Call, b.Item1, "二", "1");
            DropTable(a.Item1);
            DropField(f1);
            Tuple<int, string> c = NewTable(Call, "丙");
            // Table a's code is free again after the drop, but the new table must still not reuse
            // b's code.
            Assert.NotEqual(b.Item2, c.Item2);
            Assert.Equal("integer", ColumnType(c.Item2, "ID"));
            // b still holds FIELD_2 after FIELD_1 is dropped, so the next field becomes FIELD_3,
            // not FIELD_2 or FIELD_1.
            int f3 = NewField(Call, b.Item1, "三", "2", "LEN", "9", "DECI", "3");
            Assert.Equal("FIELD_3", Scalar("select CODE from Tbl_field where ID = " + f3));
            Assert.Equal("int,decimal(9,3)", ColumnType(b.Item2, "FIELD_2") + "," + ColumnType(b.Item2, "FIELD_3"));
        }

        [Fact]
        public void Table_and_field_jobs_refuse_missing_names_types_and_malformed_numbers()
        {
            server.Login();
            Assert.Equal("请输入数据表名称!", (string)server.Call("add_table", "NAME", "")["ErrorString"]);
            Assert.Equal("未找到！", (string)server.Call("view_table", "ID", "999999")["ErrorString"]);
            string t = NewTable(Call, "校验").Item1.ToString();
            // Each case lists the expected message first and then the form pairs; Skip(1) strips
            // the message before the call.
            foreach (var c in new[] {
                new[] { "请输入字段名称!", "PID", t, "TYPE", "3" },
                new[] { "请选择字段类型!", "PID", t, "NAME", "甲" },
                new[] { "未选择数据表!", "NAME", "甲", "TYPE", "3" },
                new[] { "数据表不存在!", "PID", "999999", "NAME", "甲", "TYPE", "3" },
                new[] { "字段长度格式不对!", "PID", t, "NAME", "甲", "TYPE", "3", "LEN", "2x" },
                new[] { "字段小数位格式不对!", "PID", t, "NAME", "甲", "TYPE", "2", "DECI", "x" },
                new[] { "字段排序号格式不对!", "PID", t, "NAME", "甲", "TYPE", "1", "SORT", "1.5" } })
                Assert.Equal(c[0], (string)server.Call("add_field", c.Skip(1).ToArray())["ErrorString"]);
            // None of the refused add_field calls may leave a Tbl_field row behind.
            Assert.Equal("0", Scalar("select count(1) from Tbl_field where TABLEID = " + t));
        }

        /// <summary>
        /// The test is skipped unless FDB_MYSQL_CONN is set.
        /// </summary>
        [MysqlServer.Fact]
        public void Table_and_field_ddl_runs_against_mariadb_in_mysql_mode()
        {
            using (MysqlServer m = new MysqlServer("tbl"))
            {
                // Call has a params string[] parameter, so the method group converts to the same
                // delegate type the helpers take.
                Func<string, string[], JObject> call = m.Call;
                Tuple<int, string> t = NewTable(call, "学生");
                NewField(call, t.Item1, "姓名", "3", "LEN", "20");
                int f = NewField(call, t.Item1, "分数", "2", "LEN", "10", "DECI", "1");
                Id(m.Call("add_field", "ID", f.ToString(), "NAME", "分数", "TYPE", "2", "LEN", "12", "DECI", "2"));
                // The MariaDB table gets a bigint ID plus user, time and VER columns; replacing
                // "bigint(20)" lets the expected text hold whether or not the server prints a
                // display width.
                Assert.Equal("ID bigint,GUID varchar(50),ADDUSERID int(11),ADDTIME datetime,EDITUSERID int(11),EDITTIME datetime,VER int(11),FIELD_1 varchar(20),FIELD_2 decimal(12,2)",
                    m.Scalar("select group_concat(COLUMN_NAME, ' ', COLUMN_TYPE order by ORDINAL_POSITION) from information_schema.COLUMNS where TABLE_SCHEMA = database() and TABLE_NAME = '" + t.Item2 + "'").Replace("bigint(20)", "bigint"));
                // Elements and reports are deleted with plain SQL here; Scalar just returns "" for
                // a delete.
                m.Scalar("delete from Rpt_reportelement where ELEMENTNAME like '_BDZD' and ELEMENTVALUE = '" + f + "'");
                Assert.True((bool)m.Call("del_field", "ID", f.ToString())["Success"]);
                m.Scalar("delete from Rpt_report where TABLEID = " + t.Item1);
                Assert.True((bool)m.Call("del_table", "ID", t.Item1.ToString())["Success"]);
                Assert.Equal("0", m.Scalar("select count(1) from information_schema.TABLES where TABLE_SCHEMA = database() and TABLE_NAME = '" + t.Item2 + "'"));
            }
        }

        /// <summary>
        /// 第二个服务器，MySQL 模式：在 FDB_MYSQL_CONN 的 MariaDB 上新建库 &lt;appcode&gt;_&lt;name&gt; 并载入 mysql.sql，以 admin 登录
        /// </summary>
        public sealed class MysqlServer : IDisposable
        {
            /// <summary>
            /// Null when unset; FactAttribute reads it to decide whether to skip.
            /// </summary>
            public static readonly string Conn = Environment.GetEnvironmentVariable("FDB_MYSQL_CONN");
            public readonly string ConnString, Url;
            readonly Process process;
            readonly HttpClient http = new HttpClient();

            public sealed class FactAttribute : Xunit.FactAttribute
            {
                public FactAttribute()
                {
                    // Setting Skip makes xUnit report the test as skipped instead of running it.
                    if (string.IsNullOrEmpty(Conn)) Skip = "FDB_MYSQL_CONN is not set: the MySQL-mode server is not run";
                }
            }

            public MysqlServer(string name)
            {
                // code names both the MariaDB database and the copied server's appcode; dir is its
                // private copy of the run directory.
                string code = TestServer.AppCode + "_" + name, dir = Path.Combine(Path.GetTempPath(), code + "-run");
                // Same server and credentials as Conn, with the database switched to the new one.
                ConnString = new MySqlConnectionStringBuilder(Conn) { Database = code }.ConnectionString;
                using (MySqlConnection c = new MySqlConnection(Conn))
                {
                    c.Open();
                    // Connected without a database, so the script drops and recreates it, and
                    // "use" selects it before mysql.sql loads the schema.
                    new MySqlScript(c, "drop database if exists " + code + "; create database " + code + "; use " + code + ";").Execute();
                    new MySqlScript(c, File.ReadAllText(Path.Combine(TestServer.RunDir, "../005_sysavio/db/mysql.sql"))).Execute();
                }
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
                // Removes the previous run's data directory for this app code.
                if (Directory.Exists("/" + code + "_data")) Directory.Delete("/" + code + "_data", true);
                Process.Start("cp", "-r " + TestServer.RunDir + " " + dir).WaitForExit();
                Edit(Path.Combine(dir, "BusinessPRO.Server.exe.config"), "\"appcode\" value=\"[^\"]*\"", "\"appcode\" value=\"" + code + "\"");
                // Switches the database type and replaces the SQLite data source with the MariaDB
                // connection string.
                Edit(Path.Combine(dir, "business/web.config"), "\"fyydbtype\" value=\"sqlite\"", "\"fyydbtype\" value=\"mysql\"");
                Edit(Path.Combine(dir, "business/web.config"), "Data Source=/businesspro_data/businesspro.db", ConnString);
                process = Process.Start(new ProcessStartInfo("mono", "BusinessPRO.Server.exe")
                {
                    WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
                });
                string line;
                // Reads stdout until the startup line gives the address; ReadLine returns null if
                // the process exits first, ending the loop with Url null.
                while (Url == null && (line = process.StandardOutput.ReadLine()) != null)
                {
                    Match found = Regex.Match(line, "本机访问地址 (http://localhost:\\d+/)");
                    if (found.Success) Url = found.Groups[1].Value;
                }
                if (Url == null) throw new Exception("MySQL-mode server did not start");
                // Sends Connection: close on each request.
                http.DefaultRequestHeaders.ConnectionClose = true;
                // Keeps draining stdout in the background so the server does not block on a full
                // pipe; the task is not awaited.
                process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
                // HttpClient's default handler keeps cookies, so this login applies to later calls
                // on the same client.
                Call("login", "YHM", "admin", "PWD", "123456");
            }

            static void Edit(string file, string pattern, string value)
            {
                // "$" is doubled because Regex.Replace treats it as a substitution marker in the
                // replacement text.
                File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), pattern, value.Replace("$", "$$")));
            }

            public JObject Call(string optype, params string[] form)
            {
                // Pairs form[2i] with form[2i+1]; integer division drops an odd trailing element.
                var content = new FormUrlEncodedContent(Enumerable.Range(0, form.Length / 2)
                    .Select(i => new System.Collections.Generic.KeyValuePair<string, string>(form[2 * i], form[2 * i + 1])));
                // optype goes in the query string and the fields in the body; .Result blocks until
                // the reply is parsed.
                return JObject.Parse(http.PostAsync(Url + "handler.ashx?optype=" + optype, content).Result.Content.ReadAsStringAsync().Result);
            }

            /// <summary>在该库上执行 SQL，返回第一个值</summary>
            public string Scalar(string sql)
            {
                using (MySqlConnection c = new MySqlConnection(ConnString))
                {
                    c.Open();
                    // A null or DBNull result becomes "".
                    return Convert.ToString(new MySqlCommand(sql, c).ExecuteScalar());
                }
            }

            public void Dispose()
            {
                // Waiting after Kill ensures the process has ended before Dispose returns; the
                // temp directory and database stay in place.
                process.Kill();
                process.WaitForExit();
            }
        }
    }
}
