using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the real server (run/BusinessPRO.Server.exe under mono) from a copy of the run folder whose appcode is
    /// BPTEST_APPCODE (default "bptest"), so that it works on a fresh /bptest_data/bptest.db, and ends it by its process id.
    /// One server is shared by all tests of the "server" collection, which run one after another (they share one client,
    /// Http, whose cookies hold one login).
    /// </summary>
    public class TestServer : IDisposable
    {
        public static readonly string AppCode = Environment.GetEnvironmentVariable("BPTEST_APPCODE") ?? "bptest";
        /// <summary>
        /// Three levels above the test output folder.
        /// </summary>
        public static readonly string RunDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../run"));
        public readonly string Dir = Path.Combine(Path.GetTempPath(), AppCode + "-run");
        public readonly Process Process;
        public readonly string Url;
        /// <summary>
        /// Redirects are returned as they are, not followed; the handler's cookies keep the login.
        /// </summary>
        public readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public TestServer()
        {
            // Copy writes into a fresh folder, so no file from an earlier run stays.
            if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
            // Deleting the data folder makes the server start on a new database.
            if (Directory.Exists("/" + AppCode + "_data")) Directory.Delete("/" + AppCode + "_data", true);
            Copy(RunDir, Dir);
            Replace("BusinessPRO.Server.exe.config", "\"appcode\" value=\"[^\"]*\"", "\"appcode\" value=\"" + AppCode + "\"");
            // Points the server at /<AppCode>_data/<AppCode>.db, the file that Db and
            // TableTests.Db read.
            Replace("business/web.config", "/businesspro_data/businesspro.db", "/" + AppCode + "_data/" + AppCode + ".db");
            Process = Process.Start(new ProcessStartInfo("mono", "BusinessPRO.Server.exe")
            {
                WorkingDirectory = Dir, UseShellExecute = false,
                RedirectStandardInput = true, RedirectStandardOutput = true
            });
            string output = string.Empty, line;
            while ((line = Process.StandardOutput.ReadLine()) != null)
            {
                output += line + "\n";
                Match m = Regex.Match(line, "本机访问地址 (http://localhost:\\d+/)");
                // The rest of stdout is left to the drain below.
                if (m.Success) { Url = m.Groups[1].Value; break; }
            }
            if (Url == null) throw new Exception("server did not start:\n" + output);
            Http.DefaultRequestHeaders.ConnectionClose = true; // the server closes each connection after its answer
            // Keeps draining stdout, so a full pipe cannot stall the server.
            Process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        public string Get(string path)
        {
            return Http.GetStringAsync(Url + path).Result;
        }

        /// <summary>POSTs the form (name, value, name, value...) to handler.ashx?optype=... and returns the body.</summary>
        public string Send(string optype, params string[] form)
        {
            // Only values are URL-encoded; names go as given. ("YHM", "admin", "PWD", "123456")
            // gives YHM=admin&PWD=123456; an odd trailing entry is dropped.
            string body = string.Join("&", Enumerable.Range(0, form.Length / 2)
                .Select(i => form[2 * i] + "=" + HttpUtility.UrlEncode(form[2 * i + 1])));
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            return Http.PostAsync(Url + "handler.ashx?optype=" + optype, content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>One value read from the server's SQLite file.</summary>
        public object Db(string sql)
        {
            // A new connection per call reads what the server has written so far.
            using (var conn = new SQLiteConnection("Data Source=/" + AppCode + "_data/" + AppCode + ".db"))
            {
                conn.Open();
                return new SQLiteCommand(sql, conn).ExecuteScalar();
            }
        }

        /// <summary>Signs in through the login job, after logout of the login that Http's cookies hold.</summary>
        public JObject Login(string user = "admin", string password = "123456")
        {
            // Logout first, so the new login never rides on the previous session; its answer is
            // ignored.
            Send("logout");
            return Call("login", "YHM", user, "PWD", password);
        }

        /// <summary>Signs in as a new ordinary user (a role of their own, made by the admin).</summary>
        public void LoginAsNewUser()
        {
            Login();
            // Data[0] is the new role's id.
            string role = (string)Call("add_role", "NAME", "role" + Guid.NewGuid().ToString("N").Substring(0, 8), "DATASCOPETYPE", "1")["Data"][0];
            string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.True((bool)Call("add_user", "DLM", name, "ZWM", name, "USERTYPE", "1", "ROLES", role)["Success"]);
            // add_user was given no PWD, yet the default password 123456 must log this user in.
            Assert.True((bool)Login(name)["Success"]);
        }

        /// <summary>POSTs a raw body to a path of the server (/api, /plugins/...) and returns the body.</summary>
        public string Post(string path, string body, string contentType)
        {
            var content = new StringContent(body, System.Text.Encoding.UTF8, contentType);
            return Http.PostAsync(Url + path, content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Like Send, for the jobs that answer JSON.</summary>
        public JObject Call(string optype, params string[] form)
        {
            return JObject.Parse(Send(optype, form));
        }

        void Replace(string file, string pattern, string value)
        {
            string path = Path.Combine(Dir, file);
            File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), pattern, value));
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        public void Dispose()
        {
            Process.Kill();
            Process.WaitForExit();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<TestServer>
    {
    }
}
