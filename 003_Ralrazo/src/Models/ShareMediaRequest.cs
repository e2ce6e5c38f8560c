/*
 * Carries a media-sharing request in which every value is a string: a media id, a caption, a share
 * flag for each service, and that service's tokens, keys or username. Each public property carries
 * a DataMember name, and that name is used both by DataContract serialization and by GetPostData.
 * GetPostData reads the properties through reflection and joins each non-null one into name=value
 * pairs separated by &, which gives a form-encoded body. A property left null is omitted, so
 * callers decide what is sent by which properties they set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace Ralrazo.Models
{
    /// <summary>
    /// Under DataContract, only members marked DataMember are serialized, and they go out under
    /// their Name values rather than their C# names.
    /// </summary>
    [DataContract]
    public class ShareMediaRequest
    {
        private string mediaID;
        private string caption;
        private string shareToFacebook;
        private string fbAccessToken;
        private string foursquareRequestId;
        private string shareToTwitter;
        private string twitterAccessTokenKey;
        private string twitterAccessTokenSecret;
        private string twitterUsername;
        private string shareToTumblr;
        private string tumblrAccessTokenKey;
        private string tumblrAccessTokenSecret;
        private string shareToFoursquare;
        private string foursquareAccessToken;
        private string shareToFlickr;
        private string flickrAccessToken;
        private string flickrAccessTokenSecret;
        private string vkontakteAccessToken;
        private string shareToVKontakte;

        [DataMember(Name = "media_id")]
        public string MediaID
        {
            get { return mediaID; }
            set { mediaID = value; }
        }

        [DataMember(Name = "caption")]
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        /// <summary>
        /// Share flags are strings rather than bools and go out exactly as set, so the receiving
        /// side decides which text means yes; leaving one null drops its key entirely.
        /// </summary>
        [DataMember(Name = "share_to_facebook")]
        public string ShareToFacebook
        {
            get { return shareToFacebook; }
            set { shareToFacebook = value; }
        }
        [DataMember(Name = "fb_access_token")]
        public string FbAccessToken
        {
            get { return fbAccessToken; }
            set { fbAccessToken = value; }
        }
        [DataMember(Name = "foursquare_request_id")]
        public string FoursquareRequestId
        {
            get { return foursquareRequestId; }
            set { foursquareRequestId = value; }
        }
        [DataMember(Name = "share_to_twitter")]
        public string ShareToTwitter
        {
            get { return shareToTwitter; }
            set { shareToTwitter = value; }
        }
        [DataMember(Name = "twitter_access_token_key")]
        public string TwitterAccessTokenKey
        {
            get { return twitterAccessTokenKey; }
            set { twitterAccessTokenKey = value; }
        }
        [DataMember(Name = "twitter_access_token_secret")]
        public string TwitterAccessTokenSecret
        {
            get { return twitterAccessTokenSecret; }
            set { twitterAccessTokenSecret = value; }
        }
        [DataMember(Name = "twitter_username")]
        public string TwitterUsername
        {
            get { return twitterUsername; }
            set { twitterUsername = value; }
        }

        [DataMember(Name = "share_to_tumblr")]
        public string ShareToTumblr
        {
            get { return shareToTumblr; }
            set { shareToTumblr = value; }
        }
        [DataMember(Name = "tumblr_access_token_key")]
        public string TumblrAccessTokenKey
        {
            get { return tumblrAccessTokenKey; }
            set { tumblrAccessTokenKey = value; }
        }
        [DataMember(Name = "tumblr_access_token_secret")]
        public string TumblrAccessTokenSecret
        {
            get { return tumblrAccessTokenSecret; }
            set { tumblrAccessTokenSecret = value; }
        }

        [DataMember(Name = "share_to_foursquare")]
        public string ShareToFoursquare
        {
            get { return shareToFoursquare; }
            set { shareToFoursquare = value; }
        }
        [DataMember(Name = "foursquare_access_token")]
        public string FoursquareAccessToken
        {
            get { return foursquareAccessToken; }
            set { foursquareAccessToken = value; }
        }

        [DataMember(Name = "share_to_flickr")]
        public string ShareToFlickr
        {
            get { return shareToFlickr; }
            set { shareToFlickr = value; }
        }
        /// <summary>
        /// The wire name is flickr_access_token_key even though the property is FlickrAccessToken,
        /// and both serialization and GetPostData use the wire name.
        /// </summary>
        [DataMember(Name = "flickr_access_token_key")]
        public string FlickrAccessToken
        {
            get { return flickrAccessToken; }
            set { flickrAccessToken = value; }
        }
        [DataMember(Name = "flickr_access_token_secret")]
        public string FlickrAccessTokenSecret
        {
            get { return flickrAccessTokenSecret; }
            set { flickrAccessTokenSecret = value; }
        }
        [DataMember(Name = "vkontakte_access_token")]
        public string VKontakteAccessToken
        {
            get { return vkontakteAccessToken; }
            set { vkontakteAccessToken = value; }
        }
        [DataMember(Name = "share_to_vkontakte")]
        public string ShareToVKontakte
        {
            get { return shareToVKontakte; }
            set { shareToVKontakte = value; }
        }

        /// <summary>
        /// Builds the form body. With only MediaID "42" and Caption "a b" set, the result is
        /// media_id=42&amp;caption=a%20b, though the pair order follows the order in which
        /// reflection returns the properties, and that order is not guaranteed.
        /// </summary>
        public string GetPostData()
        {
            StringBuilder result = new StringBuilder();
            // GetType reads the runtime type, so a subclass's public properties are included too,
            // but only if they carry DataMember.
            System.Reflection.PropertyInfo[] ps = this.GetType().GetProperties();
            foreach (var p in ps)
            {
                var val = p.GetValue(this);
                // Only null is skipped; an empty string is still emitted as a bare key such as
                // caption=.
                if (val == null)
                {
                    continue;
                }
                // Passing true also picks up the attribute from base declarations of overridden
                // properties; a property without DataMember yields no attributes and adds nothing.
                object[] attrs = p.GetCustomAttributes(typeof(DataMemberAttribute), true);
                foreach (var item in attrs)
                {
                    if (item is DataMemberAttribute)
                    {
                        var attribute = item as DataMemberAttribute;
                        // Values are URL-encoded, as the form body needs.
                        result.Append(attribute.Name + "=" + System.Uri.EscapeDataString(val.ToString()));
                        // Every pair gets a trailing separator, and the final one is trimmed after
                        // the loop.
                        result.Append('&');
                    }
                }
            }
            // When no property was appended the builder is empty and Remove would throw, so an
            // all-null request returns an empty string.
            if (result.Length > 0)
            {
                result.Remove(result.Length - 1, 1);
            }
            return result.ToString();
        }
    }
}
