/*
 * Runs the MB-Check send path end to end against the fixture's server. Each test gives the native
 * collector a machine file through MBCHECK_MACHINE, requests a ticket, sends, and reads back the
 * JSON the server stored under the report's dw_id. ConfigData, FileLogger and the reports guard
 * are static and shared, so the constructor resets them before every test. The tests cover section
 * contents, disposal order of the collecting factory, the choice of machine id, refusal without a
 * ticket or email, and skipping after a rejected ticket.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrabeRia.Libs.Tests
{
    /// <summary>The MB-Check report, collected through libmbcheck.so from a machine file and sent to server.py.</summary>
    public class MbCheckReportTests : IClassFixture<ServerFixture>, IDisposable
    {
        private static readonly string SampleMachine = Path.Combine(TestPaths.Root, "stubs", "mbcheck", "machine.txt");

        private readonly ServerFixture server;
        private readonly string log;

        public MbCheckReportTests(ServerFixture server)
        {
            this.server = server;
            // Repoints the static URL override at this fixture's server and clears any group id
            // another test left behind.
            ConfigData.ServiceUrlOverride = server.Url;
            ConfigData.GroupId = null;
            // Cleared here and again in Dispose, so a ticket marked blocked by one test cannot
            // stop later tests' sends.
            RestApiTests.ResetReportsGuard();
            this.log = Path.Combine(TestPaths.NewTempDir(), "test.log");
            FileLogger.Instance.LogFilePath = this.log;
            // Every test starts from the sample machine file. UseMachine may swap in a variant
            // afterwards.
            Environment.SetEnvironmentVariable("MBCHECK_MACHINE", SampleMachine);
        }

        public void Dispose()
        {
            RestApiTests.ResetReportsGuard();
        }

        private string ReportsDir
        {
            get { return Path.Combine(this.server.DataDir, "reports"); }
        }

        private int StoredReports
        {
            // Returns 0 before the server has created the folder, so a before-and-after count
            // shows whether anything new was stored.
            get { return Directory.Exists(this.ReportsDir) ? Directory.GetFiles(this.ReportsDir).Length : 0; }
        }

        /// <summary>A machine file made from the sample: lines starting with drop are left out, then replace applied.</summary>
        private static void UseMachine(string drop, string replace = null, string with = null)
        {
            string path = Path.Combine(TestPaths.NewTempDir(), "machine.txt");
            // When drop is null every line is kept. Otherwise lines starting with drop are
            // removed, compared ordinally and case-sensitively. For example, "GetQuarantineList"
            // removes all of that function's records.
            var lines = File.ReadAllLines(SampleMachine).Where(l => drop == null || !l.StartsWith(drop, StringComparison.Ordinal));
            // When replace is given, every occurrence in every kept line is rewritten with with.
            File.WriteAllLines(path, lines.Select(l => replace == null ? l : l.Replace(replace, with)));
            Environment.SetEnvironmentVariable("MBCHECK_MACHINE", path);
        }

        private async Task<JObject> SendReport(string email = "ann@example.com")
        {
            ConfigData.EmailAddress = email;
            await RestApiTests.RequestTicket(email);
            Assert.True(await new SendMbCheckJson().LaunchSendTask());
            // The server stores each report as its dw_id plus .json, and ConfigData.DuckworthId
            // holds that id after the send, so this reads back exactly the report just sent.
            return JObject.Parse(File.ReadAllText(Path.Combine(this.ReportsDir, ConfigData.DuckworthId + ".json")));
        }

        [Fact]
        public async Task ReportCarriesTheMachineFileInEachKindOfSection()
        {
            JObject report = await this.SendReport();

            Assert.Equal(ConfigData.TicketId, (string)report["ticket_number"]);
            Assert.Equal("mbchecklog", (string)report["report_type"]);
            Assert.Equal("DESK-0142", (string)report["computerSystem"]["Name"]);
            Assert.Equal(5, (int)report["uacInformation"]["ConsentPromptBehaviorAdmin"]);
            Assert.True((bool)report["windowsOSInformation"]["IsW10Preview"]);
            // These lists are compared element by element, so they must keep the machine file's
            // order.
            Assert.Equal(new[] { "alice", "bob", "Guest" }, report["userAccountList"].Select(u => (string)u["UserName"]));
            Assert.Equal(new[] { "Scan with DrabeRia", "Shred with DrabeRia" }, report["contextMenuList"].Select(e => (string)e));
            Assert.Equal("Stopped", (string)report["serviceList"]["DrabeRiaPrivacy"]["State"]);
            Assert.Equal(1077, (int)report["serviceList"]["DrabeRiaPrivacy"]["ExitCode"]);
            Assert.Equal("131072", (string)report["driverList"]["drbfarflt"]["FileSize"]);

            // nested: a product's files, compatibility entries, WFP categories, the scheduler's scans, exclusions
            Assert.Equal("7340032", (string)report["installedFileList"][0]["FileList"]["mbam.exe"]["FileSize"]);
            Assert.Equal("1.0.3.1", (string)report["installedMBPrivacyFileList"][1]["FileList"]["wintun.dll"]["Version"]);
            Assert.Equal("~ HIGHDPIAWARE", (string)report["compatibilityFileList"][1]["EntryList"][1]["Settings"]);
            JToken category = report["wfpFilters"]["Categories"][0];
            // Only a lower bound on the category's items is checked, not their content.
            Assert.True(category["Items"].Count() >= 2);
            Assert.Equal("Custom", (string)report["schedulerParam"]["ScheduledScans"][1]["Settings"]["Type"]);
            Assert.Equal("Threat", (string)report["schedulerParam"]["GlobalScanSettings"]["Type"]);
            JToken exclusions = report["configuredExclusion"];
            Assert.Equal("8c7b6a5948372615", (string)exclusions["aeExclusion"]["AeExclusionList"][1]["Hash"]);
            Assert.Equal("D:\\Backups", (string)exclusions["arwExclusion"]["RansomwareExclusionList"][0]["Path"]);
            Assert.Equal("mw-2", (string)exclusions["malwareExclusion"]["MalwareExclusionList"][1]["Id"]);
            Assert.Equal("Disabled", (string)exclusions["mwacExclusion"]["ProtectionState"]);
            Assert.Equal("10.0.0.15", (string)exclusions["mwacExclusion"]["WebExclusionList"][1]["Address"]);
        }

        [Fact]
        public async Task FactoryIsDisposedOnlyAfterEveryCollectingCallEnds()
        {
            // The collecting calls trace what they read, and MbCheckFactory.Dispose traces its call.
            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(listener);
            try
            {
                await this.SendReport();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            string[] lines = trace.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // The dispose marker is matched as a whole line, so changing its text in the factory
            // would make this test fail.
            int disposed = Array.IndexOf(lines, "*****Call Dispose ****");
            Regex collecting = new Regex("^(ConsentPromptBehaviorAdmin|Product list count|Installed FileList Size|Product count|FileCount|compabilityEntrySize|Array Count|EntryCount): ");
            Assert.True(disposed >= 0);
            // Skip keeps the marker line, which the pattern does not match. Any collecting trace
            // at or after it means the factory was disposed too early.
            Assert.DoesNotContain(lines.Skip(disposed), l => collecting.IsMatch(l));
        }

        [Theory]
        [InlineData("4.6.1.200", "3-8e41b7f0c2d94a56b1e0")]
        [InlineData("3.9.0.1", "4f7c1d2e9a8b4c3d")]
        [InlineData("", "3-8e41b7f0c2d94a56b1e0")]
        public async Task MachineIdIsV3ForVersionsAboveThreeOrEmpty(string installerVersion, string machineId)
        {
            UseMachine(null, "GetUpdateInformation|4.6.1.200|", "GetUpdateInformation|" + installerVersion + "|");
            JObject report = await this.SendReport();
            Assert.Equal(machineId, (string)report["machineId"]);
        }

        [Theory]
        [InlineData(null, "ann@example.com")]
        [InlineData("1", "")]
        public async Task NoTicketOrEmailSendsNothing(string ticketId, string email)
        {
            // The first row has no ticket and the second an empty email. In neither case may the
            // report reach the server, so the stored count stays the same.
            ConfigData.TicketId = ticketId;
            ConfigData.EmailAddress = email;
            int before = this.StoredReports;

            Assert.False(await new SendMbCheckJson().LaunchSendTask());
            Assert.Equal(before, this.StoredReports);
        }

        [Fact]
        public async Task RejectedTicketIsNotedThenSkipped()
        {
            ConfigData.TicketId = "987654";
            ConfigData.EmailAddress = "ann@example.com";

            // The first send fails, and the 403 it met is recorded for this ticket and email pair.
            Assert.False(await new SendMbCheckJson().LaunchSendTask());
            Assert.Equal(403, RESTAPI.ReportsBlockedStatus("987654", "ann@example.com"));

            int before = this.StoredReports;
            // The second send stops before posting. Nothing new is stored, and the log carries the
            // blocked message for the report post with that status.
            Assert.False(await new SendMbCheckJson().LaunchSendTask());
            Assert.Equal(before, this.StoredReports);
            Assert.Contains(RESTAPI.ReportsBlockedMessage("mb-check report post", 403), File.ReadAllText(this.log));
        }

        [Fact]
        public async Task FunctionWithoutRecordLeavesItsSectionEmpty()
        {
            // Dropping every GetQuarantineList line leaves the quarantine section empty, while
            // other sections, such as the two network adapters, are still filled.
            UseMachine("GetQuarantineList");
            JObject report = await this.SendReport();
            Assert.Empty(report["quarantineItemList"]);
            Assert.Equal(2, report["networkAdapterList"].Count());
        }
    }
}
