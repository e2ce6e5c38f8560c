/*
 * Wraps an error response from the server as an exception: the single-error form supplies the
 * message, status and checkpoint URL, while the multi-error form supplies a headline message, the
 * status and the full list of error strings.
 */
using System;
using System.Collections.Generic;

namespace Ralrazo.NewCore
{
    public class ServerException : Exception
    {
        public ServerException(ServerErrorResponse serverResponse)
            : base(serverResponse.Message)
        {
            Status = serverResponse.Status;
            CheckPointUrl = serverResponse.CheckpointUrl;
        }

        public ServerException(MultipleServerErrorResponse serverResponse)
            : base(serverResponse.Message.Error)
        {
            Status = serverResponse.Status;
            Messages = serverResponse.Message.Errors;
        }

        public List<string> Messages { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Neither constructor sets this; it stays null unless assigned afterwards.
        /// </summary>
        public ServerErrorAdditionalInfo AdditionalInfo { get; set; }

        public string CheckPointUrl { get; set; }

        public override string ToString()
        {
            // A null Status prints as an empty value.
            string status = this.Status ?? string.Empty;
            return base.ToString() + System.Environment.NewLine + "Status = " + status;
        }
    }
}
