/*
 * Builds a diagnostic system report as JSON and posts it to a report server, returning whether the
 * post succeeded. LaunchSendTask runs SendPayload on a pool thread; SendPayload first checks that
 * a ticket id and email are configured and that reports are not already blocked for them, then
 * calls CollectJsonData. CollectJsonData starts one task per probe on an MbCheckFactory, waits for
 * all of them, picks which machine id to report and serializes the filled SystemInformationBlock.
 * An optional CancellationTokenSource, given at construction, can stop the run both before it
 * starts and while the probes are awaited.
 */
using DrabeRia.JSON;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DrabeRia.Libs
{
    public class SendMbCheckJson
    {
        /// <summary>
        /// Stays null unless the second constructor is used; both LaunchSendTask and
        /// CollectJsonData check it and fall back to running without cancellation.
        /// </summary>
        private CancellationTokenSource cancelSource = null;

        public SendMbCheckJson()
        {
        }

        /// <summary>
        /// The caller keeps ownership of the source and cancels it to abort a send already in
        /// progress.
        /// </summary>
        public SendMbCheckJson(CancellationTokenSource cts)
        {
            cancelSource = cts;
        }

        /// <summary>
        /// Returns at once with a task whose result is the outcome of SendPayload; the caller waits
        /// or awaits it to learn whether the report was posted.
        /// </summary>
        public Task<bool> LaunchSendTask()
        {
            if (cancelSource != null)
            {
                // Passing the token to StartNew as well means a source cancelled before the task
                // is scheduled leaves the task Canceled without running the body.
                return Task<bool>.Factory.StartNew(() =>
                {
                    // Cancellation after scheduling but before the body runs throws here, and
                    // because the exception carries the task's own token the task ends Canceled
                    // instead of Faulted.
                    cancelSource.Token.ThrowIfCancellationRequested();
                    // Blocks this pool thread until the async send completes, so the task's bool
                    // result is the send result.
                    return SendPayload().Result;
                }, cancelSource.Token);
            }
            else
            {
                return Task<bool>.Factory.StartNew(() =>
                {
                    return SendPayload().Result;
                });
            }
        }

        // This is called by LaunchSend Task
        private async Task<bool> SendPayload()
        {
            try
            {
                string ticketId = ConfigData.TicketId;
                string email = ConfigData.EmailAddress;

                // Both values are needed by the block-status check and by NoteReportsRejection, so
                // the send fails early with false when either is null or empty.
                if (string.IsNullOrEmpty(ticketId) || string.IsNullOrEmpty(email))
                {
                    FileLogger.Instance.LogError("Can't send mbcheck JSON payload to Duckworth server if no ticket id or email is known");
                    return false;
                }
                else
                {
                    //  pro-active check to see if in the context of a ticket the reports are already blocked
                    //  this can save so much time - instead of constructing the report
                    //  and reading half a dozen huge log files at the suite level
                    //  only for us to be rejected (403) for that context
                    int blocking = RESTAPI.ReportsBlockedStatus(ticketId, email);
                    // Zero means the server accepts reports for this ticket id and email; any
                    // other value is passed to ReportsBlockedMessage to produce the logged reason.
                    if (blocking != 0)
                    {
                        FileLogger.Instance.LogError(RESTAPI.ReportsBlockedMessage("mb-check report post", blocking));
                        return false;
                    }
                }

                // Collect JSON data
                string jsonString = CollectJsonData();

                // CollectJsonData returns an empty string when any probe task faults, so this is
                // how probe failures become a false result.
                if(string.IsNullOrWhiteSpace(jsonString))
                    return false;

                //send the POST
                RESTAPI restApi = new RESTAPI(RESTAPI.PostRawDataUrl, HttpVerb.POST);
                // Proxy settings are set up before the POST so the request uses any configured
                // proxy.
                restApi.InitProxyServerSettings();
                bool result = await restApi.PostMbCheckAsync(jsonString);

                //  if there was a 403 then note that for the current ticket
                //  so that next time we can avoid wasting time rejected at this end
                //	and we can avoid annoying Duckworth by rejections
                if (!result)
                    RESTAPI.NoteReportsRejection(restApi.LastReportsStatusCode, ticketId, email);

                // The outcome is logged with the configured id on success, while a failure has
                // already been recorded against the ticket id and email above.
                if (result)
                {
                    string msg = string.Format("mbcheck JSON payload is sent to duckworth server dw_id:{0}.", ConfigData.DuckworthId);
                    FileLogger.Instance.LogInfo(msg);
                }
                else
                {
                    FileLogger.Instance.LogError("ERROR!! Failed to send mbcheck JSON payload to duckworth server. !!!!!!");
                }
                return result;
            }
            catch (ClientApplicationException clientApplicationException)
            {
                // Only this exception type and OperationCanceledException are caught here; both
                // are logged and fall through to return false.
                string msg = string.Format("ERROR!! Failed to send mbcheck JSON payload:exception {0}!!!!", clientApplicationException.Message);
                FileLogger.Instance.LogError(msg);
            }
            catch (OperationCanceledException OpCancelledExcept)
            {
                // Raised when the token passed to Task.WaitAll in CollectJsonData is cancelled
                // while the probes are still running, so a cancelled run is logged as info rather
                // than error.
                string msg = string.Format("Warning!! User cancel sending mbcheck JSON payload:exception {0}!!!!", OpCancelledExcept.Message);
                FileLogger.Instance.LogInfo(msg);
            }
            // Reached only after one of the two catch blocks handled an exception.
            return false;
        }

        /// <summary>
        /// Returns the indented JSON for the report, or an empty string when a probe task faults.
        /// </summary>
        private string CollectJsonData()
        {
            string jsonString = "";
            try
            {
                List<Task> rtaskList = new List<Task>();
                // Each probe fills or sets its own member of this block, so the tasks below can
                // run in parallel against the same object.
                SystemInformationBlock systemInfo = new SystemInformationBlock();
                // Kept apart from systemInfo.machineId so both ids are available once the
                // installer version is known.
                string machineIdV3 = "";
                // The wait sits inside the using block so the factory is disposed only after the
                // wait returns.
                using (MbCheckFactory mbCheck = new MbCheckFactory())
                {
                    systemInfo.report_type = EnumExtender.ToText(LogType.MBCHECK_LOG);
                    systemInfo.ticket_number = ConfigData.TicketId;
                    systemInfo.group_id = ConfigData.GroupId;

                    // The task result is the assigned id; only the write into systemInfo is used
                    // afterwards.
                    rtaskList.Add(Task<string>.Factory.StartNew(() => systemInfo.machineId = mbCheck.GeUserMachineId()));
                    rtaskList.Add(Task<string>.Factory.StartNew(() => machineIdV3 = mbCheck.GetMachineIdV3()));
                    rtaskList.Add(Task<bool>.Factory.StartNew(() => systemInfo.isWmiRunning = mbCheck.QueryWmiStatus()));
                    rtaskList.Add(Task<bool>.Factory.StartNew(() => systemInfo.isKovterInfected = mbCheck.QueryKovterStatus()));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetServiceList(systemInfo.serviceList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetDrabeRiaDriverList(systemInfo.driverList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetUserAccountList(systemInfo.userAccountList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetLogOnUACInfo(systemInfo.uacInformation)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetLogOnWIndowsOSInfo(systemInfo.windowsOSInformation)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetFireWallProduct(systemInfo.firewallProductList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetAntiMalwareProduct(systemInfo.antiMalwareProductList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetAntiVirusProduct(systemInfo.antiVirusProductList)));
                    // This probe fills two members at once, the installed file list and the
                    // service configuration settings.
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetDraberiaFiles(systemInfo.installedFileList, systemInfo.serviceConfigSettings)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetMBPrivacyFiles(systemInfo.installedMBPrivacyFileList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetComputerSystem(systemInfo.computerSystem)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetMalwareStartupInfo(systemInfo.startupList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetUpdateInformation(systemInfo.updateInformation)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetCompatibilityList(systemInfo.compatibilityFileList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetExclusionList(systemInfo.configuredExclusion)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetRTPProtectedConfig(systemInfo.rtpProtectionConfig)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetSchedulerConfig(systemInfo.schedulerParam)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetQuarantineList(systemInfo.quarantineItemList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetNotificationSettings(systemInfo.notificationSettings)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetBlockedListFromHostFile(systemInfo.hostsBlockedList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetLastAccessDate(systemInfo.lastAccessTime)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetLastLicensingError(systemInfo.lastLicensingError)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetKeystoneFailureCount(systemInfo.keystoneFailureCount)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetProxyServerSettings(systemInfo.proxyServerSettings)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetUserAccess(systemInfo.userAccessRight)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetDisplayLanguage(systemInfo.displayLanguage)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetAutoStartService(systemInfo.autoStartService)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetSelfProtectionEarlyStart(systemInfo.selfProtectionEarlyStart)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetSelfProtectionDriverState(systemInfo.selfProtectionDriverState)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetTryUsage(systemInfo.tryUsage)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetContextMenuSettings(systemInfo.contextMenuSetting)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetDataCollectionSettings(systemInfo.dataCollectionSetting)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetContextEntries(systemInfo.contextMenuList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetShellExtBlockedList(systemInfo.shellExtBlockList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetNetworkAdapterList(systemInfo.networkAdapterList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetPendingRebootFlag(systemInfo.pendingRebootList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetPendingFileRenameOperations(systemInfo.pendingOperationsList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetCodePage(systemInfo.codePage)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetDisplaySettings(systemInfo.displaySettings)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetDisabledStartUp(systemInfo.disabledStartupList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetProgramDataFiles(systemInfo.programDataFileList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetMBPrivacyProgramDataFiles(systemInfo.mbprivacyProgramDataFileList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetCommonStartupInformation(systemInfo.commonStartUpInfo)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetInstalledApplicationList(systemInfo.installedApplicationList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetDependencies(systemInfo.dependencyList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetPartitionInformation(systemInfo.partitionInformationList)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetBlockCount(systemInfo.reportCount)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetBrowserDownloadDirs(systemInfo.browserInfo)));
                    rtaskList.Add(Task.Factory.StartNew(() => mbCheck.GetMemoryDumpFileInfo(systemInfo.memoryDumpFileInfo)));
                    rtaskList.Add(Task<bool>.Factory.StartNew(() => mbCheck.GetWFPResults(systemInfo.wfpFilters)));

                    // With a source, cancelling it makes WaitAll throw OperationCanceledException,
                    // which passes through this method to SendPayload; if any task faults, WaitAll
                    // throws AggregateException instead.
                    if (cancelSource != null)
                        Task.WaitAll(rtaskList.ToArray(), cancelSource.Token);
                    else
                        Task.WaitAll(rtaskList.ToArray());
                }

                {
                    // The installer version decides which machine id is reported, so this runs
                    // only after every probe has finished.
                    if (!string.IsNullOrEmpty(systemInfo.updateInformation.InstallerVersion))
                    {
                        // Only the text before the first dot is parsed; for example "4.2.1" gives
                        // 4, which is above 3, so machineIdV3 replaces the id from
                        // GeUserMachineId.
                        string major = systemInfo.updateInformation.InstallerVersion.Split('.')[0];
                        int majorInt;
                        if (int.TryParse(major, out majorInt))
                        {
                            // A version such as "3.5" gives 3 and keeps the older id, and a major
                            // part that does not parse as an integer also keeps it.
                            if (majorInt > 3)
                            {
                                systemInfo.machineId = machineIdV3;
                                FileLogger.Instance.LogInfo("Info!! MB_Version is > 3");
                            }
                        }
                    }
                    else
                    {
                        //  In case version info was empty(We observed that MBCheck does not get version information when MB install exists in D drive(OEM configuration).
                        //  In this case, we send machineIdV3.
                        systemInfo.machineId = machineIdV3;
                        FileLogger.Instance.LogInfo("Warning!! MB_Version was empty");
                    }

                    //Serialize to json string after all properties are addded up.
                    JsonUtility jsonUtility = new JsonUtility(null);
                    // Serialized only after every probe has finished and the machine id has been
                    // chosen, so the JSON holds the final values.
                    jsonString = jsonUtility.Serialize(systemInfo, Newtonsoft.Json.Formatting.Indented);
                }
            }
            catch (AggregateException aex)
            {
                // Each inner exception is logged with the outer message so that every failed probe
                // is recorded, not just the first.
                foreach (Exception ex in aex.InnerExceptions)
                {
                    FileLogger.Instance.LogError(aex.Message + " " + ex.Message);
                }
                // An empty string makes SendPayload return false without posting.
                return "";
            }
            return jsonString;
        }
    }
}
