/*
 * Page of feed items with paging state: a result count, whether more items exist and the next max
 * id, plus an auto-load flag.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class ItemListResponse : ResponseBase
    {
        [DataMember(Name = "auto_load_more_enabled")]
        public bool LoadMoreEnabled { get; set; }

        [DataMember(Name = "items")]
        public List<FeedItem> Items { get; set; }

        [DataMember(Name = "num_results")]
        public int ResultCount { get; set; }

        [DataMember(Name = "more_available")]
        public bool MoreAvailable { get; set; }

        /// <summary>
        /// next_max_id is held as a string, not a number.
        /// </summary>
        [DataMember(Name = "next_max_id")]
        public string NextMaxId { get; set; }
    }
}
