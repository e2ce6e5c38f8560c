using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    /// <summary>
    /// Base of every answer from the service: the status, message and checkpoint of ServerErrorResponse.
    /// </summary>
    [DataContract]
    public class ResponseBase : ServerErrorResponse
    {
        /// <summary>
        /// Gets a value indicating whether the service answered "ok".
        /// </summary>
        public bool IsValid
        {
            get { return this.Status == "ok"; }
        }

        public string CheckPointUrl
        {
            get { return this.CheckpointUrl; }
        }
    }
}
