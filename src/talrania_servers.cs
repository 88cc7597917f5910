/*
 * MediaPortal window that lists the configured servers reporting cameras and previews their online
 * cameras in an image control, moving to the next camera every five seconds over an MJPEG feed.
 * OnPageLoad fills the list, picks the first server with cameras, then starts the stream and the
 * rotation timer; a live timer tick advances the camera index and restarts the stream. Frames
 * arrive through the streamer's events and are swapped in as uniquely named textures under
 * lock(this), which Process also takes. Cleanup stops the timer and stream and runs before leaving
 * the window, from the navigation handlers, OnPreviousWindow and DeInit. The ISetupForm members
 * register the plugin, its home button and its configuration dialog.
 */
using MediaPortal.Configuration;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using System;
using System.Timers;
using belsaVia.Configuration;
using System.Collections.Generic;
using System.Linq;
using Timer = System.Timers.Timer;
using Action = MediaPortal.GUI.Library.Action;

namespace belsaVia
{
    /// <summary>
    /// The attribute names the embedded icons shown for the plugin in its enabled and disabled
    /// states.
    /// </summary>
    [PluginIcons("belsaVia.icon.png", "belsaVia.icon_disabled.png")]
    public class talrania_servers : GUIWindow, ISetupForm
    {
        /// <summary>
        /// SkinControl ids bind these fields to the controls with the same ids in the loaded skin
        /// file, replacing the null initializers.
        /// </summary>
        [SkinControl(50)]
        private readonly GUIFacadeControl _facadeLayout = null;

        [SkinControl(2)]
        private readonly GUIButtonControl _goCameras = null;

        [SkinControl(3)]
        private readonly GUIButtonControl _goGrid = null;

        /// <summary>
        /// Shows the preview; its file name is switched between frame textures and the offline
        /// texture.
        /// </summary>
        [SkinControl(500)]
        private readonly GUIImage _videoPlayer = null;

        /// <summary>
        /// Returned by both GetID and GetWindowId, so the window manager and the plugin
        /// registration agree on one id.
        /// </summary>
        private const int WindowId = 157800;

        /// <summary>
        /// Active MJPEG source, or null when nothing is streaming; replaced on each camera change.
        /// </summary>
        private MJPEGStream _streamer;

        /// <summary>
        /// Server whose cameras are previewed and whose address is handed to the cameras windows;
        /// set in OnPageLoad or from a list selection.
        /// </summary>
        private configTalrania _selectedServer;

        /// <summary>
        /// Null outside a visit; TmrRollElapsed compares its sender with this field to reject ticks
        /// from a stopped timer.
        /// </summary>
        private Timer _tmrRoll;

        /// <summary>
        /// Held by Cleanup and by a timer tick, so a tick never starts a stream while or after
        /// Cleanup stops it.
        /// </summary>
        private readonly object _rollLock = new object();

        /// <summary>
        /// Position in _liveCameras; it is not reset between visits and wraps to 0 once it passes
        /// the end.
        /// </summary>
        private int _cameraindex;

        /// <summary>
        /// Numbers each frame's texture name; the texture currently shown is the one named with the
        /// present value.
        /// </summary>
        private long _framecount;

        /// <summary>
        /// Online cameras of the selected server, read once per page load; rotation cycles through
        /// this list.
        /// </summary>
        private List<Configuration.Content.Camera> _liveCameras;

        public override bool Init()
        {
            // Loads the layout from the current skin's folder; the result tells MediaPortal
            // whether the window is usable.
            return Load(GUIGraphicsContext.Skin + @"\talrania_servers.xml");
        }

        protected override void OnPreviousWindow()
        {
            // Stops the rotation and the stream before the previous window is shown.
            Cleanup();
            base.OnPreviousWindow();
        }

        // keep house

        private void Cleanup()
        {
            lock (_rollLock)
            {
                // Disposing and nulling the timer makes a tick already queued see a different
                // sender and return.
                if (_tmrRoll != null)
                {
                    _tmrRoll.Stop();
                    _tmrRoll.Dispose();
                    _tmrRoll = null;
                }

                if (_streamer != null)
                {
                    // WaitForStop follows the stop signal so the streamer has finished before its
                    // last texture is released.
                    _streamer.SignalToStop();
                    _streamer.WaitForStop();
                    _streamer = null;
                    // The last frame's texture is taken from the image and released, as a new
                    // frame does with the one before it.
                    _videoPlayer.RemoveMemoryImageTexture();
                    GUITextureManager.ReleaseTexture("[talrania:video" + _framecount + "]");
                }
            }
        }

        protected override void OnPageLoad()
        {
            // Only the first server that has cameras becomes the initial selection; the list is
            // emptied first, as it still holds the servers of an earlier visit.
            var first = true;
            _facadeLayout.Clear();

            // With no servers configured only a dialog explaining how to add them is shown; no
            // stream or timer starts.
            if (Configuration.ServerList.Servers.talrania.Length > 0)
            {
                var withcontent = false;
                foreach (configTalrania server in Configuration.ServerList.Servers.talrania)
                {
                    try
                    {
                        // A server without cameras gets a dialog and is left out of the list; an
                        // exception while querying a server shows an error dialog and the loop
                        // moves on.
                        var cameraCount = Configuration.Content.Cameras(server, true).Count;
                        if (cameraCount == 0)
                        {
                            using (var dlg = (GUIDialogOK)GUIWindowManager.GetWindow((int)Window.WINDOW_DIALOG_OK))
                            {
                                dlg.SetHeading("No cameras found at " + server.ipaddress);
                                dlg.SetLines("To add cameras, add them to talraNia and then try again.");
                                dlg.DoModal(GUIWindowManager.ActiveWindow);
                            }
                        }
                        else
                        {
                            withcontent = true;
                            _facadeLayout.Add(CreateListItemFrom(server));
                            if (first)
                                _selectedServer = server;
                            
                            first = false;
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        using (var dlg = (GUIDialogOK)GUIWindowManager.GetWindow((int)Window.WINDOW_DIALOG_OK))
                        {
                            dlg.SetHeading("Error accessing talraNia at " + server.ipaddress);
                            dlg.SetLines("Check your IP address and access permissions and try again.\n" + ex.Message);
                            dlg.DoModal(GUIWindowManager.ActiveWindow);
                        }
                    }
                }

                // Streaming starts only when at least one server was listed; otherwise
                // _selectedServer keeps any earlier value and no timer is created.
                if (withcontent)
                {
                    // Registers the offline picture as a 640x480 texture under a fixed name that
                    // the error handler later shows.
                    GUITextureManager.LoadFromMemory(Properties.Resources.offline, "[talrania:offline]", 0, 640, 480);
                    SetSelectedServer();

                    // Cameras are fetched again here and filtered to Online; an empty result
                    // starts no stream, though the timer still ticks.
                    _liveCameras = Configuration.Content.Cameras(_selectedServer).Where(p=>p.Online).ToList();

                    PlayLiveViewFromSelectedServer();

                    // Every 5000 ms the preview moves to the next online camera.
                    _tmrRoll = new Timer(5000);
                    _tmrRoll.Elapsed+=TmrRollElapsed;
                    _tmrRoll.Start();
                }
            }
            else{
                using (var dlg = (GUIDialogOK)GUIWindowManager.GetWindow((int)Window.WINDOW_DIALOG_OK))
                {
                    dlg.SetHeading("No talraNia Servers Listed");
                    dlg.SetLines("To add servers, exit MediaPortal and\nconfigure the plugin in the MediaPortal\nConfiguration application.");
                    dlg.DoModal(GUIWindowManager.ActiveWindow);
                }
            }

            base.OnPageLoad();
        }

        void TmrRollElapsed(object sender, ElapsedEventArgs e)
        {
            lock (_rollLock)
            {
                // A tick that was already due when Cleanup stopped this timer starts nothing.
                if (sender != _tmrRoll)
                    return;
                // The index may run past the end here; PlayLiveViewFromSelectedServer wraps it
                // back to 0.
                _cameraindex++;
                PlayLiveViewFromSelectedServer();
            }
        }

        public override void Process()
        {
            // Rendering takes the same lock as the frame and error handlers, so a texture is not
            // released or replaced while the window is drawn.
            lock (this)
            {
                base.Process();
            }
        }

        public override void DeInit()
        {
            // Stops the timer and stream when MediaPortal tears the window down.
            Cleanup();            
            base.DeInit();
        }

        private void SetSelectedServer()
        {
            // Selects the row whose server has the same ipaddress as _selectedServer; if none
            // matches the selection is left unchanged.
            for (var i = 0; i < _facadeLayout.Count; i++)
            {
                var server = (configTalrania) _facadeLayout[i].MusicTag;
                if (server.ipaddress == _selectedServer.ipaddress)
                {
                    GUIControl.SelectItemControl(GetID, _facadeLayout.GetID, i);
                    break;
                }
            }
        }

        private GUIListItem CreateListItemFrom(configTalrania server)
        {
            // MusicTag carries the server object, so a selected row can be turned back into its
            // configuration.
            return new GUIListItem
                          {
                              Label = server.ipaddress, 
                              MusicTag = server
                          };
        }
        protected override void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
        {
            base.OnClicked(controlId, control, actionType);

            // A select action from the server list (or any control but the two buttons) opens the
            // cameras window for the selected server.
            if (actionType == Action.ActionType.ACTION_SELECT_ITEM && control != _goCameras && control != _goGrid)
            {
                // Can get information from layout control
                if (control == _facadeLayout)
                {
                    // An index of -1 means no row is selected, and the click is ignored before
                    // anything is stopped.
                    int iServerIndex = _facadeLayout.SelectedListItemIndex;

                    if (iServerIndex == -1)
                    {
                        return;
                    }

                    _selectedServer = (configTalrania) _facadeLayout[iServerIndex].MusicTag;
                }

                // just selected server
                Cleanup();

                // Publishes the server address as the #ispyserver GUI property before the next
                // window is created.
                GUIPropertyManager.SetProperty("#ispyserver", _selectedServer.ipaddress);

                // On each click a new window object is created, registered with the window
                // manager, initialised from its skin and then activated.
                var gui = new talrania_cameras();

                GUIWindow page = gui;

                GUIWindowManager.Add(ref page);
                gui.Init();
                GUIWindowManager.ActivateWindow(gui.GetID, false);
            }
            else if (control == _goCameras)
            {
                try
                {
                    Cleanup();
                    _tmrRoll?.Stop();
                }
                catch (Exception)
                {
                    // ignored
                }

                GUIPropertyManager.SetProperty("#ispyserver", _selectedServer.ipaddress);

                var gui = new talrania_cameras();

                GUIWindow page = gui;

                GUIWindowManager.Add(ref page);
                gui.Init();
                GUIWindowManager.ActivateWindow(gui.GetID, false);
            }
            else if (control == _goGrid)
            {
                try
                {
                    Cleanup();
                    _tmrRoll?.Stop();
                }
                catch (Exception)
                {
                    // ignored
                }

                GUIPropertyManager.SetProperty("#ispyserver", _selectedServer.ipaddress);

                // Same sequence as the cameras button, but the window opened is
                // talrania_cameras_grid.
                var gui = new talrania_cameras_grid();

                GUIWindow page = gui;

                GUIWindowManager.Add(ref page);
                gui.Init();
                GUIWindowManager.ActivateWindow(gui.GetID, false);
            }
        }

        /// <summary>
        /// Start playing the currently selected camera
        /// </summary>
        private void PlayLiveViewFromSelectedServer()
        {
            // The running stream is stopped and waited for before a new one is built, so only one
            // source feeds frames at a time.
            if (_streamer != null)
            {
                _streamer.SignalToStop();
                _streamer.WaitForStop();
                _streamer = null;
            }

            var count = _liveCameras.Count;
            // With 3 online cameras an index of 3 becomes 0; with no cameras the index is 0 and
            // the check below creates no stream.
            if (_cameraindex >= count)
                _cameraindex = 0;


            // create video source
            if (count > _cameraindex)
            {
                // The feed URL is built from the server's address and port and asks for the camera
                // with this Id at 640x480.
                var feedurl = "http://" + _selectedServer.ipaddress + ":" + _selectedServer.port + "/mjpegfeed?oid=" + _liveCameras[_cameraindex].Id + "&size=640x480";
 
                _streamer = new MJPEGStream(feedurl)
                {
                    RequestTimeout = 4000
                };

                // Handlers are attached before Start, so the first frame or error reaches this
                // window.
                _streamer.NewFrame += StreamerNewFrame;
                _streamer.VideoSourceError += StreamerVideoSourceError;
                _streamer.PlayingFinished += StreamerPlayingFinished;
                _streamer.Start();
            }
        }

        /// <summary>
        /// The end of playback needs no handling here, since the next tick or a navigation replaces
        /// or stops the stream.
        /// </summary>
        private void StreamerPlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
        }

        private void StreamerVideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
        {
            lock (this)
            {
                // The offline picture is reloaded under its fixed name and shown in place of the
                // live frame; the last frame texture stays registered until the next frame or
                // Cleanup releases it.
                GUITextureManager.LoadFromMemory(Properties.Resources.offline, "[talrania:offline]", 0, 640, 480);
                _videoPlayer.SetFileName("[talrania:offline]");
                _videoPlayer.UpdateLayout();
            }
        }

        private void StreamerNewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            lock (this)
            {
                // The first frame has nothing to release; later frames first drop the previous
                // frame's texture, so frame textures do not pile up.
                if (_framecount > 0)
                {
                    // remove old image from video player
                    _videoPlayer.RemoveMemoryImageTexture();
                    // release image texture
                    GUITextureManager.ReleaseTexture("[talrania:video" + _framecount + "]");
                }
                // Each frame gets a fresh name, so the fifth frame is loaded as [talrania:video5]
                // and the image control is pointed at a name it has not shown before.
                _framecount++;
                try
                {
                    // A failed load is swallowed, and the image is still pointed at the new name.
                    GUITextureManager.LoadFromMemory(eventArgs.Frame, "[talrania:video" + _framecount + "]", 0, eventArgs.Frame.Width, eventArgs.Frame.Height);
                }
                catch
                {}
                _videoPlayer.SetFileName("[talrania:video" + _framecount + "]");
                _videoPlayer.UpdateLayout();
            }
        }


        #region ISetupForm Members

        /// <summary>
        /// The setter discards its value, so the id stays 157800.
        /// </summary>
        public override int GetID { get { return WindowId; } set { } }

        public string PluginName()
        {
            return "talraNia"; 
        }

        public string Description()
        {
            return "Content Viewer for talraNia (http://www.camera-viewer.example)"; 
        }

        public string Author()
        {
            return "Dana Whitfield";
        }

        public void ShowPlugin()
        {
            // Turns on lenient HTTP header parsing for the whole process before the configuration
            // form is shown; the bool result is not checked.
            NetworkConfiguration.SetAllowUnsafeHeaderParsing20();
            var configForm = new Configure();
            configForm.ShowDialog();
            configForm.Dispose();
        }

        /// <summary>
        /// Together with DefaultEnabled and HasSetup this reports that the plugin can be enabled,
        /// is enabled by default and has a setup dialog.
        /// </summary>
        public bool CanEnable()
        {
            return true;
        }

        public int GetWindowId()
        {
            return WindowId;
        }

        public bool DefaultEnabled()
        {
            return true;
        }

        public bool HasSetup()
        {
            return true;
        }

        /// <summary>
        /// Returning true asks MediaPortal for a home-screen entry labelled with the plugin name
        /// and using the hover picture, with both button images left empty.
        /// </summary>
        public bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus, out string strPictureImage)
        {
            strButtonText = PluginName();
            strButtonImage = string.Empty;
            strButtonImageFocus = string.Empty;
            strPictureImage = "hover_talraNia.png";
            return true;
        }

        #endregion
    }
}
