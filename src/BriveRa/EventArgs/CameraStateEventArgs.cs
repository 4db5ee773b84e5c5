using System;
using Dorrorel_Core.Interfaces.Communications;

namespace BriveRa.EventArgs
{
    /// <summary>
    ///     An Event Args to track Camera State
    /// </summary>
    public class CameraStateEventArgs : System.EventArgs
    {
        /// <summary>
        /// is the Camera Powered On?
        /// </summary>
        public bool IsPoweredOn { get; internal set; }

        /// <summary>
        /// the last preset used on the camera
        /// </summary>
        public ushort LastPreset { get; internal set; }
        
        /// <summary>
        /// is auto tracking on, not required
        /// </summary>
        public bool IsAutoTrackingOn { get; internal set; }

        /// <summary>
        /// the tracking status.
        /// </summary>
        public AutoTrackingStatus AutoTrackingStatus { get; internal set; }

        /// <summary>
        /// is Auto tracking Auto Start Enabled, not required
        /// </summary>
        public bool IsAutoTrackingAutoStartOn { get; internal set; }

        /// <summary>
        /// what is the angle setting of the tracking
        /// </summary>
        public AutoTrackingAngleState AutoTrackingAngle { get; internal set; }

        /// <summary>
        /// the Title of the camera
        /// </summary>
        public string Title { get; internal set; } = string.Empty;
    }
}
