/*
 * Checks GZipUtility's byte, string, file and directory forms with xUnit. Each compressed form
 * must decompress back to its input, and directory compression into another folder must skip
 * hidden and already gzipped files. Bad text and missing paths must surface as
 * ClientApplicationException.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DrabeRia.Libs.Tests
{
    public class GZipUtilityTests
    {
        private readonly GZipUtility gzip = new GZipUtility();

        [Fact]
        public void BytesAndStringsRoundTrip()
        {
            // A thousand repeated letters compress well, so the packed form is shorter. The é adds
            // a two-byte UTF-8 character to the round trip.
            byte[] bytes = Encoding.UTF8.GetBytes(new string('a', 1000) + "é");
            byte[] packed = this.gzip.Compress(bytes);
            Assert.True(packed.Length < bytes.Length);
            Assert.Equal(bytes, this.gzip.DeCompress(packed));

            string text = this.gzip.Compress("report ünïcode");
            // The string form is Base64 of the gzip bytes, which begin with the gzip magic pair
            // 0x1F 0x8B.
            Assert.Equal(new byte[] { 0x1F, 0x8B }, Convert.FromBase64String(text).Take(2));
            Assert.Equal("report ünïcode", this.gzip.DeCompress(text));
        }

        [Fact]
        public void FileCompressesAndDecompressesBack()
        {
            string dir = TestPaths.NewTempDir();
            string input = Path.Combine(dir, "in.log");
            File.WriteAllText(input, "line one\nline two\n");
            string output = Path.Combine(TestPaths.NewTempDir(), "in.log.gz");

            this.gzip.Compress(output, input);
            // Decompress(FileInfo) writes beside the .gz file, under its name without the
            // extension. The assert reads that file back by cutting the last three characters.
            this.gzip.Decompress(new FileInfo(output));

            Assert.Equal("line one\nline two\n", File.ReadAllText(output.Substring(0, output.Length - 3)));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DirectoryCompressesVisibleFilesOnly(bool intoOtherFolder)
        {
            string source = TestPaths.NewTempDir();
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(source, ".hidden"), "hidden");
            File.WriteAllBytes(Path.Combine(source, "b.gz"), this.gzip.Compress(new byte[] { 1 }));
            string target = intoOtherFolder ? TestPaths.NewTempDir() : source;

            this.gzip.CompressDirectory(source, intoOtherFolder ? target : "");

            // Into another folder only a.txt is packed, and .hidden and b.gz are skipped. With an
            // empty target, a.txt.gz lands beside the sources, which all stay in place.
            string[] expected = intoOtherFolder ? new[] { "a.txt.gz" } : new[] { ".hidden", "a.txt", "a.txt.gz", "b.gz" };
            Assert.Equal(expected, Directory.GetFiles(target).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("alpha", Encoding.UTF8.GetString(this.gzip.DeCompress(File.ReadAllBytes(Path.Combine(target, "a.txt.gz")))));
        }

        [Theory]
        [InlineData("not base64 !")]
        [InlineData("cGxhaW4gdGV4dCwgbm90IGd6aXA=")]
        public void BadCompressedTextGivesClientApplicationException(string text)
        {
            // Assert.Throws matches the exact type, so a subclass or a lower-level exception
            // escaping unwrapped would fail the test.
            Assert.Throws<ClientApplicationException>(() => this.gzip.DeCompress(text));
        }

        [Fact]
        public void MissingFileOrFolderGivesClientApplicationException()
        {
            string dir = TestPaths.NewTempDir();
            // Both a missing input file and a missing source folder, passed to the one-argument
            // CompressDirectory, must be reported the same way.
            Assert.Throws<ClientApplicationException>(() => this.gzip.Compress(Path.Combine(dir, "out.gz"), Path.Combine(dir, "missing.log")));
            Assert.Throws<ClientApplicationException>(() => this.gzip.CompressDirectory(Path.Combine(dir, "missing")));
        }
    }
}
