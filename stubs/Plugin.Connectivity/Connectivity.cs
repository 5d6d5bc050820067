// Stand-in for Xam.Plugin.Connectivity: IsConnected is the device's network state. It is true
// until the host sets it; every change raises ConnectivityChanged on the setting thread.
using System;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }

        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    public class ConnectivityImplementation : IConnectivity
    {
        bool isConnected = true;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// The host goes offline with
        /// <c>((ConnectivityImplementation)CrossConnectivity.Current).IsConnected = false</c>.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            set
            {
                if (isConnected == value)
                {
                    return;
                }
                isConnected = value;
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = value });
            }
        }
    }
}
