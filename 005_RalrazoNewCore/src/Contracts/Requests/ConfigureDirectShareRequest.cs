/*
 * Request body that attaches an uploaded item, by its upload id, to a caption and a list of
 * recipient ids, plus session values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Ralrazo.NewCore.Contracts.Requests
{
	[DataContract]
	public class ConfigureDirectShareRequest
	{
		[DataMember(Name = "caption")]
		public string Caption { get; set; }
		[DataMember(Name = "upload_id")]
		public string UploadId { get; set; }
		/// <summary>
		/// A null list is still written, as a JSON null, because EmitDefaultValue is left at its
		/// default of true.
		/// </summary>
		[DataMember(Name = "recipients")]
		public List<string> Recipients { get; set; }
		[DataMember(Name = "_uid")]
		public string Uid { get; set; }
		[DataMember(Name = "_csrftoken")]
		public string CsrfToken { get; set; }
		[DataMember(Name = "_uuid")]
		public string Uuid { get; set; }
	}
}
