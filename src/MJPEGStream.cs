/*
 * Runs the MJPEG download on a worker thread that Start creates and that SignalToStop and
 * WaitForStop end. Each pass of WorkerThread opens an HTTP request, checks that the reply is
 * multipart with a boundary, and hands the response stream to ReadFrames. ReadFrames collects
 * bytes in one reusable buffer, cuts parts out at the boundaries and decodes the JPEG ones. The
 * worker thread and the stopping thread share _stopEvent and _request: the event ends the loop,
 * and aborting the request unblocks a pending read. Stop is SignalToStop followed by WaitForStop.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using belsaVia.Utility;

namespace belsaVia
{
    /// <summary>
    /// Plays an MJPEG url (multipart/x-mixed-replace over HTTP) on a background thread, raising
    /// NewFrame with each JPEG frame. A failed request or a broken stream raises VideoSourceError
    /// and is tried again until the stream is stopped.
    /// </summary>
    public class MJPEGStream : IVideoSource
    {
        /// <summary>
        /// A whole part, plus any bytes after it, must fit in the buffer at once; a longer part
        /// makes ReadFrames throw, and the worker reconnects.
        /// </summary>
        private const int BufferSize = 1024 * 1024;
        /// <summary>
        /// CR LF CR LF, the blank line that ends a part's headers; the image bytes start 4 bytes
        /// after its first byte.
        /// </summary>
        private static readonly byte[] HeaderEnd = { 13, 10, 13, 10 };
        /// <summary>
        /// The JPEG start-of-image marker. Parts whose body does not begin with it are dropped
        /// without raising NewFrame.
        /// </summary>
        private static readonly byte[] JpegStart = { 0xFF, 0xD8 };

        private readonly string _source;
        private int _framesReceived;
        private long _bytesReceived;
        private Thread _thread;
        /// <summary>
        /// A new event is made on each Start and closed by WaitForStop; Stopping polls it from the
        /// worker thread.
        /// </summary>
        private ManualResetEvent _stopEvent;
        /// <summary>
        /// Set by the worker thread and read by SignalToStop on another thread, so SignalToStop
        /// copies it into a local before the null check.
        /// </summary>
        private WebRequest _request;

        public MJPEGStream()
        {
        }

        public MJPEGStream(string source)
        {
            _source = source;
        }

        public string Source { get { return _source; } }

        /// <summary>
        /// In milliseconds, for the request and for each read of the stream.
        /// </summary>
        public int RequestTimeout { get; set; } = 10000;

        public int FramesReceived { get { return _framesReceived; } }

        public long BytesReceived { get { return _bytesReceived; } }

        public bool IsRunning { get { return _thread != null && _thread.IsAlive; } }

        public event NewFrameEventHandler NewFrame;

        public event VideoSourceErrorEventHandler VideoSourceError;

        public event PlayingFinishedEventHandler PlayingFinished;

        /// <summary>
        /// A call while the worker is alive is ignored. Otherwise the counters restart from zero
        /// and a fresh stop event and thread are made.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
                return;
            _framesReceived = 0;
            _bytesReceived = 0;
            _stopEvent = new ManualResetEvent(false);
            _thread = new Thread(WorkerThread) { IsBackground = true, Name = _source };
            _thread.Start();
        }

        public void SignalToStop()
        {
            // Before the first Start, and after WaitForStop has cleared _thread, there is nothing
            // to signal.
            if (_thread == null)
                return;
            _stopEvent.Set();
            // Aborting the request ends a read that is waiting for the next frame.
            var request = _request;
            if (request != null)
                request.Abort();
        }

        public void WaitForStop()
        {
            if (_thread == null)
                return;
            // Join only returns once the worker leaves its loop, and the loop retries forever
            // until the event is set. So SignalToStop must come first, as Stop does.
            _thread.Join();
            _thread = null;
            _stopEvent.Close();
        }

        public void Stop()
        {
            SignalToStop();
            WaitForStop();
        }

        /// <summary>
        /// WaitOne(0) tests the event without blocking.
        /// </summary>
        private bool Stopping { get { return _stopEvent.WaitOne(0); } }

        private void WorkerThread()
        {
            var buffer = new byte[BufferSize];
            while (!Stopping)
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(_source);
                    request.Timeout = RequestTimeout;
                    request.ReadWriteTimeout = RequestTimeout;
                    // Each stream holds its connection while it plays: the default of two a host
                    // would starve a third and fourth stream from the same server.
                    request.ServicePoint.ConnectionLimit = 64;
                    // Published before GetResponse so that SignalToStop can abort a request that
                    // is still connecting.
                    _request = request;
                    // Covers a stop signalled just before _request was set: that Abort found no
                    // request, so the loop leaves here instead of blocking in GetResponse.
                    if (Stopping)
                        break;
                    using (var response = request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    {
                        var contentType = response.ContentType;
                        var boundaryAt = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
                        if (!contentType.StartsWith("multipart/x-mixed-replace") || boundaryAt == -1)
                            throw new Exception("Not an MJPEG stream: " + contentType);
                        // The boundary is the text after "boundary=" (9 characters), stripped of
                        // quotes and prefixed with "--". For example, boundary="frame" gives the
                        // bytes of --frame.
                        ReadFrames(stream, buffer, Encoding.ASCII.GetBytes("--" + contentType.Substring(boundaryAt + 9).Trim('"')));
                    }
                }
                catch (Exception ex)
                {
                    // An Abort from SignalToStop arrives here as an exception. Checking Stopping
                    // first keeps it from being reported as an error.
                    if (Stopping)
                        break;
                    if (VideoSourceError != null)
                        VideoSourceError(this, new VideoSourceErrorEventArgs(ex.Message));
                    // Waits before trying again, unless stopped meanwhile.
                    _stopEvent.WaitOne(250);
                }
                finally
                {
                    _request = null;
                }
            }
            // Raised on the worker thread, always with StoppedByUser, because the loop only ends
            // once stopping has been signalled.
            if (PlayingFinished != null)
                PlayingFinished(this, ReasonToFinishPlaying.StoppedByUser);
        }

        /// <summary>
        /// Cuts each part out from between two boundaries and raises NewFrame for a JPEG one.
        /// </summary>
        private void ReadFrames(Stream stream, byte[] buffer, byte[] boundary)
        {
            // The number of valid bytes held at the front of the buffer, carried over between
            // reads.
            var total = 0;
            while (!Stopping)
            {
                if (total == buffer.Length)
                    throw new Exception("A frame is larger than " + BufferSize + " bytes");
                var read = stream.Read(buffer, total, buffer.Length - total);
                if (read == 0)
                    throw new Exception("The stream has ended");
                total += read;
                _bytesReceived += read;

                int start;
                // Each pass needs a boundary, the end of its headers and the next boundary. If any
                // of the three is still missing, it breaks out and waits for more bytes.
                while ((start = Tools.Find(buffer, boundary, 0, total)) != -1)
                {
                    var header = Tools.Find(buffer, HeaderEnd, start, total - start);
                    if (header == -1)
                        break;
                    var end = Tools.Find(buffer, boundary, header + 4, total - header - 4);
                    if (end == -1)
                        break;
                    if (Tools.Compare(buffer, JpegStart, header + 4))
                    {
                        // For example, with the boundary at 0, the header end at 60 and the next
                        // boundary at 5064, the frame is bytes 64 to 5063. The Bitmap is disposed
                        // once the handlers return, so a handler that keeps it must copy it.
                        using (var frame = (Bitmap)Image.FromStream(new MemoryStream(buffer, header + 4, end - header - 4)))
                        {
                            _framesReceived++;
                            if (NewFrame != null)
                                NewFrame(this, new NewFrameEventArgs(frame));
                        }
                    }
                    // In the same example, a total of 6000 leaves 936 bytes, which are moved to
                    // the front so that the next boundary sits at index 0.
                    total -= end;
                    Array.Copy(buffer, end, buffer, 0, total);
                }
            }
        }
    }
}
