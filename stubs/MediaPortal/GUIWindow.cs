// A plain stand-in for MediaPortal's windows and window manager (MediaPortal runs on Windows and
// DirectX only and is not to be had here): skin files make the controls, a window draws itself to
// standard output, and the host routes the user's actions to the active window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace MediaPortal.GUI.Library
{
    public interface ISetupForm
    {
        string PluginName();
        string Description();
        string Author();
        void ShowPlugin();
        bool CanEnable();
        int GetWindowId();
        bool DefaultEnabled();
        bool HasSetup();
        bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginIconsAttribute : Attribute
    {
        public PluginIconsAttribute(string activatedResourceName, string deactivatedResourceName)
        {
            ActivatedResourceName = activatedResourceName;
            DeactivatedResourceName = deactivatedResourceName;
        }

        public string ActivatedResourceName { get; }
        public string DeactivatedResourceName { get; }
    }

    public class Action
    {
        public enum ActionType { ACTION_SELECT_ITEM = 7 }
    }

    public static class GUIGraphicsContext
    {
        /// <summary>The folder of the skin files, set by the host.</summary>
        public static string Skin { get; set; }
    }

    /// <summary>
    /// All three do nothing in this stub, unlike MediaPortal, where Show and Hide display and
    /// remove the busy animation.
    /// </summary>
    public static class GUIWaitCursor
    {
        public static void Init() { }
        public static void Show() { }
        public static void Hide() { }
    }

    public class GUIWindow
    {
        public enum Window { WINDOW_DIALOG_OK = 2002 }

        private readonly List<GUIControl> _controls = new List<GUIControl>();

        public virtual int GetID { get; set; }

        public virtual bool Init() { return true; }

        public virtual void DeInit() { }

        /// <summary>Reads the skin file, makes its controls and fills the [SkinControl] fields.</summary>
        public bool Load(string skinFileName)
        {
            var skin = new XmlDocument();
            try
            {
                skin.Load(skinFileName);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot load skin " + skinFileName + ": " + ex.Message);
                return false;
            }
            _controls.Clear();
            // Only each control's type, id and label are read. Positions, sizes and textures in
            // the skin file are ignored, unlike MediaPortal, which builds the controls from them.
            foreach (XmlNode node in skin.SelectNodes("/window/controls/control"))
            {
                var type = node.SelectSingleNode("type").InnerText;
                GUIControl control;
                switch (type)
                {
                    case "button": control = new GUIButtonControl(); break;
                    case "image": control = new GUIImage(); break;
                    case "facadeview": control = new GUIFacadeControl(); break;
                    case "coverflow": control = new GUICoverFlow(); break;
                    default: control = new GUIControl(); break;
                }
                control.Type = type;
                control.GetID = int.Parse(node.SelectSingleNode("id").InnerText);
                control.Label = node.SelectSingleNode("label")?.InnerText;
                _controls.Add(control);
            }
            for (var type = GetType(); type != typeof(GUIWindow); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var skinControl = field.GetCustomAttribute<SkinControlAttribute>();
                    if (skinControl != null)
                        field.SetValue(this, GetControl(skinControl.ID));
                }
            }
            return true;
        }

        public GUIControl GetControl(int controlId)
        {
            return _controls.FirstOrDefault(c => c.GetID == controlId);
        }

        public void Remove(int controlId)
        {
            _controls.RemoveAll(c => c.GetID == controlId);
        }

        public void Add(ref GUIControl control)
        {
            _controls.Add(control);
        }

        protected virtual void OnPageLoad() { }

        protected virtual void OnPageDestroy(int newWindowId) { }

        protected virtual void OnPreviousWindow()
        {
            GUIWindowManager.ShowPreviousWindow();
        }

        protected virtual void OnClicked(int controlId, GUIControl control, Action.ActionType actionType) { }

        /// <summary>Draws the window: each control, one line or more.</summary>
        public virtual void Process()
        {
            Console.WriteLine("window " + GetID);
            foreach (var control in _controls)
                control.Draw(Console.Out);
        }

        internal void PageLoad() { OnPageLoad(); }
        internal void PageDestroy(int newWindowId) { OnPageDestroy(newWindowId); }
        internal void PreviousWindow() { OnPreviousWindow(); }
        /// <summary>
        /// Always reports ACTION_SELECT_ITEM, whatever the user did, unlike MediaPortal, which
        /// passes the action that caused the click.
        /// </summary>
        internal void Clicked(int controlId) { OnClicked(controlId, GetControl(controlId), Action.ActionType.ACTION_SELECT_ITEM); }
    }

    public static class GUIWindowManager
    {
        private static readonly Dictionary<int, GUIWindow> Windows = new Dictionary<int, GUIWindow>();
        private static readonly Stack<int> History = new Stack<int>();

        public static int ActiveWindow { get; private set; } = -1;

        public static void Add(ref GUIWindow window)
        {
            Windows[window.GetID] = window;
        }

        public static GUIWindow GetWindow(int windowId)
        {
            GUIWindow window;
            return Windows.TryGetValue(windowId, out window) ? window : null;
        }

        /// <summary>The old window is destroyed and the new one loads; its controls keep what they hold.</summary>
        public static void ActivateWindow(int windowId, bool replaceWindow)
        {
            var window = GetWindow(windowId);
            if (window == null)
            {
                Log.Error("No window " + windowId);
                return;
            }
            var old = GetWindow(ActiveWindow);
            if (old != null)
            {
                Run(() => old.PageDestroy(windowId));
                if (!replaceWindow)
                    History.Push(ActiveWindow);
            }
            ActiveWindow = windowId;
            Run(window.PageLoad);
        }

        public static void ShowPreviousWindow()
        {
            if (History.Count > 0)
                ActivateWindow(History.Pop(), true);
        }

        // What the host does on the user's input, each on the active window.
        public static void Process() { Run(() => GetWindow(ActiveWindow)?.Process()); }

        public static void Click(int controlId) { Run(() => GetWindow(ActiveWindow)?.Clicked(controlId)); }

        public static void Select(int controlId, int item)
        {
            Run(() => (GetWindow(ActiveWindow)?.GetControl(controlId) as GUIFacadeControl)?.Select(item));
        }

        public static void Back() { Run(() => GetWindow(ActiveWindow)?.PreviousWindow()); }

        /// <summary>A window's exception is caught and reported, as MediaPortal logs it.</summary>
        private static void Run(System.Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex);
                Log.Error(ex.ToString());
            }
        }
    }
}
