/*
 * Pairs compression and decompression for bytes and strings; the file overload takes the output
 * name first, and folder compression's destination defaults to an empty string.
 */
namespace DrabeRia.Libs {
    using System.IO;

    /// <summary>
    /// Compression of bytes, strings, files and folders.
    /// </summary>
    public interface IArchive {
        byte[] Compress(byte[] bSource);

        byte[] DeCompress(byte[] bSource);

        string Compress(string inputString);

        string DeCompress(string compressedText);

        void Compress(string outputFileName, string inputFileName);

        void CompressDirectory(string sourceDirectory, string destinationDirectory = "");

        void Decompress(FileInfo fileToDecompress);
    }
}
