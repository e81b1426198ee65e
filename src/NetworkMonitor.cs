using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;


namespace DrabeRia.Libs
{
    public static class NetworkMonitor
    {
        private static readonly object objectLock = new object();
        private static object _sync = new object();
        public delegate void NetworkStatusChangedHandler(object o);
        private static bool _IsAvailable;
        /// <summary>
        /// Starting at true means a first check that finds the network up sends no notification;
        /// only a transition to false is reported.
        /// </summary>
        private static bool _preState = true;

        /// <summary>
        /// Read once when the type initializes. In a fail-safe boot no events are subscribed and
        /// WaitForNetworkAvailable returns false at once.
        /// </summary>
        private static bool _safeMode = (SystemInformation.BootMode == BootMode.FailSafe);

        public static bool IsAvailable
        {
            get { lock (_sync) { return _IsAvailable; } }
            set { lock (_sync) { _IsAvailable = value; } }
        }

        /// <summary>
        /// Set this boolean to true, if you no longer would like to get notifications via the notifier.
        /// </summary>
        public static bool disableMsg { get; set; }

        [DllImport("iphlpapi.dll", CharSet = CharSet.Auto)]
        private static extern uint GetBestInterfaceEx(byte[] ipAddress, out uint index);

        private static NetworkChangeNotification Notifier;//Notify user when network status change.
        static IPAddress RemoteAddress = null;

        /// <summary>
        /// Being async void, this returns to the caller at the first await, and the caller cannot
        /// observe its exceptions or completion.
        /// </summary>
        public async static void StartMonitor(NetworkChangeNotification NetworkChangeNotify)
        {
            PowerStateMon.StartMonitor();
            if (!_safeMode)
            {
                NetworkChange.NetworkAvailabilityChanged +=
                    NetworkAvailabilityChangedCallback;
                NetworkChange.NetworkAddressChanged +=
                    AddressChangedCallback;
                // Each call adds another event subscription and another handler. StopMonitor
                // removes one subscription per event but clears every notifier handler.
                Notifier += NetworkChangeNotify;
                disableMsg = false;
                // ConfigureAwait(false) means the retry loop and any notification below run on a
                // pool thread, not the caller's context.
                await Task.Factory.StartNew(() => Thread.Sleep(1000)).ConfigureAwait(false);
                IsAvailable = GetRemoteAddress();

                int numTries = 0;
                // At most 60 retries one second apart, so with the initial delay the startup check
                // gives up after about 61 seconds plus DNS time.
                while (IsAvailable == false && numTries < 60)
                {
                    numTries++;
                    if (IsAvailable == false)
                    {
                        Thread.Sleep(1000);
                        IsAvailable = GetRemoteAddress();
                    }
                }

                // Success sends nothing here, because _preState is already true.
                if (IsAvailable == false)
                {
                    lock (_sync)
                    {
                        if (Notifier != null && disableMsg == false)//only one notification for every network port in real environment.
                            Notifier(IsAvailable);
                        _preState = IsAvailable;
                    }
                }
            }
            else
            {
                FileLogger.Instance.LogWarning("Skipping Network Availability due to Safe Mode.");
            }
            

        }
        public static void StopMonitor()
        {
            if (_safeMode == false)
            {
                NetworkChange.NetworkAvailabilityChanged -= NetworkAvailabilityChangedCallback;
                NetworkChange.NetworkAddressChanged -= AddressChangedCallback;
                Notifier = null;
            }
            PowerStateMon.StopMonitor();
        }

        /// <summary>
        /// Get the remote server ip address based on the host server name.
        /// It works for ip network only, which will use the first IP address if it has multiple.
        /// For real scenario, network should be configured properly before install our product. 
        /// </summary>
        public static bool GetRemoteAddress()
        {
            string HostAddress = "https://updates.example/installer/release";
            try
            {
                Uri uri = new Uri(HostAddress);
                // Caches the first resolved address for IsNetworkAvailable, which resolves again
                // only while it is null. A failed lookup leaves any earlier address in place.
                RemoteAddress = Dns.GetHostAddresses(uri.Host)[0];
                return true;
            }
            catch (SocketException e)
            {
                FileLogger.Instance.LogDebug(string.Format("Fail to find IP address for {0} reason:{1}.\n", HostAddress, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Delegate to be invoked on the UI thread
        /// </summary>
        public delegate void NetworkChangeNotification(bool s);

        /// <summary>
        /// Callback to let user know network available status change.
        /// </summary>
        private static void NetworkAvailabilityChangedCallback(object sender, NetworkAvailabilityEventArgs e)
        {
            FileLogger.Instance.LogDebug("Receiving NetworkAvailability Changed Event.");
            /*
		    * Windows Run NetworkAvailabilityChanged callback function concurrently, locking is required.
		    */
            IsAvailable = IsNetworkAvailable();
            // Compare, notify and store run as one step so concurrent callbacks send one
            // notification per transition. Notifier runs while _sync is held. Reading IsAvailable
            // on the same thread re-enters the lock, but waiting on another thread that reads it
            // would block.
            lock (_sync)
            {
                if (_preState == IsAvailable)
                    return;
                if (Notifier != null && disableMsg == false)
                    Notifier(IsAvailable);
                _preState = IsAvailable;
            }
        }

        /// <summary>
        /// Callback to let user know Network Address Changed if any.
        /// </summary>
        private static void AddressChangedCallback(object sender, EventArgs e)
        {
            FileLogger.Instance.LogDebug("Receiving AddressChanged Event.");

            /*
		    * Windows Run AddressChanged callback function for several times, locking is required.
		    */
            IsAvailable = IsNetworkAvailable();
            lock (_sync)
            {
                if (_preState == IsAvailable)
                    return;
                if (Notifier != null && disableMsg == false) Notifier(IsAvailable);
                _preState = IsAvailable;
            }
        }

        /// <summary>
        /// Helper method to serialize a sock address. We need a full byte array 
        /// to pass to GetBestInterfaceEx.
        /// </summary>
        private static byte[] CopyArray(SocketAddress sa)
        {
            // Size covers the whole sockaddr (family, port and address), which GetBestInterfaceEx
            // reads as a full structure.
            byte[] bytes = new byte[sa.Size];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = sa[i];
            }
            return bytes;
        }

        /// <summary>
        /// Check if the network related to current remote host is available.Assuming each host only access through one network interface.
        /// OperationalStatus of network interface can be up,NoTraffic, can be used to communicate with current host.
        /// </summary>
        private static bool IsNetworkAvailable()
        {
            if (NetworkInterface.GetIsNetworkAvailable())//First check if any network interface is up and running.
            {
                if (RemoteAddress == null)
                {
                    if (GetRemoteAddress() == false)
                        return false;
                }

                uint index;
                // Connect a UDP socket to the specified host.
                // Using IPEndPoint is very performant. Using 0 for the port number
                // is faster, since the receiver will end up picking the port.
                IPEndPoint endPoint = new IPEndPoint(RemoteAddress, 0);
                // Port 0 is harmless because the endpoint only feeds the route lookup; no socket
                // is opened.
                SocketAddress sockAddress = endPoint.Serialize();

                // Grab the underlying full sockaddr structure
                byte[] sockAddressBytes = CopyArray(sockAddress);

                // Call GetBestInterfaceEx
                // dwBestIfIdx will be populated with the best interface index 
                uint result = GetBestInterfaceEx(sockAddressBytes,
                                                    out index);
                // Zero means success; any other value is a Win32 error code and leaves index
                // unusable.
                if (result != 0)
                {
                    FileLogger.Instance.LogDebug("Cannot find the default adapter index for remote server.");
                    return false;
                }

                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface ni in networkInterfaces)
                {
                    if (ni.OperationalStatus == OperationalStatus.Up)
                    {
                        // If the best route goes through a tunnel or loopback interface, no match
                        // is possible and the result is false.
                        if (ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                            continue;
                        IPv4InterfaceStatistics interfaceStats = ni.GetIPv4Statistics();
                        // An interface that is up but has sent or received nothing counts as
                        // unusable.
                        if (interfaceStats.BytesReceived <= 0 || interfaceStats.BytesSent <= 0)
                            continue;

                        IPInterfaceProperties props = ni.GetIPProperties();
                        byte[] bytesAddress = RemoteAddress.GetAddressBytes();

                        // A 16-byte address is IPv6 and a 4-byte one is IPv4; the index must be
                        // compared against the properties of the same family.
                        if (bytesAddress.Length == 16)
                        {
                            IPv6InterfaceProperties v6props = props.GetIPv6Properties();
                            if (v6props.Index == index)
                            {
                                return true;//we find the right network interface then break iteration.
                            }
                        }
                        else
                        {
                            IPv4InterfaceProperties v4props = props.GetIPv4Properties();
                            if (v4props.Index == index)
                            {
                                return true;//we find the right network interface then break iteration.
                            }
                        }
                    }
                }
            }
            FileLogger.Instance.LogDebug("Network is down.");
            return false;
        }

        /// <summary>
        /// wait network available and assume 10 s is enough for network recovery.
        /// </summary>
        public async static Task<bool> WaitForNetworkAvailable()
        {
            if (_safeMode)
                return false;

            int retry = 0;
            // 20 polls at 500 ms is the 10 seconds the summary assumes. This only reads
            // IsAvailable, so it depends on the callbacks or StartMonitor to update it.
            while (retry < 20)
            {
                if (IsAvailable)
                    return true;
                else
                    await Task.Factory.StartNew(() => Thread.Sleep(500));
                retry++;
            }
            return false;
        }
    }

}
