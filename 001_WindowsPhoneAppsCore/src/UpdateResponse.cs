/*
 * Maps the JSON keys a, m and u to an update action, a message and a URI string.
 */
namespace Windows.Phone.Apps.Core
{
  using System;
  using System.Runtime.Serialization;

  [DataContract]
  public class UpdateResponse
  {
    [DataMember(Name = "a")]
    public UpdateAction Action { get; set; }
    [DataMember(Name = "m")]
    public string Message { get; set; }
    [DataMember(Name = "u")]
    public string Uri { get; set; }
  }
}
