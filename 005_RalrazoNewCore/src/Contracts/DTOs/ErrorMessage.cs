using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralrazo.NewCore.Contracts.DTOs
{
    /// <summary>
    /// An error message with the list of errors behind it.
    /// </summary>
    [DataContract]
    public class ErrorMessage
    {
        [DataMember(Name = "error")]
        public string Error { get; set; }

        [DataMember(Name = "errors")]
        public List<string> Errors { get; set; }
    }
}
