/*
 * UploadLogFileTask blocks until done: it builds a POST to RESTAPI.UploadFileUrl with proxy
 * settings, adds ticket, email, report type and group fields from ConfigData, and uploads the file
 * through a LogFileReader. Any exception, even an unreadable file, becomes a failed
 * CompletionEventArgs with the full message chain; the outcome is logged as info or error, then
 * passed to callback if one is given.
 */
namespace DrabeRia.Libs {
    using System;
    using System.Collections.Specialized;
    using DrabeRia.JSON;
    using DrabeRia.Utils.IO;

    /// <summary>
    /// Uploads the tool's log files to the support server for the current ticket.
    /// </summary>
    public static class LogFilesMgr {
        public static void UploadLogFileTask(string logFileName, LogType type, Action<CompletionEventArgs> callback, bool compress) {
            CompletionEventArgs e = new CompletionEventArgs();
            try {
                RESTAPI restApi = new RESTAPI(RESTAPI.UploadFileUrl, HttpVerb.POST);
                restApi.InitProxyServerSettings();
                NameValueCollection values = new NameValueCollection();
                values.Add("ticket_number", ConfigData.TicketId);
                values.Add("email", ConfigData.EmailAddress);
                values.Add("report_type", EnumExtender.ToText(type));
                values.Add("group_id", ConfigData.GroupId);
                // GetResult rethrows a failed task's exception itself rather than an
                // AggregateException, so the message chain below starts at the real error.
                e.Success = restApi.UploadFile(values, new LogFileReader(logFileName, compress)).GetAwaiter().GetResult();
                e.Message = e.Success
                    ? string.Format("{0} uploaded, dw_id:{1}.", logFileName, ConfigData.DuckworthId)
                    : string.Format("Failed to upload {0}.", logFileName);
            }
            catch (Exception exception) {
                e.Success = false;
                e.Message = ExceptionInfo.GetExceptionMessage(exception);
            }
            if (e.Success) {
                FileLogger.Instance.LogInfo(e.Message);
            }
            else {
                FileLogger.Instance.LogError(e.Message);
            }
            callback?.Invoke(e);
        }
    }
}
