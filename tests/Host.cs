using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using belsaVia;
using belsaVia.Configuration;
using belsaVia.Utility;
using MediaPortal.Configuration;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using TalraniaServer;
using Xunit;

namespace belsaVia.Tests
{
    /// <summary>
    /// Does the host's part, as the example does, around each test: the config folder, the skin, the
    /// OK dialog, talraNia server stand-ins with data of their own, and what the windows print.
    /// </summary>
    public abstract class Host : IDisposable
    {
        protected const string Cameras = "1,True,Front door\n2,True,Garden\n3,False,Garage\n4,True,Hall\n5,True,Drive\n";

        private readonly List<Server> _servers = new List<Server>();
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _output = new StringWriter();

        static Host()
        {
            var folder = Path.Combine(Path.GetTempPath(), "belsaVia-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Config.SetFolder(Config.Dir.Config, folder);
            GUIGraphicsContext.Skin = Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "skin");
            GUIWindow dialog = new GUIDialogOK();
            GUIWindowManager.Add(ref dialog);
        }

        protected Host()
        {
            Console.SetOut(TextWriter.Synchronized(_output));
        }

        /// <summary>What has been printed since the test began.</summary>
        protected string Output { get { return _output.ToString(); } }

        /// <summary>A server stand-in on a free port of the address, serving a new data folder.</summary>
        protected configTalrania StartServer(string address = "127.0.0.1", string cameras = Cameras)
        {
            var folder = Path.Combine(Config.GetFolder(Config.Dir.Config), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "cameras.txt"), cameras);
            var port = FreePort();
            var server = new Server(address, port, folder);
            server.Start();
            _servers.Add(server);
            return new configTalrania { ipaddress = address, port = port };
        }

        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Configures the servers, then registers and activates talrania_servers.</summary>
        protected static talrania_servers OpenServersScreen(params configTalrania[] servers)
        {
            ServerList.Servers.talrania = servers;
            var plugin = new talrania_servers();
            GUIWindow window = plugin;
            GUIWindowManager.Add(ref window);
            plugin.Init();
            GUIWindowManager.ActivateWindow(plugin.GetID, false);
            return plugin;
        }

        /// <summary>What the active window draws.</summary>
        protected string Show()
        {
            var before = _output.GetStringBuilder().Length;
            GUIWindowManager.Process();
            return _output.ToString().Substring(before);
        }

        /// <summary>Draws the active window until the pattern shows, for at most ten seconds.</summary>
        protected string ShowUntil(string pattern)
        {
            var shown = "";
            for (var waited = 0; waited < 10000 && !Regex.IsMatch(shown, pattern); waited += 100)
            {
                Thread.Sleep(100);
                shown = Show();
            }
            Assert.Matches(pattern, shown);
            return shown;
        }

        protected static string Get(configTalrania server, string request)
        {
            return Tools.GetFullUrlContent("http://" + server.ipaddress + ":" + server.port + request, 5);
        }

        public void Dispose()
        {
            for (var id = 157800; id <= 157803; id++)
                GUIWindowManager.GetWindow(id)?.DeInit();
            foreach (var server in _servers)
                server.Stop();
            Console.SetOut(_console);
        }
    }
}
