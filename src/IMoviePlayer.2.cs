namespace belsaVia
{
    /// <summary>
    /// Plays a movie from a URL, shown under the given name.
    /// </summary>
    public interface IMoviePlayer
    {
        void PlayMovie(string URL, string Name);
    }
}
