/*
 * Request body with an access token, user id and email; JSON keys come from the DataMember names,
 * not the lowercase property names.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
	[DataContract]
	public class FacebookVerifyTokenRequest
	{
		[DataMember(Name = "fb_access_token")]
		public string token { get; set; }
		[DataMember(Name = "user_id")]
		public string userId { get; set; }
		[DataMember(Name = "user_email")]
		public string userEmail { get; set; }
	}
}
