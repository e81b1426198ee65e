namespace DrabeRia.Libs {
    /// <summary>
    /// The notifications mbclean.dll sends to an INSTALLATION_CALLBACK during a download and installation.
    /// </summary>
    public enum INSTALLATION_MSG
    {
        START_DOWNLOAD,

        DOWNLOAD_PROGRESS,

        DOWNLOAD_SUCCESS,

        NETWORK_FAILURE,

        DOWNLOAD_FAILURE,

        DOWNLOAD_ABORT,

        INSTALLATION_FAILURE,

        INSTALLATION_SUCCESS,
    }
}
