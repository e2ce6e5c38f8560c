/*
 * Contact lookup body with lists of phone numbers and email addresses plus a name; Order 0 to 3
 * fixes key order, and a null list is written as JSON null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
	[DataContract]
	public class FindAddressBookContactsRequest
	{
		[DataMember(Name = "phone_numbers", Order = 0)]
		public List<string> PhoneNumbers { get; set; }
		[DataMember(Name = "first_name", Order = 1)]
		public string FirstName { get; set; }
		[DataMember(Name = "last_name", Order = 2)]
		public string LastName { get; set; }
		[DataMember(Name = "email_addresses", Order = 3)]
		public List<string> EmailAddresses { get; set; }
	}
}
