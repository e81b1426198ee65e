using System;
using System.IO;
using System.Reflection;
using System.Security;
using Xunit;

namespace DrabeRia.Libs.Tests
{
    // No wintrust.dll here: a module present but not Authenticode-verified must be refused like a missing one.
    public class MitigationsTests
    {
        /// <summary>
        /// Every combination of preload and presence runs. A module that is missing and one that is
        /// present but unverified must both be refused.
        /// </summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(true, true)]
        [InlineData(false, false)]
        [InlineData(false, true)]
        public void UnsafeModuleIsRefused(bool preload, bool present)
        {
            // PreloadModules checks a fixed name. The direct check gets a fresh name each run, so
            // no file left by an earlier run can be found.
            string name = preload ? "mbcheck.dll" : "module-" + Guid.NewGuid().ToString("N") + ".dll";
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            // The file must not exist beforehand. Otherwise the "not found" case would check the
            // wrong thing, and the finally block would delete a file this test did not create.
            Assert.False(File.Exists(path));
            if (present)
            {
                File.WriteAllBytes(path, new byte[] { 0x4D, 0x5A, 0x90, 0x00 });
            }
            // The exit flag is static, so it is cleared first. The last assertion then shows that
            // this very call set it.
            typeof(Mitigations).GetField("hasTriggeredExitDueToUnsafeModules", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            try
            {
                SecurityException error = Assert.Throws<SecurityException>(() =>
                {
                    if (preload)
                        Mitigations.PreloadModules();
                    else
                        Mitigations.ModuleVerificationStrategy(name, "C3B4897BD2D586C7527A0501BFF8C24DB710838C");
                });

                Assert.Contains(path, error.Message);
                Assert.Contains(present ? "not Authenticode-trusted" : "not found", error.Message);
                Assert.True(Mitigations.HasTriggeredExitDueToUnsafeModules);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
