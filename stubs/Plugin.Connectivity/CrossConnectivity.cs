// Stand-in for Xam.Plugin.Connectivity (Plugin.Connectivity): not served by NuGet here.
// IsConnected reads this machine's network state; Report lets the host or a test tell the app
// that the connection changed, as the phone's platform would.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public class ConnectivityImplementation
    {
        bool? reported;

        public event ConnectivityChangedEventHandler ConnectivityChanged;

        public bool IsConnected => reported ?? NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up);

        // The platform's notice of a change; null goes back to reading the machine's state.
        public void Report(bool? connected)
        {
            reported = connected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = IsConnected });
        }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }
}
