/*
 * Comment listing for a media item: the caption, the total count, a flag for further pages and the
 * comments themselves, each typed as Caption.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class CommentResponse : ResponseBase
    {
        [DataMember(Name = "caption")]
        public Caption Caption { get; set; }

        [DataMember(Name = "comment_count")]
        public int CommentCount { get; set; }

        [DataMember(Name = "has_more_comments")]
        public bool HasMoreComments { get; set; }

        [DataMember(Name = "comments")]
        public List<Caption> Comments { get; set; }
    }
}
