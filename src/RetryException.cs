using System;

namespace Box
{
    /// <summary>
    /// The RetryException is used for control flow and 
    /// not to signal an unrecoverable error.
    /// </summary>
    internal sealed class RetryException : Exception
    {
        /// <summary>
        /// Signals to retry uploading in Uploader.UploadAsync.
        /// </summary>
        public RetryException() { }
    }
}
