// A plain stand-in for MediaPortal's services (MediaPortal runs on Windows and DirectX only and is
// not to be had here): textures, properties, the config folder, the log, the OK dialog and the player.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;

namespace MediaPortal.GUI.Library
{
    public static class GUITextureManager
    {
        private static readonly Dictionary<string, Image> Textures = new Dictionary<string, Image>();

        /// <summary>Keeps a copy of the image at the given size under the name, until released.</summary>
        public static int LoadFromMemory(Image memoryImage, string name, long colorKey, int width, int height)
        {
            var copy = new Bitmap(memoryImage, width, height);
            lock (Textures)
            {
                ReleaseTexture(name);
                Textures[name] = copy;
            }
            return 1;
        }

        public static void ReleaseTexture(string name)
        {
            lock (Textures)
            {
                Image texture;
                if (Textures.TryGetValue(name, out texture))
                {
                    texture.Dispose();
                    Textures.Remove(name);
                }
            }
        }

        /// <summary>The texture's name and size, as a window draws it.</summary>
        public static string Describe(string name)
        {
            lock (Textures)
            {
                Image texture;
                if (string.IsNullOrEmpty(name))
                    return "(none)";
                return Textures.TryGetValue(name, out texture) ? name + " " + texture.Width + "x" + texture.Height : name + " (no texture)";
            }
        }
    }

    public static class GUIPropertyManager
    {
        private static readonly Dictionary<string, string> Properties = new Dictionary<string, string>();

        public static void SetProperty(string tag, string value) { lock (Properties) Properties[tag] = value; }

        public static string GetProperty(string tag)
        {
            string value;
            lock (Properties) return Properties.TryGetValue(tag, out value) ? value : "";
        }
    }

    /// <summary>Appends to MediaPortal.log in the config folder.</summary>
    public static class Log
    {
        public static void Debug(string text) { Write("Debug", text); }

        public static void Error(string text) { Write("Error", text); }

        private static void Write(string level, string text)
        {
            lock (typeof(Log))
                File.AppendAllText(Path.Combine(Config.GetFolder(Config.Dir.Config), "MediaPortal.log"), DateTime.Now.ToString("s") + " [" + level + "] " + text + Environment.NewLine);
        }
    }
}

namespace MediaPortal.Configuration
{
    public static class Config
    {
        public enum Dir { Config }

        private static readonly Dictionary<Dir, string> Folders = new Dictionary<Dir, string>();

        /// <summary>The host sets each folder.</summary>
        public static void SetFolder(Dir dir, string folder) { Folders[dir] = folder; }

        public static string GetFolder(Dir dir) { return Folders[dir]; }
    }
}

namespace MediaPortal.ExtensionMethods
{
    public static class IDisposableExtensions
    {
        public static void SafeDispose(this object value)
        {
            (value as IDisposable)?.Dispose();
        }
    }
}

namespace MediaPortal.Dialogs
{
    /// <summary>Registered by the host as window 2002; DoModal prints the heading and lines.</summary>
    public class GUIDialogOK : GUIWindow, IDisposable
    {
        private string _heading;
        private string _lines;

        public override int GetID { get { return (int)Window.WINDOW_DIALOG_OK; } set { } }

        public void SetHeading(string heading) { _heading = heading; }

        public void SetLines(string lines) { _lines = lines; }

        public void DoModal(int parentWindowId)
        {
            Console.WriteLine("[dialog] " + _heading);
            Console.WriteLine("  " + _lines.Replace("\n", Environment.NewLine + "  "));
        }

        /// <summary>The dialog stays registered for its next use.</summary>
        public void Dispose() { }
    }
}

namespace MediaPortal.Player
{
    public static class g_Player
    {
        public static bool Playing { get; private set; }

        /// <summary>Opens the URL and reads it through: true when it answers with content.</summary>
        public static bool PlayVideoStream(string url, string title)
        {
            long length = 0;
            try
            {
                using (var response = WebRequest.Create(url).GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    var buffer = new byte[65536];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        length += read;
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine("[player] cannot play " + url + ": " + ex.Message);
                return false;
            }
            Playing = length > 0;
            Console.WriteLine("[player] " + title + " from " + url + ": " + length + " bytes");
            return Playing;
        }

        public static void Stop()
        {
            Playing = false;
            Console.WriteLine("[player] stopped");
        }

        public static void ShowFullScreenWindow() { Console.WriteLine("[player] full screen"); }
    }
}
