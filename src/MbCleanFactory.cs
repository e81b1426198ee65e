/*
 * Bridges a native cleanup, post-reboot and download/installation API to managed event
 * subscribers. Public methods such as DoCleanupAsync, ProcessPostRebootAsync and
 * DoDownloadInstallation wrap each native callback delegate around an instance method and store it
 * in a static field before passing it to NativeMbCleanApi. When the native side calls back, the
 * callback methods copy the native structure into an event-args object and raise the matching
 * event through the per-instance EventHandlerList. Callers attach an ICleanup implementation with
 * Subscribe before starting work, so that the raise helpers find handlers. The log file name
 * reported by the cleanup or post-reboot callbacks is kept in a static field, which UploadLogFile
 * later reads.
 */
using DrabeRia.JSON;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace DrabeRia.Libs
{
    public class MbCleanFactory : Component
    {
        /// <summary>
        /// MBClean API log file name
        /// </summary>
        static String logFileName;

        // Delegate declaration
        public delegate void ProgressEventHandler(ProgressEventArgs e);

        // Events using Event keyword
        private static readonly object downloadStartEventKey = new object();
        /// <summary>
        /// Each key object identifies one event slot in listEventDelegates. The keys are static and
        /// compared by reference, so each event name maps to one entry in every instance's list.
        /// </summary>
        private static readonly object downloadProgressEventKey = new object();
        private static readonly object downloadSuccessEventKey = new object();
        private static readonly object downloadFailureEventKey = new object();
        private static readonly object networkFailureEventKey = new object();
        private static readonly object downloadAbortEventKey = new object();
        private static readonly object installationFailureEventKey = new object();
        private static readonly object installationSuccessEventKey = new object();
        private static readonly object cleanupCompleteEventKey = new object();
        private static readonly object postRebootCompleteEventKey = new object();
        /// <summary>
        /// Holds all handlers for this instance, keyed by the static key objects above. Events
        /// added through the custom accessors are stored here and not in compiler-generated
        /// delegate fields.
        /// </summary>
        protected EventHandlerList listEventDelegates = new EventHandlerList();

        /// <summary>
        /// The delegates passed to native code are kept in static fields so they stay referenced
        /// while the native side may still call them. Each new call replaces the stored delegate,
        /// so the most recent factory instance's callback is the one kept alive.
        /// </summary>
        static INSTALLATION_CALLBACK installCallback;
        static VPN_INSTALLATION_CALLBACK vpninstallCallback;
        static CLEANUP_CALLBACK cleanUpCallback;
        static POSTREBOOT_CALLBACK postRebootCallback;
        static LOG_CALLBACK logCallback;

        /// <summary>
        /// Copied from DoCleanupAsync and read later in CleanUpCompleteCallback, which runs when
        /// the native cleanup finishes.
        /// </summary>
        private bool _skipRebootSetup = false;
        /// <summary>
        /// Always reset to false in DoCleanupAsync before being passed to the native cleanup call.
        /// </summary>
        private bool _skipMB4Uninstaller = false;
        /// <summary>
        /// Release the any managed resources used
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the base Component disposal runs, and the event list is left as it is.
            base.Dispose(disposing);
        }

        #region Download and Installation events
        public event ProgressEventHandler DownloadStart
        {
            // Adding the same handler twice registers it twice, and removing it takes out one
            // registration.
            add { listEventDelegates.AddHandler(downloadStartEventKey, value); }
            remove { listEventDelegates.RemoveHandler(downloadStartEventKey, value); }
        }
        void OnDownloadStart(ProgressEventArgs e)
        {
            // The list returns null when nothing was ever added under this key. In that case this
            // raiser does nothing and logs nothing, unlike the other raisers.
            ProgressEventHandler handler = (ProgressEventHandler)listEventDelegates[downloadStartEventKey];
            if (handler != null) handler(e);
        }


        public event ProgressEventHandler DownloadProgress
        {
            add { listEventDelegates.AddHandler(downloadProgressEventKey, value); }
            remove { listEventDelegates.RemoveHandler(downloadProgressEventKey, value); }
        }
        void OnDownloadProgress(ProgressEventArgs e)
        {
            // Raised with null arguments by InstallationCallback, so handlers must not dereference
            // e.
            ProgressEventHandler handler = (ProgressEventHandler)listEventDelegates[downloadProgressEventKey];
            if (handler != null) handler(e);
            else
            {
                FileLogger.Instance.LogError("OnDownloadProgress is not subscribed.");
            }
        }

        public event ProgressEventHandler DownloadSuccess
        {
            add { listEventDelegates.AddHandler(downloadSuccessEventKey, value); }
            remove { listEventDelegates.RemoveHandler(downloadSuccessEventKey, value); }
        }
        void OnDownloadSuccess(ProgressEventArgs e)
        {
            ProgressEventHandler handler = (ProgressEventHandler)listEventDelegates[downloadSuccessEventKey];
            if (handler != null) handler(e);
            else
            {
                FileLogger.Instance.LogError("OnDownloadSuccess is not subscribed.");
            }
        }

        public event ProgressEventHandler DownloadFailure
        {
            add { listEventDelegates.AddHandler(downloadFailureEventKey, value); }
            remove { listEventDelegates.RemoveHandler(downloadFailureEventKey, value); }
        }
        void OnDownloadFailure(ProgressEventArgs e)
        {
            ProgressEventHandler handler = (ProgressEventHandler)listEventDelegates[downloadFailureEventKey];
            if (handler != null) handler(e);
            else
            {
                FileLogger.Instance.LogError("OnDownloadFailure is not subscribed.");
            }
        }

        public event ProgressEventHandler NetworkFailure
        {
            add { listEventDelegates.AddHandler(networkFailureEventKey, value); }
            remove { listEventDelegates.RemoveHandler(networkFailureEventKey, value); }
        }
        void OnNetworkFailure(ProgressEventArgs e)
        {
            ProgressEventHandler handler = (ProgressEventHandler)listEventDelegates[networkFailureEventKey];
            if (handler != null) handler(e);
            else
            {
                FileLogger.Instance.LogError("OnNetworkFailure is not subscribed.");
            }
        }


        public event ProgressEventHandler DownloadAbort
        {
            add { listEventDelegates.AddHandler(downloadAbortEventKey, value); }
            remove { listEventDelegates.RemoveHandler(downloadAbortEventKey, value); }
        }
        void OnDownloadAbort(ProgressEventArgs e)
        {
            ProgressEventHandler handler = (ProgressEventHandler)listEventDelegates[downloadAbortEventKey];
            if (handler != null) handler(e);
            else
            {
                FileLogger.Instance.LogError("OnDownloadAbort is not subscribed.");
            }
        }

        public event ProgressEventHandler InstallationFailure
        {
            add { listEventDelegates.AddHandler(installationFailureEventKey, value); }
            remove { listEventDelegates.RemoveHandler(installationFailureEventKey, value); }
        }
        void OnInstallationFailure(ProgressEventArgs e)
        {
            ProgressEventHandler handler = (ProgressEventHandler)listEventDelegates[installationFailureEventKey];
            if (handler != null) handler(e);
            else
            {
                FileLogger.Instance.LogError("OnInstallationFailure event is not subscribed.");
            }
        }

        public event ProgressEventHandler InstallationSuccess
        {
            add { listEventDelegates.AddHandler(installationSuccessEventKey, value); }
            remove { listEventDelegates.RemoveHandler(installationSuccessEventKey, value); }
        }
        void OnInstallationSuccess(ProgressEventArgs e)
        {
            ProgressEventHandler handler = (ProgressEventHandler)listEventDelegates[installationSuccessEventKey];
            if (handler != null) handler(e);
            else
            {
                FileLogger.Instance.LogError("OnInstallationSuccess event is not subscribed.");
            }
        }

        #endregion

        #region Cleanup events
        public delegate void CleanupEventHandler(CleanupEventArgs e);

        /// <summary>
        /// Raised from CleanUpCompleteCallback on whatever thread the native API uses for its
        /// callback.
        /// </summary>
        public event CleanupEventHandler CleanupComplete
        {
            add { listEventDelegates.AddHandler(cleanupCompleteEventKey, value); }
            remove { listEventDelegates.RemoveHandler(cleanupCompleteEventKey, value); }
        }
        void OnCleanupComplete(CleanupEventArgs e)
        {
            CleanupEventHandler handler = (CleanupEventHandler)listEventDelegates[cleanupCompleteEventKey];
            if (handler != null) {
                handler(e);
            }
            else
            {
                FileLogger.Instance.LogError("OnCleanupComplete is not subscribed.");
            }
        }

        #endregion

        #region Post Reboot events
        public delegate void PostRebootEventHandler(PostRebootEventArgs e);

        public event PostRebootEventHandler PostRebootComplete
        {
            add { listEventDelegates.AddHandler(postRebootCompleteEventKey, value); }
            remove { listEventDelegates.RemoveHandler(postRebootCompleteEventKey, value); }
        }
        void OnPostRebootComplete(PostRebootEventArgs e)
        {
            // The cast requires the stored delegate to be a PostRebootEventHandler, which the
            // typed event accessor guarantees.
            PostRebootEventHandler handler = (PostRebootEventHandler)listEventDelegates[postRebootCompleteEventKey];
            if (handler != null) {
                handler(e);
            }
            else
            {
                FileLogger.Instance.LogError("OnPostRebootComplete is not subscribed.");
            }
        }

        #endregion

        #region Call back functions

        /// <summary>
        /// Handle Cleanup API complete callback
        /// </summary>
        /// <param name="pCallbackParams">Result of calling DoCleanupAsync</param>
        void CleanUpCompleteCallback(ref CLEANUP_CALLBACK_PARAMS pCallbackParams)
        {
            try
            {
                // Runs from native code, so every exception is caught and logged here rather than
                // being allowed to propagate into the native caller.
                CleanupEventArgs e = new CleanupEventArgs();

                // Post-reboot preparation is attempted only when the cleanup failed and needs a
                // reboot, and the caller did not set skipRebootSetup. For example, bSuccess false,
                // bNeedReboot true and _skipRebootSetup false call PreparePostReboot. If that
                // returns false, PreparePostRebootFailure is set to true. Any other combination
                // leaves the property untouched.
                if (pCallbackParams.bSuccess == false && pCallbackParams.bNeedReboot == true && _skipRebootSetup == false)
                {
                    e.PreparePostRebootFailure = NativeMbCleanApi.PreparePostReboot() == false;
                }

                // The static field is overwritten on every completion, so UploadLogFile always
                // uploads the most recently reported log.
                logFileName = pCallbackParams.LogFileName; // Store the Mbclean log file name.
                e.NeedReboot = pCallbackParams.bNeedReboot;
                e.LogFileName = logFileName;
                e.Success = pCallbackParams.bSuccess;
                e.BackupSucceeded = pCallbackParams.bBackupSucceeded;
                e.MB4MigrationSucceeded = pCallbackParams.bMB4MigrationSucceeded;

                OnCleanupComplete(e);
            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));

            }
        }

        void PostRebootCompleteCallback(ref POSTREBOOT_RESULT_PARAMS pCallbackParams)
        {
            try
            {
                // Like the cleanup callback, this also replaces the static log file name that
                // UploadLogFile reads.
                PostRebootEventArgs e = new PostRebootEventArgs();
                logFileName = pCallbackParams.LogFileName;
                e.CanUpgrade = pCallbackParams.bCanUpgrade;
                e.Success = pCallbackParams.bSuccess;
                e.LogFileName = pCallbackParams.LogFileName;

                OnPostRebootComplete(e);
            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
            }
        }

        /// <summary>
        /// Receives events of download/installation
        /// </summary>
        /// <param name="msg">Installation notification type to interpret callbackParms</param>
        /// <param name="callbackParm">For START_DOWNLOAD - Pointer to START_DOWNLOAD_PARAMS structure</param>
        void InstallationCallback(INSTALLATION_MSG msg, IntPtr callbackParm)
        {
            try
            {
                // Only START_DOWNLOAD carries a payload. Every other message raises its event with
                // null arguments, and unknown message values are ignored.
                switch (msg)
                {
                    case INSTALLATION_MSG.START_DOWNLOAD:
                        // callbackParm is read as a START_DOWNLOAD_PARAMS only in this case. The
                        // managed copy is taken before the event is raised, so handlers never
                        // touch the native pointer.
                        START_DOWNLOAD_PARAMS startParams = (START_DOWNLOAD_PARAMS)Marshal.PtrToStructure(callbackParm, typeof(START_DOWNLOAD_PARAMS));
                        ProgressEventArgs progressArgs = new ProgressEventArgs();
                        progressArgs.FileName = startParams.FileName;
                        progressArgs.FileSize = startParams.FileSize;
                        progressArgs.Range = startParams.Range;
                        OnDownloadStart(progressArgs);
                        break;

                    case INSTALLATION_MSG.DOWNLOAD_PROGRESS:
                        OnDownloadProgress(null);
                        break;

                    case INSTALLATION_MSG.DOWNLOAD_SUCCESS:
                        OnDownloadSuccess(null);
                        break;

                    case INSTALLATION_MSG.NETWORK_FAILURE:
                        OnNetworkFailure(null);
                        break;

                    case INSTALLATION_MSG.DOWNLOAD_FAILURE:
                        OnDownloadFailure(null);
                        break;

                    case INSTALLATION_MSG.DOWNLOAD_ABORT:
                        OnDownloadAbort(null);
                        break;

                    case INSTALLATION_MSG.INSTALLATION_FAILURE:
                        OnInstallationFailure(null);
                        break;

                    case INSTALLATION_MSG.INSTALLATION_SUCCESS:
                        OnInstallationSuccess(null);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
            }
        }

        // Log the file
        void LogCallback(ref LOG_PARAMS logArg)
        {
            try
            {
                String message = String.Format("{0}:: Found in {1} at line {2}", logArg.LogEntry, logArg.FunctionName, logArg.LineNo);
                // Entries at levels other than INFORMATION, WARNING or ERROR are formatted but
                // never written.
                if (logArg.Level == LOG_LEVEL.INFORMATION)
                {
                    FileLogger.Instance.LogInfo(message);
                }
                else if (logArg.Level == LOG_LEVEL.WARNING)
                {
                    FileLogger.Instance.LogWarning(message);
                }
                else if (logArg.Level == LOG_LEVEL.ERROR)
                {
                    FileLogger.Instance.LogError(message);
                }
            }
            catch(Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
            }
        }
        #endregion
        /// <summary>
        /// Wires one ICleanup implementation to all ten events. It must be called before starting
        /// an operation, or the raisers find no handler. Calling it twice with the same object
        /// delivers each event twice.
        /// </summary>
        public void Subscribe( ICleanup Cleanup)
        {
            FileLogger.Instance.LogDebug("Subscribe events");

            // subscribe download events:
            DownloadStart += new ProgressEventHandler(Cleanup.DownloadStart);
            DownloadProgress += new ProgressEventHandler(Cleanup.DownloadProgress);
            DownloadSuccess += new ProgressEventHandler(Cleanup.DownloadSuccess);
            DownloadFailure += new ProgressEventHandler(Cleanup.DownloadFailure);
            DownloadAbort += new ProgressEventHandler(Cleanup.DownloadAbort);
            NetworkFailure += new ProgressEventHandler(Cleanup.NetworkFailure);

            // subscribe installation events:
            InstallationSuccess += new ProgressEventHandler(Cleanup.InstallationSuccess);
            InstallationFailure += new ProgressEventHandler(Cleanup.InstallationFailure);

            // subscribe cleanup events:
            CleanupComplete += new CleanupEventHandler(Cleanup.CleanupComplete);

            PostRebootComplete += new PostRebootEventHandler(Cleanup.PostRebootComplete);
        }

        /// <summary>
        /// Fresh delegates can be used for removal because delegates with the same target and
        /// method compare equal, so each line removes one matching registration added by Subscribe.
        /// </summary>
        public void UnSubscribe(ICleanup Cleanup)
        {
            FileLogger.Instance.LogDebug("UnSubscribe events");

            // unsubscribe  download events:
            DownloadStart -= new ProgressEventHandler(Cleanup.DownloadStart);
            DownloadProgress -= new ProgressEventHandler(Cleanup.DownloadProgress);
            DownloadSuccess -= new ProgressEventHandler(Cleanup.DownloadSuccess);
            DownloadFailure -= new ProgressEventHandler(Cleanup.DownloadFailure);
            DownloadAbort -= new ProgressEventHandler(Cleanup.DownloadAbort);
            NetworkFailure -= new ProgressEventHandler(Cleanup.NetworkFailure);

            // unsubscribe installation events:
            InstallationSuccess -= new ProgressEventHandler(Cleanup.InstallationSuccess);
            InstallationFailure -= new ProgressEventHandler(Cleanup.InstallationFailure);

            // unsubscribe Cleanup events:
            CleanupComplete -= new CleanupEventHandler(Cleanup.CleanupComplete);

            PostRebootComplete -= new PostRebootEventHandler(Cleanup.PostRebootComplete);
        }

        /// <summary>
        /// Upload Mbclean log file to remote server asynchronously
        /// </summary>
        public static void UploadLogFile(Action<CompletionEventArgs> Callback)
        {
            // logFileName is set only after a cleanup or post-reboot completion callback has run.
            // Before that, the method logs an error and returns without invoking Callback.
            if (String.IsNullOrEmpty(logFileName))
            {
                FileLogger.Instance.LogError("Mbclean log file is not set.");
                return;
            }

            // The upload runs on a thread-pool task and the method returns at once. The info
            // message below is logged when the task is queued, not when the upload finishes.
            Task.Factory.StartNew(() => LogFilesMgr.UploadLogFileTask(logFileName, LogType.MBCLEAN_LOG, Callback, false));
            FileLogger.Instance.LogInfo(String.Format("Upload {0} to remoted server.", logFileName));
        }

        /// <summary>
        ///  DoCleanup - Perform the necessary actions to remove a specific component 
        /// </summary>
        /// <param name="deleteComponentId">Component to be deleted.</param>
        /// <param name="skipRebootSetup">Skips preparing post-reboot work when the cleanup needs a reboot.</param>
        /// <param name="isRepairCleanup">Tells the cleanup that it is a repair.</param>
        /// <returns>FALSE if the cleanup cannote be performed</returns>
        public Boolean DoCleanupAsync(uint deleteComponentId, Boolean skipRebootSetup = false, Boolean isRepairCleanup = false)
        {
            try
            {
                // Stored on the instance so that CleanUpCompleteCallback, which runs later, can
                // decide whether to prepare post-reboot work.
                _skipRebootSetup = skipRebootSetup;
                _skipMB4Uninstaller = false;

                // Need to call this to register the callback.
                RegisterLogCallback();

                String mbl4Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // Registering the log callback first routes native log output from the cleanup
                // into FileLogger. The cleanup delegate is stored statically before the native
                // call so it outlives this method.
                cleanUpCallback = new CLEANUP_CALLBACK(CleanUpCompleteCallback);
                // The returned value only reports whether the native call started. The cleanup's
                // actual outcome arrives later through CleanupComplete.
                return NativeMbCleanApi.DoCleanupAsyncV3(deleteComponentId, cleanUpCallback, ConfigData.CleanBackup, mbl4Version, isRepairCleanup, _skipMB4Uninstaller);
            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
                return false;
            }
        }

        /// <summary>
        /// Cancel the download of components
        /// </summary>
        public void CancelDownload()
        {
            try
            {
                // Exceptions from the native call are logged and swallowed, so the caller gets no
                // sign that cancellation failed.
                NativeMbCleanApi.CancelDownload();
            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
            }
        }

        /// <summary>
        /// Complete any post-reboot work required for removing a component.
        /// </summary>
        /// <returns>TRUE if the call to the function sets up the appropriate environment to 
        /// perform other tasks like component removals with 
        /// asynchronous notification of results; else FALSE.</returns>
        public Boolean ProcessPostRebootAsync()
        {
            try
            {
                // Need to call this to register the callback.
                RegisterLogCallback();
                // As in DoCleanupAsync, the delegate is stored in a static field before being
                // handed to native code, and the result is delivered later through
                // PostRebootComplete.
                postRebootCallback = new POSTREBOOT_CALLBACK(PostRebootCompleteCallback);

                return NativeMbCleanApi.ProcessPostRebootAsync(postRebootCallback);

            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
                return false;
            }
        }

        /// <summary>
        /// Download and install component
        /// </summary>
        /// <returns>FALSE if the download/installation cannot be performed</returns>
        public Boolean DoDownloadInstallation(bool abortInstall = false)
        {
            try
            {
                installCallback = new INSTALLATION_CALLBACK(InstallationCallback);
                // ConfigData.UseBeta chooses between the two native entry points, and both receive
                // the same callback and abortInstall flag.
                if (ConfigData.UseBeta)
                {
                    return NativeMbCleanApi.DoDownloadBetaInstallation(installCallback, abortInstall);
                }

                return NativeMbCleanApi.DoDownloadInstallation(installCallback, abortInstall);

            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
                // An exception here raises InstallationFailure with null arguments, so subscribers
                // learn of the failure through the same event as a native failure, in addition to
                // the false return value.
                OnInstallationFailure(null);
                return false;
            }
        }

        /// <summary>
        /// Download and install component
        /// </summary>
        /// <returns>FALSE if the download/installation cannot be performed</returns>
        public Boolean DoVPNDownloadInstallation(bool abortInstall = false)
        {
            try
            {
                // The same InstallationCallback method is bound to the VPN callback type, so VPN
                // downloads raise the same download and installation events.
                vpninstallCallback = new VPN_INSTALLATION_CALLBACK(InstallationCallback);
                return NativeMbCleanApi.DoVPNDownloadInstallation(vpninstallCallback, abortInstall);

            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
                OnInstallationFailure(null);
                return false;
            }
        }

        /// <summary>
        /// returns TRUE if POST CLEAN ACTIONS need to be run.
        /// </summary>
        public Boolean IsPostReboot()
        {
            try
            {
                // Any exception is reported as false, so callers cannot tell a native failure
                // apart from a plain "no post-reboot work" answer.
                return NativeMbCleanApi.IsPostReboot();
            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
                return false;
            }
        }

        /// <summary>
        /// Chceks if tamper protection is set to active
        /// </summary>
        public bool isTamperProtectionActive()
        {
            try
            {
                // As with IsPostReboot, an exception makes this return false.
                return NativeMbCleanApi.isTamperProtectionActive();
            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
                return false;
            }
        }

        /// <summary>
        /// Pass the product information to the native cleanup API
        /// </summary>
        /// <param name="productList">Contains the json information for all the products that needs to be uninstalled</param>
        public bool LoadProductList(String productList)
        {
            try
            {
                // The JSON text is wrapped in a StringBuilder so it can be passed to the native
                // LoadProductInfo call, which takes the builder as its argument.
                StringBuilder outData = new StringBuilder(productList);
                return NativeMbCleanApi.LoadProductInfo(outData);
            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
                return false;
            }
        }

        /// <summary>
        /// RegisterLogCallback - configure the API's LOG function to use a custom function 
        /// instead of the default.
        /// </summary>

        private void RegisterLogCallback()
        {
            try
            {
                // We're passing our callback instance to an external native API.
                // We need to keep the callback instance alive without
                // relying on the API to do that for us.
                logCallback = new LOG_CALLBACK(LogCallback);
                // A failed registration is only logged, and the calling operation still goes
                // ahead, without native log forwarding.
                if (NativeMbCleanApi.RegisterLogCallback(logCallback) == false)
                {
                    FileLogger.Instance.LogError("Failed to register log callback");
                }
            }
            catch (Exception exception)
            {
                FileLogger.Instance.LogError(ExceptionInfo.GetExceptionMessage(exception));
            }
        }
    }
}
