/*
 * Keeps a media request, its configure request and the local file path together so the set
 * serializes as one object; keys match the field names.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore.Contracts.Requests
{
	[DataContract]
	public class IncompleteMediaUpload
	{
		[DataMember(Name = "MediaRequest")]
		public MediaRequest MediaRequest;

		[DataMember(Name = "ConfigureMediaRequest")]
		public ConfigureMediaRequest ConfigureMediaRequest;

		[DataMember(Name = "MediaPath")]
		public string MediaPath;

	}
}
