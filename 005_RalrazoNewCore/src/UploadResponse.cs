/*
 * Upload reply returning the new media id as a string.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class UploadResponse : ResponseBase
    {
        [DataMember(Name = "media_id")] 
        public string MediaID { get; set; }
    }
}
