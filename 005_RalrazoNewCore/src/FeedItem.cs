/*
 * A feed entry read from JSON: image and video versions, caption, comments, likers, owner,
 * location, tags and counters. GetFeedItemType maps the numeric media type to FeedItemType, and a
 * hand-written event lets code that changes the comments notify listeners by calling
 * OnCommentsChanged.
 */
using Ralrazo.NewCore.Contracts.DTOs;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
	[DataContract]
	public class FeedItem : ResponseBase
	{
		#region Public Properties

		[DataMember(Name = "image_versions")]
		public List<ImageVersion> Images { get; set; }

		[DataMember(Name = "code")]
		public string Code { get; set; }
		
		[DataMember(Name = "has_more_comments")]
		public bool MoreComments { get; set; }

		[DataMember(Name = "likers")]
		public List<User> Likes { get; set; }

		[DataMember(Name = "taken_at")]
		public double TakenAt { get; set; }
		[DataMember(Name = "photo_of_you")]
		public bool PhotoOfYou { get; set; }
		[DataMember(Name = "filter_type")]
		public int FilterType { get; set; }
		[DataMember(Name = "device_timestamp")]
		public double DeviceTimeStamp { get; set; }
		[DataMember(Name = "caption")]
		public Caption Caption { get; set; }
		[DataMember(Name = "comment_count")]
		public int CommentCount { get; set; }
		[DataMember(Name = "like_count")]
		public int LikeCount { get; set; }
		[DataMember(Name = "user")]
		public User User { get; set; }
		[DataMember(Name = "media_type")]
		public int MediaType { get; set; }
		[DataMember(Name = "pk")]
		public long Key { get; set; }
		[DataMember(Name = "has_liked")]
		public bool HasLiked { get; set; }
		[DataMember(Name = "id")]
		public string Id { get; set; }
		[DataMember(Name = "comments")]
		public List<Caption> Comments { get; set; }
		[DataMember(Name = "location")]
		public Location Location { get; set; }
		/// <summary>
		/// These are nullable, so a missing lat or lng stays null here, unlike Location's plain
		/// doubles, which read as 0.
		/// </summary>
		[DataMember(Name = "lat")]
		public double? Latitude { get; set; }
		[DataMember(Name = "lng")]
		public double? Longitude { get; set; }
		[DataMember(Name = "usertags")]
		public UserTags UserTags { get; set; }
        [DataMember(Name = "video_versions")]
        public List<VideoVersion> Videos { get; set; }
		#endregion

		#region Methods

		/// <summary>
		/// Maps media_type to the enum: 1 gives Image, 2 gives Video, and 0 (the value when the key
		/// is absent) or any other number gives Unknown.
		/// </summary>
		public FeedItemType GetFeedItemType()
		{
		    switch (MediaType)
		    {
                case 1: return FeedItemType.Image;
                case 2: return FeedItemType.Video;
                default: return FeedItemType.Unknown;
		    }
		}

		#endregion

		#region Events

		/// <summary>
		/// Backing field for the event; it has no DataMember, so it isn't serialized and a freshly
		/// read item has no subscribers.
		/// </summary>
		private EventHandler<EventArgs> _commentsChanged;

		public event EventHandler<EventArgs> CommentsChanged
		{
			add { _commentsChanged += value; }
			remove { _commentsChanged -= value; }
		}

		public void OnCommentsChanged()
		{
			// With no subscribers the field is null and nothing is raised.
			if (_commentsChanged != null)
			{
				// Handlers receive null instead of an EventArgs instance, so they must not use the
				// second argument.
				_commentsChanged(this, null);
			}
		}

		#endregion
	}
}
