/*
 * Report reply carrying one "action" string beside ResponseBase fields.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class SendReportResponse : ResponseBase
    {
        [DataMember(Name = "action")]
        public string Action { get; set; }
    }
}
