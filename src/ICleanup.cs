/*
 * One handler per event: the eight download and installation handlers share ProgressEventArgs,
 * their names matching INSTALLATION_MSG's eight values, while cleanup and post-reboot completion
 * each get their own argument type.
 */
namespace DrabeRia.Libs {
    /// <summary>
    /// The caller's handlers for the events of MbCleanFactory (see MbCleanFactory.Subscribe).
    /// </summary>
    public interface ICleanup
    {
        void DownloadStart(ProgressEventArgs e);

        void DownloadProgress(ProgressEventArgs e);

        void DownloadSuccess(ProgressEventArgs e);

        void DownloadFailure(ProgressEventArgs e);

        void DownloadAbort(ProgressEventArgs e);

        void NetworkFailure(ProgressEventArgs e);

        void InstallationSuccess(ProgressEventArgs e);

        void InstallationFailure(ProgressEventArgs e);

        void CleanupComplete(CleanupEventArgs e);

        void PostRebootComplete(PostRebootEventArgs e);
    }
}
