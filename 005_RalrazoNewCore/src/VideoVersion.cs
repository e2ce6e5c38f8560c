/*
 * One size of a video: its link, width, height and numeric type, the same shape as ImageVersion;
 * missing numbers read as 0.
 */
using System.Runtime.Serialization;
namespace Ralrazo.NewCore
{
    [DataContract]
    public class VideoVersion
    {
        #region Public Properties

        [DataMember(Name = "url")]
        public string VideoUrl { get; set; }
        [DataMember(Name = "width")]
        public int Width { get; set; }
        [DataMember(Name = "type")]
        public int Type { get; set; }
        [DataMember(Name = "height")]
        public int Height { get; set; }

        #endregion
    }
}
