/*
 * Delete result: "did_delete" tells whether removal happened.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class DeleteResponse : ResponseBase
    {
        [DataMember(Name = "did_delete")]
        public bool Deleted { get; set; }

    }
}
