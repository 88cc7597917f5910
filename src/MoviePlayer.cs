/*
 * Adapts IMoviePlayer to an injected IMediaPortalPlayer, forwarding each movie request to
 * fullscreen stream playback.
 */
namespace belsaVia
{
    public class MoviePlayer : IMoviePlayer
    {
        private readonly IMediaPortalPlayer mediaPortalPlayer;

        public MoviePlayer(IMediaPortalPlayer mediaPortalPlayer)
        {
            this.mediaPortalPlayer = mediaPortalPlayer;
        }

        public void PlayMovie(string URL, string Name)
        {
            // The bool result is discarded, so callers cannot tell whether playback started.
            this.mediaPortalPlayer.PlayVideoStreamInFullScreen(URL, Name);
        }
    }
}
