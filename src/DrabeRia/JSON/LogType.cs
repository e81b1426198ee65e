namespace DrabeRia.JSON
{
    /// <summary>
    ///     Defines a set of values for the type of log file.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        ///     MBCHECK_RAW
        /// </summary>
        [Text("mbcheckraw")]
        MBCHECK_RAW = 0,

        /// <summary>
        ///     MBCHECK_LOG
        /// </summary>
        [Text("mbchecklog")]
        MBCHECK_LOG = 1,

        /// <summary>
        ///     MBCLEAN_LOG
        /// </summary>
        [Text("mbclean")]
        MBCLEAN_LOG = 2,

        /// <summary>
        ///     MBGRAB_LOG
        /// </summary>
        [Text("mbgrab")]
        MBGRAB_LOG = 3,

        /// <summary>
        ///     FRST_LOG
        /// </summary>
        [Text("frst")]
        FRST_LOG = 4,

        /// <summary>
        ///     MBFIX_LOG
        /// </summary>
        [Text("mbfix")]
        MBFIX_LOG = 5,

        /// <summary>
        ///     UNKNOWN_LOG
        /// </summary>
        [Text("Unknown")]
        UNKNOWN_LOG = 6
    }
}
