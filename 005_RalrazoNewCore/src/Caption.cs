using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    /// <summary>
    /// A comment, or the caption of a photo.
    /// </summary>
    [DataContract]
    public class Caption
    {
        [DataMember(Name = "pk")]
        public string Key { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "user")]
        public User User { get; set; }

        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        [DataMember(Name = "created_at")]
        public double CreatedUnixTime { get; set; }

        [DataMember(Name = "media_id")]
        public string MediaID { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "type")]
        public int Type { get; set; }

        [DataMember(Name = "content_type")]
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the comment is still being posted.
        /// </summary>
        public bool IsPending { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether posting the comment failed.
        /// </summary>
        public bool FailedUpload { get; set; }
    }
}
