using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    /// <summary>
    /// What the crop page hands the edit page: the saved photo and the square cut from it.
    /// </summary>
    [DataContract]
    public class EditPhotoPageParameters
    {
        [DataMember]
        public uint ViewportX { get; set; }

        [DataMember]
        public uint ViewportY { get; set; }

        [DataMember]
        public uint ViewportLength { get; set; }

        [DataMember]
        public string TempfileName { get; set; }
    }
}
