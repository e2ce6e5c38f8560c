/*
 * Tag-confirmation reply carrying the affected media item from the "media" key.
 */
using System.Runtime.Serialization;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class ConfirmTagResponse : ResponseBase
    {

        [DataMember(Name = "media")]
        public FeedItem Media { get; set; }
    }

}
