/*
 * Request body that sets a new password from a user id and token, not the current password, along
 * with device identifiers.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class ChangePasswordWithTokenRequest
	{

		#region Public Properties

		/// <summary>
		/// No Order is set, so keys are written alphabetically rather than in declaration order.
		/// </summary>
		[DataMember(Name = "user_id")]
		public string UserId { get; set; }
		[DataMember(Name = "token")]
		public string Token { get; set; }
		[DataMember(Name = "device_id")]
		public string DeviceID { get; set; }
		[DataMember(Name = "guid")]
		public string GUID { get; set; }
		[DataMember(Name = "new_password1")]
		public string NewPassword1 { get; set; }
		[DataMember(Name = "new_password2")]
		public string NewPassword2 { get; set; }

		#endregion
	}
}
