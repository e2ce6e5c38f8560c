/*
 * Request body for creating an account, written by a data-contract JSON serializer with keys taken
 * from each DataMember name.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class AccountCreateRequest
	{
		#region Public Fields

		/// <summary>
		/// Order values 0 to 5 fix the key order on output: email, username, password, device_id,
		/// guid, first_name.
		/// </summary>
		[DataMember(Name = "email", Order = 0)]
		public string Email { get; set; }

		[DataMember(Name = "username", Order = 1)]
		public string Username { get; set; }

		[DataMember(Name = "password", Order = 2)]
		public string Password { get; set; }

		[DataMember(Name = "device_id", Order = 3)]
		public string DeviceID  { get; set; }

		[DataMember(Name = "guid", Order = 4)]
		public string GUID  { get; set; }

		[DataMember(Name = "first_name", Order = 5)]
		public string FirstName  { get; set; }

		#endregion
	}
}
