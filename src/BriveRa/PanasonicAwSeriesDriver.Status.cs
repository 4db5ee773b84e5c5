/*
 * Holds the driver's status code and raises StatusChanged only when the value actually changes.
 * SendCommand sets it around each request, and hostname resolution sets it while resolving.
 * ResolveHostnamePrivate restores the earlier value afterwards, which raises one more event if
 * that value differs.
 */
using System;
using Dorrorel_Core.Interfaces.Communications;
using Dorrorel_Core.Interfaces.Global;
using Dorrorel_Core.Interfaces.Sources;

namespace BriveRa
{
    /// <summary>
    ///     Provides registration for PTZ, Camera communication and logging events
    /// </summary>
    public partial class PanasonicAwSeriesDriver : IDorrorelCamera, IDorrorelLogger, IDorrorelRegistration, IDorrorelPanControl, IDorrorelZoomControl, IDorrorelPreset
    {
        /// <inheritdoc />
        public event EventHandler<StatusChangedEventArgs>? StatusChanged;
        
        /// <inheritdoc />
        public StatusCodes Status
        {
            get => _status;
            private set
            {
                // Repeated assignments, such as Good after each successful command, raise no
                // event.
                if (_status == value) return;
                _status = value;
                ClassLogger.Verbose("[{Device}]: Changing Status Code to {Status}", this, value);
                StatusChanged?.Invoke(this, new StatusChangedEventArgs{Status = _status});
            }
        }

        /// <summary>
        ///     Backing field for the status
        /// </summary>
        private StatusCodes _status;
    }
}
