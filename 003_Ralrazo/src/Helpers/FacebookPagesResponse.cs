/*
 * Data contract for the Graph API accounts answer: its JSON "data" array maps to Data, the list of
 * pages that FacebookHelper.PagesReceived hands to its callback.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralrazo.Helpers
{
    [DataContract]
    public class FacebookPagesResponse
    {
        private List<FacebookUserPage> _data;
        [DataMember(Name = "data")]
        public List<FacebookUserPage> Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }
    }
}
