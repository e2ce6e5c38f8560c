/*
 * Plain holder of a photo link and a media id, with no serialization attributes.
 */
using Newtonsoft.Json;

namespace Ralrazo.NewCore
{
    public class FollowingPhotoCollection
    {
        public string PhotoUrl { get; set; }
        public string MediaId { get; set; }


    }
}
