/*
 * Registration errors read from JSON, one list of messages per field, such as email, username,
 * password, limit, ip or device_id. A key absent from the reply leaves its list null rather than
 * empty, so check for null before iterating.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralrazo.NewCore
{
    [DataContract]
    public class RegistrationErrors
    {
        [DataMember(Name = "profile_pic")]
        public List<String> ProfilePictureErrors { get; set; }
        [DataMember(Name = "email")]
        public List<String> EmailErrors { get; set; }
        [DataMember(Name = "username")]
        public List<String> UsernameErrors { get; set; }
        [DataMember(Name = "password")]
        public List<String> PasswordErrors { get; set; }
        [DataMember(Name = "first_name")]
        public List<String> FirstNameErrors { get; set; }
        [DataMember(Name = "limit")]
        public List<String> LimitErrors { get; set; }
        [DataMember(Name = "ip")]
        public List<String> IpErrors { get; set; }
        [DataMember(Name = "device_id")]
        public List<String> DeviceId { get; set; }
    }
}
