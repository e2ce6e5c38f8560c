/*
 * Pairs a feed item with a file name so both serialize as one object under feed_item and filename.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class FeedItemWithFileName
	{

		#region Public Fields

		[DataMember(Name = "feed_item")]
		public FeedItem FeedItem;


		[DataMember(Name = "filename")]
		public string FileName;

		#endregion
	}
}
