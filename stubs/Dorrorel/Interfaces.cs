// Stand-in for the Dorrorel host's assembly Dorrorel_Core: only the members the driver implements.
using System;
using Dorrorel_Core.Interfaces.Communications;

namespace Dorrorel_Core.Interfaces.Global
{
    public interface IDorrorelRegistration
    {
        /// <summary>Starts the device's work with the host</summary>
        void Register();

        /// <summary>Stops the device's work with the host</summary>
        void Unregister();
    }

    public interface IDorrorelLogger
    {
        /// <summary>The logger the host hands to the device</summary>
        Serilog.ILogger ClassLogger { get; set; }
    }
}

namespace Dorrorel_Core.Interfaces.Sources
{
    public interface IDorrorelCamera
    {
        /// <summary>The device's communication status</summary>
        StatusCodes Status { get; }

        /// <summary>Raised when the status changes</summary>
        event EventHandler<StatusChangedEventArgs>? StatusChanged;

        /// <summary>The hostname the device was resolved from</summary>
        string Hostname { get; }

        /// <summary>Whether the camera is powered on</summary>
        bool IsPoweredOn { get; }

        /// <summary>The last preset the camera moved to, 0 for none</summary>
        ushort LastPreset { get; }

        /// <summary>The camera's title</summary>
        string Title { get; }

        /// <summary>Powers the camera on</summary>
        void PowerOn();

        /// <summary>Powers the camera off</summary>
        void PowerOff();
    }

    public interface IDorrorelPanControl
    {
        /// <summary>Tilts up</summary>
        void Up();

        /// <summary>Tilts down</summary>
        void Down();

        /// <summary>Pans left</summary>
        void Left();

        /// <summary>Pans right</summary>
        void Right();

        /// <summary>Stops panning and tilting</summary>
        void PanStop();
    }

    public interface IDorrorelZoomControl
    {
        /// <summary>Zooms in</summary>
        void ZoomIn();

        /// <summary>Zooms out</summary>
        void ZoomOut();

        /// <summary>Stops zooming</summary>
        void ZoomStop();
    }

    public interface IDorrorelPreset
    {
        /// <summary>Stores the current position as the preset</summary>
        void SetPreset(byte presetNumber);

        /// <summary>Moves to the preset</summary>
        void RecallPreset(byte presetNumber);

        /// <summary>Clears the preset</summary>
        void ClearPreset(byte presetNumber);
    }

    public interface IDorrorelAutoTracking
    {
        /// <summary>Whether the device can track automatically</summary>
        bool SupportsAutoTracking { get; }

        /// <summary>Whether auto-tracking is enabled</summary>
        bool IsAutoTrackingOn { get; }

        /// <summary>Whether auto-tracking starts by itself</summary>
        bool IsAutoTrackingAutoStartOn { get; }

        /// <summary>Enables auto-tracking</summary>
        void AutoTrackingOn();

        /// <summary>Disables auto-tracking</summary>
        void AutoTrackingOff();

        /// <summary>Starts tracking</summary>
        void AutoTrackingStart();

        /// <summary>Stops tracking</summary>
        void AutoTrackingStop();

        /// <summary>Makes tracking start by itself</summary>
        void AutoTrackingAutoStartOn();

        /// <summary>Stops tracking from starting by itself</summary>
        void AutoTrackingAutoStartOff();
    }
}
