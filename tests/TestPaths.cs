using System;
using System.IO;
using Xunit;

// The library keeps static state (ConfigData, the reports guard, FileLogger): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrabeRia.Libs.Tests
{
    public static class TestPaths
    {
        /// <summary>The checkout's root: the first folder above the test run that holds stubs/.</summary>
        public static string Root
        {
            get
            {
                DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // The search walks up from the test run's base directory.
                while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                {
                    dir = dir.Parent;
                }
                // If no folder above holds stubs/, dir is null here and this throws a
                // NullReferenceException.
                return dir.FullName;
            }
        }

        /// <summary>A new empty folder for one test.</summary>
        public static string NewTempDir()
        {
            // A GUID in "N" form gives 32 hex digits, so folders of different tests never collide.
            // Nothing deletes them here.
            string path = Path.Combine(Path.GetTempPath(), "draberia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
