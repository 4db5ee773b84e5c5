using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BriveRa;
using BriveRa.EventArgs;
using Dorrorel_Core.Interfaces.Communications;
using Xunit;

namespace BriveRa.Tests
{
    /// <summary>
    ///     Each test starts the camera's stand-in on a free loopback port and builds the driver as the host does.
    /// </summary>
    public class CameraTests : IDisposable
    {
        /// <summary>
        /// FreePort lets the system pick a free loopback port by binding port 0, reads the port and
        /// releases it.
        /// </summary>
        private readonly int _port = FreePort();
        private readonly Stubs.AwCamera _camera;
        private readonly PanasonicAwSeriesDriver _driver;
        /// <summary>
        /// Blocking, so NextCommand can wait for requests that arrive on the listener's task.
        /// </summary>
        private readonly BlockingCollection<string> _commands = new BlockingCollection<string>();

        public CameraTests()
        {
            _camera = new Stubs.AwCamera(_port, "StudioCam");
            // Subscribed before Start, so no request is missed.
            _camera.CommandReceived += _commands.Add;
            _camera.Start();
            _driver = Driver("127.0.0.1", _port);
        }

        public void Dispose()
        {
            // Unregister comes first, so the driver stops polling before the listener closes.
            _driver.Unregister();
            _camera.Dispose();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Also used by AddressTests. The port is cast to ushort.
        /// </summary>
        internal static PanasonicAwSeriesDriver Driver(string address, int port) =>
            new PanasonicAwSeriesDriver(new DorrorelRemoteDeviceConfiguration.NetworkConfiguration { IpAddress = address, Port = (ushort)port });

        /// <summary>
        /// Subscribes before running the action, so an event raised during the action is caught.
        /// TrySetResult keeps only the first event. RunContinuationsAsynchronously keeps the test's
        /// continuation off the thread that raised the event. WaitAsync throws TimeoutException
        /// after ten seconds.
        /// </summary>
        private static async Task<T> After<T>(Action<EventHandler<T>> subscribe, Action action)
        {
            var raised = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribe((s, e) => raised.TrySetResult(e));
            action();
            return await raised.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        private Task<CameraStateEventArgs> State(Action action) => After<CameraStateEventArgs>(h => _driver.CameraStateChanged += h, action);

        private static Task<ErrorMessageEventArgs> Error(PanasonicAwSeriesDriver driver, Action action) => After<ErrorMessageEventArgs>(h => driver.ErrorReceived += h, action);

        private string NextCommand()
        {
            // Waits up to ten seconds for the next request and fails if none comes.
            Assert.True(_commands.TryTake(out var command, 10000));
            return command!;
        }

        private void AssertSends(Action move, string command)
        {
            move();
            // Moves and zoom go to aw_ptz.
            Assert.Equal("/cgi-bin/aw_ptz " + command, NextCommand());
        }

        [Fact]
        public async Task RegisterPollsAtOnceAndEveryFiveSecondsUntilUnregistered()
        {
            // Set before Register so the first poll reports them. Per the asserts below, B6=1
            // means tracking on, B7=2 UpperBody, BB=1 Tracking and BD=1 auto-start on.
            _camera.Settings["B6"] = "1";
            _camera.Settings["B7"] = "2";
            _camera.Settings["BB"] = "1";
            _camera.Settings["BD"] = "1";

            var state = await State(_driver.Register);
            // The camdata request carries no cmd, so the path is followed by a bare space.
            Assert.Equal("/live/camdata.html ", NextCommand());
            Assert.Equal("StudioCam", state.Title);
            Assert.True(state.IsPoweredOn);
            Assert.True(state.IsAutoTrackingOn);
            Assert.Equal(AutoTrackingAngleState.UpperBody, state.AutoTrackingAngle);
            Assert.Equal(AutoTrackingStatus.Tracking, state.AutoTrackingStatus);
            Assert.True(state.IsAutoTrackingAutoStartOn);

            _camera.Title = "Renamed";
            // An empty action just waits for the next periodic poll, which reads the new title.
            // ToString joins the address and the title.
            Assert.Equal("Renamed", (await State(() => { })).Title);
            Assert.Equal("127.0.0.1 - Renamed", _driver.ToString());

            // Takes the second poll so that the queue is empty. No request then arrives within six
            // seconds, which is longer than the five-second period.
            NextCommand();
            _driver.Unregister();
            Assert.False(_commands.TryTake(out _, 6000));
        }

        [Fact]
        public async Task UnreadableReplyRaisesError()
        {
            // Makes the reply's first line "px", which the driver cannot parse.
            _camera.Power = "x";
            var error = await Error(_driver, _driver.Register);
            Assert.StartsWith("Unable to parse camera info response", error.Message);
        }

        [Fact]
        public async Task BadAddressSendsNothing()
        {
            // A value that is no address makes Register raise an error, and no request reaches the
            // camera.
            var driver = Driver("not-an-address", _port);
            await Error(driver, driver.Register);
            driver.Unregister();
            Assert.Empty(_commands);
        }

        [Fact]
        public async Task PowerOnAndOff()
        {
            Assert.True((await State(_driver.PowerOn)).IsPoweredOn);
            Assert.Equal("/cgi-bin/aw_cam #O1", NextCommand());
            Assert.False((await State(_driver.PowerOff)).IsPoweredOn);
            Assert.Equal("0", _camera.Power);
        }

        [Fact]
        public async Task PanTiltAndStopClearsLastPreset()
        {
            // 75 and 25 move one way or the other, and 50 stops. For example, Up sends #T75 and
            // Right sends #P75.
            AssertSends(_driver.Up, "#T75");
            AssertSends(_driver.Down, "#T25");
            AssertSends(_driver.Left, "#P25");
            AssertSends(_driver.Right, "#P75");

            await State(() => _driver.RecallPreset(2));
            // Takes the #R01 request so that PanStop's two requests come next. PanStop also resets
            // LastPreset to 0.
            NextCommand();
            Assert.Equal(0, (await State(_driver.PanStop)).LastPreset);
            Assert.Equal("/cgi-bin/aw_ptz #P50", NextCommand());
            Assert.Equal("/cgi-bin/aw_ptz #T50", NextCommand());
        }

        [Fact]
        public async Task PollKeepsRecalledPresetNumber()
        {
            await State(() => _driver.RecallPreset(3));
            // A poll after the recall keeps 3, although the camera's reply carries s02.
            Assert.Equal(3, (await State(_driver.Register)).LastPreset);
        }

        [Fact]
        public void Zoom()
        {
            AssertSends(_driver.ZoomIn, "#Z75");
            AssertSends(_driver.ZoomOut, "#Z25");
            AssertSends(_driver.ZoomStop, "#Z50");
        }

        [Fact]
        public async Task PresetsOneToNine()
        {
            // Presets 0 and 10 are out of range and send nothing, so the next request seen is
            // #M02.
            _driver.SetPreset(0);
            _driver.RecallPreset(10);
            _driver.ClearPreset(10);

            // Presets go out as the number minus one in two digits (3 gives 02, 9 gives 08).
            // SetPreset sends #M and then #R and reports the preset. ClearPreset reports 0.
            Assert.Equal(3, (await State(() => _driver.SetPreset(3))).LastPreset);
            Assert.Equal("/cgi-bin/aw_ptz #M02", NextCommand());
            Assert.Equal("/cgi-bin/aw_ptz #R02", NextCommand());
            Assert.Equal(9, (await State(() => _driver.RecallPreset(9))).LastPreset);
            Assert.Equal("/cgi-bin/aw_ptz #R08", NextCommand());
            Assert.Equal(0, (await State(() => _driver.ClearPreset(9))).LastPreset);
            Assert.Equal("/cgi-bin/aw_ptz #C08", NextCommand());
        }

        [Fact]
        public async Task TrackingOnAndOff()
        {
            Assert.True((await State(_driver.AutoTrackingOn)).IsAutoTrackingOn);
            Assert.Equal("1", _camera.Settings["B6"]);
            Assert.False((await State(_driver.AutoTrackingOff)).IsAutoTrackingOn);
            Assert.Equal("0", _camera.Settings["B6"]);
        }

        [Fact]
        public async Task TrackingStartNeedsTrackingOn()
        {
            // Starting before tracking is enabled raises an error and sends nothing.
            var error = await Error(_driver, _driver.AutoTrackingStart);
            Assert.StartsWith("Auto-Tracking is not enabled", error.Message);
            Assert.Empty(_commands);

            await State(_driver.AutoTrackingOn);
            Assert.Equal(AutoTrackingStatus.Tracking, (await State(_driver.AutoTrackingStart)).AutoTrackingStatus);
            Assert.Equal(AutoTrackingStatus.Lost, (await State(_driver.AutoTrackingStop)).AutoTrackingStatus);
            // The order is enable B6, start with BC=1, query BB, then stop with BC=0. Splitting at
            // the space keeps only the cmd part.
            Assert.Equal(new[] { "OSL:B6:1", "OSL:BC:1", "QSL:BB", "OSL:BC:0" }, Array.ConvertAll(_commands.ToArray(), c => c.Split(' ')[1]));
        }

        [Fact]
        public async Task AutoStartOnAndOff()
        {
            Assert.True((await State(_driver.AutoTrackingAutoStartOn)).IsAutoTrackingAutoStartOn);
            Assert.Equal("/cgi-bin/aw_cam OSL:BD:1", NextCommand());
            Assert.False((await State(_driver.AutoTrackingAutoStartOff)).IsAutoTrackingAutoStartOn);
            Assert.Equal("/cgi-bin/aw_cam OSL:BD:0", NextCommand());
        }

        [Fact]
        public async Task TrackingAngle()
        {
            Assert.Equal(AutoTrackingAngleState.UpperBody, (await State(() => _driver.SetAutoTrackingAngle(AutoTrackingAngleState.UpperBody))).AutoTrackingAngle);
            Assert.Equal("2", _camera.Settings["B7"]);
            Assert.Equal(AutoTrackingAngleState.FullBody, (await State(() => _driver.SetAutoTrackingAngle(AutoTrackingAngleState.FullBody))).AutoTrackingAngle);
            Assert.Equal("1", _camera.Settings["B7"]);
        }

        [Fact]
        public async Task UnreachableCameraRaisesCommunicationError()
        {
            // A fresh free port has no listener, so the request fails: the status goes
            // Communicating, then CommunicationError, and stays there.
            var driver = Driver("127.0.0.1", FreePort());
            var statuses = new ConcurrentQueue<StatusCodes>();
            driver.StatusChanged += (s, e) => statuses.Enqueue(e.Status);

            var error = await Error(driver, driver.PowerOn);

            Assert.StartsWith("Err - ", error.Message);
            Assert.Equal(new[] { StatusCodes.Communicating, StatusCodes.CommunicationError }, statuses);
            Assert.Equal(StatusCodes.CommunicationError, driver.Status);
        }
    }
}
