using System.IO;
using System.Net;
using System.Net.Http;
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
    }
}
