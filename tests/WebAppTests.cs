/*
 * Checks two things the web app needs beyond its own code. First, a SQLite handler must answer the
 * MySQL-style functions IF, year, month, day and DATE_FORMAT. Second, the MySQL script must load
 * into a fresh database with its seed rows and its FETCH_CHILD_DEPIDS function.
 */
using System;
using System.Diagnostics;
using System.IO;
using Fdb;
using MySql.Data.MySqlClient;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the web app rests on beside the code: the SQLite-mode functions and the MySQL schema with its functions.
    /// </summary>
    public class WebAppTests
    {
        [Fact]
        public void Sqlite_mode_answers_the_mysql_functions_that_the_jobs_call()
        {
            typeof(Business.IF).ToString(); // [SQLiteFunction] classes register from the loaded web app assembly
            // A new temp file per run means the database starts empty.
            var h = DBHandlerFactory.GetHandlerByConnString<object>("Data Source=" + Path.GetTempFileName(), DatabaseType.SQLite);
            Assert.Equal("b", h.GetDataObject("select IF(1 > 2, 'a', 'b')"));
            // Here year, month and day give unpadded 2024, 5 and 6, while DATE_FORMAT packs the
            // same value into 20240506070809.
            Assert.Equal("2024|5|6|20240506070809", h.GetDataObject("select year(d) || '|' || month(d) || '|' || day(d) || '|' ||"
                + " DATE_FORMAT(d, '%Y%m%d%H%i%s') from (select '2024-05-06 07:08:09' as d)"));
            // A null date gives DBNull rather than a number.
            Assert.Equal(DBNull.Value, h.GetDataObject("select year(null)"));
        }

        [FdbTests.MysqlFact]
        public void Mysql_schema_loads_with_its_seeds_and_functions()
        {
            var conn = new MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable("FDB_MYSQL_CONN"));
            var h = DBHandlerFactory.GetHandlerByConnString<object>(conn.ConnectionString, DatabaseType.Mysql);
            // Recreating bpschema lets the script run against an empty database every time.
            h.ExecuteSQLWithResult("drop database if exists bpschema; create database bpschema character set utf8mb4");
            var load = Process.Start(new ProcessStartInfo("mariadb", $"-h{conn.Server} -P{conn.Port} -u{conn.UserID} -p{conn.Password} bpschema")
            {
                UseShellExecute = false, RedirectStandardInput = true
            });
            load.StandardInput.Write(File.ReadAllText(Path.Combine(TestServer.RunDir, "../005_sysavio/db/mysql.sql")));
            // Closing stdin ends the input so the client can exit; without it WaitForExit would
            // not return.
            load.StandardInput.Close();
            load.WaitForExit();
            Assert.Equal(0, load.ExitCode);
            conn.Database = "bpschema";
            // A new handler is needed because the earlier one was not bound to bpschema.
            h = DBHandlerFactory.GetHandlerByConnString<object>(conn.ConnectionString, DatabaseType.Mysql);
            Assert.Equal("1", h.GetDataObject("select ISADMIN from Org_user where LOGINNAME = 'admin'").ToString());
            h.ExecuteSQLWithResult("insert into Org_depart (PID, NAME) values (1, 'child')");
            // The seed's department 1 and the inserted child, given id 2, come back comma-joined.
            Assert.Equal("1,2", h.GetDataObject("select FETCH_CHILD_DEPIDS(1)"));
        }
    }
}
