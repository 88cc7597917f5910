/*
 * Lists the cameras of the server named by the "#ispyserver" property, streams the focused
 * camera's MJPEG feed into an image control, and sends record and online commands for that camera.
 * On each page load the cached server is cleared and the camera list is fetched. Each camera
 * becomes a list item with a small live icon, and the first selected online camera starts
 * streaming. Moving the list focus or selecting an item stops the current stream and may start one
 * for that camera, so _streamer holds at most one handle. Stream callbacks swap textures under
 * lock(this), the same lock Process takes, and the video button opens talrania_content through the
 * "#talrania_oid" property.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MediaPortal.Configuration;
using MediaPortal.Dialogs;
using MediaPortal.ExtensionMethods;
using MediaPortal.GUI.Library;
using belsaVia.Configuration;
using belsaVia.Utility;
using belsaVia.Properties;
using Action = MediaPortal.GUI.Library.Action;


namespace belsaVia
{
    public class talrania_cameras : GUIWindow
    {
        #region skin variables

        private const int WindowId = 157801;
        /// <summary>
        /// Id of the stock OK dialog, fetched from the window manager for every message this window
        /// shows.
        /// </summary>
        private const int MessageBoxId = (int)Window.WINDOW_DIALOG_OK;

        /// <summary>
        /// Filled from the skin by control id; the facade holds one item per camera, with the
        /// camera object kept in that item's TVTag.
        /// </summary>
        [SkinControl(50)] private readonly GUIFacadeControl _facadeLayout = null;
        /// <summary>
        /// Image control that shows either the current frame texture or the offline image.
        /// </summary>
        [SkinControl(500)] private readonly GUIImage _videoPlayer = null;
        /// <summary>
        /// Button 2 opens the recordings window for the selected camera; buttons 3 to 6 each send
        /// one command to the server for it.
        /// </summary>
        [SkinControl(2)] private readonly GUIButtonControl _govideo = null;
        [SkinControl(3)] private readonly GUIButtonControl _cmdrecord = null;
        [SkinControl(4)] private readonly GUIButtonControl _cmdstoprecord = null;
        [SkinControl(5)] private readonly GUIButtonControl _cmdenable = null;
        [SkinControl(6)] private readonly GUIButtonControl _cmddisable = null;

        #endregion

        #region private variables

        /// <summary>
        /// Cached server entry; it is null until the Server getter looks it up, and it is reset to
        /// null on every page load.
        /// </summary>
        private configTalrania _server = null;
        /// <summary>
        /// The stream this window keeps a handle to; it is replaced on each camera change and
        /// nulled by Cleanup.
        /// </summary>
        private MJPEGStream _streamer;
        private Content.Camera _selectedCamera;
        /// <summary>
        /// Counts frames over the window's whole life and is never reset; each frame's texture name
        /// includes it, so a new frame never reuses the name of the one it replaces.
        /// </summary>
        private long _framecount = 0;

        #endregion

        #region properties

        public configTalrania Server
        {
            get
            {

                // Finds the server whose ipaddress equals the "#ispyserver" property and caches
                // it. SingleOrDefault throws if two entries share that address and returns null if
                // none does; a null result is not cached, so the lookup runs again on the next
                // read.
                return _server ?? (_server = ServerList.Servers.talrania.SingleOrDefault(p => p.ipaddress == GUIPropertyManager.GetProperty("#ispyserver")));

            }
            set { _server = value; }
        }

        #endregion

        public override bool Init()
        {
            // Loads the window layout from the current skin's folder.
            return Load(GUIGraphicsContext.Skin + @"\talrania_cameras.xml");
        }

        #region Window Event Handlers

        protected override void OnPreviousWindow()
        {
            // Stops the live stream before leaving, so the window no longer receives frames once
            // it is not shown.
            Cleanup();
            base.OnPreviousWindow();
        }

        /// <summary>
        /// Stops and releases the running MJPEG stream and its last frame texture, if any; it can be
        /// called repeatedly because it nulls the field afterwards.
        /// </summary>
        private void Cleanup()
        {
            try
            {
                if (_streamer != null)
                {
                    _streamer.SignalToStop();
                    // Waits for the stream to stop before it is disposed and its last texture
                    // released.
                    _streamer.WaitForStop();
                    _streamer.SafeDispose();
                    _streamer = null;
                    // Releases the texture of the last frame shown; its name is built from the
                    // current frame count, the same way StreamerNewFrame names it.
                    GUITextureManager.ReleaseTexture("[talrania:video" + _framecount + "]");
                }

            }
            catch (Exception ex)
            {
                Log.Error("Error during cleanup");
                Log.Error(ex.Message);
            }
        }

        protected override void OnPageLoad()
        {
            // Resets any cached server, so the Server getter looks up the one chosen in
            // "#ispyserver".
            _server = null;


            // Set only when the server returned at least one camera; otherwise the list stays
            // empty and no stream starts.
            bool connOK = false;
            List<Content.Camera> cameras = new List<Content.Camera>();

            // Stops a feed left over from an earlier visit and empties the list before the cameras
            // are reloaded.
            Cleanup();
            _facadeLayout.Clear();


            try
            {
                // Connect
                cameras = Content.Cameras(Server);
                // An empty camera list is not treated as an error: a dialog says there is nothing
                // to show.
                if (cameras.Count == 0)
                {
                    using (var dlgOk = (GUIDialogOK)GUIWindowManager.GetWindow(MessageBoxId))
                    {
                        dlgOk.SetHeading("No cameras found at " + Server.ipaddress);
                        dlgOk.SetLines("To add cameras, add them to talraNia and then try again.");
                        dlgOk.DoModal(GUIWindowManager.ActiveWindow);
                    }
                }
                else
                {
                    connOK = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception while fetching cameras ends here, and its message is shown below
                // the hint.
                using (var dlgOk = (GUIDialogOK)GUIWindowManager.GetWindow(MessageBoxId))
                {
                    dlgOk.SetHeading("Error accessing talraNia at " + GUIPropertyManager.GetProperty("#ispyserver"));
                    dlgOk.SetLines("Check your IP address and access permissions and try again.\n" + ex.Message);
                    dlgOk.DoModal(GUIWindowManager.ActiveWindow);
                }
            }


            if (connOK)
            {
                // The wait cursor covers the item loop, which fetches one small preview image per
                // camera over HTTP.
                GUIWaitCursor.Init();
                GUIWaitCursor.Show();

                foreach (Content.Camera camera in cameras)
                {
                    _facadeLayout.Add(CreateListItemFrom(camera));
                }

                // After the list is filled, its current selection decides which camera plays
                // first; only an online camera with an IP address is started.
                int selectedIndex = _facadeLayout.SelectedListItemIndex;
                if (selectedIndex != -1)
                {
                    _selectedCamera = (Content.Camera)_facadeLayout[selectedIndex].TVTag;
                    if ((_selectedCamera.Online) && !string.IsNullOrEmpty(_selectedCamera.IPAddress))
                    {
                        Cleanup();
                        PlayLiveViewFromSelectedCamera();
                    }
                }

                GUIWaitCursor.Hide();
            }
            base.OnPageLoad();
        }

        protected override void OnPageDestroy(int newWindowId)
        {
            base.OnPageDestroy(newWindowId);
        }

        public override void Process()
        {
            // Locks on the window itself, the same object the stream handlers lock, so
            // base.Process and a frame or offline texture swap never run at the same time.
            lock (this)
            {
                base.Process();
            }
        }

        public override void DeInit()
        {
            // Stops the stream when the window is torn down.
            Cleanup();
            base.DeInit();
        }


        /// <summary>
        /// Moves the facade selection to the first item whose camera has the same Ident as
        /// _selectedCamera; it expects _selectedCamera to be set.
        /// </summary>
        private void SetSelectedCamera()
        {
            // our command is finished now set the selected net camera
            for (int i = 0; i < _facadeLayout.Count; ++i)
            {
                Content.Camera cam = (Content.Camera)_facadeLayout[i].TVTag;
                if (cam.Ident == _selectedCamera.Ident)
                {
                    GUIControl.SelectItemControl(GetID, _facadeLayout.GetID, i);
                    break;
                }
            }
        }

        private GUIListItem CreateListItemFrom(Content.Camera camera)
        {
            // The camera object travels in TVTag and is cast back wherever the selection is read.
            var item = new GUIListItem { Label = camera.Name, TVTag = camera }; // label and userdata

            // Fetches a 32x32 snapshot from the server's livefeed path as the item icon and
            // registers it under the camera's Ident in brackets, so cameras with the same Ident
            // share one texture.
            Image imgOnline = Tools.GetImageFromUrl("http://" + Server.ipaddress + ":" + Server.port + "/livefeed?oid=" + camera.Id + "&size=32x32");
            // When the fetch gives no image, the item has no icon.
            if (imgOnline != null)
            {
                GUITextureManager.LoadFromMemory(imgOnline, "[" + camera.Ident + "]", 0, 32, 32);
                item.IconImage = "[" + camera.Ident + "]";
            }

            // we wan't to get informed if a item is selected, so we could update our right screen
            item.OnItemSelected += OnItemSelected;
            return item;
        }

        /// <summary>
        /// Runs whenever the list focus moves, so browsing the list switches the live view without
        /// a click; errors are logged, not shown.
        /// </summary>
        private void OnItemSelected(GUIListItem item, GUIControl parent)
        {
            try
            {
                int selectedIndex = _facadeLayout.SelectedListItemIndex;
                if (selectedIndex != -1)
                {
                    _selectedCamera = (Content.Camera)_facadeLayout[selectedIndex].TVTag;
                    // The previous camera's stream is stopped whatever this one is, so an offline
                    // camera shows the offline image instead of the previous camera.
                    Cleanup();
                    if ((_selectedCamera.Online) && !string.IsNullOrEmpty(_selectedCamera.IPAddress))
                    {
                        PlayLiveViewFromSelectedCamera();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error during OnItemSelected");
                Log.Error(ex.Message);
            }
        }


        protected override void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
        {
            base.OnClicked(controlId, control, actionType);
            // Selecting an item in the list restarts the stream for that camera.
            if (actionType == Action.ActionType.ACTION_SELECT_ITEM)
            {
                if (control == _facadeLayout)
                {
                    int selectedIndex = _facadeLayout.SelectedListItemIndex;
                    if (selectedIndex != -1)
                    {
                        _selectedCamera = (Content.Camera)_facadeLayout[selectedIndex].TVTag;
                        PlayLiveViewFromSelectedCamera();
                    }
                }
            }

            // The buttons below act only once a camera has been chosen, either by list focus or
            // during page load.
            if (_selectedCamera != null)
            {
                if (control == _govideo)
                {
                    // The stream is stopped before opening the recordings window, and the camera
                    // id is handed over through the "#talrania_oid" property read there.
                    Cleanup();
                    GUIPropertyManager.SetProperty("#talrania_oid", _selectedCamera.Id.ToString());
                    var contentWindow = new talrania_content();
                    GUIWindow win = contentWindow;
                    GUIWindowManager.Add(ref win);
                    contentWindow.Init();
                    GUIWindowManager.ActivateWindow(contentWindow.GetID, false);
                }

                // Each command button maps to one path on the server; an empty string means the
                // click came from another control.
                string cmd = "";
                if (control == _cmdrecord)
                {
                    cmd = "record";
                }
                if (control == _cmdstoprecord)
                {
                    cmd = "recordoff";
                }
                if (control == _cmdenable)
                {
                    cmd = "bringonline";
                }
                if (control == _cmddisable)
                {
                    cmd = "takeoffline";
                }

                if (cmd != "")
                {
                    // Sends the command for the selected camera by Id, and shows the raw response
                    // text in an OK dialog.
                    var url = "http://" + Server.ipaddress + ":" + Server.port + "/" + cmd + "?ot=2&oid=" + _selectedCamera.Id;
                    Log.Debug(url);
                    var res = Tools.GetFullUrlContent(url, 3);
                    using (var dlgOk = (GUIDialogOK)GUIWindowManager.GetWindow(MessageBoxId))
                    {
                        dlgOk.SetHeading("Command Executed");
                        dlgOk.SetLines("Response: " + res);
                        dlgOk.DoModal(GUIWindowManager.ActiveWindow);
                    }
                }
            }


        }


        #endregion

        #region Live view

        private void PlayLiveViewFromSelectedCamera()
        {
            // MJPEG Support
            try
            {
                // Stops a running stream first, so frames from the old feed stop arriving before
                // the new feed's handlers are attached.
                if (_streamer != null)
                {
                    _streamer.SignalToStop();
                    _streamer.WaitForStop();
                    _streamer = null;
                }
                if (_selectedCamera != null)
                {
                    // Requests the selected camera's MJPEG feed at 1280x720, the same size used
                    // for the offline image.
                    var source = string.Format("http://{0}:{1}/mjpegfeed?oid={2}&size=1280x720", Server.ipaddress, Server.port, _selectedCamera.Id);

                    _streamer = new MJPEGStream(source)
                    {
                        RequestTimeout = 4000,
                    };
                    // Frames, errors and the end of playback each update _videoPlayer through the
                    // handlers below.
                    _streamer.NewFrame += StreamerNewFrame;
                    _streamer.VideoSourceError += StreamerVideoSourceError;
                    _streamer.PlayingFinished += StreamerPlayingFinished;
                    _streamer.Start();
                }

            }
            catch (Exception ex)
            {
                Log.Error("Error during PlayLiveViewFromSelectedCamera");
                Log.Error(ex.Message);
            }

        }


        /// <summary>
        /// When the stream ends for any reason, the offline image replaces the last frame.
        /// </summary>
        void StreamerPlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            lock (this)
            {
                // The offline resource is loaded under one fixed name each time, at 1280x720.
                GUITextureManager.LoadFromMemory(Resources.offline, "[talrania:offline]", 0, 1280, 720);
                _videoPlayer.SetFileName("[talrania:offline]");
                _videoPlayer.UpdateLayout();
            }
        }
        void StreamerVideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
        {
            lock (this)
            {
                GUITextureManager.LoadFromMemory(Resources.offline, "[talrania:offline]", 0, 1280, 720);
                _videoPlayer.SetFileName("[talrania:offline]");
                _videoPlayer.UpdateLayout();
            }
        }

        /// <summary>
        /// Swaps the shown texture for each decoded frame. For example, with _framecount at 2 the
        /// handler removes and releases "[talrania:video2]", raises the count to 3, loads the frame
        /// as "[talrania:video3]" and points _videoPlayer at it.
        /// </summary>
        void StreamerNewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            lock (this)
            {

                if (_framecount > 0)
                {
                    // remove the old video canvas
                    _videoPlayer.RemoveMemoryImageTexture();
                    GUITextureManager.ReleaseTexture("[talrania:video" + _framecount + "]");
                }

                _framecount++;
                // A frame that fails to load is ignored, and the image control is still pointed at
                // the new name.
                try
                {
                    GUITextureManager.LoadFromMemory(eventArgs.Frame, "[talrania:video" + _framecount + "]", 0, eventArgs.Frame.Width, eventArgs.Frame.Height);
                }
                catch { }

                _videoPlayer.SetFileName("[talrania:video" + _framecount + "]");
                _videoPlayer.UpdateLayout();
            }

        }


        #endregion



        public override int GetID
        {
            get { return WindowId; }
            // Assignments are ignored, so the window id stays fixed.
            set { }
        }

        
    }
}
