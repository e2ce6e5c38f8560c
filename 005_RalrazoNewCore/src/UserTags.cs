/*
 * Tag list read from the JSON key in; the property is named In because in is a C# keyword.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class UserTags
	{

		#region Public Properties

		[DataMember(Name = "in")]
		public List<UserTagItemResponse> In { get; set; }

		#endregion
	}
}
