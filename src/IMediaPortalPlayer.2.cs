namespace belsaVia
{
    /// <summary>
    /// Plays a stream full screen; the result reports whether playback started.
    /// </summary>
    public interface IMediaPortalPlayer
    {
        bool PlayVideoStreamInFullScreen(string url, string name);
    }
}
