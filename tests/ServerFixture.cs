using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace DrabeRia.Libs.Tests
{
    /// <summary>
    /// Runs stubs/server/server.py (the support, metrics and licence stand-in) on a free port of
    /// 127.0.0.1 with a new data folder, and points the library at it (ConfigData.ServiceUrlOverride).
    /// The server counts failed ticket checks per client address for its whole life: a test that
    /// drives it to 429 should use a fixture of its own.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private const string Banner = "listening on ";

        private readonly Process process;

        public ServerFixture()
        {
            this.DataDir = TestPaths.NewTempDir();
            string script = Path.Combine(TestPaths.Root, "stubs", "server", "server.py");
            // Port 0 lets the server choose a free port. It reports that port on its first line of
            // output.
            ProcessStartInfo info = new ProcessStartInfo("python3", $"\"{script}\" 0 \"{this.DataDir}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            this.process = Process.Start(info);

            // The request log is drained so that the server never blocks on a full pipe.
            this.process.ErrorDataReceived += (sender, e) => { };
            this.process.BeginErrorReadLine();

            Task<string> firstLine = this.process.StandardOutput.ReadLineAsync();
            // The banner is awaited for 15 seconds. A timeout gives null, which fails the start.
            string line = firstLine.Wait(15000) ? firstLine.Result : null;
            if (line == null || !line.StartsWith(Banner, StringComparison.Ordinal))
            {
                // A constructor that throws leaves no fixture to dispose later, so the process and
                // folder are cleaned up here.
                this.Dispose();
                throw new InvalidOperationException($"server.py did not start (first line: {line ?? "none"})");
            }

            this.Url = "http://" + line.Substring(Banner.Length).Trim();
            ConfigData.ServiceUrlOverride = this.Url;
        }

        /// <summary>The server's base URL, http://127.0.0.1:PORT.</summary>
        public string Url { get; }

        /// <summary>The folder where the server stores what it receives (reports/, uploads/, streams/, proxy.log).</summary>
        public string DataDir { get; }

        public void Dispose()
        {
            // ServiceUrlOverride stays on the dead port: no later request can reach the fixed hosts.
            try
            {
                if (!this.process.HasExited)
                {
                    this.process.Kill();
                    // The wait lets the process release the data folder before it is deleted
                    // below.
                    this.process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
                // Already gone.
            }
            this.process.Dispose();
            try
            {
                // The delete is recursive: reports, uploads, streams and the proxy log all go with
                // the folder.
                Directory.Delete(this.DataDir, true);
            }
            catch (IOException)
            {
                // Left to the temp folder's own cleanup.
            }
        }
    }
}
