using System.IO;
using System.Net;
using System.Net.Http;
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

        [Fact]
        public void Server_serves_a_static_file_over_http()
        {
            File.WriteAllText(Path.Combine(server.Dir, "business", "images", "probe.txt"), "probe");
            HttpResponseMessage response = server.Http.GetAsync(server.Url + "images/probe.txt").Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("probe", response.Content.ReadAsStringAsync().Result);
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
        public void Pages_open_through_the_server()
        {
            server.Login();
            foreach (string page in new[] { "login.html", "biz/depart/departlist.html" })
                Assert.Equal(HttpStatusCode.OK, server.Http.GetAsync(server.Url + page).Result.StatusCode);
        }
    }
}
