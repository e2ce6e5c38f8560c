/*
 * Request bodies for tagging settings, tag review, liked media and tag updates, plus a nested tag
 * data shape. Five request types share the "_uid" and "_csrftoken" keys. Their action values
 * (enabled, remove, approve, usertags) are strings rather than typed values, so callers format
 * them before sending.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralrazo.NewCore.Contracts.Requests
{
    [DataContract]
    public class SetTaggingSettingsRequest
    {
        [DataMember(Name = "_uid")]
        public string Uid { get; set; }

        [DataMember(Name = "_csrftoken")]
        public string CsrfToken { get; set; }

        [DataMember(Name = "enabled")]
        public string Enabled { get; set; }

    }

    [DataContract]
    public class UserTagReviewRemoveRequest
    {
        [DataMember(Name = "_uid")]
        public string Uid { get; set; }

        [DataMember(Name = "_csrftoken")]
        public string CsrfToken { get; set; }

        [DataMember(Name = "remove")]
        public string Remove { get; set; }

    }

    [DataContract]
    public class UserTagReviewApproveRequest
    {
        [DataMember(Name = "_uid")]
        public string Uid { get; set; }

        [DataMember(Name = "_csrftoken")]
        public string CsrfToken { get; set; }

        [DataMember(Name = "approve")]
        public string Approve { get; set; }

    }

    [DataContract]
    public class LikedMediaRequest
    {
        [DataMember(Name = "_uid")]
        public string Uid { get; set; }

        [DataMember(Name = "_csrftoken")]
        public string CsrfToken { get; set; }

        /// <summary>
        /// Only this request adds "_uuid" alongside the user id and token.
        /// </summary>
        [DataMember(Name = "_uuid")]
        public string Uuid { get; set; }
    }

    [DataContract]
    public class UserTagsUpdateRequest
    {
        [DataMember(Name = "_uid")]
        public string Uid { get; set; }

        [DataMember(Name = "_csrftoken")]
        public string CsrfToken { get; set; }

        /// <summary>
        /// Held as one string, so any structured tag data must be serialized by the caller first.
        /// </summary>
        [DataMember(Name = "usertags")]
        public string Usertags { get; set; }
    }

    /// <summary>
    /// Nested tag shape: users added under "in" and removed entries as plain strings under
    /// "removed".
    /// </summary>
    [DataContract]
    public class UserTagData {

        [DataMember(Name = "in")] 
        public List<UserTagItemRequest> In { get; set; }

        [DataMember(Name = "removed")]
        public List<string> Removed { get; set; }
    }

    [DataContract]
    public class UserTagItemRequest {
        [DataMember(Name = "user_id")]
        public long UserId { get; set; }

        /// <summary>
        /// The array length is neither fixed nor checked here.
        /// </summary>
        [DataMember(Name = "position")]
        public double[] Position { get; set; }
    }
}
