/*
 * Request body describing how an uploaded item is published: caption, filter, location, nested
 * size and device objects, and per-network sharing flags and tokens. Almost every member is a
 * string, including flags and coordinates, so the caller formats them; Extra and Device are
 * written as nested JSON objects.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore.Contracts.Requests
{
	[DataContract]
	public class ConfigureMediaRequest
	{
		[DataMember(Name = "caption")]
		public string Caption { get; set; }
		[DataMember(Name = "upload_id")]
		public string UploadId { get; set; }
		[DataMember(Name = "source_type")]
		public string SourceType { get; set; }
		[DataMember(Name = "filter_type")]
		public string FilterType { get; set; }
		/// <summary>
		/// The geotag flag and coordinates are strings, so a latitude must be turned into text by
		/// the caller and is sent in whatever format it was given.
		/// </summary>
		[DataMember(Name = "geotag_enabled")]
		public string GeoTagEnabled { get; set; }
		[DataMember(Name = "media_latitude")]
		public string MediaLat { get; set; }
		[DataMember(Name = "media_longitude")]
		public string MediaLong { get; set; }
		[DataMember(Name = "extra")]
		public Extra ExtraData { get; set; }
		[DataMember(Name = "device")]
		public Device DeviceData { get; set; }
		/// <summary>
		/// Any sharing field left null is still written, as a key with a JSON null, since
		/// EmitDefaultValue stays true.
		/// </summary>
		[DataMember(Name = "share_to_facebook")]
		public string ShareToFacebook { get; set; }
		[DataMember(Name = "fb_access_token")]
		public string FbAccessToken { get; set; }
		[DataMember(Name = "location")]
		public string Location { get; set; }
		[DataMember(Name = "foursquare_request_id")]
		public string FoursquareRequestId { get; set; }
		[DataMember(Name = "share_to_twitter")]
		public string ShareToTwitter { get; set; }
		[DataMember(Name = "twitter_access_token_key")]
		public string TwitterAccessTokenKey { get; set; }
		[DataMember(Name = "twitter_access_token_secret")]
		public string TwitterAccessTokenSecret { get; set; }
		[DataMember(Name = "twitter_username")]
		public string TwitterUsername { get; set; }
		[DataMember(Name = "share_to_tumblr")]
		public string ShareToTumblr { get; set; }
		[DataMember(Name = "tumblr_access_token_key")]
		public string TumblrAccessTokenKey { get; set; }
		[DataMember(Name = "tumblr_access_token_secret")]
		public string TumblrAccessTokenSecret { get; set; }
		[DataMember(Name = "share_to_foursquare")]
		public string ShareToFoursquare { get; set; }
		[DataMember(Name = "foursquare_access_token")]
		public string FoursquareAccessToken { get; set; }
		[DataMember(Name = "share_to_flickr")]
		public string ShareToFlickr { get; set; }
		[DataMember(Name = "flickr_access_token_key")]
		public string FlickrAccessToken { get; set; }
		[DataMember(Name = "flickr_access_token_secret")]
		public string FlickrAccessTokenSecret { get; set; }
		[DataMember(Name = "vkontakte_access_token")]
		public string VKontakteAccessToken { get; set; }
		[DataMember(Name = "share_to_vkontakte")]
		public string ShareToVKontakte { get; set; }
		/// <summary>
		/// usertags is a plain string here, unlike the UserTags object FeedItem reads back, so
		/// whatever text is assigned is sent as one escaped JSON string.
		/// </summary>
		[DataMember(Name = "usertags")]
		public string UserTags { get; set; }
	}
}
