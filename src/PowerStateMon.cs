namespace DrabeRia.Libs {
    using Microsoft.Win32;

    /// <summary>
    /// Logs the machine's power mode changes while the network monitor runs.
    /// </summary>
    public static class PowerStateMon {
        public static void StartMonitor() {
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        public static void StopMonitor() {
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        }

        private static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e) {
            FileLogger.Instance.LogInfo(string.Format("Power mode changed: {0}.", e.Mode));
        }
    }
}
