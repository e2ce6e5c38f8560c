/*
 * Holds the reply to posting a direct-share comment, typed as Caption. A separate
 * DirectShareComment shape holds author, type, text and timestamps.
 */
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;
namespace Ralrazo.NewCore
{
    [DataContract]
    public class DirectShareSetCommentResponse : ResponseBase
    {
        [DataMember(Name = "comment")]
        public Caption Comment { get; set; }
    }

    [DataContract]
    public class DirectShareComment
    {
        /// <summary>
        /// User id is a long, while the comment's own id and last_comment_id are strings.
        /// </summary>
        [DataMember(Name = "user_id")]
        public long UserId { get; set; }

        [DataMember(Name = "comment_type")]
        public int CommentType { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "last_comment_id")]
        public string LastCommentId { get; set; }

        /// <summary>
        /// Creation time arrives in a double, so fractions of a second survive.
        /// </summary>
        [DataMember(Name = "created_at")]
        public double CreatedUnixTime {get;set;}

        [DataMember(Name = "user")]
        public User User {get;set;}

        [DataMember(Name = "id")]
        public string Id {get;set;}
    }
}
