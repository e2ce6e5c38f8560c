/*
 * Two data-contract classes map JSON keys onto properties: one carries a name and email, the other
 * a page's name, access token and id, plus a selection flag that is not serialized.
 */
using System.Runtime.Serialization.Json;

namespace Ralrazo.Helpers
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class FacebookUsernameEmailResponse
    {

        private string nameField;

        private string emailField;

        /// <summary>
        /// Name and Email bind to the lowercase JSON keys; a key missing from the reply leaves its
        /// property null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "name")]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "email")]
        public string Email
        {
            get
            {
                return this.emailField;
            }
            set
            {
                this.emailField = value;
            }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute()]
    public class FacebookUserPage
    {

        private string nameField;
        private string accessTokenField;
        private string idField;
        private bool isSelectedField;

        [System.Runtime.Serialization.DataMemberAttribute(Name = "name")]
        public string Name
        {
            get { return this.nameField; }
            set { this.nameField = value; }
        }

        /// <summary>
        /// The JSON key uses an underscore, so this explicit Name is what binds it to the
        /// PascalCase property.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "access_token")]
        public string AccessToken
        {
            get { return this.accessTokenField; }
            set { this.accessTokenField = value; }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Name = "id")]
        public string Id
        {
            get { return this.idField; }
            set { this.idField = value; }
        }
        /// <summary>
        /// Without a DataMember attribute a data-contract serializer skips IsSelected, so it stays
        /// false after deserialization and is kept only in memory.
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelectedField; }
            set { this.isSelectedField = value; }
        }
    }
}
