/*
 * Builds an HttpWebRequest from EndPoint, Method, ContentType, AuthToken and ProxyServer, writes a
 * body and returns the answer as UTF-8 text. MakeRequestAsync sends PostData, and UploadFileASync
 * streams a multipart form whose file part comes from a LogFileReader. Both go through
 * CreateRequest, which applies ConfigData.ServiceUrlOverride and stores the request in
 * _webRequest, and then through ReadResponseAsync. When the factory or service is null, the
 * framework's own calls are used.
 */
namespace DrabeRia.Utils.Net
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using DrabeRia.Libs;
    using DrabeRia.Utils.IO;

    /// <summary>
    ///     Sends the library's HTTP requests and gives back the answer's text.
    /// </summary>
    public class WebRequestClient
    {
        public const string JSON_TYPE = "application/json";
        public const string MULTIPART_TYPE = "multipart/form-data";
        public const string ZIP_TYPE = "application/x-gzip";
        public const string PLAINTEXT_TYPE = "text/plain";
        public const string FORMENCODED_TYPE = "application/x-www-form-urlencoded";

        /// <summary>
        /// Chunk size for streaming the file: a 204,800-byte file goes out as three 65,536-byte
        /// writes and one of 8,192, with a cancel check before each.
        /// </summary>
        private const int UploadChunkSize = 64 * 1024;

        private readonly IHttpWebRequestFactory httpWebRequestFactory;
        private readonly IWebServiceAsync serviceAsync;

        /// <summary>
        ///     The request in flight.
        /// </summary>
        protected HttpWebRequest _webRequest;

        /// <summary>
        ///     Set when the upload is cancelled.
        /// </summary>
        protected readonly ManualResetEvent _cancelUploadLogFile = new ManualResetEvent(false);

        public WebRequestClient(string endpoint, HttpVerb method)
        {
            this.EndPoint = endpoint;
            this.Method = method;
            this.ContentType = JSON_TYPE;
            this.PostData = "";
        }

        public WebRequestClient(IHttpWebRequestFactory httpWebRequestFactory, IWebServiceAsync serviceAsync, string targetURL)
            : this(targetURL, HttpVerb.POST)
        {
            this.httpWebRequestFactory = httpWebRequestFactory;
            this.serviceAsync = serviceAsync;
        }

        public string EndPoint { get; set; }

        public HttpVerb Method { get; set; }

        public string ContentType { get; set; }

        public string FileContentType { get; set; }

        public string PostData { get; set; }

        /// <summary>
        ///     Sent as the Authorization header when set.
        /// </summary>
        public string AuthToken { get; set; }

        public WebProxy ProxyServer { get; set; }

        public string SendRequest(string parameters)
        {
            // Task.Run starts the work outside the caller's synchronization context, so the
            // blocked caller's context is not needed to finish it; GetResult rethrows the first
            // exception itself rather than an AggregateException.
            return Task.Run(() => this.MakeRequestAsync(parameters)).GetAwaiter().GetResult();
        }

        public Task<string> SendRequestAsync(string parameters)
        {
            return this.MakeRequestAsync(parameters);
        }

        public async Task<string> MakeRequestAsync(string parameters)
        {
            try
            {
                // parameters is appended to EndPoint as plain text, so "/items" with "?id=5" gives
                // "/items?id=5"; nothing is escaped or inserted between them.
                HttpWebRequest request = this.CreateRequest(this.EndPoint + parameters, this.ContentType);
                // A null PostData sends no body and sets no length, while an empty string sends an
                // explicit Content-Length of 0; a GET never writes a body.
                if (this.Method != HttpVerb.GET && this.PostData != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(this.PostData);
                    // Counts UTF-8 bytes, so "é" counts 2, and is set before the stream is
                    // requested because HttpWebRequest refuses header changes once the request has
                    // started.
                    request.ContentLength = body.Length;
                    using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                    {
                        await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                    }
                }
                return await this.ReadResponseAsync(request).ConfigureAwait(false);
            }
            catch (WebException exn)
            {
                // An HTTP error status also arrives as a WebException from the response call; it
                // is passed as the second argument, and RetryHelper.HasHttpAnswer also looks in an
                // exception's InnerException for one.
                throw new ClientApplicationException(exn.Message, exn);
            }
        }

        /// <summary>
        ///     Posts the values as form fields and the file as a part of a multipart/form-data request.
        /// </summary>
        public async Task<string> UploadFileASync(NameValueCollection values, LogFileReader fileReader)
        {
            string boundary = "----DrabeRia" + DateTime.Now.Ticks.ToString("x");
            StringBuilder head = new StringBuilder();
            foreach (string key in values.AllKeys)
            {
                // Each value becomes its own part: boundary line, Content-Disposition naming the
                // field, blank line, raw value; several values under one key come comma-joined
                // from NameValueCollection's indexer.
                head.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, key, values[key]);
            }
            head.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n",
                boundary, fileReader.FileName, this.FileContentType);
            byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
            byte[] tailBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            try
            {
                HttpWebRequest request = this.CreateRequest(this.EndPoint, this.ContentType + "; boundary=" + boundary);
                // The exact total is known in advance: 300 head bytes, a 10,000-byte file and a
                // 50-byte tail give 10,350. Length is the reader's full size, so the reader has to
                // start at position 0, after Reset on a retry, or fewer bytes are sent than
                // announced.
                request.ContentLength = headBytes.Length + fileReader.Length + tailBytes.Length;
                // Without write buffering the body goes out as it is written instead of being held
                // in memory; HttpWebRequest needs the ContentLength set above for that.
                request.AllowWriteStreamBuffering = false;
                using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    await stream.WriteAsync(headBytes, 0, headBytes.Length).ConfigureAwait(false);
                    byte[] buffer = new byte[UploadChunkSize];
                    int read;
                    while ((read = fileReader.Read(buffer, buffer.Length)) > 0)
                    {
                        // WaitOne(0) only polls. The event is manual-reset, so once set it stays
                        // set, and later uploads by this client stop at their first chunk until it
                        // is reset.
                        if (this._cancelUploadLogFile.WaitOne(0))
                        {
                            request.Abort();
                            throw new ClientApplicationException("The log file upload was cancelled.");
                        }
                        await stream.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    }
                    await stream.WriteAsync(tailBytes, 0, tailBytes.Length).ConfigureAwait(false);
                }
                return await this.ReadResponseAsync(request).ConfigureAwait(false);
            }
            catch (WebException exn)
            {
                throw new ClientApplicationException(exn.Message, exn);
            }
            catch (IOException exn)
            {
                throw new ClientApplicationException(exn.Message, exn);
            }
        }

        /// <summary>
        /// Plain and upload requests both pass through here, so the URL override, method, content
        /// type, Authorization header and proxy apply alike; _webRequest then refers to the latest
        /// request built here.
        /// </summary>
        private HttpWebRequest CreateRequest(string url, string contentType)
        {
            url = ApplyServiceUrlOverride(url);
            HttpWebRequest request = this.httpWebRequestFactory != null
                ? this.httpWebRequestFactory.Create(url)
                : (HttpWebRequest)WebRequest.Create(url);
            request.Method = this.Method.ToString();
            request.ContentType = contentType;
            if (!string.IsNullOrEmpty(this.AuthToken))
            {
                request.Headers[HttpRequestHeader.Authorization] = this.AuthToken;
            }
            if (this.ProxyServer != null)
            {
                request.Proxy = this.ProxyServer;
            }
            this._webRequest = request;
            return request;
        }

        /// <summary>
        /// Returns only for success statuses, since an error status throws WebException from the
        /// response call. Response and reader are disposed after the text is read; a byte-order
        /// mark can still switch the UTF-8 decoding.
        /// </summary>
        private async Task<string> ReadResponseAsync(HttpWebRequest request)
        {
            WebResponse webResponse = this.serviceAsync != null
                ? await this.serviceAsync.GetResponseAsync(request).ConfigureAwait(false)
                : await request.GetResponseAsync().ConfigureAwait(false);
            using (webResponse)
            using (StreamReader reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        ///     The URL with the scheme, host and port of ConfigData.ServiceUrlOverride, when that is set.
        /// </summary>
        private static string ApplyServiceUrlOverride(string url)
        {
            // Only scheme, host and port come from the override; the path and query of the given
            // URL stay, so a path such as /v1/upload is kept while the override's host and scheme
            // are used.
            if (string.IsNullOrEmpty(ConfigData.ServiceUrlOverride))
            {
                return url;
            }
            Uri target = new Uri(ConfigData.ServiceUrlOverride);
            UriBuilder builder = new UriBuilder(url);
            builder.Scheme = target.Scheme;
            builder.Host = target.Host;
            // target.Port is the scheme's default when the override names none, for example 443
            // for https, so the given URL's port is always replaced.
            builder.Port = target.Port;
            return builder.Uri.AbsoluteUri;
        }
    }
}
