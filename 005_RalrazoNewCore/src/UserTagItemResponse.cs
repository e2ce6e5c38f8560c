/*
 * One tag on a media item: the tagged User and a position array of doubles read from position.
 */
using Ralrazo.NewCore.Contracts.DTOs;
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
	[DataContract]
	public class UserTagItemResponse
	{

		#region Public Properties

		[DataMember(Name = "position")]
		public double[] Position { get; set; }
		[DataMember(Name = "user")]
		public User User { get; set; }

		#endregion
	}
}
