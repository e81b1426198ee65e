/*
 * A single shared instance, reached through Instance, stamps each message with local time and a
 * level tag, then under one lock writes it to Trace and appends it to LogFilePath. An I/O or
 * access error while appending is reported to Trace only and does not reach the caller.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Appends "time [LEVEL] message" lines to one log file and to Trace; safe to call from many threads.
    /// </summary>
    public class FileLogger {
        private static readonly FileLogger instance = new FileLogger();
        private readonly object writeLock = new object();

        private FileLogger() {
            // The default is a fixed name in the temp folder; setting LogFilePath moves later
            // writes, and each write opens and closes the file, so it stays unlocked between
            // messages.
            this.LogFilePath = Path.Combine(Path.GetTempPath(), "DrabeRia.Libs.log");
        }

        public static FileLogger Instance {
            get { return instance; }
        }

        public string LogFilePath { get; set; }

        public void LogDebug(string message) {
            this.Write("DEBUG", message);
        }

        public void LogInfo(string message) {
            this.Write("INFO", message);
        }

        public void LogWarning(string message) {
            this.Write("WARNING", message);
        }

        public void LogError(string message) {
            this.Write("ERROR", message);
        }

        private void Write(string level, string message) {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            lock (this.writeLock) {
                Trace.WriteLine(line);
                try {
                    File.AppendAllText(this.LogFilePath, line + Environment.NewLine);
                }
                catch (IOException) {
                    Trace.WriteLine("Cannot write to log file " + this.LogFilePath);
                }
                catch (UnauthorizedAccessException) {
                    Trace.WriteLine("Cannot write to log file " + this.LogFilePath);
                }
            }
        }
    }
}
