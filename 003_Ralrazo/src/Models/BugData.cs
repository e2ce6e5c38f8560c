/*
 * Holds the fields of a bug submission, serialized under snake_case names by DataMember.
 * GetKeyValuePairs gathers only the properties that are not null under those same keys.
 * GetPostData turns that dictionary into a form-encoded string. An empty string still counts as
 * set and yields a pair such as "desc=" with no value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Ralrazo.Models
{
    /// <summary>
    /// No access modifier, so the class is internal to its assembly.
    /// </summary>
    [DataContract]
    class BugData
    {
        #region access_token

        /// <summary>
        /// Name sets the wire key, which differs from the PascalCase property name.
        /// </summary>
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        #endregion

        #region app

        [DataMember(Name = "app")]
        public string App { get; set; }

        #endregion

        #region info

        [DataMember(Name = "info")]
        public string Info { get; set; }

        #endregion

        #region desc

        [DataMember(Name = "desc")]
        public string Desc { get; set; }

        #endregion

        #region tag_ids

        [DataMember(Name = "tag_ids")]
        public string TagIds { get; set; }

        #endregion

        #region subscriber_ids

        [DataMember(Name = "subscriber_ids")]
        public string SubscriberIds { get; set; }

        #endregion

        #region format

        [DataMember(Name = "format")]
        public string Format { get; set; }

        #endregion

        #region category_id

        [DataMember(Name = "category_id")]
        public string CategoryId { get; set; }

        #endregion

        #region locale

        [DataMember(Name = "locale")]
        public string Locale { get; set; }

        #endregion

        #region method

        [DataMember(Name = "method")]
        public string Method { get; set; }

        #endregion

        #region internal helper methods

        /// <summary>
        /// Joins every set field into key=value pairs separated by '&amp;'.
        /// </summary>
        /// <returns></returns>
        public string GetPostData()
        {
            // Each pair is written as key=value followed by '&'. The last '&' is trimmed
            // afterwards, which avoids a special case for the first or last pair.
            StringBuilder postDataBuilder = new StringBuilder();
            foreach (var pair in GetKeyValuePairs())
            {
                postDataBuilder.Append(pair.Key);
                postDataBuilder.Append('=');
                // Only values are escaped, and keys are fixed ASCII literals. For example, App "a
                // b" is written as app=a%20b. Nulls never reach this call because GetKeyValuePairs
                // drops them.
                postDataBuilder.Append(System.Uri.EscapeDataString(pair.Value));
                postDataBuilder.Append('&');
            }
            string retstr = postDataBuilder.ToString();
            // With no property set, the builder is empty and "" is returned unchanged. Otherwise
            // exactly one trailing '&' is removed.
            if (retstr.Length > 0)
                retstr = retstr.Substring(0, retstr.Length - 1); // Remove last "&'
            return retstr;
        }

        public Dictionary<string, string> GetKeyValuePairs()
        {
            // The keys must stay in step with the DataMember names above so that the form body and
            // serialized data agree.
            Dictionary<string, string> retDictionary = new Dictionary<string, string>();

            // Null means "omit"; each key is added at most once, so Add never meets a duplicate.
            if (null != AccessToken)
                retDictionary.Add("access_token", this.AccessToken);
            if (null != App)
                retDictionary.Add("app", this.App);
            if (null != Info)
                retDictionary.Add("info", this.Info);
            if (null != Desc)
                retDictionary.Add("desc", this.Desc);
            if (null != TagIds)
                retDictionary.Add("tag_ids", this.TagIds);
            if (null != SubscriberIds)
                retDictionary.Add("subscriber_ids", this.SubscriberIds);
            if (null != Format)
                retDictionary.Add("format", this.Format);
            if (null != CategoryId)
                retDictionary.Add("category_id", this.CategoryId);
            if (null != Locale)
                retDictionary.Add("locale", this.Locale);
            if (null != Method)
                retDictionary.Add("method", this.Method);

            return retDictionary;
        }
        #endregion
    }
}
