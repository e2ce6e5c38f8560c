/*
 * Data contract for the user-editable profile fields. It maps each property to the snake_case JSON
 * member named in its DataMember attribute, with gender carried as an integer rather than text.
 */
using System.Runtime.Serialization;

namespace Ralrazo.NewCore.Contracts.DTOs
{
    /// <summary>
    /// The editable part of a user's profile.
    /// </summary>
    [DataContract]
    public class CoreProfile
    {
        [DataMember(Name = "username")]
        public string Username { get; set; }

        [DataMember(Name = "first_name")]
        public string FirstName { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "gender")]
        public int Gender { get; set; }

        [DataMember(Name = "phone_number")]
        public string PhoneNumber { get; set; }

        [DataMember(Name = "biography")]
        public string Biography { get; set; }

        [DataMember(Name = "external_url")]
        public string ExternalUrl { get; set; }
    }
}
