/*
 * Takes a camera address or hostname and an optional port from the arguments, builds a
 * PanasonicAwSeriesDriver that logs through Serilog, and prints its status, error and state
 * events. After Register, each console line is split into words and Run turns it into one driver
 * call, or prints the command list when it cannot read the line. When the input ends or a quit
 * line arrives, the driver is unregistered and the log is flushed.
 */
using System;
using System.Net;
using Dorrorel_Core.Interfaces.Communications;
using Serilog;

namespace BriveRa.Example
{
    /// <summary>
    ///     The host's part: builds the driver from the arguments and turns typed commands into driver calls
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Printed whenever Run returns false. N must parse as a byte, but the driver only acts on
        /// presets 1 to 9, as the preset test in CameraTests shows.
        /// </summary>
        private const string COMMANDS = "commands: power on|off, up, down, left, right, stop, zoom in|out|stop, preset set|recall|clear N, " +
                                        "tracking on|off|start|stop, autostart on|off, angle off|fullbody|upperbody, ip ADDRESS, resolve HOST, quit";

        private static void Main(string[] args)
        {
            // With no argument it prints the usage and returns before it creates any logger or
            // driver.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- <address or hostname> [port]");
                return;
            }

            //The host's logger, made before the driver so that the driver's first messages reach it too
            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Console().CreateLogger();

            //An argument that parses as an address is the address, any other the hostname
            var config = new DorrorelRemoteDeviceConfiguration.NetworkConfiguration { Port = args.Length > 1 ? ushort.Parse(args[1]) : (ushort)0 };
            // TryParse accepts IPv4 and IPv6 text, so "::1" goes to IpAddress, while a name such
            // as camera.local goes to Hostname.
            if (IPAddress.TryParse(args[0], out _)) config.IpAddress = args[0];
            else config.Hostname = args[0];

            // A port of 0, the value used when no port is given, leaves the driver on port 80, as
            // AddressTests checks.
            var driver = new PanasonicAwSeriesDriver(config) { ClassLogger = Log.Logger };
            driver.StatusChanged      += (sender, e) => Console.WriteLine($"Status: {e.Status}");
            driver.ErrorReceived      += (sender, e) => Console.WriteLine($"Error: {e.Message}");
            driver.CameraStateChanged += (sender, e) => Console.WriteLine(
                $"State: powered on {e.IsPoweredOn}, title {e.Title}, last preset {e.LastPreset}, tracking on {e.IsAutoTrackingOn}, " +
                $"tracking status {e.AutoTrackingStatus}, auto-start on {e.IsAutoTrackingAutoStartOn}, angle {e.AutoTrackingAngle}");
            // Register polls the camera at once and then every five seconds until Unregister,
            // which sends the state events above.
            driver.Register();

            //One command a line until quit or the end of input
            string? line;
            // ReadLine gives null when input ends, for example at the end of piped input, and that
            // ends the loop just as quit does. Trim makes " quit " count as quit.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // RemoveEmptyEntries drops the empty words that repeated spaces would make, so
                // "zoom   in" becomes ["zoom", "in"]. An empty line gives no words, falls to
                // default and prints the list.
                if (!Run(driver, line.Split(' ', StringSplitOptions.RemoveEmptyEntries))) Console.WriteLine(COMMANDS);
            }

            // Unregister stops the polling before CloseAndFlush writes the last log messages.
            driver.Unregister();
            Log.CloseAndFlush();
        }

        /// <summary>
        ///     Calls the driver for one command
        /// </summary>
        /// <returns>false if the command can't be read</returns>
        private static bool Run(PanasonicAwSeriesDriver driver, string[] words)
        {
            // Missing words become "", so the tuple switch never indexes past the array. "power"
            // alone gives ("power", ""), which matches no case.
            var word     = words.Length > 0 ? words[0] : "";
            var argument = words.Length > 1 ? words[1] : "";
            // Cases are tried in order. A "_" accepts any second word, so "up now" still tilts up.
            switch (word, argument)
            {
                case ("power", "on"):         driver.PowerOn(); break;
                case ("power", "off"):        driver.PowerOff(); break;
                case ("up", _):               driver.Up(); break;
                case ("down", _):             driver.Down(); break;
                case ("left", _):             driver.Left(); break;
                case ("right", _):            driver.Right(); break;
                case ("stop", _):             driver.PanStop(); break;
                case ("zoom", "in"):          driver.ZoomIn(); break;
                case ("zoom", "out"):         driver.ZoomOut(); break;
                case ("zoom", "stop"):        driver.ZoomStop(); break;
                // The guard needs a third word that parses as a byte: "preset set 300" fails it
                // and reaches the outer default. "preset move 3" passes it but hits the inner
                // default.
                case ("preset", _) when words.Length > 2 && byte.TryParse(words[2], out var preset):
                    switch (argument)
                    {
                        case "set":    driver.SetPreset(preset); break;
                        case "recall": driver.RecallPreset(preset); break;
                        case "clear":  driver.ClearPreset(preset); break;
                        default:       return false;
                    }
                    break;
                case ("tracking", "on"):      driver.AutoTrackingOn(); break;
                case ("tracking", "off"):     driver.AutoTrackingOff(); break;
                case ("tracking", "start"):   driver.AutoTrackingStart(); break;
                case ("tracking", "stop"):    driver.AutoTrackingStop(); break;
                case ("autostart", "on"):     driver.AutoTrackingAutoStartOn(); break;
                case ("autostart", "off"):    driver.AutoTrackingAutoStartOff(); break;
                case ("angle", "off"):        driver.SetAutoTrackingAngle(AutoTrackingAngleState.Off); break;
                case ("angle", "fullbody"):   driver.SetAutoTrackingAngle(AutoTrackingAngleState.FullBody); break;
                case ("angle", "upperbody"):  driver.SetAutoTrackingAngle(AutoTrackingAngleState.UpperBody); break;
                case ("ip", _) when words.Length > 1:      driver.IpAddress = argument; break;
                // Wait blocks the loop until resolution ends, so the next command runs with the
                // resolved address.
                case ("resolve", _) when words.Length > 1: driver.ResolveHostname(argument).Wait(); break;
                default: return false;
            }

            // Reached only after exactly one driver call has been made.
            return true;
        }
    }
}
