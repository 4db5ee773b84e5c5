// Stand-in for a Panasonic AW-series camera: answers the driver's HTTP commands on 127.0.0.1 and keeps the camera's state.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Stubs
{
    /// <summary>
    ///     A camera that listens on http://127.0.0.1:port/
    /// </summary>
    public class AwCamera : IDisposable
    {
        public string Power = "1";
        public string Title;
        public string LastPreset = "00";
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string> { ["B6"] = "0", ["B7"] = "0", ["BB"] = "0", ["BD"] = "0" };

        /// <summary>
        ///     Raised with each command received, as the path and the decoded cmd
        /// </summary>
        public event Action<string>? CommandReceived;

        private readonly HttpListener _listener = new HttpListener();

        public AwCamera(int port, string title)
        {
            Title = title;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    var path = context.Request.Url!.AbsolutePath;
                    var cmd = context.Request.QueryString["cmd"] ?? "";
                    CommandReceived?.Invoke(path + " " + cmd);
                    var answer = Answer(path, cmd);
                    context.Response.StatusCode = answer == null ? 404 : 200;
                    var body = Encoding.ASCII.GetBytes(answer ?? "");
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
        }

        /// <summary>
        ///     The camera's reply, or null for what it doesn't know
        /// </summary>
        private string? Answer(string path, string cmd)
        {
            if (path == "/live/camdata.html")
                return $"p{Power}\nTITLE:{Title}\ns{LastPreset}\nOSL:B6:{Settings["B6"]}\nOSL:B7:{Settings["B7"]}\nOSL:BB:{Settings["BB"]}\nOSL:BD:{Settings["BD"]}";
            if (path != "/cgi-bin/aw_cam" && path != "/cgi-bin/aw_ptz") return null;

            Match m;
            if ((m = Regex.Match(cmd, "^#O([01])$")).Success)
            {
                Power = m.Groups[1].Value;
                return "p" + Power;
            }
            if (Regex.IsMatch(cmd, "^#[PTZ]\\d\\d$")) return cmd;
            if ((m = Regex.Match(cmd, "^#([MRC])(\\d\\d)$")).Success)
            {
                if (m.Groups[1].Value == "R") LastPreset = m.Groups[2].Value;
                return "s" + m.Groups[2].Value;
            }
            if ((m = Regex.Match(cmd, "^OSL:([0-9A-F]{2}):(\\d)$")).Success)
            {
                Settings[m.Groups[1].Value] = m.Groups[2].Value;
                if (m.Groups[1].Value == "BC") Settings["BB"] = m.Groups[2].Value;
                return cmd;
            }
            if ((m = Regex.Match(cmd, "^QSL:([0-9A-F]{2})$")).Success && Settings.TryGetValue(m.Groups[1].Value, out var value))
                return $"OSL:{m.Groups[1].Value}:{value}";
            return null;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static async Task Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using var camera = new AwCamera(port, args.Length > 1 ? args[1] : "AWCamera");
            camera.CommandReceived += Console.WriteLine;
            camera.Start();
            Console.WriteLine($"AW camera stand-in listening on http://127.0.0.1:{port}/");
            await Task.Delay(-1);
        }
    }
}
