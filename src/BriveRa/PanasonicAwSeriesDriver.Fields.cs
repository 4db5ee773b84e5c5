using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using Dorrorel_Core.Interfaces.Communications;
using Dorrorel_Core.Interfaces.Global;
using BriveRa.EventArgs;
using Dorrorel_ResolveHostnameDriver;
using Serilog;
using Timer = System.Timers.Timer;

[assembly: SuppressMessage("Naming", "CA1710:Identifiers should have correct suffix", Justification = "This assembly wide as a DORROREL Plugin")]

namespace BriveRa
{
    /// <summary>
    /// Dorrorel Driver Definition for the Panasonic AW-Series Camera Driver
    /// </summary>
    public partial class PanasonicAwSeriesDriver
    {
        /// <summary>
        /// Implementation of the Dorrorel Logger Interface to allow logging levels and events to be passed to the program
        /// </summary>
        public Serilog.ILogger ClassLogger
        {
            get => _classLogger;
            // Every logger given is tagged with this class as its source context; a null value
            // throws here.
            set => _classLogger = value.ForContext<PanasonicAwSeriesDriver>();
        }

        /// <summary>
        ///     Backing field for the logger
        /// </summary>
        private Serilog.ILogger _classLogger = Log.Logger.ForContext<PanasonicAwSeriesDriver>();
        
        /// <summary>
        ///     HTTP Port of the Camera
        /// </summary>
        public ushort Port { get; set; } = 80;

        /// <summary>
        ///     Reference to the IP Address of the Camera on the Network
        /// </summary>
        private IPAddress _ipAddress = IPAddress.None;

        /// <summary>
        ///     Timer for Polling the Camera
        /// </summary>
        private readonly Timer _pollingTimer = new Timer {AutoReset = true, Enabled = false};

        /// <inheritdoc />
        public string Hostname { get; private set; } = "";

        /// <summary>
        ///     For only having one command going out at a time
        /// </summary>
        private readonly SemaphoreSlim _commandSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        ///     Client used to send the HTTP commands
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <inheritdoc />
        public event EventHandler<ErrorMessageEventArgs>? ErrorReceived;


        /// <summary>
        ///     Polling interval in milliseconds
        /// </summary>
        private const int POLLING_INTERVAL_MS = 5000;

        /// <summary>
        ///     Destination for messages
        /// </summary>
        private const string CAM_TOKEN = "aw_cam";
        /// <summary>
        ///     Destination for messages
        /// </summary>
        private const string PTZ_TOKEN = "aw_ptz";
    }
}
