// Stand-in for the Dorrorel host's assembly Dorrorel_ResolveHostnameDriver: a real lookup through System.Net.Dns.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Dorrorel_ResolveHostnameDriver
{
    public enum StatusCodes
    {
        Initializing,
        Good,
        Fail
    }

    public class StatusEventArgs : EventArgs
    {
        public StatusCodes Status { get; set; }
    }

    /// <summary>
    ///     Resolves a hostname to its first IPv4 address
    /// </summary>
    public class ResolveHostnameDriver
    {
        public event EventHandler<StatusEventArgs>? StatusChanged;

        /// <summary>
        ///     Looks the name up, raising Initializing, then Good or Fail
        /// </summary>
        /// <returns>the first IPv4 address, or null when there is none</returns>
        public async Task<IPAddress?> ResolveHostname(string hostName)
        {
            StatusChanged?.Invoke(this, new StatusEventArgs { Status = StatusCodes.Initializing });
            IPAddress? address = null;
            try
            {
                var addresses = await Dns.GetHostAddressesAsync(hostName);
                address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (Exception)
            {
                // A name that doesn't resolve leaves the address null.
            }

            StatusChanged?.Invoke(this, new StatusEventArgs { Status = address == null ? StatusCodes.Fail : StatusCodes.Good });
            return address;
        }
    }
}
