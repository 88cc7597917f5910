/*
 * Declares the contract a video source exposes: its source and counters for frames and bytes
 * received, a running flag, start and stop calls, and events for new frames, errors and the end of
 * playback with a ReasonToFinishPlaying value.
 */
namespace belsaVia
{
    public delegate void NewFrameEventHandler( object sender, NewFrameEventArgs eventArgs );
    public delegate void VideoSourceErrorEventHandler( object sender, VideoSourceErrorEventArgs eventArgs );
    public delegate void PlayingFinishedEventHandler( object sender, ReasonToFinishPlaying reason );
    public enum ReasonToFinishPlaying { EndOfStreamReached, StoppedByUser, DeviceLost, VideoSourceError }

    public interface IVideoSource
    {
        string Source { get; }

        int FramesReceived { get; }

        long BytesReceived { get; }

        bool IsRunning { get; }

        void Start( );
        void SignalToStop();
        void WaitForStop( );
        void Stop( );

        event NewFrameEventHandler NewFrame;

        event VideoSourceErrorEventHandler VideoSourceError;

        event PlayingFinishedEventHandler PlayingFinished;
    }
}
