using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using DrabeRia.Configuration;
using DrabeRia.JSON;
using DrabeRia.Utils.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrabeRia.Libs.Tests
{
    /// <summary>
    /// The server is shared by the class. Constructor and Dispose both restore the service URL, a
    /// fresh proxy and an empty reports guard, because these are static and would carry over
    /// between tests.
    /// </summary>
    public class RestApiTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture server;

        public RestApiTests(ServerFixture server)
        {
            this.server = server;
            ConfigData.ServiceUrlOverride = server.Url;
            ConfigData.proxyServer = new ProxyServer();
            ResetReportsGuard();
        }

        public void Dispose()
        {
            // Some tests point ServiceUrlOverride elsewhere, such as the proxy and server-down
            // tests, so it is set back here.
            ConfigData.ServiceUrlOverride = this.server.Url;
            ConfigData.proxyServer = new ProxyServer();
            ResetReportsGuard();
        }

        /// <summary>The reports guard is per process: each test starts with none blocked.</summary>
        internal static void ResetReportsGuard()
        {
            // Both parts of the guard are cleared: the all-tickets flag and the set of
            // individually rejected tickets.
            typeof(RESTAPI).GetField("_reportsRateLimited", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            ((System.Collections.Generic.HashSet<string>)typeof(RESTAPI)
                .GetField("_rejectedTickets", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        internal static async Task<string> RequestTicket(string email)
        {
            RESTAPI api = new RESTAPI(RESTAPI.RequestServiceTicketUrl, HttpVerb.POST);
            Assert.True(await api.PostTicketRequestAsync(new JObject { ["email"] = email }.ToString()));
            // The new id is read from ConfigData.TicketId, where a successful request leaves it.
            return ConfigData.TicketId;
        }

        private static int StatusOf(ClientApplicationException exn)
        {
            // ClientApplicationException must wrap a WebException whose Response is an
            // HttpWebResponse. Any other inner exception makes a cast throw and the test fail.
            return (int)((HttpWebResponse)((WebException)exn.InnerException).Response).StatusCode;
        }

        [Fact]
        public async Task TicketIsRequestedThenFoundOnlyForItsRequester()
        {
            // TicketId is cleared so the id checked afterwards can only come from this request.
            ConfigData.TicketId = null;
            string id = await RequestTicket("ann@example.com");
            Assert.False(string.IsNullOrEmpty(id));

            string ticket = await new RESTAPI(RESTAPI.RequestServiceTicketUrl, HttpVerb.GET).QueryTicketByIDAndEmail(id, "ann@example.com");
            Assert.Equal(id, (string)JObject.Parse(ticket).SelectToken("ticket.id"));

            // A wrong id with the right email, and the right id with another email, must both give
            // 403.
            foreach (var (otherId, email) in new[] { ("999999", "ann@example.com"), (id, "bob@example.com") })
            {
                var exn = await Assert.ThrowsAsync<ClientApplicationException>(
                    () => new RESTAPI(RESTAPI.RequestServiceTicketUrl, HttpVerb.GET).QueryTicketByIDAndEmail(otherId, email));
                Assert.Equal(403, StatusOf(exn));
            }
        }

        [Fact]
        public async Task RequestWithoutTokenIsRefused()
        {
            var exn = await Assert.ThrowsAsync<ClientApplicationException>(
                () => new RESTAPI(RESTAPI.RequestServiceTicketUrl, HttpVerb.GET).GetRequest("?id=1&email=a"));
            Assert.Equal(401, StatusOf(exn));
        }

        [Fact]
        public async Task MbCheckReportIsStoredAndIdsKept()
        {
            string id = await RequestTicket("carl@example.com");
            // GroupId is cleared so the later check shows it was taken from the posted report.
            ConfigData.GroupId = null;
            RESTAPI api = new RESTAPI(RESTAPI.PostRawDataUrl, HttpVerb.POST);
            Assert.True(await api.PostMbCheckAsync(new JObject { ["ticket_number"] = id, ["group_id"] = "g-7" }.ToString()));

            Assert.Equal("g-7", ConfigData.GroupId);
            string stored = File.ReadAllText(Path.Combine(this.server.DataDir, "reports", ConfigData.DuckworthId + ".json"));
            Assert.Equal(id, (string)JObject.Parse(stored)["ticket_number"]);
            // 0 means no rejection status was recorded for this post.
            Assert.Equal(0, api.LastReportsStatusCode);
        }

        [Fact]
        public async Task RejectedReportSetsStatusAndLogsIt()
        {
            string log = Path.Combine(TestPaths.NewTempDir(), "test.log");
            FileLogger.Instance.LogFilePath = log;
            RESTAPI api = new RESTAPI(RESTAPI.PostRawDataUrl, HttpVerb.POST);

            // This ticket was never requested, so the server answers 403. PostMbCheckAsync returns
            // false for it rather than throwing.
            Assert.False(await api.PostMbCheckAsync(new JObject { ["ticket_number"] = "424242" }.ToString()));

            Assert.Equal(403, api.LastReportsStatusCode);
            Assert.Contains("mb-check report post rejected (HTTP 403)", File.ReadAllText(log));
        }

        [Fact]
        public void ReportsGuardBlocksOneTicketAfter403AndAllAfter429()
        {
            // Ticket ids and emails are normalised: " 17 " and mixed case match "17" and the
            // lower-case email. A 403 blocks only that one ticket.
            RESTAPI.NoteReportsRejection(403, " 17 ", "Dan@Example.com");
            Assert.Equal(403, RESTAPI.ReportsBlockedStatus("17", "dan@example.com"));
            Assert.Equal(0, RESTAPI.ReportsBlockedStatus("18", "dan@example.com"));
            Assert.Contains("HTTP 403", RESTAPI.ReportsBlockedMessage("post", 403));

            // A 500 blocks nothing.
            RESTAPI.NoteReportsRejection(500, "18", "dan@example.com");
            Assert.Equal(0, RESTAPI.ReportsBlockedStatus("18", "dan@example.com"));

            // A 429 blocks every ticket and email, not only the one given.
            RESTAPI.NoteReportsRejection(429, "18", "dan@example.com");
            Assert.Equal(429, RESTAPI.ReportsBlockedStatus("99", "eve@example.com"));
            Assert.Contains("HTTP 429", RESTAPI.ReportsBlockedMessage("post", 429));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task LogFileIsUploaded(bool compress)
        {
            string id = await RequestTicket("fay@example.com");
            string file = Path.Combine(TestPaths.NewTempDir(), "mbclean.log");
            File.WriteAllText(file, string.Join("\n", Enumerable.Range(0, 5000).Select(i => "line " + i)));
            NameValueCollection values = new NameValueCollection { { "ticket_number", id }, { "email", "fay@example.com" }, { "report_type", "mbclean" }, { "group_id", "" } };

            Assert.True(await new RESTAPI(RESTAPI.UploadFileUrl, HttpVerb.POST).UploadFile(values, new LogFileReader(file, compress)));

            // Compressed uploads are stored with ".gz" added. After decompression they must equal
            // the original bytes exactly.
            string stored = Path.Combine(this.server.DataDir, "uploads", ConfigData.DuckworthId + "-mbclean.log" + (compress ? ".gz" : ""));
            byte[] bytes = File.ReadAllBytes(stored);
            Assert.Equal(File.ReadAllBytes(file), compress ? new GZipUtility().DeCompress(bytes) : bytes);
        }

        [Fact]
        public async Task UploadForAnotherRequesterThrowsTheHttpError()
        {
            string id = await RequestTicket("gil@example.com");
            string file = Path.Combine(TestPaths.NewTempDir(), "a.log");
            File.WriteAllText(file, "x");
            NameValueCollection values = new NameValueCollection { { "ticket_number", id }, { "email", "other@example.com" } };

            var exn = await Assert.ThrowsAsync<ClientApplicationException>(
                () => new RESTAPI(RESTAPI.UploadFileUrl, HttpVerb.POST).UploadFile(values, new LogFileReader(file, false)));
            Assert.Equal(403, StatusOf(exn));
        }

        [Fact]
        public async Task CancelledUploadStopsAndStoresNothing()
        {
            string id = await RequestTicket("hal@example.com");
            string file = Path.Combine(TestPaths.NewTempDir(), "big.log");
            // 8 MiB of zeros keep the upload running long enough to be cancelled.
            File.WriteAllBytes(file, new byte[8 * 1024 * 1024]);
            NameValueCollection values = new NameValueCollection { { "ticket_number", id }, { "email", "hal@example.com" } };
            RESTAPI api = new RESTAPI(RESTAPI.UploadFileUrl, HttpVerb.POST);

            Task<bool> upload = api.UploadFile(values, new LogFileReader(file, false));
            // The cancel is issued without awaiting the upload, while it is still in progress.
            api.CancelUploadLogFile();

            Assert.False(await upload);
            string uploads = Path.Combine(this.server.DataDir, "uploads");
            // Either the uploads folder was never created or it holds no big.log.
            Assert.False(Directory.Exists(uploads) && Directory.GetFiles(uploads, "*big.log").Any());
        }

        [Fact]
        public async Task TelemetryIsTrueOnlyForAddedRecord()
        {
            Assert.True(await new RESTAPI(RESTAPI.PostClientStreamUrl, HttpVerb.POST).PostTelemetryAsync("{\"event\":\"start\"}"));
            // The first record on the client stream is stored as 1.json.
            Assert.True(File.Exists(Path.Combine(this.server.DataDir, "streams", "client", "1.json")));
            // A body that is not JSON is not added as a record, so the result is false.
            Assert.False(await new RESTAPI(RESTAPI.PostUserApplogStreamUrl, HttpVerb.POST).PostTelemetryAsync("not json"));
        }

        [Fact]
        public async Task PostAndGetRequestReachTheServer()
        {
            RESTAPI api = new RESTAPI(RESTAPI.PostUserActionStreamUrl, HttpVerb.POST);
            Assert.True(api.PostRequest(RESTAPI.PostUserActionStreamUrl, "{\"action\":\"click\"}"));
            Assert.True(File.Exists(Path.Combine(this.server.DataDir, "streams", "user_actions", "1.json")));
            // An empty body is refused.
            Assert.False(api.PostRequest(RESTAPI.PostUserActionStreamUrl, ""));

            string id = await RequestTicket("ivy@example.com");
            // With the token set, the same GET that gave 401 without it succeeds.
            api = new RESTAPI(RESTAPI.RequestServiceTicketUrl, HttpVerb.GET) { AuthToken = RESTAPI.AuthorizationToken };
            Assert.Contains("ivy@example.com", await api.GetRequest($"?id={id}&email=ivy@example.com"));
        }

        [Fact]
        public async Task LicenceServiceRefusesUnredeem()
        {
            // The licence server refuses to unredeem any token, so the result is false.
            Assert.False(await new RESTAPI(RESTAPI.KeystoneUnredeemUrl, HttpVerb.POST).UnredeemInstallationToken("any-token"));
        }

        [Fact]
        public void RequestsGoThroughTheProxyWithItsCredentials()
        {
            int port = new Uri(this.server.Url).Port;
            // The test server itself acts as the proxy on its own port and logs each request it
            // sees in proxy.log.
            ConfigData.proxyServer = new ProxyServer { EnableProxy = true, Address = "127.0.0.1", Port = port, EnableAuth = true, UserName = "jo", Password = "pw" };
            // A proxy is never used for a loopback target: the request names a host that only the proxy sees.
            ConfigData.ServiceUrlOverride = "http://support.invalid";
            RESTAPI api = new RESTAPI(RESTAPI.PostClientStreamUrl, HttpVerb.POST);
            api.InitProxyServerSettings();

            // The post itself is expected to fail. Only what the proxy saw is checked.
            Assert.False(api.PostRequest(RESTAPI.PostClientStreamUrl, "{}"));

            string last = File.ReadAllLines(Path.Combine(this.server.DataDir, "proxy.log")).Last();
            JObject seen = JObject.Parse(last);
            Assert.Equal("http://support.invalid/api/v2/streams/client/record/", (string)seen["target"]);
            // The proxy credentials must travel as Basic with the base64 of "jo:pw".
            Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("jo:pw")), (string)seen["proxy_authorization"]);
        }

        [Fact]
        public async Task ServerDownIsRetriedThenFails()
        {
            // Nothing is expected to listen on port 1, so every try fails.
            ConfigData.ServiceUrlOverride = "http://127.0.0.1:1";
            DateTime start = DateTime.Now;
            Assert.False(await new RESTAPI(RESTAPI.RequestServiceTicketUrl, HttpVerb.POST).PostTicketRequestAsync("{\"email\":\"a@b.c\"}"));
            Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(1000), "two delays of 500 ms between three tries");
        }
    }

    /// <summary>Five failed ticket checks make the server answer 429 to the caller: a server of its own.</summary>
    public class RestApiRateLimitTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// This class has its own fixture because the server counts failed checks per address for
        /// its whole life.
        /// </summary>
        public RestApiRateLimitTests(ServerFixture server)
        {
            ConfigData.ServiceUrlOverride = server.Url;
            RestApiTests.ResetReportsGuard();
        }

        [Fact]
        public async Task FiveFailedChecksGive429()
        {
            string id = await RestApiTests.RequestTicket("kim@example.com");
            // Five checks with the wrong email reach the server's limit.
            for (int i = 0; i < 5; i++)
            {
                await Assert.ThrowsAsync<ClientApplicationException>(
                    () => new RESTAPI(RESTAPI.RequestServiceTicketUrl, HttpVerb.GET).QueryTicketByIDAndEmail(id, "wrong@example.com"));
            }
            RESTAPI api = new RESTAPI(RESTAPI.PostRawDataUrl, HttpVerb.POST);
            // After the limit, even a report post for a valid ticket gets 429.
            Assert.False(await api.PostMbCheckAsync(new JObject { ["ticket_number"] = id }.ToString()));
            Assert.Equal(429, api.LastReportsStatusCode);
            // A 429 blocks all tickets process-wide, so the guard is cleared before the next test.
            RestApiTests.ResetReportsGuard();
        }
    }
}
