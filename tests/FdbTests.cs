/*
 * Runs the Fdb data layer through the same cases on a fresh SQLite temp file and, when
 * FDB_MYSQL_CONN is set, on that MySQL-protocol server as well. Dbs supplies the database kind to
 * each Theory. Open drops and rebuilds the Fdb_row table on every call, so tests share no rows,
 * and OpenWithRows then fills it through Insert. Ok turns a failed ExecuteResult into an assertion
 * carrying its text. The Logic tests run in a separate AppDomain so that Logic<T> can read its
 * connection setting from a config file written for the test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using Dornelor;
using Fdb;
using MySql.Data.MySqlClient;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Fdb 的读写规则，对 SQLite 文件和 MariaDB（环境变量 FDB_MYSQL_CONN 给出连接串时）各跑一遍
    /// </summary>
    public class FdbTests
    {
        /// <summary>
        /// Entity mapped to table Fdb_row. ID is the [DbKey] key, and the nullable properties let a
        /// query-by-example leave a condition out by leaving it null.
        /// </summary>
        public class Fdb_row
        {
            [DbKey]
            public long ID { get; set; }
            public string GUID { get; set; }
            public string NAME { get; set; }
            public string CODE { get; set; }
            public int? SORT { get; set; }
            public decimal? AMOUNT { get; set; }
            public DateTime? EDITTIME { get; set; }
        }

        /// <summary>
        /// Read once when the type loads; unset or empty removes mysql from Dbs and makes MysqlFact
        /// tests skip.
        /// </summary>
        static readonly string MysqlConn = Environment.GetEnvironmentVariable("FDB_MYSQL_CONN");

        /// <summary>
        /// Theory data: sqlite on every run, and mysql only when a connection string is set.
        /// </summary>
        public static IEnumerable<object[]> Dbs()
        {
            yield return new object[] { "sqlite" };
            if (!string.IsNullOrEmpty(MysqlConn)) yield return new object[] { "mysql" };
        }

        /// <summary>
        /// Marks Facts that need the MySQL server; setting Skip in the constructor makes xUnit
        /// report them as skipped rather than failed when no connection string is given.
        /// </summary>
        public sealed class MysqlFactAttribute : FactAttribute
        {
            public MysqlFactAttribute()
            {
                if (string.IsNullOrEmpty(MysqlConn)) Skip = "FDB_MYSQL_CONN is not set: the MariaDB cases of FdbTests are not run";
            }
        }

        /// <summary>
        /// Field description on table Fdb_row. Type 2 is the code the Ddl test reads back as
        /// decimal?; the other codes are passed on as given.
        /// </summary>
        static FieldClass Field(string name, int type, int length = 0, int scale = 0)
        {
            return new FieldClass { TableName = "Fdb_row", FieldName = name, FieldType = type, FieldLength = length, FieldScale = scale };
        }

        /// <summary>
        /// 新库（SQLite 新文件）中用 CreateTable/CreateField 建出表 Fdb_row
        /// </summary>
        static DBHandler<Fdb_row> Open(string db)
        {
            // mysql uses the shared server from the environment, while sqlite gets a new temp file
            // on each call.
            DBHandler<Fdb_row> h = db == "mysql"
                ? DBHandlerFactory.GetHandlerByConnString<Fdb_row>(MysqlConn, DatabaseType.Mysql)
                : DBHandlerFactory.GetHandlerByConnString<Fdb_row>("Data Source=" + Path.GetTempFileName(), DatabaseType.SQLite);
            // Also drops Fdb_row_new, the name the Ddl test renames the table to, because on the
            // shared MySQL database a table left over from an earlier run would otherwise remain.
            h.ExecuteSQLWithResult("drop table if exists Fdb_row_new; drop table if exists Fdb_row");
            Assert.False(h.IsTableExist("Fdb_row"));
            // CreateTable is given only a name, yet the Ddl test shows it already creates ID,
            // GUID, ADDUSERID, ADDTIME, EDITUSERID, EDITTIME and VER before the four fields below
            // are added.
            Ok(h.CreateTable("Fdb_row"));
            foreach (FieldClass f in new[] { Field("NAME", 3, 50), Field("CODE", 3, 20), Field("SORT", 1), Field("AMOUNT", 2, 10, 2) })
            {
                Ok(h.CreateField(f));
            }
            return h;
        }

        static DBHandler<Fdb_row> OpenWithRows(string db, params string[] names)
        {
            DBHandler<Fdb_row> h = Open(db);
            for (int i = 0; i < names.Length; i++)
            {
                // CODE is the upper-cased first letter plus the index, and SORT alternates 0 and
                // 1: apple, banana, cherry become A0/0, B1/1, C2/0.
                Ok(h.Insert(new Fdb_row { NAME = names[i], CODE = names[i].Substring(0, 1).ToUpper() + i, SORT = i % 2 }));
            }
            return h;
        }

        /// <summary>
        /// Fails the test with the result's text as the message when Success is false.
        /// </summary>
        static void Ok(ExecuteResult er)
        {
            Assert.True(er.Success, er.ResultString);
        }

        /// <summary>
        /// Sorted so that assertions do not depend on the order the database returns rows in.
        /// </summary>
        static List<string> Names(IEnumerable<Fdb_row> rows)
        {
            return rows.Select(r => r.NAME).OrderBy(n => n).ToList();
        }

        [MysqlFact]
        public void MariaDb_IsReachable()
        {
            // Checks on its own that the server answers, so a connection problem appears as a
            // separate failure.
            Ok(DBHandlerFactory.GetHandlerByConnString<Fdb_row>(MysqlConn, DatabaseType.Mysql).TestConnnection());
        }

        [Theory, MemberData(nameof(Dbs))]
        public void Insert_ReturnsTheNewId(string db)
        {
            DBHandler<Fdb_row> h = Open(db);
            Fdb_row row = new Fdb_row { NAME = "a", GUID = "g1" };
            // Inserts once by entity and once by NHashtable; the hashtable also fills VER, one of
            // the columns CreateTable added.
            ExecuteResult first = h.Insert(row);
            NHashtable ht = new NHashtable();
            ht.Add("NAME", "b");
            ht.Add("VER", 1);
            ExecuteResult second = h.Insert("Fdb_row", ht);
            Ok(first);
            Ok(second);
            Assert.True(first.ID > 0);
            // Insert writes the new key back into the entity that was passed in.
            Assert.Equal(first.ID, row.ID);
            // Keys are consecutive on both databases: the second insert gets first.ID + 1.
            Assert.Equal(first.ID + 1, second.ID);
            Assert.Equal("a", h.Fetch(first.ID).NAME);
            Assert.Equal("b", h.Fetch(second.ID).NAME);
        }

        [Theory, MemberData(nameof(Dbs))]
        public void FetchByExample_EqualsAndLikesOred_DoublePercentSkipped(string db)
        {
            DBHandler<Fdb_row> h = OpenWithRows(db, "apple", "banana", "cherry");
            // Non-null properties become conditions, and ID left at 0 is not one. SORT = 0 matches
            // apple (A0) and cherry (C2); adding CODE = C2 narrows that to cherry, so equality
            // conditions are and-ed.
            Assert.Equal(new[] { "apple", "cherry" }, Names(h.FetchList(new Fdb_row { SORT = 0 })));
            Assert.Equal(new[] { "cherry" }, Names(h.FetchList(new Fdb_row { SORT = 0, CODE = "C2" })));
            // (NAME like %an% or CODE like %C%) [and SORT = 0]
            Assert.Equal(new[] { "banana", "cherry" }, Names(h.FetchList(new Fdb_row { NAME = "%an%", CODE = "%C%" })));
            // banana matches NAME like %an% and cherry matches CODE like %C%; adding SORT = 0
            // leaves only cherry, because banana has SORT 1.
            Assert.Equal(new[] { "cherry" }, Names(h.FetchList(new Fdb_row { NAME = "%an%", CODE = "%C%", SORT = 0 })));
            // A value of just %% is dropped as a condition, so all three rows are counted.
            Assert.Equal(3, h.FetchCount(new Fdb_row { NAME = "%%" }));
            Assert.Equal("banana", h.Fetch(new Fdb_row { CODE = "B1" }).NAME);
            // No match gives null.
            Assert.Null(h.Fetch(new Fdb_row { CODE = "none" }));

            // a key above the int range is a condition like any other
            Ok(h.ExecuteSQLWithResult("insert into Fdb_row (ID, NAME) values (3000000000, 'big')"));
            // 3000000000 is above int.MaxValue (2147483647) and still matches the row exactly.
            Assert.Equal("big", h.Fetch(new Fdb_row { ID = 3000000000 }).NAME);
        }

        [Theory, MemberData(nameof(Dbs))]
        public void PagedList_SortsPagesAndCounts(string db)
        {
            DBHandler<Fdb_row> h = OpenWithRows(db, "a", "b", "c", "d", "e", "f");
            // WhereClause is and-ed with the example's conditions, @skip is bound from ParamList,
            // and PageIndex counts from 1.
            PagedQuery q = new PagedQuery { IdField = "ID", SortClause = "NAME desc", PageIndex = 2, PageSize = 2, WhereClause = "NAME <> @skip" };
            q.ParamList.Add("skip", "f");
            // SORT = 0: a c e; NAME <> 'f' leaves all three; page 2 of (e c | a)
            Assert.Equal(new[] { "a" }, h.FetchPageList(new Fdb_row { SORT = 0 }, q).Select(r => r.NAME));
            // GetCount gets no example, yet returns 3 rather than the 5 rows other than f, so the
            // SORT = 0 condition from the preceding FetchPageList call is carried in q; the order
            // of these calls matters.
            Assert.Equal(3, h.GetCount(q));
            q.PageIndex = 1;
            // Page 1 of the descending order.
            Assert.Equal(new[] { "e", "c" }, h.FetchPageList(new Fdb_row { SORT = 0 }, q).Select(r => r.NAME));
            // After the call, PageRecordCount holds the number of rows on the returned page.
            Assert.Equal(2, q.PageRecordCount);

            // as the list pages build it: alias t, own fields, temporary where and parameters
            PagedQuery p = new PagedQuery { TableName = "Fdb_row", FieldIDS = "t.ID,t.NAME", SortClause = "t.NAME asc", PageIndex = 3, PageSize = 2, TMPWhereClause = "t.NAME like @k" };
            p.TMPParamList.Add("k", "%");
            // Six rows sorted ascending, two per page: page 3 is rows 5 and 6, e and f.
            DataTable dt = h.GetDataTable(p);
            Assert.Equal(new[] { "e", "f" }, dt.Rows.Cast<DataRow>().Select(r => r["NAME"].ToString()));
            // The count ignores paging and covers every row matched by like %: 6.
            Assert.Equal(6, h.GetCount(p));
        }

        [Theory, MemberData(nameof(Dbs))]
        public void Update_KeepsNullPropertiesAndWritesMinValueAsNull(string db)
        {
            DBHandler<Fdb_row> h = Open(db);
            DateTime now = new DateTime(2024, 5, 6, 7, 8, 9);
            // Every column is filled so the update can show which ones it leaves alone.
            long id = h.Insert(new Fdb_row { NAME = "a", CODE = "c", SORT = 5, AMOUNT = 1.25m, EDITTIME = now, GUID = "g" }).ID;
            // CODE and AMOUNT are null here and keep c and 1.25, while int.MinValue and
            // DateTime.MinValue clear SORT and EDITTIME to NULL.
            Ok(h.Update(new Fdb_row { ID = id, NAME = "b", SORT = int.MinValue, EDITTIME = DateTime.MinValue }));
            Fdb_row r = h.Fetch(id);
            Assert.Equal("b", r.NAME);
            Assert.Equal("c", r.CODE);
            Assert.Equal(1.25m, r.AMOUNT);
            Assert.Null(r.SORT);
            Assert.Null(r.EDITTIME);

            // WriteToDb on an existing row writes the new values (the /api addorupdatedepart path), and inserts a new one
            Ok(h.WriteToDb(new Fdb_row { ID = id, CODE = "w", EDITTIME = now }));
            r = h.Fetch(id);
            // NAME stays b because it was null in the WriteToDb entity, so null properties are
            // skipped here as in Update.
            Assert.Equal("b", r.NAME);
            Assert.Equal("w", r.CODE);
            Assert.Equal(now, r.EDITTIME);
            // With ID left at 0 the row is inserted, which makes two rows.
            Ok(h.WriteToDb(new Fdb_row { NAME = "new" }));
            Assert.Equal(2, h.FetchList().Count);

            // Update(table, values, where) as /api addorupdatedata: GUID both set and matched
            NHashtable ht = new NHashtable();
            ht.Add("NAME", "by guid");
            ht.Add("GUID", "g");
            // The where text is used as given; @guid has no separate parameter list, so it gets
            // its value from the GUID entry of the same hashtable.
            Ok(h.Update("Fdb_row", ht, " where guid=@guid"));
            Assert.Equal("by guid", h.Fetch(id).NAME);

            // an Int64 value above the int range is written
            Ok(h.ExecuteSQLWithResult("insert into Fdb_row (ID, NAME) values (3000000000, 'big')"));
            // The key condition of Update also carries a value above int.MaxValue.
            Ok(h.Update(new Fdb_row { ID = 3000000000, NAME = "bigger" }));
            Assert.Equal("bigger", h.Fetch(3000000000).NAME);
        }

        [Theory, MemberData(nameof(Dbs))]
        public void Delete_RemovesTheRow(string db)
        {
            DBHandler<Fdb_row> h = OpenWithRows(db, "a", "b");
            // The key is looked up by example because the insert chose it.
            long id = h.Fetch(new Fdb_row { NAME = "a" }).ID;
            Ok(h.Delete(id));
            Assert.Null(h.Fetch(id));
            Assert.Equal(new[] { "b" }, Names(h.FetchList()));
        }

        [Theory, MemberData(nameof(Dbs))]
        public void Ddl_CreateTableAndAddModifyDropField(string db)
        {
            DBHandler<Fdb_row> h = Open(db);
            // Table names match regardless of case: FDB_ROW finds Fdb_row.
            Assert.True(h.IsTableExist("FDB_ROW"));
            List<FieldClass> fields = h.GetTblFieldList(null, "Fdb_row");
            // The seven columns CreateTable adds, then the four from Open in the order they were
            // created; names are upper-cased so that the case each database reports does not
            // matter.
            Assert.Equal(new[] { "ID", "GUID", "ADDUSERID", "ADDTIME", "EDITUSERID", "EDITTIME", "VER", "NAME", "CODE", "SORT", "AMOUNT" }, fields.Select(f => f.FieldName.ToUpper()));
            // The key is reported as non-nullable long, and the numeric AMOUNT as nullable
            // decimal?.
            Assert.Equal("long", fields.Single(f => f.IsPrimaryKey).FieldTypeName);
            Assert.Equal("decimal?", fields.Single(f => f.FieldName == "AMOUNT").FieldTypeName);

            FieldClass note = Field("NOTE", 3, 10);
            Assert.False(h.IsFieldExist(note));
            Ok(h.CreateField(note));
            Assert.True(h.IsFieldExist(note));
            Ok(h.Insert(new Fdb_row { NAME = "x" }));
            // A stored value of '12.5' lets the type change below show that existing data is
            // converted.
            h.ExecuteSQLWithResult("update Fdb_row set NOTE = '12.5'");

            FieldClass number = Field("NOTE", 2, 10, 2);
            // ModifyField takes the old and the new description; afterwards the column reads as
            // decimal? and the stored '12.5' comes back as 12.5.
            Ok(h.ModifyField(note, number));
            Assert.Equal("decimal?", h.GetTblFieldList(null, "Fdb_row").Single(f => f.FieldName == "NOTE").FieldTypeName);
            Assert.Equal(12.5m, Convert.ToDecimal(h.GetDataObject("select NOTE from Fdb_row")));

            // Dropping NOTE keeps the row and its other values.
            Ok(h.DeleteField(number));
            Assert.False(h.IsFieldExist(number));
            Assert.Equal("x", h.FetchList().Single().NAME);

            // After the rename the old name no longer exists, which is why Open also drops
            // Fdb_row_new.
            Ok(h.ModifyTable("Fdb_row", "Fdb_row_new"));
            Assert.True(h.IsTableExist("Fdb_row_new"));
            Assert.False(h.IsTableExist("Fdb_row"));
            Assert.Contains(h.GetDbTableList(null), t => t.TableName.Equals("Fdb_row_new", StringComparison.OrdinalIgnoreCase));
        }

        [Theory, MemberData(nameof(Dbs))]
        public void Logic_ReadsTheConnectionSettingAndHandsCallsOn(string db)
        {
            DBHandler<Fdb_row> h = OpenWithRows(db, "a", "b", "c");
            // Logic<T> gets the setting's name (as "fyydbconn"): run it in a domain whose config file has that setting
            string config = Path.GetTempFileName();
            // The connection string is XML-escaped because it goes inside an attribute value,
            // where & or quotes would break the config file.
            File.WriteAllText(config, "<configuration><appSettings><add key=\"fdbconn\" value=\"" + SecurityElement.Escape(h.connectionString) + "\" /></appSettings></configuration>");
            // ApplicationBase is the test directory so that the new domain can load these
            // assemblies; ConfigurationFile points it at the temp config.
            AppDomain domain = AppDomain.CreateDomain("fdb", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // The database type crosses into the domain through SetData, and the results come back
            // through GetData after DoCallBack runs the static LogicCalls.
            domain.SetData("type", h._DatabaseType);
            domain.DoCallBack(LogicCalls);
            object[] got = (object[])domain.GetData("got");
            AppDomain.Unload(domain);
            // In order: the insert succeeds; 4 rows are not named x; ID 4 is the inserted d; SORT
            // 1 gives b (B1) and d; the count for q is those 2; the table exists.
            Assert.Equal(new object[] { true, 4, "d", "b,d", 2, true }, got);

            // A Logic given a raw connection string, used outside the domain together with the db
            // name as text.
            Logic<object> byConnString = new Logic<object> { ConnectionString = h.connectionString };
            Assert.Contains(byConnString.GetDbTableListByConnString(null, db), t => t.TableName.Equals("Fdb_row", StringComparison.OrdinalIgnoreCase));
            // 11 is the seven columns CreateTable adds plus the four added by Open.
            Assert.Equal(11, byConnString.GetTblFieldListByConnString(null, db, "Fdb_row").Count);
        }

        static void LogicCalls()
        {
            // DatabaseType comes from the parent domain's SetData.
            Logic<Fdb_row> logic = new Logic<Fdb_row> { ConnectionString = "fdbconn", DatabaseType = (DatabaseType)AppDomain.CurrentDomain.GetData("type") };
            // FetchCount(q) below counts with the condition that FetchPageList left in q, so these
            // calls must keep their order.
            PagedQuery q = new PagedQuery { PageSize = 3, SortClause = "ID" };
            AppDomain.CurrentDomain.SetData("got", new object[]
            {
                logic.Insert(new Fdb_row { NAME = "d", SORT = 1 }).Success,
                logic.FetchCount("select count(1) from Fdb_row where NAME <> @n", Param("n", "x")),
                logic.FetchDataObject("select NAME from Fdb_row where ID = @id", Param("id", 4)),
                string.Join(",", logic.FetchPageList(new Fdb_row { SORT = 1 }, q).Select(r => r.NAME)),
                logic.FetchCount(q),
                logic.IsTableExist("Fdb_row")
            });
        }

        /// <summary>
        /// One-entry parameter table for the parameterised SQL calls.
        /// </summary>
        static NHashtable Param(string name, object value)
        {
            NHashtable ht = new NHashtable();
            ht.Add(name, value);
            return ht;
        }

        [MysqlFact]
        public void RunProcedure_ReturnsRowsAndOutParameter()
        {
            // MySQL only, because the procedure syntax and the MySqlParameter types need that
            // server.
            DBHandler<Fdb_row> h = Open("mysql");
            Ok(h.ExecuteSQLWithResult("drop procedure if exists fdb_proc; create procedure fdb_proc(in strin text, out result text)"
                + " begin insert into Fdb_row (NAME) values (strin); set result = concat('got ', strin); end"));
            // the parameters as ReportBIZ.RunExtendPro passes them
            MySqlParameter[] ps = { new MySqlParameter("strin", MySqlDbType.MediumText), new MySqlParameter("result", MySqlDbType.VarChar, 20) };
            ps[0].Value = "{\"ID\":1}";
            ps[1].Value = "";
            // Marked as output, so after the call its Value holds what the procedure set.
            ps[1].Direction = ParameterDirection.Output;
            Assert.Equal(1, h.RunProcedure("fdb_proc", ps));
            Assert.Equal("got {\"ID\":1}", ps[1].Value);
            // The JSON text passes through the in parameter into the table unchanged.
            Assert.Equal("{\"ID\":1}", h.FetchList().Single().NAME);
        }
    }
}
