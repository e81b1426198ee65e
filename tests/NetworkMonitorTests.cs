using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DrabeRia.Libs.Tests
{
    // The update host does not resolve here; the resolved path is driven through the private callback,
    // whose GetBestInterfaceEx is the stand-in stubs/iphlpapi.
    public class NetworkMonitorTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

        private static void SetPrivate(string field, object value)
        {
            typeof(NetworkMonitor).GetField(field, Private).SetValue(null, value);
        }

        // Whether Mono's NetworkChange still holds one of NetworkMonitor's callbacks (null: Mono's layout is not known).
        private static bool? Subscribed()
        {
            // Mono's field names are not relied on. The holder is found by its type name, and null
            // means the layout is unknown.
            FieldInfo holder = typeof(NetworkChange).GetFields(Private).FirstOrDefault(f => f.FieldType.Name == "INetworkChange");
            if (holder == null)
                return null;
            object change = holder.GetValue(null);
            // A subscription counts if any delegate held by the change object targets a method
            // declared on NetworkMonitor.
            return change != null && change.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Select(f => f.GetValue(change) as Delegate).Where(d => d != null)
                .SelectMany(d => d.GetInvocationList()).Any(d => d.Method.DeclaringType == typeof(NetworkMonitor));
        }

        [Fact]
        public async Task UnresolvedHostNotifiesUnavailable()
        {
            TaskCompletionSource<bool> notified = new TaskCompletionSource<bool>();

            // Started from a UI-like thread: the exclusive scheduler runs one task at a time, and the monitor's await
            // comes back to it as it would to the UI's context. The retries must not hold it.
            TaskScheduler ui = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
            await Task.Factory.StartNew(() => NetworkMonitor.StartMonitor(s => notified.TrySetResult(s)), CancellationToken.None, TaskCreationOptions.None, ui);
            Task<bool> waiting = NetworkMonitor.WaitForNetworkAvailable();
            // The delay gives the monitor time to begin its retries before the exclusive scheduler
            // is probed.
            await Task.Delay(TimeSpan.FromSeconds(2));
            Task uiWork = Task.Factory.StartNew(() => { }, CancellationToken.None, TaskCreationOptions.None, ui);
            // If the retries held the exclusive scheduler, this empty task could not run within
            // five seconds.
            Assert.Same(uiWork, await Task.WhenAny(uiWork, Task.Delay(TimeSpan.FromSeconds(5))));

            // NotEqual(false) lets an unknown layout (null) pass as well as a live subscription.
            Assert.NotEqual(false, Subscribed());
            // 120 seconds bounds how long the retries may take before they report the host
            // unavailable.
            Assert.Same(notified.Task, await Task.WhenAny(notified.Task, Task.Delay(TimeSpan.FromSeconds(120))));
            Assert.False(await notified.Task);
            Assert.False(NetworkMonitor.IsAvailable);
            Assert.False(await waiting);
            // Setting IsAvailable by hand must complete a new wait with true.
            NetworkMonitor.IsAvailable = true;
            Assert.True(await NetworkMonitor.WaitForNetworkAvailable());

            NetworkMonitor.StopMonitor();
            NetworkMonitor.IsAvailable = false;
            // After StopMonitor no callback may remain. An unknown layout still passes.
            Assert.NotEqual(true, Subscribed());
        }

        [Fact]
        public void AddressChangeFindsTheRouteToTheHost()
        {
            // An IPv4 address of a working non-loopback interface is routed through that interface.
            IPAddress address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel && n.GetIPv4Statistics().BytesReceived > 0 && n.GetIPv4Statistics().BytesSent > 0)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address)
                .First(a => a.AddressFamily == AddressFamily.InterNetwork);
            bool? notified = null;
            SetPrivate("Notifier", new NetworkMonitor.NetworkChangeNotification(s => notified = s));
            // The previous state is false, so a found route counts as a change and the notifier
            // fires.
            SetPrivate("_preState", false);
            SetPrivate("RemoteAddress", address);
            NetworkMonitor.disableMsg = false;
            try
            {
                // The callback is called directly with a null sender and empty arguments, as the
                // event would raise it.
                typeof(NetworkMonitor).GetMethod("AddressChangedCallback", Private).Invoke(null, new object[] { null, EventArgs.Empty });

                Assert.True(NetworkMonitor.IsAvailable);
                Assert.True(notified);
            }
            finally
            {
                // These fields are static. They are reset so later tests see neither this notifier
                // nor this address or availability.
                SetPrivate("Notifier", null);
                SetPrivate("RemoteAddress", null);
                NetworkMonitor.IsAvailable = false;
            }
        }
    }
}
