/*
 * Checks that Win32_Process, Win32_Service and Win32_SystemDriver turn the entries of the file
 * named by WMI_REPOSITORY into typed lists. The expected values include empty strings, nulls,
 * unsigned numbers and dates shown in local time. A Win32_Service query must throw
 * ManagementException when the file has no Win32_Service section or does not exist. The
 * constructor sets the variable for each test, and Dispose clears it so later tests do not see it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using Xunit;

namespace DrabeRia.Libs.Tests
{
    // The WMI lists read tests/data/wmi-repository.txt through the System.Management stand-in (stubs/wmi).
    public class WmiTests : IDisposable
    {
        public WmiTests()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(TestPaths.Root, "tests", "data", "wmi-repository.txt"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
        }

        /// <summary>
        /// Builds the instant in UTC, adds ticks of 100 ns, then converts it to local time, so the
        /// expected value holds whatever the machine's time zone is. For example, 1234560 ticks add
        /// 0.123456 s, giving 07:15:12.123456 UTC before conversion.
        /// </summary>
        private static DateTime Utc(int year, int month, int day, int hour, int minute, int second, long ticks)
        {
            return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc).AddTicks(ticks).ToLocalTime();
        }

        [Fact]
        public void ProcessesCarryTheRepositoryValues()
        {
            // The indexing below expects a fixed order with the idle entry first.
            List<ProcessInfo> processes = new Win32_Process().GetManagementInformation();

            Assert.Equal(2, processes.Count);
            ProcessInfo idle = processes[0];
            Assert.Equal("System Idle Process", idle.Name);
            // An empty CommandLine and a null ExecutablePath are kept apart, so a missing value is
            // not read as an empty string.
            Assert.Equal("", idle.CommandLine);
            Assert.Null(idle.ExecutablePath);
            Assert.Null(idle.CreationDate);
            Assert.Null(idle.ExecutionState);
            Assert.Null(idle.MaximumWorkingSetSize);
            // The UL and u suffixes give the expected values the unsigned types of the properties.
            Assert.Equal(1702301562500UL, idle.KernelModeTime);
            Assert.Equal(8u, idle.ThreadCount);

            ProcessInfo notepad = processes[1];
            // The quotes around the executable path and the argument after it stay in one string.
            Assert.Equal("\"C:\\WINDOWS\\system32\\notepad.exe\" C:\\Users\\ana\\notes.txt", notepad.CommandLine);
            Assert.Equal(Utc(2024, 3, 5, 7, 15, 12, 1234560), notepad.CreationDate);
            Assert.Equal(Utc(2024, 3, 5, 14, 30, 0, 5000000), notepad.TerminationDate);
            Assert.Equal(Utc(2023, 11, 20, 12, 0, 0, 0), notepad.InstallDate);
            // The cast matches the nullable type of ExecutionState.
            Assert.Equal((ushort?)3, notepad.ExecutionState);
            Assert.Equal(4312u, notepad.ProcessId);
            Assert.Equal(5120u, notepad.ParentProcessId);
            Assert.Equal(256u, notepad.QuotaPeakPagedPoolUsage);
            Assert.Equal(2203513499648UL, notepad.PeakVirtualSize);
            Assert.Equal(2203494453248UL, notepad.VirtualSize);
            Assert.Equal(1024UL, notepad.WriteTransferCount);
            Assert.Equal("OK", notepad.Status);
        }

        [Fact]
        public void ServicesCarryTheRepositoryValues()
        {
            List<ServiceInfo> services = new Win32_Service().GetManagementInformation();

            Assert.Equal(2, services.Count);
            ServiceInfo audio = services[0];
            Assert.Equal("Audiosrv", audio.Name);
            Assert.Equal(true, audio.Started);
            Assert.Equal(false, audio.AcceptPause);
            Assert.Equal(2316u, audio.ProcessId);
            Assert.Equal(Utc(2023, 1, 2, 1, 4, 5, 0), audio.InstallDate);
            Assert.Equal("NT AUTHORITY\\LocalService", audio.StartName);

            // A stopped service has an empty Description but a null InstallDate and a null TagId,
            // so the two kinds of empty value are both covered.
            ServiceInfo fax = services[1];
            Assert.Equal("Stopped", fax.State);
            Assert.Equal(1077u, fax.ExitCode);
            Assert.Equal("", fax.Description);
            Assert.Null(fax.InstallDate);
            Assert.Null(fax.TagId);
        }

        [Fact]
        public void DriversCarryTheRepositoryValues()
        {
            List<DriverInfo> drivers = new Win32_SystemDriver().GetManagementInformation();

            Assert.Equal(2, drivers.Count);
            DriverInfo disk = drivers[0];
            Assert.Equal("C:\\WINDOWS\\system32\\drivers\\disk.sys", disk.PathName);
            Assert.Equal("Kernel Driver", disk.ServiceType);
            // 9999990 ticks are 0.999999 s, which puts the time just under 01:00:00 UTC.
            Assert.Equal(Utc(2023, 1, 1, 0, 59, 59, 9999990), disk.InstallDate);
            Assert.Equal(20u, disk.TagId);
            Assert.Equal("", disk.StartName);
            Assert.Equal(true, disk.AcceptStop);

            DriverInfo floppy = drivers[1];
            Assert.Equal(false, floppy.Started);
            Assert.Equal("", floppy.Description);
            // StartName is null here, while the disk entry has an empty StartName.
            Assert.Null(floppy.StartName);
            Assert.Null(floppy.TagId);
            Assert.Null(floppy.InstallDate);
        }

        /// <summary>
        /// The first case has only a Win32_Process section. The null case writes no file at all.
        /// </summary>
        [Theory]
        [InlineData("[Win32_Process]\nName = string:notepad.exe\n")]
        [InlineData(null)]
        public void QueryWithoutTheClassThrowsManagementException(string repository)
        {
            // Each case gets its own folder, and the file is written only when text is given, so a
            // null case leaves the path pointing at nothing.
            string path = Path.Combine(TestPaths.NewTempDir(), "wmi-repository.txt");
            if (repository != null)
            {
                File.WriteAllText(path, repository);
            }
            // This replaces the value set by the constructor for this test only, and Dispose
            // clears it afterwards.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", path);

            Assert.Throws<ManagementException>(() => new Win32_Service().GetManagementInformation());
        }
    }
}
