/*
 * Profile data read from JSON, extending CoreProfile with a key, picture link, privacy flag, full
 * name and several counters.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore.Contracts.DTOs
{
	[DataContract]
	public class User : CoreProfile
	{

		#region Public Fields

		/// <summary>
		/// The pk key is a long; any counter or flag missing from the JSON stays 0 or false after
		/// reading, not null.
		/// </summary>
		[DataMember(Name = "pk")]
		public long Key { get; set; }
		[DataMember(Name = "profile_pic_url")]
		public string ProfilePicture { get; set; }
		[DataMember(Name = "is_private")]
		public bool Private { get; set; }
		[DataMember(Name = "full_name")]
		public string FullName { get; set; }
		[DataMember(Name = "media_count")]
		public int MediaCount { get; set; }
		[DataMember(Name = "following_count")]
		public int FollowingCount { get; set; }
		[DataMember(Name = "follower_count")]
		public int FollowerCount { get; set; }
		[DataMember(Name = "geo_media_count")]
		public int GeoMediaCount { get; set; }
		[DataMember(Name = "usertags_count")]
		public int UserTagCount { get; set; }
		[DataMember(Name = "usertag_review_enabled")]
		public bool UserTagReviewEnabled { get; set; }

		#endregion
	}
}
