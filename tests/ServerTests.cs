/*
 * Exercises the running server end to end through the shared TestServer fixture: static files,
 * escapes from the web root, malformed requests, login and per-client sessions. The xUnit "server"
 * collection gives every test here the same server process and the same HttpClient. Raw goes below
 * HttpClient to send byte sequences that HttpClient would not build.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class ServerTests
    {
        readonly TestServer server;

        public ServerTests(TestServer server)
        {
            this.server = server;
        }

        /// <summary>Sends a raw request over TCP and returns all that the server answers before it closes.</summary>
        string Raw(string request)
        {
            // ReadToEnd returns only when the server closes the connection. If the server keeps it
            // open, the 30000 ms ReceiveTimeout makes the read throw instead of hanging the run.
            using (var client = new TcpClient("localhost", new Uri(server.Url).Port) { ReceiveTimeout = 30000 })
            {
                byte[] bytes = Encoding.ASCII.GetBytes(request);
                client.GetStream().Write(bytes, 0, bytes.Length);
                return new StreamReader(client.GetStream()).ReadToEnd();
            }
        }

        [Fact]
        public void Server_serves_a_static_file_over_http()
        {
            File.WriteAllText(Path.Combine(server.Dir, "business", "images", "probe.txt"), "probe");
            HttpResponseMessage response = server.Http.GetAsync(server.Url + "images/probe.txt").Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("probe", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Static_files_outside_the_web_root_are_not_served()
        {
            File.WriteAllText(Path.Combine(server.Dir, "outside.txt"), "outside");
            // The web root is Dir/business, since business/images/probe.txt was served as
            // images/probe.txt, so outside.txt sits one level above it. The two requests hide that
            // step as an encoded ".." and as an encoded slash.
            Assert.DoesNotContain("outside", Raw("GET /%2e%2e/outside.txt HTTP/1.1\r\n\r\n"));
            Assert.DoesNotContain("outside", Raw("GET /..%2foutside.txt HTTP/1.1\r\n\r\n"));
        }

        [Fact]
        public void A_malformed_request_does_not_stop_the_server()
        {
            // Neither reply is checked. A request line without a path and a non-numeric
            // Content-Length only have to leave the server able to answer the request that
            // follows.
            Raw("HELLO\r\n\r\n");
            Raw("GET /login.html HTTP/1.1\r\nContent-Length: x\r\n\r\n");
            Assert.Equal(HttpStatusCode.OK, server.Http.GetAsync(server.Url + "login.html").Result.StatusCode);
            Assert.False(server.Process.HasExited);
        }

        [Fact]
        public void Login_accepts_the_admin_and_refuses_a_wrong_password()
        {
            Assert.True((bool)server.Login()["Success"]);
            JObject wrong = server.Login("admin", "wrong1");
            Assert.False((bool)wrong["Success"]);
            Assert.Equal("用户名或密码错误，请重新输入。", (string)wrong["ErrorString"]);
        }

        [Fact]
        public void A_second_client_is_not_signed_in_by_the_first_ones_login()
        {
            server.Login();
            // A fresh client carries none of server.Http's session. With redirects off, its 302
            // Found is seen directly, and the first client must still read admin afterwards.
            using (var other = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                Assert.Equal(HttpStatusCode.Found, other.GetAsync(server.Url + "handler.ashx?optype=view_curruser").Result.StatusCode);
            Assert.Equal("admin", (string)server.Call("view_curruser")["Data"][0]["LOGINNAME"]);
        }

        [Fact]
        public void Pages_open_through_the_server()
        {
            server.Login();
            foreach (string page in new[] { "login.html", "biz/depart/departlist.html" })
                Assert.Equal(HttpStatusCode.OK, server.Http.GetAsync(server.Url + page).Result.StatusCode);
        }
    }
}
