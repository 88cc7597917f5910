// A plain stand-in for a talraNia camera server (not to be had here): it answers the requests the
// plug-in makes, from a data folder whose cameras.txt holds one `id,online,name` line a camera.
// Frames are drawn here, a bar moving over the camera's own colour; a clip it records is its JPEG
// frames one after another, one a second, with a thumbnail beside it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace TalraniaServer
{
    public class Server
    {
        private const string Boundary = "talraniaframe";
        private const string StampFormat = "yyyy-MM-dd_HH-mm-ss";

        private class Camera
        {
            public int Id;
            public bool Online;
            public string Name;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;
        private readonly List<Camera> _cameras;
        private readonly Dictionary<int, DateTime> _recordingSince = new Dictionary<int, DateTime>();

        public Server(string address, int port, string folder)
        {
            _folder = folder;
            _listener.Prefixes.Add("http://" + address + ":" + port + "/");
            _cameras = File.ReadAllLines(Path.Combine(folder, "cameras.txt")).Where(l => l.Trim() != "").Select(l => l.Split(new[] { ',' }, 3))
                .Select(p => new Camera { Id = int.Parse(p[0]), Online = bool.Parse(p[1]), Name = p[2].Trim() }).ToList();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: talrania-server <address> <port> <data folder>");
                return;
            }
            new Server(args[0], int.Parse(args[1]), args[2]).Start();
            Console.WriteLine("talraNia server stand-in at http://" + args[0] + ":" + args[1] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var context = _listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Answer(context));
                    }
                    catch (Exception)
                    {
                        // the listener was stopped
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
            var query = context.Request.QueryString;
            var response = context.Response;
            int id;
            int.TryParse(query["oid"], out id);
            Camera camera;
            lock (_cameras)
                camera = _cameras.FirstOrDefault(c => c.Id == id);
            try
            {
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/getobjectlist":
                        lock (_cameras)
                            Reply(response, "OK\n" + string.Concat(_cameras.Select(c => "2," + c.Id + "," + c.Online + "," + c.Name + "\n")));
                        break;
                    case "/mjpegfeed":
                        if (camera == null || !camera.Online)
                            Reply(response, "Camera offline", 404);
                        else
                            Feed(response, camera, Size(query["size"]));
                        break;
                    case "/livefeed":
                        if (camera == null)
                            Reply(response, "No such camera", 404);
                        else
                            Reply(response, Frame(camera, 0, Size(query["size"])), "image/jpeg");
                        break;
                    case "/bringonline":
                    case "/takeoffline":
                        if (camera == null)
                            Reply(response, "No such camera", 404);
                        else
                        {
                            camera.Online = context.Request.Url.AbsolutePath == "/bringonline";
                            Reply(response, "OK: " + camera.Name + (camera.Online ? " is online" : " is offline"));
                        }
                        break;
                    case "/record":
                        if (camera == null)
                            Reply(response, "No such camera", 404);
                        else
                        {
                            lock (_recordingSince)
                                if (!_recordingSince.ContainsKey(id))
                                    _recordingSince[id] = DateTime.Now;
                            Reply(response, "OK: recording " + camera.Name);
                        }
                        break;
                    case "/recordoff":
                        Reply(response, camera == null ? "No such camera" : RecordOff(camera));
                        break;
                    case "/getcontentlist":
                        Reply(response, ContentList(id, int.Parse(query["page"] ?? "0"), int.Parse(query["pagesize"] ?? "30")));
                        break;
                    case "/loadimage":
                    case "/loadclip.mp4":
                        var file = Path.Combine(_folder, Path.GetFileName(query["fn"] ?? ""));
                        if (File.Exists(file))
                            Reply(response, File.ReadAllBytes(file), file.EndsWith(".mp4") ? "video/mp4" : "image/jpeg");
                        else
                            Reply(response, "No such file", 404);
                        break;
                    default:
                        Reply(response, "Unknown request", 404);
                        break;
                }
                response.Close();
            }
            catch (Exception)
            {
                // the client went away, or the request was not understood
                response.Abort();
            }
        }

        /// <summary>One JPEG a part, about ten a second, for as long as the camera is online.</summary>
        private static void Feed(HttpListenerResponse response, Camera camera, Size size)
        {
            response.ContentType = "multipart/x-mixed-replace; boundary=" + Boundary;
            response.SendChunked = true;
            var output = response.OutputStream;
            var delimiter = Encoding.ASCII.GetBytes("--" + Boundary + "\r\n");
            output.Write(delimiter, 0, delimiter.Length);
            for (var frame = 1; camera.Online; frame++)
            {
                var jpeg = Frame(camera, frame, size);
                var header = Encoding.ASCII.GetBytes("Content-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                var part = header.Concat(jpeg).Concat(Encoding.ASCII.GetBytes("\r\n")).Concat(delimiter).ToArray();
                output.Write(part, 0, part.Length);
                output.Flush();
                Thread.Sleep(100);
            }
        }

        private string RecordOff(Camera camera)
        {
            DateTime since;
            lock (_recordingSince)
            {
                if (!_recordingSince.TryGetValue(camera.Id, out since))
                    return "Not recording " + camera.Name;
                _recordingSince.Remove(camera.Id);
            }
            var name = camera.Id + "_" + since.ToString(StampFormat, CultureInfo.InvariantCulture);
            var seconds = (int)Math.Max(1, Math.Round((DateTime.Now - since).TotalSeconds));
            using (var clip = File.Create(Path.Combine(_folder, name + ".mp4")))
            {
                for (var frame = 0; frame < seconds; frame++)
                {
                    var jpeg = Frame(camera, frame, new Size(320, 240));
                    clip.Write(jpeg, 0, jpeg.Length);
                }
            }
            File.WriteAllBytes(Path.Combine(_folder, name + "_large.jpg"), Frame(camera, 0, new Size(640, 480)));
            return "OK: recorded " + name + ".mp4";
        }

        /// <summary>`file|size|seconds` entries, newest first; a clip lasted from its name's time to its writing.</summary>
        private string ContentList(int id, int page, int pageSize)
        {
            var clips = new DirectoryInfo(_folder).GetFiles(id + "_*.mp4").OrderByDescending(f => f.Name).Skip(page * pageSize).Take(pageSize);
            return string.Join(",", clips.Select(f =>
            {
                var since = DateTime.ParseExact(f.Name.Substring(f.Name.IndexOf('_') + 1, StampFormat.Length), StampFormat, CultureInfo.InvariantCulture);
                return f.Name + "|" + f.Length + "|" + Math.Round((f.LastWriteTime - since).TotalSeconds);
            }));
        }

        private static Size Size(string size)
        {
            var parts = (size ?? "320x240").Split('x');
            return new Size(int.Parse(parts[0]), int.Parse(parts[1]));
        }

        /// <summary>The camera's own colour with a white bar that moves on frame by frame.</summary>
        private static byte[] Frame(Camera camera, int frame, Size size)
        {
            using (var bitmap = new Bitmap(size.Width, size.Height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var jpeg = new MemoryStream())
            {
                graphics.Clear(Color.FromArgb(camera.Id * 50 % 256, camera.Id * 90 % 256, camera.Id * 150 % 256));
                var bar = Math.Max(1, size.Width / 16);
                graphics.FillRectangle(Brushes.White, frame * bar % size.Width, 0, bar, size.Height);
                bitmap.Save(jpeg, ImageFormat.Jpeg);
                return jpeg.ToArray();
            }
        }

        private static void Reply(HttpListenerResponse response, string text, int status = 200)
        {
            response.StatusCode = status;
            Reply(response, Encoding.UTF8.GetBytes(text), "text/plain");
        }

        private static void Reply(HttpListenerResponse response, byte[] body, string contentType)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
