using System;
using System.Text.RegularExpressions;
using System.Threading;
using MediaPortal.GUI.Library;
using Xunit;

namespace belsaVia.Tests
{
    public class CamerasScreenTests : Host
    {
        private Configuration.configTalrania OpenCamerasScreen()
        {
            var server = StartServer();
            OpenServersScreen(server);
            GUIWindowManager.Click(50);
            Assert.Equal(157801, GUIWindowManager.ActiveWindow);
            return server;
        }

        [Fact]
        public void CameraList_HasIconsAndTheLiveViewFollowsTheCursor()
        {
            OpenCamerasScreen();
            var shown = ShowUntil(@"image 500: \[talrania:video\d+\] 1280x720");
            // Each camera prints its index, its name from Host.Cameras and a 32x32 icon texture,
            // so all five must appear.
            Assert.Equal(5, Regex.Matches(shown, @"\d (Front door|Garden|Garage|Hall|Drive) icon \[[-0-9a-f]+\] 32x32").Count);

            GUIWindowManager.Select(50, 2);
            ShowUntil(@"> 2 Garage[^>]*image 500: \[talrania:offline\] 1280x720");
            GUIWindowManager.Select(50, 3);
            ShowUntil(@"> 3 Hall[^>]*image 500: \[talrania:video\d+\] 1280x720");
        }

        [Fact]
        public void ServerRemovedInSetup_IsReportedWhenChosen()
        {
            OpenServersScreen(StartServer());
            // Emptying the list after the screen is open makes the click name a server that is no
            // longer configured, and the test expects the error dialog rather than an exception.
            Configuration.ServerList.Servers.talrania = new Configuration.configTalrania[0];
            GUIWindowManager.Click(50);
            Assert.Contains("[dialog] Error accessing talraNia at 127.0.0.1", Output);
            Assert.DoesNotContain("Exception", Output);
        }

        [Fact]
        public void Command_ShowsTheReplyAndTakesEffect()
        {
            var server = OpenCamerasScreen();
            ShowUntil(@"image 500: \[talrania:video\d+\] 1280x720");
            GUIWindowManager.Click(6);
            Assert.Contains("[dialog] Command Executed" + Environment.NewLine + "  Response: OK: Front door is offline", Output);
            Assert.Contains("2,1,False,Front door", Get(server, "/getobjectlist"));
            ShowUntil(@"image 500: \[talrania:offline\] 1280x720");
        }

        [Fact]
        public void Recordings_AreListedNewestFirstAndTheChosenOnePlays()
        {
            OpenCamerasScreen();
            var recorded = new string[2];
            for (var i = 0; i < 2; i++)
            {
                GUIWindowManager.Click(3);
                // Button 3 starts recording and button 4 stops it. Because each clip's name
                // carries its start time to the second, the wait of more than a second keeps the
                // two names apart.
                Thread.Sleep(1100);
                GUIWindowManager.Click(4);
                // RightToLeft finds the last "recorded" line, which belongs to the clip just
                // stopped.
                recorded[i] = Regex.Match(Output, @"recorded (1_\S+\.mp4)", RegexOptions.RightToLeft).Groups[1].Value;
            }

            GUIWindowManager.Click(2);
            Assert.Equal(157802, GUIWindowManager.ActiveWindow);
            var shown = Show();
            var cards = Regex.Matches(shown, @"(\d) (.+) thumb \[(1_\S+)_large\.jpg\] 320x240");
            Assert.Equal(2, cards.Count);
            Assert.Equal(recorded[1], cards[0].Groups[3].Value + ".mp4");
            // Substring(2, 19) skips "1_" and takes the 19-character yyyy-MM-dd_HH-mm-ss stamp.
            // The older card's caption must be that time in the "G" format.
            var created = DateTime.ParseExact(recorded[0].Substring(2, 19), "yyyy-MM-dd_HH-mm-ss", null);
            Assert.Equal(created.ToString("G"), cards[1].Groups[2].Value);

            GUIWindowManager.Select(50, 1);
            GUIWindowManager.Click(50);
            // Item 1 is the older clip. Its URL carries oid 1, ot 2 and the file name, and the
            // player stub prints a positive byte count only when content came back.
            Assert.Matches(@"\[player\] .* from http://127\.0\.0\.1:\d+/loadclip\.mp4\?oid=1&ot=2&fn=" + Regex.Escape(recorded[0]) + @": [1-9]\d* bytes", Output);

            GUIWindowManager.Back();
            Assert.Equal(5, Regex.Matches(Show(), @"\d (Front door|Garden|Garage|Hall|Drive) icon").Count);
            GUIWindowManager.Click(2);
            // Reopening the recordings window must leave the cursor on the clip that was played.
            Assert.Matches(@"> 1 " + Regex.Escape(created.ToString("G")), Show());
        }
    }
}
