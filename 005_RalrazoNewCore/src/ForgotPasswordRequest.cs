/*
 * Request contracts for user lookup, media actions, uploads, Open Graph sharing, reports and
 * password reset. Each is a plain data contract. Where Order is set, the ordered members are
 * written in that sequence after any unordered ones.
 */
using System;
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class LookupUserRequest
    {
        /// <summary>
        /// The lookup query goes out under the short key "q".
        /// </summary>
        [DataMember(Name = "q", Order = 0)]
        public string UserName { get; set; }
    }

    [DataContract]
    public class MediaIDRequest
    {
        [DataMember(Name = "media_id")]
        public string MediaID { get; set; }

        [DataMember(Name = "source")]
        public string Source { get; set; }
    }

    [DataContract]
    public class MediaRequest
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
        /// <summary>
        /// Image bytes, the device timestamp and the profile Uri travel together with the text
        /// fields in one contract.
        /// </summary>
        [DataMember(Name = "device_timestamp")]
        public DateTime DeviceTimestamp { get; set; }
        [DataMember(Name = "caption")]
        public string Caption { get; set; }
        [DataMember(Name = "data")]
        public byte[] Data { get; set; }
        [DataMember(Name = "user")]
        public string UserName { get; set; }

        [DataMember(Name = "user_profile")]
        public Uri UserProfileUri { get; set; }

        /// <summary>
        /// These three keys keep PascalCase names, unlike the snake_case keys above.
        /// </summary>
        [DataMember(Name = "UserId")]
        public string UserId{ get; set; }

        [DataMember(Name = "AsyncState")]
        public string AsyncState { get; set; }

        [DataMember(Name = "FilterType")]
        public string FilterType { get; set; }
    }

    [DataContract]
    public class OpenGraphRequest
    {
        /// <summary>
        /// All four Open Graph values, flags included, are strings.
        /// </summary>
        [DataMember(Name = "fb_access_token")]
        public string FacebookAccessToken { get; set; }
        [DataMember(Name = "share_to_facebook")]
        public string ShareToFacebook { get; set; }
        [DataMember(Name = "fb_has_publish_actions")]
        public string HasPublishActions { get; set; }
        [DataMember(Name = "open_graph_action")]
        public string OpenGraphAction { get; set; }
    }

    [DataContract]
    public class ReportRequest
    {
        /// <summary>
        /// A report carries only the media id.
        /// </summary>
        [DataMember(Name = "media_id")]
        public string MediaId { get; set; }
    }

    [DataContract]
    public class SendPasswordResetRequest
    {
        /// <summary>
        /// Order fixes the sequence user_id, user_email, device_id, guid when serialized.
        /// </summary>
        [DataMember(Name = "user_id", Order = 0)]
        public string UserID { get; set; }

        [DataMember(Name = "user_email", Order = 1)]
        public string UserEmail { get; set; }

        [DataMember(Name = "device_id", Order = 2)]
        public string DeviceID { get; set; }

        [DataMember(Name = "guid", Order = 3)]    
        public string GUID { get; set; }
    }
}
