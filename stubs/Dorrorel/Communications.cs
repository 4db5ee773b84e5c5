// Stand-in for the Dorrorel host's assembly Dorrorel_Core: only what the driver uses.
namespace Dorrorel_Core.Interfaces.Communications
{
    /// <summary>
    ///     The status a device reports to the host
    /// </summary>
    public enum StatusCodes
    {
        Good,
        InitializingHardware,
        HostnameResolved,
        HostnameResolutionFailed,
        Communicating,
        CommunicationError
    }

    /// <summary>
    ///     Carries a device's new status
    /// </summary>
    public class StatusChangedEventArgs : System.EventArgs
    {
        public StatusCodes Status { get; set; }
    }

    /// <summary>
    ///     The host's configurations of remote devices
    /// </summary>
    public class DorrorelRemoteDeviceConfiguration
    {
        /// <summary>
        ///     Where a device is found on the network
        /// </summary>
        public class NetworkConfiguration
        {
            public string IpAddress { get; set; } = "";
            public string Hostname { get; set; } = "";
            public ushort Port { get; set; }
        }
    }
}
