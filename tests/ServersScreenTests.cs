/*
 * Exercises the servers window (157800): its registration with the host, the dialogs for no
 * servers, a server without cameras and a server that cannot be reached, the preview that cycles
 * through online cameras, and opening a server's cameras or the grid.
 */
using System.Linq;
using System.Reflection;
using MediaPortal.GUI.Library;
using Xunit;

namespace belsaVia.Tests
{
    public class ServersScreenTests : Host
    {
        [Fact]
        public void Registration_AnswersTheHostAndEmbedsItsIcons()
        {
            ISetupForm plugin = new talrania_servers();
            string text, image, focus, picture;
            Assert.True(plugin.GetHome(out text, out image, out focus, out picture));
            // GetHome must answer true, and the name, window id, setup flag and hover image must
            // match what the host expects.
            Assert.Equal(new object[] { "talraNia", 157800, true, "hover_talraNia.png" }, new object[] { plugin.PluginName(), plugin.GetWindowId(), plugin.HasSetup(), picture });
            var icons = typeof(talrania_servers).GetCustomAttribute<PluginIconsAttribute>();
            // Both resource names in the icons attribute must be embedded in the assembly.
            foreach (var icon in new[] { icons.ActivatedResourceName, icons.DeactivatedResourceName })
                Assert.NotNull(typeof(talrania_servers).Assembly.GetManifestResourceStream(icon));
        }

        [Fact]
        public void NoServers_ShowsTheDialogAndAnEmptyList()
        {
            OpenServersScreen();
            Assert.Contains("[dialog] No talraNia Servers Listed", Output);
            Assert.Matches(@"facadeview 50:\s+image 500: \(none\)", Show());
        }

        [Fact]
        public void ServersThatCannotBeListed_AreReportedAndLeftOut()
        {
            var empty = StartServer(cameras: "");
            var unreachable = new Configuration.configTalrania { ipaddress = "127.0.0.2", port = FreePort() };
            OpenServersScreen(empty, unreachable);
            Assert.Contains("[dialog] No cameras found at 127.0.0.1", Output);
            Assert.Contains("[dialog] Error accessing talraNia at 127.0.0.2", Output);
            // Neither server is listed, so no item is drawn with the cursor mark.
            Assert.DoesNotContain(" > ", Show());
        }

        [Fact]
        public void Preview_PlaysEachOnlineCameraInTurnAndShowsOfflineOnError()
        {
            var server = StartServer(cameras: "1,True,Front door\n2,False,Garage\n3,True,Hall\n");
            OpenServersScreen(server);
            // The preview starts with camera 1 at 640x480.
            ShowUntil(@"> 0 127\.0\.0\.1\s+image 500: \[talrania:video\d+\] 640x480");
            Assert.Contains("GET /mjpegfeed?oid=1&size=640x480", Output);

            // five seconds on, the next online camera
            for (var waited = 0; waited < 7000 && !Output.Contains("oid=3&size=640x480"); waited += 100)
                System.Threading.Thread.Sleep(100);
            // Camera 2 is offline in this server's list, so the preview must skip it and go on to
            // camera 3. The loop above allows seven seconds for the switch.
            Assert.Contains("GET /mjpegfeed?oid=3&size=640x480", Output);
            Assert.DoesNotContain("mjpegfeed?oid=2", Output);

            Get(server, "/takeoffline?ot=2&oid=3");
            ShowUntil(@"image 500: \[talrania:offline\] 640x480");
        }

        [Fact]
        public void ChoosingAServer_OpensItsCamerasOrTheGrid()
        {
            var first = StartServer();
            var second = StartServer("127.0.0.2", "7,True,Porch\n");
            OpenServersScreen(first, second);

            // Item 1 is the second server, whose only camera is Porch.
            GUIWindowManager.Select(50, 1);
            GUIWindowManager.Click(50);
            Assert.Equal(157801, GUIWindowManager.ActiveWindow);
            Assert.Matches(@"> 0 Porch icon", Show());

            GUIWindowManager.Back();
            Assert.Matches(@"facadeview 50:\s+> 0 127\.0\.0\.1\s+1 127\.0\.0\.2\s+image", Show());
            // After Back the cursor is on item 0, so button 2 opens the first server's cameras.
            GUIWindowManager.Click(2);
            Assert.Equal(157801, GUIWindowManager.ActiveWindow);
            Assert.Matches(@"> 0 Front door icon", Show());

            GUIWindowManager.Back();
            GUIWindowManager.Click(3);
            Assert.Equal(157803, GUIWindowManager.ActiveWindow);
            Assert.DoesNotContain("Exception", Output);
        }
    }
}
