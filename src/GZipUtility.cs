/*
 * Compresses and decompresses data with GZip as byte arrays, as Base64 text and as files on disk.
 * The string methods are built on the byte-array pair and wrap any failure in
 * ClientApplicationException, while the byte-array methods and Decompress(FileInfo) let exceptions
 * pass unwrapped. CompressDirectory stores the output folder in the static directoryPath field
 * before calling the private Compress(DirectoryInfo), which reads it, so that field carries state
 * between the two calls and across every instance.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Text;

    public class GZipUtility : IArchive {
        /// <summary>
        /// Being static, the value set by the most recent CompressDirectory call from any instance
        /// decides where .gz files are written.
        /// </summary>
        private static string directoryPath = "";

        public byte[] Compress(byte[] bSource) {
            using (var memoryStream = new MemoryStream()) {
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress)) {
                    using (var fSource = new MemoryStream(bSource)) {
                        fSource.CopyTo(gZipStream);
                    }
                }
                // Read only after the GZipStream is disposed, because disposing flushes the last
                // block and the GZip footer; MemoryStream.ToArray still works on a closed stream.
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// The input must be a complete GZip stream, otherwise CopyTo throws InvalidDataException.
        /// </summary>
        public byte[] DeCompress(byte[] bSource) {
            using (var memoryStream = new MemoryStream(bSource)) {
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress)) {
                    using (var memoryDecompress = new MemoryStream()) {
                        gZipStream.CopyTo(memoryDecompress);
                        return memoryDecompress.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8, compresses it and returns Base64; Base64 turns every 3 bytes
        /// into 4 characters, so 30 compressed bytes become 40 characters.
        /// </summary>
        public string Compress(string inputString) {
            try
            {
                byte[] inputByteArray = Encoding.UTF8.GetBytes(inputString);
                byte[] outputbyteArray = Compress(inputByteArray);
                return Convert.ToBase64String(outputbyteArray);
            }
            catch (Exception ex)
            {
                // Any failure, including the ArgumentNullException from GetBytes on null input,
                // becomes a ClientApplicationException with a message from
                // ExceptionInfo.GetExceptionMessage.
                throw new ClientApplicationException(ExceptionInfo.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Expects the output of Compress(string): bad Base64 throws FormatException and non-GZip
        /// bytes fail in DeCompress(byte[]), and both are rewrapped below.
        /// </summary>
        public string DeCompress(string compressedText) {
            try
            {
                byte[] inputByteArray = Convert.FromBase64String(compressedText);
                byte[] outputByteArray = DeCompress(inputByteArray);
                return Encoding.UTF8.GetString(outputByteArray);
            }
            catch (Exception ex)
            {
                throw new ClientApplicationException(ExceptionInfo.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// The destination comes first. The source is read whole into memory, opened with
        /// FileShare.ReadWrite so a file another process still has open for writing can be read,
        /// and FileMode.Create replaces any existing output.
        /// </summary>
        public void Compress(string outputFileName, string inputFileName) {
            try
            {
                byte[] bSource;
                using(FileStream inputStream = new FileStream(inputFileName,
                    FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    bSource = new byte[inputStream.Length];
                    inputStream.Read(bSource, 0, (int)inputStream.Length);
                }
                using( FileStream outPutfileStream = new FileStream(outputFileName, FileMode.Create))
                {
                    // leaveOpen is false, so disposing the GZipStream also closes the output file
                    // after the footer is written.
                    using(GZipStream gZipStream =  new GZipStream(outPutfileStream, CompressionMode.Compress, false))
                    {
                        gZipStream.Write(bSource, 0, bSource.Length);
                    }  
                } 
            }
            catch (Exception ex)
            {
                throw new ClientApplicationException(ExceptionInfo.GetExceptionMessage(ex));
            }
        }

        /// <summary>
        /// With no destination the .gz files are written next to the originals: source logs and
        /// file a.txt give logs\a.txt.gz. GetFiles covers only the top-level files, not subfolders.
        /// </summary>
        public void CompressDirectory(string sourceDirectory, string destinationDirectory = "") {
            if (destinationDirectory == "")
                directoryPath = sourceDirectory;
            else
                directoryPath = destinationDirectory;

            DirectoryInfo directorySelected = new DirectoryInfo(sourceDirectory);
            Compress(directorySelected);
        }

        private void Compress(DirectoryInfo directorySelected)
        {
            try
            {
                foreach (FileInfo fileToCompress in directorySelected.GetFiles())
                {
                    using (FileStream originalFileStream = new FileStream(fileToCompress.FullName,
                        FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // Hidden files and files already ending in .gz are skipped, so a rerun
                        // does not produce a.txt.gz.gz.
                        if ((File.GetAttributes(fileToCompress.FullName) &
                            FileAttributes.Hidden) != FileAttributes.Hidden & fileToCompress.Extension != ".gz")
                        {
                            string newFileName;
                            if (directoryPath.Length > 0)
                            {
                                newFileName = Path.Combine(directoryPath, fileToCompress.Name + ".gz");
                            }
                            else
                            {
                                newFileName = fileToCompress.FullName + ".gz";
                            }
                            using (FileStream compressedFileStream = File.Create(newFileName))
                            {
                                using (GZipStream compressionStream = new GZipStream(compressedFileStream,
                                   CompressionMode.Compress))
                                {
                                    originalFileStream.CopyTo(compressionStream);
                                }
                            }
                        }
                    }
                }
            }catch(Exception ex)
            {
                throw new ClientApplicationException(ExceptionInfo.GetExceptionMessage(ex));
            }
        }
        /// <summary>
        /// Writes to the same path minus its last extension, so logs\a.txt.gz becomes logs\a.txt,
        /// replacing any existing file; failures are not wrapped.
        /// </summary>
        public void Decompress(FileInfo fileToDecompress)
        {
            using (FileStream originalFileStream = fileToDecompress.OpenRead())
            {
                string currentFileName = fileToDecompress.FullName;
                string newFileName = currentFileName.Remove(currentFileName.Length -
                        fileToDecompress.Extension.Length);

                using (FileStream decompressedFileStream = File.Create(newFileName))
                {
                    using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                    {
                        decompressionStream.CopyTo(decompressedFileStream);
                        Trace.WriteLine(string.Format("Decompressed: {0}", fileToDecompress.Name));
                    }
                }
            }
        }
    }
}
