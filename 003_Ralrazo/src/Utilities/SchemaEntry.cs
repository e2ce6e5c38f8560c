using System;
using System.Collections.Generic;

namespace Ralrazo.Utilities
{
    /// <summary>
    /// Represents an Uri in the Ralrazo application by taking the base URI, and any query items and splits them for further comparison.
    /// </summary>
    public class SchemaEntry
    {
        /// <summary>
        /// A null path leaves BasePath null and QueryItems empty.
        /// </summary>
        public SchemaEntry(Uri path = null)
        {
            InitializeFromUri(path);
        }
                
        
        string basePath;
        /// <summary>
        /// Gets or sets the path of the URI.
        /// </summary>
        /// <value>The path.</value>
        public string BasePath
        {
            get
            {
                return basePath;
            }
            set
            {
                // Setting BasePath directly changes neither OriginalUri nor QueryItems.
                basePath = value;                
            }
        }

        Dictionary<string, string> queryItems;
        

        /// <summary>
        /// Gets or sets the query items as a dictionary, seperated by key / value.
        /// </summary>
        /// <value>The query items.</value>
        public Dictionary<string, string> QueryItems
        {
            get
            {                
                return queryItems;
            }
            set
            {
                queryItems = value;
            }
        }

        Uri uri;

        /// <summary>
        /// Gets or sets the original URI.
        /// </summary>
        /// <value>The original URI.</value>
        public Uri OriginalUri
        {
            get
            {
                return uri;
            }

            set
            {
                // Setting OriginalUri rebuilds BasePath and QueryItems from the new value,
                // discarding the earlier ones.
                InitializeFromUri(value);                
            }
        }

        private void InitializeFromUri(Uri path)
        {
            queryItems = new Dictionary<string, string>();
            uri = path;

            if (path != null)
            {                
                // split between base uri and whatever query items we have, seperators are ? or &
                char[] values = new char[] { '?', '&' };
                // Both '?' and '&' split, so "/Page.xaml?a=1&b=2" gives BasePath "/Page.xaml" and
                // items a=1 and b=2.
                var splitUri = path.OriginalString.Split(values);

                BasePath = splitUri[0];

                //if we have query items, add them in
                if (splitUri.Length > 1)
                {
                    for (int i = 1; i < splitUri.Length; i++)
                    {
                        var val = splitUri[i];
                        // Every item must contain '=', or query[1] is out of range and throws.
                        // Text after a second '=' is dropped.
                        var query = val.Split(new char[] { '=' });

                        // A repeated key throws ArgumentException.
                        queryItems.Add(query[0], query[1]);
                    }
                }
            }
        }
    }
}
