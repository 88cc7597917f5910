using System;

namespace belsaVia
{
    /// <summary>
    /// Error log event arguments
    /// </summary>
    public class VideoSourceErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Stored exactly as given; a null description is not rejected, so Description can be null.
        /// </summary>
        private string description;

        /// <summary>
        /// Logged message
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoSourceErrorEventArgs"/> class
        /// </summary>
        /// <param name="description">Error description</param> 
        public VideoSourceErrorEventArgs( string description )
        {
            this.description = description;
        }
    }
}
