/*
 * Lazily loads the plugin's server configuration from ispyconfig.xml in the MediaPortal config
 * folder, keeps it in a static field, and writes that same object back in SaveConfig. The first
 * read of Servers does the loading, and later reads return the same instance even if the file
 * changes. SaveConfig writes whatever _servers holds, so Servers is expected to have been read
 * first.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using MediaPortal.Configuration;
using System.Windows.Forms;

namespace belsaVia.Configuration
{
    /// <summary>
    /// Holds the configured servers for this plugin.
    /// </summary>
    internal static class ServerList
    {
        private static config _servers;

        public static config Servers
        {
            get
            {
                if (_servers == null)
                {
                    string strConfigPath = Config.GetFolder(Config.Dir.Config);

                    if (File.Exists(strConfigPath + "\\ispyconfig.xml"))
                    {
                        var s = new XmlSerializer(typeof (config));
                        var fs = new FileStream(strConfigPath + "\\ispyconfig.xml", FileMode.Open);

                        TextReader tr = new StreamReader(fs);
                        try
                        {
                            fs.Position = 0;
                            _servers = (config) s.Deserialize(tr);
                            // Keeps talrania non-null so callers can enumerate it without checks.
                            if (_servers.talrania == null)
                            {
                                _servers.talrania = new configTalrania[0];
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad file is reported and replaced by an empty config, but talrania
                            // stays null in that case.
                            MessageBox.Show(ex.Message);
                            _servers = new config();
                        }
                        finally
                        {
                            // Closing in finally releases the file whether or not deserialization
                            // failed, so a later SaveConfig can open it again.
                            fs.Close();
                        }
                    }
                    else
                    {
                        // With no file yet, an empty config with an empty talrania array is used,
                        // and it reaches disk only through SaveConfig.
                        _servers = new config();
                        _servers.talrania = new configTalrania[0];
                    }
                }
                return _servers;
            }
        }

        public static void SaveConfig()
        {
            string strConfigPath = Config.GetFolder(Config.Dir.Config);

            var s = new XmlSerializer(typeof (config));
            // FileMode.Create truncates an existing file, so the whole config is rewritten each
            // time.
            var fs = new FileStream(strConfigPath + "\\ispyconfig.xml", FileMode.Create);
            TextWriter tw = new StreamWriter(fs);
            fs.Position = 0;
            s.Serialize(tw, _servers);
            fs.Close();
        }
    }
}
