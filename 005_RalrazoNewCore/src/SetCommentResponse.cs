/*
 * Reply to posting a comment: the comment as a Caption and the posting user.
 */
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class SetCommentResponse : ResponseBase
    {
        [DataMember(Name = "comment")]
        public Caption Comment { get; set; }

        [DataMember(Name = "user")]
        public User User { get; set; }
    }
}
