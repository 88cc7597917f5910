namespace belsaVia
{
    /// <summary>
    /// Playback entry point that gives the caller no success or failure result.
    /// </summary>
    public interface IMoviePlayer
    {
        // to use this interface no references are needed
        void PlayMovie(string URL, string Name);
    }
}
