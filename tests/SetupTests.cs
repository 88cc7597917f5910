/*
 * Types four servers into the setup form, of which only two are valid, removes the first one and
 * presses OK. It then reads ispyconfig.xml from the config folder to check that only the second
 * server was saved.
 */
using System.IO;
using System.Windows.Forms;
using belsaVia.Configuration;
using MediaPortal.Configuration;
using Xunit;

namespace belsaVia.Tests
{
    public class SetupTests : Host
    {
        [Fact]
        public void Setup_AddsAndRemovesServersAndSavesOnOK()
        {
            ServerList.Servers.talrania = new configTalrania[0];
            using (var setup = new Configure())
            {
                setup.Show();
                T Find<T>(string name) where T : Control => (T)setup.Controls.Find(name, true)[0];
                var servers = Find<ListView>("lvServers");
                void Type(string address, string port)
                {
                    Find<TextBox>("txtAddress").Text = address;
                    Find<TextBox>("txtPort").Text = port;
                }

                Type("127.0.0.1", "8080");
                Find<Button>("btnAdd").PerformClick();
                Type("127.0.0.2", "8181");
                Find<Button>("btnAdd").PerformClick();
                // An empty address and a port that is not a number are both refused, which leaves
                // two items in the list.
                Type("", "8282");
                Find<Button>("btnAdd").PerformClick();
                Type("127.0.0.3", "port");
                Find<Button>("btnAdd").PerformClick();
                Assert.Equal(2, servers.Items.Count);

                servers.Items[0].Selected = true;
                Find<Button>("btnRemove").PerformClick();
                Find<Button>("btnOK").PerformClick();
            }

            var saved = File.ReadAllText(Path.Combine(Config.GetFolder(Config.Dir.Config), "ispyconfig.xml"));
            Assert.Contains("<ipaddress>127.0.0.2</ipaddress>", saved);
            Assert.Contains("<port>8181</port>", saved);
            Assert.DoesNotContain("127.0.0.1", saved);
        }
    }
}
