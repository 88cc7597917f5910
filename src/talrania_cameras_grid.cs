/*
 * Plays up to four cameras of one server side by side. OnPageLoad forgets the cached server, stops
 * any earlier streams, and asks Content for the server's cameras. It keeps the first four online
 * cameras and gives each one a Streamer, whose copy of the slot image replaces the window's own.
 * Server is resolved lazily from the #ispyserver property and cached until the next page load.
 * _streamers holds the running players until Cleanup stops them, on Back or on DeInit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;
using belsaVia.Configuration;


namespace belsaVia
{
    /// <summary>
    /// Window that plays the server's first four online cameras at once, one Streamer per slot.
    /// </summary>
    public class talrania_cameras_grid : GUIWindow
    {
        #region skin variables

        /// <summary>
        /// Returned by GetID, whose setter ignores any assigned value.
        /// </summary>
        private const int WindowId = 157803;
        private const int MessageBoxId = (int)Window.WINDOW_DIALOG_OK;
        /// <summary>
        /// The skin's images 500 to 503 are the slots; Streamer's cameraID 0 to 3 picks one.
        /// </summary>
        private const int FirstSlot = 500;
        private const int Slots = 4;

        #endregion

        #region private variables

        private configTalrania _server;
        private readonly List<Streamer> _streamers = new List<Streamer>();

        #endregion

        #region properties

        public configTalrania Server
        {
            get
            {
                // Matches the configured server whose ipaddress equals #ispyserver. With no match
                // it returns null; if two servers share the address, SingleOrDefault throws.
                // OnPageLoad catches that and shows the error dialog.
                return _server ?? (_server = ServerList.Servers.talrania.SingleOrDefault(p => p.ipaddress == GUIPropertyManager.GetProperty("#ispyserver")));
            }
            set { _server = value; }
        }

        #endregion

        public override bool Init()
        {
            return Load(GUIGraphicsContext.Skin + @"\talrania_cameras_grid.xml");
        }

        protected override void OnPreviousWindow()
        {
            // Streams are stopped before the base class switches back to the previous window.
            Cleanup();
            base.OnPreviousWindow();
        }

        /// <summary>
        /// Stops every slot's stream; it can be called repeatedly because the list is emptied.
        /// </summary>
        private void Cleanup()
        {
            foreach (var streamer in _streamers)
            {
                streamer.stop();
            }
            _streamers.Clear();
        }

        protected override void OnPageLoad()
        {
            // Clearing the cache makes the lookup honour a different #ispyserver chosen since the
            // last visit.
            _server = null;
            Cleanup();

            try
            {
                // For example, with six cameras of which 1 and 4 are offline, the slots get
                // cameras 0, 2, 3 and 5, in that order.
                var cameras = Content.Cameras(Server).Where(p => p.Online).Take(Slots).ToList();
                // With no online camera, the dialog is shown, the loop below runs zero times and
                // the window still loads.
                if (cameras.Count == 0)
                {
                    using (var dlgOk = (GUIDialogOK)GUIWindowManager.GetWindow(MessageBoxId))
                    {
                        dlgOk.SetHeading("No cameras found at " + Server.ipaddress);
                        dlgOk.SetLines("To add cameras, add them to talraNia and then try again.");
                        dlgOk.DoModal(GUIWindowManager.ActiveWindow);
                    }
                }

                for (var i = 0; i < cameras.Count; i++)
                {
                    // Each Streamer loads this skin for its own slot image, which then stands in
                    // this window in place of the image of the same id.
                    var streamer = new Streamer { cameraID = i };
                    streamer.Load(GUIGraphicsContext.Skin + @"\talrania_cameras_grid.xml");
                    // For i = 2 this is control 502. The one from the Streamer's copy of the skin
                    // replaces the window's own 502 and is appended after the other controls.
                    var slot = streamer.GetControl(FirstSlot + i);
                    Remove(FirstSlot + i);
                    Add(ref slot);
                    // For example, with port 8080 and camera Id 7, the url ends in
                    // :8080/mjpegfeed?oid=7&size=640x480.
                    streamer.start(string.Format("http://{0}:{1}/mjpegfeed?oid={2}&size=640x480", Server.ipaddress, Server.port, cameras[i].Id));
                    _streamers.Add(streamer);
                }
            }
            catch (Exception ex)
            {
                using (var dlgOk = (GUIDialogOK)GUIWindowManager.GetWindow(MessageBoxId))
                {
                    dlgOk.SetHeading("Error accessing talraNia at " + GUIPropertyManager.GetProperty("#ispyserver"));
                    dlgOk.SetLines("Check your IP address and access permissions and try again.\n" + ex.Message);
                    dlgOk.DoModal(GUIWindowManager.ActiveWindow);
                }
            }
            base.OnPageLoad();
        }

        public override void Process()
        {
            // Drawing happens while holding this window's monitor.
            lock (this)
            {
                base.Process();
            }
        }

        public override void DeInit()
        {
            Cleanup();
            base.DeInit();
        }

        public override int GetID
        {
            get { return WindowId; }
            set { }
        }
    }
}
