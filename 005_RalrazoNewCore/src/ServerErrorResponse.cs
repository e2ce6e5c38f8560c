/*
 * Plain error reply with status, message text and a checkpoint URL; unlike
 * MultipleServerErrorResponse, its message is a string.
 */
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class ServerErrorResponse
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "checkpoint_url")]
        public string CheckpointUrl { get; set; }
    }
}
