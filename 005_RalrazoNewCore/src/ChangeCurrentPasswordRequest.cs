/*
 * Request body with the old password and the new one given twice.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
	[DataContract]
	public class ChangeCurrentPasswordRequest
	{
		/// <summary>
		/// With no Order set, keys are written alphabetically, so old_password comes after both
		/// new_password keys.
		/// </summary>
		[DataMember(Name = "old_password")]
		public string OldPassword { get; set; }
		[DataMember(Name = "new_password1")]
		public string NewPassword1 { get; set; }
		[DataMember(Name = "new_password2")]
		public string NewPassword2 { get; set; }
	}
}
