/*
 * One suggestion: a caption string, the suggested User and a list of thumbnail links, each read
 * from its matching JSON key.
 */
using Ralrazo.NewCore.Contracts.DTOs;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class SuggestedFriendItem
    {
        [DataMember(Name="caption")]
        public string Caption { get; set; }

        [DataMember(Name="user")]
        public User User { get; set; }

        [DataMember(Name="thumbnail_urls")]
        public List<string> ThumbnailUrls { get; set; }
    }
}
