/*
 * Error reply whose "message" is a structured ErrorMessage rather than text; it does not derive
 * from ResponseBase.
 */
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class MultipleServerErrorResponse
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "message")]
        public ErrorMessage Message { get; set; }
    }
}
