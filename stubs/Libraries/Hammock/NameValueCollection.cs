// Stand-in for Hammock's Silverlight NameValueCollection (Hammock.Silverlight.Compat): names with
// their values in the order added, read by position or by name. One is made from .NET's own
// collection (what HttpUtility.ParseQueryString gives).
using System.Collections.Generic;
using System.Linq;

namespace Hammock.Silverlight.Compat
{
    public class NameValueCollection
    {
        private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        public int Count
        {
            get { return items.Count; }
        }

        public string[] AllKeys
        {
            get { return items.Select(item => item.Key).ToArray(); }
        }

        public string this[int index]
        {
            get { return items[index].Value; }
        }

        /// <summary>The value of that name (names compare ignoring case), null when there is none.</summary>
        public string this[string name]
        {
            get
            {
                foreach (KeyValuePair<string, string> item in items)
                {
                    if (string.Equals(item.Key, name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        return item.Value;
                    }
                }

                return null;
            }
        }

        public static implicit operator NameValueCollection(System.Collections.Specialized.NameValueCollection collection)
        {
            if (collection == null)
            {
                return null;
            }

            var result = new NameValueCollection();
            for (int i = 0; i < collection.Count; i++)
            {
                result.items.Add(new KeyValuePair<string, string>(collection.GetKey(i), collection[i]));
            }

            return result;
        }
    }
}
