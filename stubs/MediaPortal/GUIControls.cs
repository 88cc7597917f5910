// A plain stand-in for MediaPortal's GUI controls (MediaPortal runs on Windows and DirectX only and
// is not to be had here): the controls draw themselves as text lines instead of on screen.
using System;
using System.Collections.Generic;
using System.IO;

namespace MediaPortal.GUI.Library
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SkinControlAttribute : Attribute
    {
        public SkinControlAttribute(int id) { ID = id; }
        public int ID { get; }
    }

    public class GUIControl
    {
        public int GetID { get; internal set; }
        internal string Type;
        internal string Label;

        /// <summary>Moves the cursor of a list control in a registered window.</summary>
        public static void SelectItemControl(int windowId, int controlId, int item)
        {
            if (GUIWindowManager.GetWindow(windowId)?.GetControl(controlId) is GUIFacadeControl list)
                list.SelectedListItemIndex = item;
        }

        internal virtual void Draw(TextWriter output)
        {
            output.WriteLine(Type + " " + GetID + ": " + Label);
        }
    }

    public class GUIButtonControl : GUIControl { }

    public class GUIImage : GUIControl
    {
        public string FileName { get; private set; } = "";

        public void SetFileName(string fileName) { FileName = fileName; }

        /// <summary>
        /// Does nothing in this stub, unlike MediaPortal, which recomputes the image's size and
        /// position there.
        /// </summary>
        public void UpdateLayout() { }

        public void RemoveMemoryImageTexture() { FileName = ""; }

        /// <summary>
        /// Prints a description of the file name instead of rendering the texture as MediaPortal
        /// does.
        /// </summary>
        internal override void Draw(TextWriter output)
        {
            output.WriteLine(Type + " " + GetID + ": " + GUITextureManager.Describe(FileName));
        }
    }

    public class GUIListItem
    {
        public delegate void ItemSelectedHandler(GUIListItem item, GUIControl parent);

        public event ItemSelectedHandler OnItemSelected;

        public string Label { get; set; }
        public string IconImage { get; set; }
        public string ThumbnailImage { get; set; }
        public object MusicTag { get; set; }
        public object TVTag { get; set; }

        internal void Selected(GUIControl parent) { OnItemSelected?.Invoke(this, parent); }
    }

    public class GUIFacadeControl : GUIControl
    {
        private readonly List<GUIListItem> _items = new List<GUIListItem>();
        private int _cursor;

        public void Add(GUIListItem item) { _items.Add(item); }

        public void Clear() { _items.Clear(); _cursor = 0; }

        public int Count => _items.Count;

        public GUIListItem this[int index] => _items[index];

        /// <summary>-1 while the list is empty.</summary>
        public int SelectedListItemIndex
        {
            get { return _items.Count == 0 ? -1 : _cursor; }
            internal set { _cursor = Math.Max(0, Math.Min(value, _items.Count - 1)); }
        }

        /// <summary>The user moves the cursor onto an item: the item is told.</summary>
        internal void Select(int index)
        {
            SelectedListItemIndex = index;
            if (_items.Count > 0)
                _items[_cursor].Selected(this);
        }

        internal override void Draw(TextWriter output)
        {
            output.WriteLine(Type + " " + GetID + ":");
            for (var i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                output.Write((i == _cursor ? "  > " : "    ") + i + " " + item.Label);
                if (!string.IsNullOrEmpty(item.IconImage)) output.Write(" icon " + GUITextureManager.Describe(item.IconImage));
                if (!string.IsNullOrEmpty(item.ThumbnailImage)) output.Write(" thumb " + GUITextureManager.Describe(item.ThumbnailImage));
                output.WriteLine();
            }
        }
    }

    public class GUICoverFlow : GUIFacadeControl
    {
        public void SelectCard(int index) { SelectedListItemIndex = index; }
    }
}
