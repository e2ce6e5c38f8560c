/*
 * Returns the configured media item, read from the "media" key into FeedItem.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class ConfigureMediaResponse : ResponseBase
    {
        [DataMember(Name = "media")] 
        public FeedItem FeedItem { get; set; }
    }
}
