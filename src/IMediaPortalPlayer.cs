/*
 * Declares the contract for playing a named video stream in fullscreen.
 */
namespace belsaVia
{
    public interface IMediaPortalPlayer
    {
        bool PlayVideoStreamInFullScreen(string url, string name);
    }
}
