/*
 * Plays a stream through MediaPortal's global player, stopping any current playback first and
 * switching to the fullscreen window only when playback has started.
 */
using MediaPortal.GUI.Library;

namespace belsaVia
{
    using MediaPortal.Player;

    public class MediaPortalPlayer : IMediaPortalPlayer
    {
        public bool PlayVideoStreamInFullScreen(string url, string name)
        {
            if (g_Player.Playing)
            {
                g_Player.Stop();
            }

            Log.Debug("Playing: " + url);

            // A false result skips the fullscreen switch and goes back to the caller.
            if (g_Player.PlayVideoStream(url, name))
            {
                Log.Debug("showing fullscreen");
                g_Player.ShowFullScreenWindow();
                Log.Debug("done");
                return true;
            }

            return false;
        }
    }
}
