/*
 * Shows a live MJPEG camera feed in one of four image slots of a MediaPortal window, with cameraID
 * choosing the slot. start opens the stream and hooks its frame, error and finish events. Each new
 * frame becomes a texture under a fresh numbered name, the previous frame's texture is released,
 * and the slot is pointed at the new name. A source error registers a bundled offline picture and
 * shows it, while a finished stream shows whatever is already registered under that offline name.
 * A cameraID outside 0 to 3 leaves every slot untouched, and stop blocks until the stream has
 * halted.
 */
using System;
using MediaPortal.GUI.Library;
using MediaPortal.Player;
using System.Drawing;

#region talraNia video plugin namespace
namespace belsaVia
{
    public class Streamer : GUIWindow
    {

        #region SkinControlAttributes
        /// <summary>
        /// The skin binds control IDs 500 to 503 to these four slots, and the handlers write only
        /// the one that matches cameraID.
        /// </summary>
        [SkinControlAttribute(500)] private readonly GUIImage _videoPlayer0 = null;
        [SkinControlAttribute(501)] private readonly GUIImage _videoPlayer1 = null;
        [SkinControlAttribute(502)] private readonly GUIImage _videoPlayer2 = null;
        [SkinControlAttribute(503)] private readonly GUIImage _videoPlayer3 = null;

        /// <summary>
        /// Selects the slot and forms part of every texture name, so instances with different IDs
        /// register different names; every handler reads it, so it should hold its value before
        /// start is called.
        /// </summary>
        public int cameraID;

        #endregion

        #region Variables
        /// <summary>
        /// Number of frames shown so far and the suffix of the current texture name; 0 means no
        /// frame texture exists yet to free. Only StreamerNewFrame increments it and nothing resets
        /// it, so a restart continues the numbering.
        /// </summary>
        private long _framecount;
        /// <summary>
        /// Set at declaration so stop has an object to call even if start never ran; start replaces
        /// it.
        /// </summary>
        private MJPEGStream _streamer = new MJPEGStream();
        #endregion

        public void start(String url)
        {
            // A new stream is built for each call, and the three handlers are attached before
            // Start so that the first frame or error is not missed.
            _streamer = new MJPEGStream(url);
            // Each request is given 4000 milliseconds before it times out.
            _streamer.RequestTimeout = 4000;
            _streamer.NewFrame += new NewFrameEventHandler(StreamerNewFrame);
            _streamer.VideoSourceError += new VideoSourceErrorEventHandler(StreamerVideoSourceError);
            _streamer.PlayingFinished += new PlayingFinishedEventHandler(StreamerPlayingFinished);
            _streamer.Start();
            Log.Error("Start camera grid: " + cameraID);
        }

        /// <summary>
        /// The stream is signalled and awaited, so no frame reaches the slot after this returns.
        /// </summary>
        public void stop()
        {
            // The stop is requested first, then the wait blocks the caller until the stream's
            // worker has ended.
            _streamer.SignalToStop();
            _streamer.WaitForStop();
            Log.Error("Stop camera grid: " + cameraID);
        }

        /// <summary>
        /// The slot is pointed at whatever texture is currently registered as "[talrania:offline]". No
        /// texture is loaded here.
        /// </summary>
        private void StreamerPlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            // These are separate ifs rather than else-ifs, but each compares against a different
            // value, so at most one slot changes. Unlike the other two handlers, this one takes no
            // lock.
            if (cameraID == 0)
            { 
                _videoPlayer0.SetFileName("[talrania:offline]");
                _videoPlayer0.UpdateLayout();
            }
            if (cameraID == 1)
            {
                _videoPlayer1.SetFileName("[talrania:offline]");
                _videoPlayer1.UpdateLayout();
            }
            if (cameraID == 2)
            {
                _videoPlayer2.SetFileName("[talrania:offline]");
                _videoPlayer2.UpdateLayout();
            }
            if (cameraID == 3)
            {
                _videoPlayer3.SetFileName("[talrania:offline]");
                _videoPlayer3.UpdateLayout();
            }
        }

        private void StreamerVideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
        {
            // Takes the same lock as StreamerNewFrame, so the offline picture cannot be swapped in
            // halfway through a frame update.
            lock (this)
            {
                // A failure while loading or showing the offline picture is logged with its
                // message and is not rethrown to the stream.
                try
                {
                    if (cameraID == 0)
                    {
                        // The offline picture is registered at 640x480 under the shared
                        // "[talrania:offline]" name, then the slot is pointed at that name.
                        GUITextureManager.LoadFromMemory(Properties.Resources.offline, "[talrania:offline]", 0, 640, 480);
                        _videoPlayer0.SetFileName("[talrania:offline]");
                        _videoPlayer0.UpdateLayout();
                    }
                    if (cameraID == 1)
                    {
                        // Slots 1 to 3 repeat the slot 0 steps, and each error registers the
                        // shared offline name again.
                        GUITextureManager.LoadFromMemory(Properties.Resources.offline, "[talrania:offline]", 0, 640, 480);
                        _videoPlayer1.SetFileName("[talrania:offline]");
                        _videoPlayer1.UpdateLayout();
                    }
                    if (cameraID == 2)
                    {
                        GUITextureManager.LoadFromMemory(Properties.Resources.offline, "[talrania:offline]", 0, 640, 480);
                        _videoPlayer2.SetFileName("[talrania:offline]");
                        _videoPlayer2.UpdateLayout();
                    }
                    if (cameraID == 3)
                    {
                        GUITextureManager.LoadFromMemory(Properties.Resources.offline, "[talrania:offline]", 0, 640, 480);
                        _videoPlayer3.SetFileName("[talrania:offline]");
                        _videoPlayer3.UpdateLayout();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error occured in StreamerVideoSourceError");
                    Log.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs once per decoded frame. Under the lock, the slot for cameraID drops its old frame
        /// texture, gets the new frame registered under the next numbered name, and is pointed at
        /// that name.
        /// </summary>
        private void StreamerNewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            lock (this)
            {
                // This line is logged for every frame, even when cameraID selects no slot. It
                // shows the name that is about to be released.
                Log.Error("Setting filename: [talrania:video" + cameraID + "-" + _framecount + "]");
                if (cameraID == 0)
                {
                    // Skipped on the first frame, when _framecount is still 0 and no frame texture
                    // has been registered.
                    if (_framecount > 0)
                    {
                        //free previous image
                        _videoPlayer0.RemoveMemoryImageTexture();
                        // Still uses the old count, so this is the name the slot is showing now.
                        GUITextureManager.ReleaseTexture("[talrania:video" + cameraID + "-" + _framecount + "]");
                    }

                    // The counter moves between the release and the load, so the release frees the
                    // previous frame's name and the load uses a fresh one. With cameraID 0 and _framecount at 3,
                    // "[talrania:video0-3]" is freed and the frame is loaded as "[talrania:video0-4]".
                    _framecount++;
                    // convert Bitmap to DirectX Texture
                    try
                    {
                        // Width and height come from the incoming bitmap, so a camera that changes
                        // resolution gets a texture of the new size. A failed load is swallowed,
                        // and the slot is then still pointed at the new name.
                        GUITextureManager.LoadFromMemory(eventArgs.Frame, "[talrania:video" + cameraID + "-" + _framecount + "]", 0, eventArgs.Frame.Width, eventArgs.Frame.Height);
                    }
                    catch
                    {
                    }

                    // load it in the control
                    _videoPlayer0.SetFileName("[talrania:video" + cameraID + "-" + _framecount + "]");
                    // Makes the control take up the newly set texture name.
                    _videoPlayer0.UpdateLayout();
                    Log.Error("Setting filename: [talrania:video" + cameraID + "-" + _framecount + "]");
                }
                // Same sequence as slot 0, using the control for ID 501.
                if (cameraID == 1)
                {
                    if (_framecount > 0)
                    {
                        //free previous image
                        _videoPlayer1.RemoveMemoryImageTexture();
                        // With cameraID 1 and _framecount at 7, "[talrania:video1-7]" is released
                        // here and the frame is then loaded as "[talrania:video1-8]".
                        GUITextureManager.ReleaseTexture("[talrania:video" + cameraID + "-" + _framecount + "]");
                    }

                    _framecount++;
                    // convert Bitmap to DirectX Texture
                    try
                    {
                        GUITextureManager.LoadFromMemory(eventArgs.Frame, "[talrania:video" + cameraID + "-" + _framecount + "]", 0, eventArgs.Frame.Width, eventArgs.Frame.Height);
                    }
                    catch
                    {
                    }
                    // load it in the control
                    _videoPlayer1.SetFileName("[talrania:video" + cameraID + "-" + _framecount + "]");
                    _videoPlayer1.UpdateLayout();
                    Log.Error("Setting filename: [talrania:video" + cameraID + "-" + _framecount + "]");
                }
                // Same sequence, using the control for ID 502.
                if (cameraID == 2)
                {
                    if (_framecount > 0)
                    {
                        //free previous image
                        _videoPlayer2.RemoveMemoryImageTexture();
                        GUITextureManager.ReleaseTexture("[talrania:video" + cameraID + "-" + _framecount + "]");
                    }

                    _framecount++;
                    // convert Bitmap to DirectX Texture
                    try
                    {
                        GUITextureManager.LoadFromMemory(eventArgs.Frame, "[talrania:video" + cameraID + "-" + _framecount + "]", 0, eventArgs.Frame.Width, eventArgs.Frame.Height);
                    }
                    catch
                    {
                    }
                    // load it in the control
                    _videoPlayer2.SetFileName("[talrania:video" + cameraID + "-" + _framecount + "]");
                    _videoPlayer2.UpdateLayout();
                    Log.Error("Setting filename: [talrania:video" + cameraID + "-" + _framecount + "]");
                }
                // Last slot, using the control for ID 503; any other cameraID falls through every
                // branch and leaves _framecount unchanged.
                if (cameraID == 3)
                {
                    if (_framecount > 0)
                    {
                        //free previous image
                        _videoPlayer3.RemoveMemoryImageTexture();
                        GUITextureManager.ReleaseTexture("[talrania:video" + cameraID + "-" + _framecount + "]");
                    }

                    _framecount++;
                    // convert Bitmap to DirectX Texture
                    try
                    {
                        // As with the other slots, this name uses the count just incremented, so
                        // it never equals the name released above.
                        GUITextureManager.LoadFromMemory(eventArgs.Frame, "[talrania:video" + cameraID + "-" + _framecount + "]", 0, eventArgs.Frame.Width, eventArgs.Frame.Height);
                    }
                    catch
                    {
                    }
                    // load it in the control
                    _videoPlayer3.SetFileName("[talrania:video" + cameraID + "-" + _framecount + "]");
                    _videoPlayer3.UpdateLayout();
                    // Logs the name the slot now shows, which differs from the one logged when the
                    // handler was entered.
                    Log.Error("Setting filename: [talrania:video" + cameraID + "-" + _framecount + "]");
                }
            }
        }
    }
}
#endregion
