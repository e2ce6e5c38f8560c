/*
 * Holds app, device and firmware details under short JSON keys. ToString renders the whole object
 * as JSON text: DataContractJsonSerializer writes it into a memory stream, and that text is then
 * read back as a string.
 */
namespace Windows.Phone.Apps.Core
{
  using System.IO;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Json;

  [DataContract]
  public class UpdateParameters
  {
    [DataMember(Name = "av")]
    public string ApplicationVersion { get; set; }
    [DataMember(Name = "pi")]
    public string ProductId { get; set; }
    [DataMember(Name = "fv")]
    public string FirmwareVersion { get; set; }
    [DataMember(Name = "hv")]
    public string HardwareVersion { get; set; }
    [DataMember(Name = "dm")]
    public string DeviceManufacturer { get; set; }
    [DataMember(Name = "dn")]
    public string DeviceName { get; set; }
    [DataMember(Name = "dc")]
    public string DeviceCulture { get; set; }
    [DataMember(Name = "tm")]
    public int DeviceTotalMemory { get; set; }

    public override string ToString()
    {
      var ms = new MemoryStream();

      var serializer = new DataContractJsonSerializer(typeof(UpdateParameters));
      serializer.WriteObject(ms, this);

      // Rewind after writing, because ReadToEnd starts at the current position; without this it
      // would return an empty string.
      ms.Position = 0;
      var sr = new StreamReader(ms);
      return sr.ReadToEnd();
    }
  }
}
