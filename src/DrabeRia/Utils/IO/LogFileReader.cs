namespace DrabeRia.Utils.IO
{
    using System;
    using System.IO;
    using DrabeRia.Libs;

    /// <summary>
    ///     Reads a log file for an upload, gzip-compressed when asked, and again from the start on a retry.
    /// </summary>
    public class LogFileReader
    {
        private readonly byte[] content;
        private int position;

        public LogFileReader(string fileName, bool compress)
        {
            try
            {
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (MemoryStream bytes = new MemoryStream())
                {
                    stream.CopyTo(bytes);
                    this.content = compress ? new GZipUtility().Compress(bytes.ToArray()) : bytes.ToArray();
                }
            }
            catch (Exception exn) when (exn is IOException || exn is UnauthorizedAccessException)
            {
                throw new ClientApplicationException(ExceptionInfo.GetExceptionMessage(exn), exn);
            }
            this.Compressed = compress;
            this.FileName = Path.GetFileName(fileName) + (compress ? ".gz" : "");
        }

        public bool Compressed { get; private set; }

        /// <summary>
        ///     The name the file is uploaded under.
        /// </summary>
        public string FileName { get; private set; }

        public long Length
        {
            get { return this.content.Length; }
        }

        /// <summary>
        ///     Copies the next bytes into the buffer; 0 at the end.
        /// </summary>
        public int Read(byte[] buffer, int count)
        {
            int read = Math.Min(count, this.content.Length - this.position);
            Array.Copy(this.content, this.position, buffer, 0, read);
            this.position += read;
            return read;
        }

        public void Reset()
        {
            this.position = 0;
        }
    }
}
