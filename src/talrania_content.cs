/*
 * Shows the recordings of one camera as a cover flow and plays the one that is clicked. On each
 * page load it reads the camera id from "#talrania_oid" and requests the server's content list.
 * Each entry becomes a Preview with a file name, a duration and a creation time taken from the
 * file name, and each Preview becomes one card with a thumbnail fetched from the server. A click
 * stores the card index in "#ispycard" and plays the clip through the player made in Init, and the
 * next page load selects that card again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using belsaVia.Configuration;
using belsaVia.Utility;
using Action = MediaPortal.GUI.Library.Action;


namespace belsaVia
{
    public class talrania_content : GUIWindow
    {
        #region skin variables
        private const int WindowId = 157802;
        /// <summary>
        /// Page size sent to getcontentlist, so at most this many recordings are requested.
        /// </summary>
        private const int MaxFiles = 30;

        [SkinControl(50)] readonly GUICoverFlow _coverLayout = null;

        #endregion
        #region Structs

        /// <summary>
        /// One recording as parsed from the content list; each card's MusicTag holds one, so a
        /// click can find its clip.
        /// </summary>
        internal class Preview
        {
            public DateTime Created;
            public string VideoFileName;
            public string ThumbFileName;
            public int DurationSeconds;
        }

        #endregion

        #region private variables

        private configTalrania _server;
        private IMoviePlayer _player;
        /// <summary>
        /// Rebuilt on every page load in the order the server returns; its indexes match the cover
        /// flow's card indexes, which the "#ispycard" check relies on.
        /// </summary>
        private List<Preview> _previews;

        #endregion
        #region properties

        public configTalrania Server
        {
            get
            {
                return _server ?? (_server = ServerList.Servers.talrania.SingleOrDefault(p => p.ipaddress == GUIPropertyManager.GetProperty("#ispyserver")));
            }
            set { _server = value; }
        }

        /// <summary>
        /// Camera id handed over by the cameras window through "#talrania_oid".
        /// </summary>
        private int CameraID
        {
            get { return Convert.ToInt32(GUIPropertyManager.GetProperty("#talrania_oid")); }
        }
        #endregion

        public override bool Init()
        {
            // Created on each Init and used for every clip played from this window.
            _player = new MoviePlayer(new MediaPortalPlayer());
            return Load(GUIGraphicsContext.Skin + @"\talrania_content.xml");
        }

        protected override void OnPreviousWindow()
        {
            Cleanup();
            base.OnPreviousWindow();
        }

        private void Cleanup()
        {

        }

        protected override void OnPageLoad()
        {
            _server = null;
            _previews = new List<Preview>();

            // Requests page 0 of the camera's content list, with ordermode 0 and the page size
            // above.
            var url = "http://" + Server.ipaddress + ":" + Server.port + "/getcontentlist?ot=2&oid=" + CameraID +
                      "&page=0&ordermode=0&pagesize=" + MaxFiles;
            var response = Tools.GetFullUrlContent(url, 5);


            // The reply is a comma-separated list; empty entries, such as the one after a trailing
            // comma, are skipped.
            var entries = response.Split(new[] { ',' });
            foreach (var entry in entries)
            {
                if (!string.IsNullOrEmpty(entry))
                {
                    var preview = new Preview();

                    // Fields are split on '|': field 0 is the video file name and field 2 the
                    // duration; other fields are not read.
                    var parts = entry.Split(new[] { '|' });

                    preview.VideoFileName = parts[0];

                    double thislen;
                    // Parsed with the current culture and rounded by Convert.ToInt32 to the
                    // nearest whole second, ties to even, so 12.6 gives 13 and 12.5 gives 12; text
                    // that does not parse gives 0.
                    if (double.TryParse(parts[2], out thislen))
                        preview.DurationSeconds = Convert.ToInt32(thislen);
                    else
                    {
                        preview.DurationSeconds = 0;
                    }

                    // timestamp info:
                    var datetime = parts[0].Substring(parts[0].IndexOf("_") + 1);
                    datetime = datetime.Substring(0, datetime.IndexOf("."));
                    var dateTimeBlock = datetime.Split(new char[] { '_' });

                    //date
                    var dparts = dateTimeBlock[0].Split(new char[] { '-' });
                    var year = Convert.ToInt32(dparts[0]);
                    var month = Convert.ToInt32(dparts[1]);
                    var day = Convert.ToInt32(dparts[2]);
                    //time
                    var tparts = dateTimeBlock[1].Split(new char[] { '-' });
                    var hour = Convert.ToInt32(tparts[0]);
                    var minute = Convert.ToInt32(tparts[1]);
                    var second = Convert.ToInt32(tparts[2]);

                    preview.Created = new DateTime(year, month, day, hour, minute, second);

                    // url for the thumbnail
                    preview.ThumbFileName = preview.VideoFileName.Replace(".mp4", "_large.jpg");

                    _previews.Add(preview);
                }
            }



            // now create the list of items
            foreach (var film in _previews)
            {
                _coverLayout.Add(CreateListItemFrom(film));
            }

            // Selects the card chosen before a clip was played, so returning from playback lands
            // on the same recording; the index is used only when it is below the new list's count.
            var selected = GUIPropertyManager.GetProperty("#ispycard");
            if (!string.IsNullOrEmpty(selected))
            {
                int isel = Convert.ToInt32(selected);
                if (isel < _previews.Count)
                    _coverLayout.SelectCard(isel);
            }

            base.OnPageLoad();
        }

        private GUIListItem CreateListItemFrom(Preview preview)
        {
            // The label shows the creation time in the current culture's general date and time
            // format.
            var item = new GUIListItem { Label = preview.Created.ToString("G"), MusicTag = preview }; // label and userdata

            // The thumbnail is fetched through loadimage, scaled to 320x240 and stored as a
            // texture named after the thumbnail file in brackets; both images are disposed once
            // the texture is loaded.
            var thumb = Tools.GetImageFromUrl("http://" + Server.ipaddress + ":" + Server.port + "/loadimage?oid=" + CameraID + "&fn=" + preview.ThumbFileName);
            if (thumb != null)
            {
                Image.GetThumbnailImageAbort myCallback = ThumbnailCallback;
                Image imgPoster = thumb.GetThumbnailImage(320, 240, myCallback, IntPtr.Zero);

                GUITextureManager.LoadFromMemory(imgPoster, "[" + preview.ThumbFileName + "]", 0, 320, 240);
                item.ThumbnailImage = "[" + preview.ThumbFileName + "]";
                imgPoster.Dispose();
                thumb.Dispose();
            }


            return item;
        }

        /// <summary>
        /// Callback that GetThumbnailImage requires; it always returns false.
        /// </summary>
        private bool ThumbnailCallback()
        {
            return false;
        }

        public override void Process()
        {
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

        protected override void OnClicked(int controlId, GUIControl control, Action.ActionType actionType)
        {
            base.OnClicked(controlId, control, actionType);
            if (control == _coverLayout)
            {
                var selectedIndex = _coverLayout.SelectedListItemIndex;
                if (selectedIndex != -1)
                {
                    var preview = (Preview)_coverLayout[selectedIndex].MusicTag;
                    // Stores the clicked index in "#ispycard" before playing, so OnPageLoad can
                    // select that card again.
                    GUIPropertyManager.SetProperty("#ispycard", selectedIndex.ToString());
                    // Plays the clip streamed from loadclip.mp4 for this camera and file, with the
                    // recording time as its title.
                    _player.PlayMovie(
                            "http://" + Server.ipaddress + ":" + Server.port + "/loadclip.mp4?oid=" + CameraID + "&ot=2&fn=" + preview.VideoFileName,
                            string.Format("{0:G}", preview.Created));
                }
            }
        }

        public override int GetID
        {
            get { return WindowId; }
            set { }
        }

      
    }
}
