using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace belsaVia.Tests
{
    public class MJPEGStreamTests : Host
    {
        [Fact]
        public void FailedRequest_IsReportedAndTriedAgainUntilStopped()
        {
            var server = StartServer();
            var stream = new MJPEGStream("http://127.0.0.1:" + server.port + "/mjpegfeed?oid=3&size=64x48") { RequestTimeout = 2000 };
            var errors = new List<string>();
            var finished = new List<ReasonToFinishPlaying>();
            stream.VideoSourceError += (sender, e) => { lock (errors) errors.Add(e.Description); };
            stream.PlayingFinished += (sender, reason) => finished.Add(reason);
            stream.Start();
            for (var waited = 0; waited < 5000 && errors.Count < 2; waited += 50)
                Thread.Sleep(50);
            stream.SignalToStop();
            stream.WaitForStop();

            // The first error must carry the 404 status.
            Assert.True(errors.Count >= 2);
            Assert.Contains("404", errors[0]);
            // The finish event fires exactly once, with StoppedByUser rather than an error reason,
            // and no frame was counted.
            Assert.Equal(ReasonToFinishPlaying.StoppedByUser, Assert.Single(finished));
            Assert.False(stream.IsRunning);
            Assert.Equal(0, stream.FramesReceived);
        }
    }
}
