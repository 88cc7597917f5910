using System;
using System.Drawing;

namespace belsaVia
{
    /// <summary>
    /// Class for NewFrame event argument
    /// </summary>
    /// 
    public class NewFrameEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the caller's Bitmap itself rather than a copy; handlers see the same object the
        /// source passed in.
        /// </summary>
        private readonly Bitmap frame;

        /// <summary>
        /// Construct new NewFrameEventArgs
        /// </summary>
        /// 
        /// <param name="frame">New frame.</param>
        /// 
        public NewFrameEventArgs( Bitmap frame ) : base()
        {
            this.frame = frame;
        }

        /// <summary>
        /// New frame.
        /// </summary>
        /// 
        public Bitmap Frame
        {
            get { return frame; }
        }
    }
}
