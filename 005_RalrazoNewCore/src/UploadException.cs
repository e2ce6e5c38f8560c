using System;

namespace Ralrazo.NewCore
{
    /// <summary>
    /// An upload that failed before it was sent.
    /// </summary>
    public class UploadException : Exception
    {
        public UploadException(string failedUploadId, string message)
            : base(message)
        {
            this.FailedUploadId = failedUploadId;
        }

        public string FailedUploadId { get; private set; }
    }
}
