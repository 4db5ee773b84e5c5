using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Dorrorel_Core.Interfaces.Communications;
using Dorrorel_Core.Interfaces.Sources;
using BriveRa.EventArgs;
using Dorrorel_ResolveHostnameDriver;
using Serilog;
using StatusCodes = Dorrorel_Core.Interfaces.Communications.StatusCodes;
using Timer = System.Timers.Timer;

namespace BriveRa
{
    /// <summary>
    ///     Panasonic AW Series Camera Driver - DORROREL Compliant
    /// </summary>
    public partial class PanasonicAwSeriesDriver : IDorrorelCamera
    {
        /// <summary>
        /// The IP Address of the Camera
        /// </summary>
        public string IpAddress
        {
            // IPAddress.None doubles as the "not set" marker; SendCommand refuses to send while
            // the address equals it.
            get => _ipAddress.ToString();
            set
            {
                //Parse IP to return the correct IP Address Object
                if (!IPAddress.TryParse(value, out var ipaddress))
                {
                    // An unparsable value falls back to IPAddress.None, which is IPv4, so it
                    // passes the family check below and clears any address stored before.
                    ClassLogger.Warning("[Device]: [{IPAddress}] in configuration is not a Valid IP Address", value);
                    ipaddress = IPAddress.None;
                }

                //If not a valid IP Address or not V4, log and keep the current address
                if (!IsIpv4(ipaddress))
                {
                    // Only a parsed IPv6 address reaches here; the previous address is kept
                    // unchanged.
                    ClassLogger.Warning("[{Device}]: [{IPAddress}] is not a Valid IPv4 Address", this, value);
                    return;
                }

                //Store the IP Address
                _ipAddress = ipaddress;
            }
        }

        /// <summary>
        ///     Checks whether the address is an IPv4 address
        /// </summary>
        /// <param name="ipaddress">the address to check</param>
        /// <returns>true if the address belongs to the IPv4 family</returns>
        private static bool IsIpv4(IPAddress ipaddress)
        {
            // IPv6 is rejected because CameraControlAddress writes the address into the URL
            // without the brackets an IPv6 literal would need.
            return ipaddress.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        ///     Basic Command Constructor
        /// </summary>
        public PanasonicAwSeriesDriver()
        {
            // One HttpClient serves every command; the semaphore in SendCommand keeps its requests
            // one at a time.
            _httpClient = new HttpClient();
            Status      = StatusCodes.Good;
        }

        /// <summary>
        /// Returns the IP Address and Title of the camera
        /// </summary>
        /// <returns>A string containing the IP Address of the camera</returns>
        public override string ToString()
        {
            return IpAddress + " - " + Title;
        }

        /// <summary>
        ///     Basic Network Command Constructor
        /// </summary>
        /// <param name="config">the basic network configuration setting</param>
        public PanasonicAwSeriesDriver(DorrorelRemoteDeviceConfiguration.NetworkConfiguration config) : this()
        {
            // A port of 0 in the configuration means "not given", so the default of 80 is kept.
            Port = config.Port == 0 ? Port : config.Port;

            //Check the IpAddress and set the Private Variable, Camera won't work without the IP Address
            if (!IPAddress.TryParse(config.IpAddress, out var returnedIpAddress))
            {
                // Only a warning, because a hostname alone is still enough to go on.
                ClassLogger.Warning("[{Device}]: {IPAddress} in configuration is not a Valid IP Address", this, config.IpAddress);
            }

            // TryParse leaves the out value null on failure, so this tests for neither a usable
            // address nor a hostname.
            if (returnedIpAddress == null && string.IsNullOrEmpty(config.Hostname))
            {
                ClassLogger.Error("[{Device}]: No IP Address or Hostname provided in configuration", this);
                // Raised inside the constructor, so only handlers attached by then would see it;
                // the event is normally still empty at this point.
                ErrorReceived?.Invoke(this, new ErrorMessageEventArgs{ Message = "No IP Address or Hostname provided in configuration" });
                return;
            }

            // Resolution runs whenever the IP field holds no address (the hostname is given, as
            // checked above); a parsed address goes to the IpAddress setter instead.
            if (returnedIpAddress == null)
            {
                //Resolve the Hostname
                Task.Run(async () =>
                {
                    // The lookup is not awaited, so the constructor returns before the address is
                    // known; commands sent before it finishes are dropped by the IPAddress.None
                    // check.
                    await ResolveHostname(config.Hostname);
                });
            }
            else
            {
                // Goes through the setter so the IPv4 check and fallback apply.
                IpAddress = config.IpAddress;
            }

            // Logs the hostname when one is given, otherwise the address.
            ClassLogger.Debug("[{Device}]: Constructing Panasonic AW-Series Driver to connect to {IpAddress}: {Port} ", this, config.Hostname == "" ? IpAddress : config.Hostname, Port);
        }

        #region Polling Timer Functions

        /// <summary>
        ///     Starts a timer to poll the camera for status information
        /// </summary>
        private void StartPolling()
        {
            //Set the poll delay
            _pollingTimer.Interval =  POLLING_INTERVAL_MS;
            
            //Register Event to go off
            _pollingTimer.Elapsed += PollingTimerElapsed;
            
            //Start Actual Timer
            _pollingTimer.Start();
        }

        /// <summary>
        ///     Stop the Polling Timer
        /// </summary>
        private void StopPolling()
        {
            // Stopping before removing the handler leaves no new ticks that could fire between the
            // two steps.
            _pollingTimer.Stop();
            _pollingTimer.Elapsed -= PollingTimerElapsed;
        }

        /// <summary>
        ///     Event for Polling the Device
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments from the timer</param>
        private void PollingTimerElapsed(object? sender, ElapsedEventArgs e)
        {
            //Poll the camera
            GetCameraInfo();
        }

        #endregion

        #region Dorrorel Register and Unregister

        /// <inheritdoc />
        public void Register()
        {
            //Start the Timed Polling
            StartPolling();

            //Poll the Camera
            GetCameraInfo();
        }

        /// <inheritdoc />
        public void Unregister()
        {
            //Stop the Poll
            StopPolling();
        }

        #endregion

        #region Hostname Resolution

        /// <summary>
        ///     Method to reply to a hostname request, mainly used if you have already have the resolver and are using it
        /// </summary>
        /// <param name="hostName">the hostname that you are getting</param>
        /// <returns>an awaited task</returns>
        public async Task ResolveHostname(string hostName)
        {
            // Public wrapper so a caller that already holds a hostname can re-resolve it.
            await ResolveHostnamePrivate(hostName);
        }

        /// <summary>
        ///     Method to resolve the hostname of a device
        /// </summary>
        private async Task ResolveHostnamePrivate(string hostName)
        {
            ClassLogger.Debug("[{Device}]: Resolving Hostname [{Hostname}]", this, hostName);

            //Set the Hostname
            Hostname = hostName;

            //Store the current status of the driver
            var previousStatus = Status;

            //Perform the lookup
            var resolver = new ResolveHostnameDriver();
            // The resolver's status is mirrored onto this driver only for the length of the
            // lookup.
            resolver.StatusChanged += ResolverOnStatusChanged;
            var ip = await resolver.ResolveHostname(hostName);
            // A failed lookup stores IPAddress.None, which blocks all sending until a later lookup
            // or a new IpAddress is set.
            _ipAddress = ip ?? IPAddress.None;
            ClassLogger.Information("[{Device}]: [{Hostname}] resolved to [{IpAddress}]", this, hostName, _ipAddress);
            // Unsubscribed so the short-lived resolver keeps no reference to this driver.
            resolver.StatusChanged -= ResolverOnStatusChanged;

            //Revert to whatever status it was
            Status = previousStatus;
        }

        /// <summary>
        ///     Basic Status Change Event Handler
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="args">the event arguments pasted with the event</param>
        private void ResolverOnStatusChanged(object? sender, Dorrorel_ResolveHostnameDriver.StatusEventArgs args)
        {
            // Resolver states not listed here leave Status unchanged.
            switch (args.Status)
            {
                case Dorrorel_ResolveHostnameDriver.StatusCodes.Initializing:
                    Status = StatusCodes.InitializingHardware;
                    break;
                case Dorrorel_ResolveHostnameDriver.StatusCodes.Good:
                    Status = StatusCodes.HostnameResolved;
                    break;
                case Dorrorel_ResolveHostnameDriver.StatusCodes.Fail:
                    Status = StatusCodes.HostnameResolutionFailed;
                    break;
            }
        }

        #endregion



        #region HTTP Communication Functions

        /// <summary>
        ///     Camera Control Address
        /// </summary>
        private string CameraControlAddress => $"http://{IpAddress}:{Port}";

        /// <summary>
        ///     Defined execution case for http commands where they will be replied to
        /// </summary>
        /// <param name="token">camera specific token </param>
        /// <returns></returns>
        private string GetHttpAddress(string token, string command)
        {
            return CameraControlAddress + "/cgi-bin/" + token + "?cmd=" + command + "&res=1";
        }

        /// <summary>
        ///     Defined execution case for camera commands
        /// </summary>
        /// <returns></returns>
        private string GetFullCameraCommand(string command)
        {
            return GetHttpAddress(CAM_TOKEN, command);
        }

        /// <summary>
        ///     Defines the execution case for ptz commands
        /// </summary>
        /// <returns></returns>
        private string GetFullPtzCommand(string command)
        {
            return GetHttpAddress(PTZ_TOKEN, command);
        }

        /// <summary>
        ///     Returns command for camera info
        /// </summary>
        /// <returns></returns>
        private string GetCameraInfoCommand()
        {
            return CameraControlAddress + "/live/camdata.html";
        }

        /// <summary>
        ///     Sends a command, logs the status and returns the camera's response
        /// </summary>
        /// <param name="fullCommand">command string to send via HTTP Get</param>
        private async Task<string> SendCommand(string fullCommand)
        {
            //Lock the command process as to only send one command at a time
            await _commandSemaphore.WaitAsync();

            // "Err" is returned when nothing was sent; callers compare against an exact echo, so
            // any error text fails that test.
            var responseMessage = "Err";

            //Test to see if the IP Address is valid
            if (_ipAddress.Equals(IPAddress.None))
            {
                // The semaphore is released by hand here because this early return sits outside
                // the try/finally below.
                ClassLogger.Warning("[{Device}]: IP Address Not Set, Message not sent", this);
                _commandSemaphore.Release();
                return responseMessage;
            }

            // Alert higher level classes of change
            Status = StatusCodes.Communicating;
            ClassLogger.Debug("[{Device}]: Sending Command: {Command}", this, fullCommand);

            // From here on, the finally block is what releases the semaphore.
            try
            {
                // Send the HTTP Get
                var response = await _httpClient.GetAsync(fullCommand);
                // A non-2xx status throws and is reported through the catch as a communication
                // error.
                response.EnsureSuccessStatusCode();
                responseMessage = await response.Content.ReadAsStringAsync();
                ClassLogger.Verbose("[{Device}]: Command Sent Successfully: Status [{Status}, Message: [{Message}]", this, response.StatusCode, responseMessage);
                // The pause happens while the semaphore is still held, so every command is
                // followed by at least 200 ms before the next one can start.
                await Task.Delay(200);
                Status = StatusCodes.Good;
            }
            catch (Exception e)
            {
                //Log the error
                ClassLogger.Error("[{Device}]: Error while sending command: {Error}", this, e.Message);

                //Convert the error into a response message
                responseMessage = "Err - " + e.Message;

                //Alert higher level classes of change
                Status = StatusCodes.CommunicationError;

                //Send an error event
                ErrorReceived?.Invoke(this, new ErrorMessageEventArgs { Message = responseMessage });
            }
            finally
            {
                //Release the semaphore so that another task can proceed
                _commandSemaphore.Release();
            }

            // The reply is returned as the raw body text; callers match it against the expected
            // echo.
            return responseMessage;
        }

        #endregion
    }
}
