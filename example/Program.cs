// Does MediaPortal's part for the plug-in: prints its ISetupForm answers, registers and activates
// talrania_servers, then routes the commands read from standard input to the active window.
// Run: MONO_IOMAP=all mono example.exe <config folder>
using System;
using System.IO;
using System.Reflection;
using belsaVia;
using MediaPortal.Configuration;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;

internal static class Program
{
    /// <summary>
    /// Printed at start-up, for an unknown or empty command, and when a command's numbers are
    /// missing or not integers.
    /// </summary>
    private const string Usage = "commands: show, select <control> <item>, click <control>, back, setup, quit";

    [STAThread]
    private static void Main(string[] args)
    {
        // The first argument, if given, is the configuration folder; otherwise the current
        // directory is used.
        Config.SetFolder(Config.Dir.Config, args.Length > 0 ? args[0] : Environment.CurrentDirectory);
        // Windows build their skin file paths by joining this folder with a backslash and a file
        // name.
        GUIGraphicsContext.Skin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin");

        var plugin = new talrania_servers();
        string buttonText, buttonImage, buttonImageFocus, pictureImage;
        var home = plugin.GetHome(out buttonText, out buttonImage, out buttonImageFocus, out pictureImage);
        Console.WriteLine("plugin: " + plugin.PluginName() + ", window " + plugin.GetWindowId());
        Console.WriteLine("description: " + plugin.Description() + "; author: " + plugin.Author());
        Console.WriteLine("can enable: " + plugin.CanEnable() + "; enabled by default: " + plugin.DefaultEnabled() + "; has setup: " + plugin.HasSetup());
        Console.WriteLine("home: " + home + ", button " + buttonText + ", hover " + pictureImage);
        // Reads the plug-in's icon resource names and reports whether each one is embedded in the
        // plug-in's assembly.
        var icons = typeof(talrania_servers).GetCustomAttribute<PluginIconsAttribute>();
        foreach (var icon in new[] { icons.ActivatedResourceName, icons.DeactivatedResourceName })
            Console.WriteLine("icon " + icon + ": " + (typeof(talrania_servers).Assembly.GetManifestResourceStream(icon) != null ? "embedded" : "missing"));

        // The OK dialog is registered before any window loads, because the camera windows fetch it
        // through GUIWindowManager.GetWindow to report problems.
        GUIWindow dialog = new GUIDialogOK();
        GUIWindowManager.Add(ref dialog);
        // GUIWindowManager.Add takes a ref GUIWindow, so the plug-in is first stored in a variable
        // of that type.
        GUIWindow window = plugin;
        GUIWindowManager.Add(ref window);
        // The skin is loaded before activation, so that OnPageLoad finds the controls. With no
        // window active yet, nothing is pushed on the history.
        plugin.Init();
        GUIWindowManager.ActivateWindow(plugin.GetID, false);

        Console.WriteLine(Usage);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Repeated spaces produce no empty words. A blank line gives no words and falls to the
            // default case.
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words.Length > 0 ? words[0] : "")
                {
                    case "show": GUIWindowManager.Process(); break;
                    // For example, "select 50 2" moves list control 50 to item 2 and tells that
                    // item. The integers are parsed here, outside the window manager's own
                    // exception handling.
                    case "select": GUIWindowManager.Select(int.Parse(words[1]), int.Parse(words[2])); break;
                    case "click": GUIWindowManager.Click(int.Parse(words[1])); break;
                    case "back": GUIWindowManager.Back(); break;
                    case "setup": plugin.ShowPlugin(); break;
                    // Leaves Main. The end of standard input also ends the loop, because ReadLine
                    // returns null.
                    case "quit": return;
                    default: Console.WriteLine(Usage); break;
                }
            }
            catch (Exception ex)
            {
                // A malformed number or a missing argument shows the usage text; any other
                // exception shows its innermost message.
                Console.WriteLine(ex is FormatException || ex is IndexOutOfRangeException ? Usage : ex.GetBaseException().Message);
            }
        }
    }
}
