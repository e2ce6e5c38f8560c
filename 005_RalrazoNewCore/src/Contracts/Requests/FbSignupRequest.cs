/*
 * Request body for signup with an external access token and a device id.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore.Contracts.Requests
{
	[DataContract]
	public class FbSignupRequest
	{
		[DataMember(Name = "fb_access_token")]
		public string FbAccessToken { get; set; }
		[DataMember(Name = "device_id")]
		public string DeviceId { get; set; }
	}
}
