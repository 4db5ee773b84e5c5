/*
 * Checks how the driver gets its address: hostname resolution at construction and through
 * ResolveHostname, the status sequence each raises, the log lines that name the camera, and the
 * port default and IpAddress setter. No camera listens in these tests.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using BriveRa;
using Dorrorel_Core.Interfaces.Communications;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace BriveRa.Tests
{
    public class AddressTests
    {
        /// <summary>
        /// Checks the condition every 50 ms, up to 100 times (about five seconds), stopping early
        /// once it holds. It then asserts it again, so a timeout fails the test.
        /// </summary>
        private static async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
            Assert.True(condition());
        }

        [Fact]
        public async Task HostnameResolvesAndStatusReturns()
        {
            var driver = new PanasonicAwSeriesDriver(new DorrorelRemoteDeviceConfiguration.NetworkConfiguration { Hostname = "localhost" });
            // A configuration with only a hostname makes the constructor resolve in the
            // background, so the test polls instead of awaiting.
            await WaitFor(() => driver.IpAddress == "127.0.0.1" && driver.Status == StatusCodes.Good);

            var statuses = new ConcurrentQueue<StatusCodes>();
            // Subscribed after the first resolution has finished, so only the explicit call's
            // three statuses are queued.
            driver.StatusChanged += (s, e) => statuses.Enqueue(e.Status);
            await driver.ResolveHostname("localhost");

            Assert.Equal(new[] { StatusCodes.InitializingHardware, StatusCodes.HostnameResolved, StatusCodes.Good }, statuses);
            Assert.Equal("localhost", driver.Hostname);
            Assert.Equal("127.0.0.1", driver.IpAddress);
        }

        private class Sink : ILogEventSink
        {
            public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
            /// <summary>
            /// RenderMessage quotes string values, which is why the expected texts contain \"
            /// around each value.
            /// </summary>
            public void Emit(LogEvent logEvent) => Messages.Enqueue(logEvent.RenderMessage());
        }

        [Fact]
        public async Task HostLoggerReceivesMessagesNamingTheCamera()
        {
            var sink = new Sink();
            var driver = CameraTests.Driver("127.0.0.1", 0);
            driver.ClassLogger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(sink).CreateLogger();

            await driver.ResolveHostname("localhost");

            // Nothing polls a camera here, yet the prefix is expected as the address, " - " and
            // the title AWCamera.
            Assert.Contains("[\"127.0.0.1 - AWCamera\"]: Resolving Hostname [\"localhost\"]", sink.Messages);
            Assert.Contains("[\"127.0.0.1 - AWCamera\"]: [\"localhost\"] resolved to [\"127.0.0.1\"]", sink.Messages);
        }

        [Fact]
        public async Task UnresolvableHostnameBlocksSending()
        {
            var driver = CameraTests.Driver("127.0.0.1", 0);
            var statuses = new ConcurrentQueue<StatusCodes>();
            driver.StatusChanged += (s, e) => statuses.Enqueue(e.Status);

            // Longer than any hostname may be, so it fails without asking a name server.
            await driver.ResolveHostname(new string('a', 300) + ".invalid");

            // A failed lookup still ends on Good, but the address becomes 255.255.255.255.
            Assert.Equal(new[] { StatusCodes.InitializingHardware, StatusCodes.HostnameResolutionFailed, StatusCodes.Good }, statuses);
            Assert.Equal("255.255.255.255", driver.IpAddress);
        }

        [Fact]
        public void PortZeroKeeps80AndSetterRejectsNonAddressAndIpv6()
        {
            var driver = CameraTests.Driver("127.0.0.1", 0);
            Assert.Equal(80, driver.Port);

            // An IPv6 value is ignored and the old address stays, while a hostname replaces it
            // with 255.255.255.255.
            driver.IpAddress = "::1";
            Assert.Equal("127.0.0.1", driver.IpAddress);

            driver.IpAddress = "camera.local";
            Assert.Equal("255.255.255.255", driver.IpAddress);
        }
    }
}
