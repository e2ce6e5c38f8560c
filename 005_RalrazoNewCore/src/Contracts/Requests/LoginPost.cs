/*
 * Login body, derived from ResponseBase, carrying device_id, guid, username and password; Order 0
 * to 3 fixes that key order on output.
 */
using System;
using System.Runtime.Serialization;

namespace Ralrazo.NewCore.Contracts.Requests
{
	[DataContract]
	public class LoginPost : ResponseBase
	{
		[DataMember(Name = "device_id", Order = 0)]
		public string DeviceID { get; set; }

		[DataMember(Name = "guid", Order = 1)]
		public string Guid { get; set; }

		[DataMember(Name = "username", Order = 2)]
		public string Username { get; set; }

		[DataMember(Name = "password", Order = 3)]
		public string Password { get; set; }
	}
}
