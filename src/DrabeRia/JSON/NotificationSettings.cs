/*
 * Product notification flags and a timeout as plain values; unset members serialize as false or 0,
 * indistinguishable from real settings.
 */
namespace DrabeRia.JSON
{
    /// <summary>
    ///     The product's notification settings.
    /// </summary>
    public class NotificationSettings
    {
        public bool NotifyWhenFullUpdatesAvailable { get; set; }
        public bool WarnWhenDefsAreOutOfDate { get; set; }
        public bool ShowSystemTrayNotification { get; set; }
        public int CloseNotifyTimeout { get; set; }
    }
}
