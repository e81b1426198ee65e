/*
 * Wraps a web request client with the calls the program makes to a report service, a metrics
 * service and a license service, picking test or production endpoints and tokens from
 * ConfigData.UseStaging each time one is read. Instance methods first set the shared request state
 * (content type, auth token, body, sometimes verb and endpoint) and then send, mostly through
 * RetryHelper, writing ids from successful replies back into ConfigData. Static state behind one
 * lock remembers HTTP 429 and 403 rejections from the report service for the life of the process,
 * so callers can ask ReportsBlockedStatus before sending and NoteReportsRejection after a failure.
 * Because every call changes the same request fields, running two calls on one instance at once
 * would mix their settings.
 */
using DrabeRia.Configuration;
using DrabeRia.JSON;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;
using DrabeRia.Utils;
using DrabeRia.Utils.IO;
using DrabeRia.Utils.Net;
using DrabeRia.Libs.JSON.Telemetry;
using DrabeRia.Libs. Defintions;
namespace DrabeRia.Libs
{
    /// <summary>
    /// Each send method sets the base class's fields before sending, so a caller picks the endpoint
    /// and verb through a constructor and then calls one send method.
    /// </summary>
    public class RESTAPI : WebRequestClient
    {
        #region url for norlaza tool;
        public static readonly string _PostRawDataDebugUrl = @"https://report-service-test.example/api/v2/reports";

        public static readonly string _UploadFileDebugUrl = @"https://report-service-test.example/api/v2/reports";

        public static readonly string _RequestServiceTicketDebugUrl = @"https://report-service-test.example/api/v2/tickets";

        public static readonly string _AuthorizationTokenDebug = "<REPORTS_AUTH_TOKEN_TEST>";

        public static readonly string _PostRawDataProdUrl = @"https://report-service.example/api/v2/reports";
        public static readonly string _UploadFileProdUrl = @"https://report-service.example/api/v2/reports";

        public static readonly string _RequestServiceTicketProdUrl = @"https://report-service.example/api/v2/tickets";

        public static readonly string _AuthorizationTokenProd = "<REPORTS_AUTH_TOKEN_PROD>";


        /// <summary>
        /// Reads the flag on every access, so switching UseStaging takes effect on the next request
        /// without recreating anything; the raw-data and upload URLs are the same address within
        /// each environment.
        /// </summary>
        public static string PostRawDataUrl
        {
            get
            {
                return ConfigData.UseStaging ? _PostRawDataDebugUrl : _PostRawDataProdUrl;
            }
        }

        public static string UploadFileUrl
        {
            get
            {
                return ConfigData.UseStaging ? _UploadFileDebugUrl : _UploadFileProdUrl;
            }
        }

        public static string RequestServiceTicketUrl
        {
            get
            {
                return ConfigData.UseStaging ? _RequestServiceTicketDebugUrl : _RequestServiceTicketProdUrl;
            }
        }

       /// <summary>
       /// Used as the AuthToken of report-service requests; telemetry posts don't set a token, and
       /// the license call builds its own header from KeystoneToken.
       /// </summary>
       public static string AuthorizationToken
        {
            get
            {
                return ConfigData.UseStaging ? _AuthorizationTokenDebug : _AuthorizationTokenProd;
            }
        }



       #endregion



        #region Telemetry API
        /// <summary>
        /// Test and production pairs for three record streams; the properties below pick one on
        /// each access, the same way as the report URLs.
        /// </summary>
        public static readonly string _PostClientStreamDevUrl = @"https://metrics-test.example:443/api/v2/streams/client/record/";

        public static readonly string _PostClientStreamProdUrl = @"https://metrics.example:443/api/v2/streams/client/record/";

        public static readonly string _PostUserActionStreamDevUrl = @"https://metrics-test.example:443/api/v2/streams/user_actions/record/";

        public static readonly string _PostUserActionStreamProdUrl = @"https://metrics.example:443/api/v2/streams/user_actions/record/";

        public static readonly string _PostApplogStreamDevUrl = @"https://metrics-test.example:443/api/v2/streams/applog/record/";

        public static readonly string _PostApplogStreamProdUrl = @"https://metrics.example:443/api/v2/streams/applog/record/";

        public static string PostClientStreamUrl
        {
            get
            {
                return ConfigData.UseStaging ? _PostClientStreamDevUrl : _PostClientStreamProdUrl;
            }
        }

        public static string PostUserActionStreamUrl
        {
            get
            {
                return ConfigData.UseStaging ? _PostUserActionStreamDevUrl : _PostUserActionStreamProdUrl;
            }
        }

        public static string PostUserApplogStreamUrl
        {
            get
            {
                return ConfigData.UseStaging ? _PostApplogStreamDevUrl : _PostApplogStreamProdUrl;
            }
        }
        #endregion

        #region Keystone Unredeem
        public static readonly string _KeystoneStagingUrl = @"https://license-test.example/api/v1/installations/unredeem";

        public static readonly string _KeystoneProdUrl = @"https://license.example/api/v1/installations/unredeem";

        public static readonly string _KeystoneStagingToken = @"<LICENSE_TOKEN_TEST>";

        public static readonly string _KeystoneProdToken = @"<LICENSE_TOKEN_PROD>";

        public static string KeystoneUnredeemUrl
        {
            get
            {
                return ConfigData.UseStaging ? _KeystoneStagingUrl : _KeystoneProdUrl;
            }
        }

        /// <summary>
        /// Not sent bare: UnredeemInstallationToken wraps it in a "Token token=" header value.
        /// </summary>
        public static string KeystoneToken
        {
            get
            {
                return ConfigData.UseStaging ? _KeystoneStagingToken : _KeystoneProdToken;
            }
        }
        #endregion

        /// <summary>
        /// Passes straight to the base; endpoint and verb stay as given unless a method such as
        /// PostRequest or GetRequest overwrites them.
        /// </summary>
        public RESTAPI(string endpoint, HttpVerb method) : base(endpoint, method)
        {

        }

        /// <summary>
        /// Takes a request factory and an async service, so the base sends through the
        /// implementations handed in here.
        /// </summary>
        public RESTAPI(IHttpWebRequestFactory httpWebRequestFactory, IWebServiceAsync serviceAsync, string targetURL)
            : base(httpWebRequestFactory, serviceAsync, targetURL)
        {

        }
        
        public void InitProxyServerSettings()
        {
            try
            {
                ProxyServer proxyServer = ConfigData.proxyServer;
                if (proxyServer.EnableProxy) {
                    string str = $"http://{proxyServer.Address}:{proxyServer.Port}";
                    WebProxy webProxy = new WebProxy(str, BypassOnLocal: true);
                    webProxy.UseDefaultCredentials = true;
                    // With authentication on, default credentials are switched off and the
                    // configured user name and password are sent instead.
                    if (proxyServer.EnableAuth)
                    {
                        webProxy.UseDefaultCredentials = false;
                        webProxy.Credentials = new NetworkCredential(proxyServer.UserName, proxyServer.Password);
                    }

                    ProxyServer = webProxy;
                }
            }
            catch (ClientApplicationException exn)
            {
                // Only ClientApplicationException is logged before being rethrown; other
                // exceptions pass through unlogged.
                FileLogger.Instance.LogError(exn.Message);
                throw;
            }
        }

        /// <summary>
        /// One lock guards both the flag and the set below, since static state is shared by every
        /// instance and thread.
        /// </summary>
        private static readonly object _reportsGuardLock = new object();
        /// <summary>
        /// Once true it stays true for the process; nothing here clears it.
        /// </summary>
        private static bool _reportsRateLimited = false;
        /// <summary>
        /// Holds keys built by TicketKey, so one ticket and email pair is stored once however it
        /// was cased or padded.
        /// </summary>
        private static readonly HashSet<string> _rejectedTickets = new HashSet<string>();

        /// <summary>
        /// Logs a readable reason only for 400, 403, 429 and 503; any other code returns without
        /// logging, and callers still log the exception message themselves.
        /// </summary>
        public static void LogReportsHttpError(string operation, int statusCode)
        {
            string detail;
            switch (statusCode)
            {
                case 400: detail = "rejected (HTTP 400): a required parameter is missing or invalid."; break;
                case 403: detail = "rejected (HTTP 403): ticket verification failed (the ticket does not exist, is closed, or has a different requester)."; break;
                case 429: detail = "rejected (HTTP 429): too many failed ticket checks from this caller; try again later."; break;
                case 503: detail = "failed (HTTP 503): the ticket service (Zendesk) is unavailable; try again later."; break;
                default: return;
            }
            FileLogger.Instance.LogError($"{operation} {detail}");
        }

        // Notes a rejection by its status code: 429 pauses all reports, 403 those of this ticket id and email
        public static void NoteReportsRejection(int statusCode, string ticketId, string email)
        {
            lock (_reportsGuardLock)
            {
                // A second 429 finds the flag already set and, as its code is not 403, logs
                // nothing further.
                if (statusCode == 429 && !_reportsRateLimited)
                {
                    _reportsRateLimited = true;
                    FileLogger.Instance.LogInfo("Reports to the Duckworth server are paused for this session after HTTP 429.");
                }
                else if (statusCode == 403 && _rejectedTickets.Add(TicketKey(ticketId, email)))
                {
                    // HashSet.Add returned true, so this pair is new; a repeated 403 for the same
                    // pair fails Add and logs nothing. Codes other than 429 and 403, including 0,
                    // change no state.
                    FileLogger.Instance.LogInfo("Reports for this ticket id and email are paused for this session after HTTP 403.");
                }
            }
        }

        // Returns 429 (all reports are paused), 403 (only this ticket id and email are) or 0 (reports may be sent)
        public static int ReportsBlockedStatus(string ticketId, string email)
        {
            lock (_reportsGuardLock)
            {
                // 429 is checked first, so a paused session reports 429 even for a ticket that
                // also drew a 403.
                if (_reportsRateLimited)
                    return 429;
                if (_rejectedTickets.Contains(TicketKey(ticketId, email)))
                    return 403;
                return 0;
            }
        }

        /// <summary>
        /// Any status other than 429 yields the 403 wording, so only a nonzero result of
        /// ReportsBlockedStatus should be passed in.
        /// </summary>
        public static string ReportsBlockedMessage(string operation, int blockedStatus)
        {
            if (blockedStatus == 429)
                return $"{operation} skipped: the server answered HTTP 429 (too many failed ticket checks) earlier in this session, so no more reports are sent in this session.";
            return $"{operation} skipped: the server rejected this ticket id and email (HTTP 403) earlier in this session, so no more reports are sent for them.";
        }
        private static string TicketKey(string ticketId, string email)
        {
            return (ticketId ?? "").Trim() + "|" + (email ?? "").Trim().ToLowerInvariant();
        }

        // The status code of the last report POST
        public int LastReportsStatusCode { get; private set; }

        public async Task<bool> PostMbCheckAsync(string postedData)
        {
            // Cleared first so a code from an earlier call is never read after this one.
            LastReportsStatusCode = 0;
            try
            {
                ContentType = WebRequestClient.JSON_TYPE;
                AuthToken = AuthorizationToken;
                PostData = postedData;

                //Inherited from older build for possible upcoming retry use.
                var retrier = new RetryHelper<String>();
                // Goes through RetryHelper with the same arguments as the other senders; an empty
                // reply is treated as failure.
                string response = await retrier.TryWithDelayAsync(() => SendRequestAsync(""), 3, 500);
                if (response == String.Empty)
                    return false;
                 
                JsonUtility jsonUtil = new JsonUtility();

                // The reply's group_id and dw_id are copied into ConfigData only when the post
                // succeeds.
                PostResponse responseMessage = jsonUtil.Deserialize<PostResponse>(response);
                ConfigData.GroupId = responseMessage.group_id;
                ConfigData.DuckworthId = responseMessage.dw_id;

                return true;
            }
            catch (ClientApplicationException exn)
            {
                //Not ideal, as we are now biased into rest api implementation because of this code here.
                var webExn = exn.InnerException as WebException;
                // Only a WebException carrying an HTTP response yields a status code; a failure
                // without one leaves zero, which NoteReportsRejection ignores.
                if (webExn?.Response is HttpWebResponse httpResponse)
                {
                    LastReportsStatusCode = (int)httpResponse.StatusCode;
                    RESTAPI.LogReportsHttpError("mb-check report post", LastReportsStatusCode);
                }
                FileLogger.Instance.LogError(exn.Message);
                return false;
            }
        }

       

        /// <summary>
        /// Posts a ticket request and stores the id read from the reply in ConfigData.TicketId;
        /// unlike PostMbCheckAsync it records no status code.
        /// </summary>
        public async Task<bool> PostTicketRequestAsync(string postedData)
        {

            try
            {
                ContentType = WebRequestClient.JSON_TYPE;
                AuthToken = AuthorizationToken;
                PostData = postedData;

                //Inherited from older build for possible upcoming retry use.
                var retrier = new RetryHelper<String>();
                string response = await retrier.TryWithDelayAsync(() => SendRequestAsync(""), 3, 500);
                if (response == String.Empty)
                    return false;

                JsonUtility jsonUtil = new JsonUtility();

                string ticketId = jsonUtil.GetTicketId(response);

                // A reply without a ticket id counts as failure, and ConfigData.TicketId keeps its
                // previous value.
                if (string.IsNullOrEmpty(ticketId))
                {
                    FileLogger.Instance.LogError("Fail to retrieve ticket id from response JSON.");
                    return false;
                }
                    
                ConfigData.TicketId = ticketId;

                return true;
            }
            catch (ClientApplicationException exn)
            {
                FileLogger.Instance.LogError(exn.Message);
                return false;
            }
        }

        public async Task<string> QueryTicketByIDAndEmail(string id, string email)
        {
            AuthToken = AuthorizationToken;

            //Inherited from older build for possible upcoming retry use.
            var retrier = new RetryHelper<String>();
            return await retrier.TryWithDelayAsync(() => GetRequest($"?id={Uri.EscapeDataString(id ?? "")}&email={Uri.EscapeDataString(email ?? "")}"), 3, 500);
        }
        
        /// <summary>
        /// Runs synchronously and sets its own endpoint and POST verb, so it works on an instance
        /// built for any target; the reply is discarded and only ClientApplicationException turns
        /// into false.
        /// </summary>
        public bool PostRequest(string targetURL, string postedData)
        {
            try
            {
                EndPoint = targetURL;
                Method = HttpVerb.POST;
                ContentType = WebRequestClient.JSON_TYPE;
                PostData = postedData;

                SendRequest("");
            }
            catch (ClientApplicationException exn)
            {
                FileLogger.Instance.LogError(exn.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a multipart request whose file part is typed as zip or plain text from
        /// fileReader.Compressed; on success the reply's ids go into ConfigData as in
        /// PostMbCheckAsync.
        /// </summary>
        public async Task<bool> UploadFile(NameValueCollection values, LogFileReader fileReader)
        {
            try
            {
                AuthToken = AuthorizationToken;
                ContentType = WebRequestClient.MULTIPART_TYPE;
                if (fileReader.Compressed)
                    FileContentType = WebRequestClient.ZIP_TYPE;
                else
                    FileContentType = WebRequestClient.PLAINTEXT_TYPE;

                //Inherited from older build for possible upcoming retry use.
                var retrier = new RetryHelper<String>();
                // fileReader.Reset is passed alongside the upload so the helper can rewind the
                // reader when it tries again.
                string response = await retrier.TryWithDelayAsync(() => UploadFileASync(values, fileReader), 
                    () => fileReader.Reset(), 3, 500);
                if (response == String.Empty)
                {
                    Trace.WriteLine("Response string is empty");
                    return false;
                }

                JsonUtility jsonUtil = new JsonUtility();

                PostResponse _responseMessage = jsonUtil.Deserialize<PostResponse>(response);
                ConfigData.GroupId = _responseMessage.group_id;
                ConfigData.DuckworthId = _responseMessage.dw_id;

                return true;
            }
            catch (ClientApplicationException exn)
            {
                // Errors that carry an HTTP response are rethrown for the caller to inspect; all
                // others are logged and become false.
                var webExn = exn.InnerException as WebException;
                if (webExn != null)
                {
                    if (webExn.Response is HttpWebResponse)
                    {
                        throw;
                    }
                }

                FileLogger.Instance.LogError(exn.Message);
                return false;

            }
        }

            public void CancelUploadLogFile()
            {
                // Signals the cancel event first, then aborts the current request if one exists.
                _cancelUploadLogFile.Set();
                if (_webRequest != null)
                    _webRequest.Abort();
            }

        /// <summary>
        /// Leaves Method set to GET on this instance, so a later POST on the same object needs its
        /// verb set again, as PostRequest does.
        /// </summary>
        public async Task<string> GetRequest(string parameter = "")
        {
            Method = HttpVerb.GET;
            ContentType = WebRequestClient.JSON_TYPE;
            return await MakeRequestAsync(parameter);

        }
        
        public async Task<bool> PostTelemetryAsync(string postedData)
        {
            try
            {
                // No auth token is set here, so the request carries whatever AuthToken the
                // instance already holds.
                ContentType = WebRequestClient.JSON_TYPE;
                PostData = postedData;

                //Inherited from older build for possible upcoming retry use.
                var retrier = new RetryHelper<String>();
                string response = await retrier.TryWithDelayAsync(() => SendRequestAsync(""), 3, 500);
                if (string.IsNullOrEmpty(response))
                {
                    FileLogger.Instance.LogError("Invalid Telemetry response string.");
                    return false;
                }

                JsonUtility jsonUtil = new JsonUtility();
                // Success needs the status to equal "record added" exactly; any other text,
                // including a differently cased one, returns false.
                TelemetryResponse _responsesMessage = jsonUtil.Deserialize<TelemetryResponse>(response);

                //Check whether add telemetry successfully or not.
                if (_responsesMessage.status == "record added")
                {
                    FileLogger.Instance.LogDebug("Telemetry successfully added");
                    return true;
                }
                else
                {
                    FileLogger.Instance.LogDebug($"Telemetry failed to send. Response: {_responsesMessage.status}");
                    return false;
                }

                
            }
            catch (ClientApplicationException)
            {                
                // ClientApplicationException is rethrown unchanged, so unlike the report posts
                // this method leaves failures to its caller.
                throw;
            }
        }



        public async Task<bool> UnredeemInstallationToken(string installationToken)
        {

            try
            {
                
                // The license service gets the token inside a "Token token=" prefix rather than
                // bare.
                AuthToken = $"Token token={KeystoneToken}";
                ContentType = WebRequestClient.FORMENCODED_TYPE;
                // Sent as a form-encoded body with a fixed uninstall reason.
                PostData = $"installation_token={installationToken}&reason=uninstall";

                //Inherited from older build for possible upcoming retry use.
                var retrier = new RetryHelper<String>();
                // The reply text is not examined; reaching the next line means the request
                // succeeded.
                string response = await retrier.TryWithDelayAsync(() => SendRequestAsync(""), 3, 500);
                 
                return true;
            }
            catch (ClientApplicationException exn)
            {
                // A failure whose message contains "(404)" counts as success, so an installation
                // the server doesn't find still ends as done; every other failure is logged and
                // returns false.
                if (exn.Message.Contains("(404)"))
                {
                    return true;
                }
                FileLogger.Instance.LogError(exn.Message);
                return false;
            }
        }



    }
}
