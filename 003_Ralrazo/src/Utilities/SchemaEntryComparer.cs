using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrazo.Utilities
{
    /// <summary>
    /// Compares SchemaEntry navigation addresses by base path and by the query items both sides
    /// share.
    /// </summary>
    public class SchemaEntryComparer : IEqualityComparer<SchemaEntry>
    {
        #region IEqualityComparer<SchemaEntry> Members

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        /// <param name="schema1">The first object of type <see cref="SchemaEntry"/> to compare.</param><param name="schema2">The second object of type <see cref="SchemaEntry"/> to compare.</param>
        public bool Equals(SchemaEntry schema1, SchemaEntry schema2)
        {
            // Neither argument may be null. Two entries match when their base paths are equal and
            // either both have no query items or at least one shared key has matching values.
            bool equal = false;

            if (schema1.BasePath == schema2.BasePath)
            {
                // An entry with query items never matches one without, since no key is shared.
                if (schema1.QueryItems.Count == 0 && schema2.QueryItems.Count == 0)
                {
                    equal = true;
                }
                else
                {
                    // crawl through the query items and determine if we have a match.  We only
                    // worry about the ones where both exist because of how routing happens 
                    // in the TabbedPage                
                    foreach (var key in schema1.QueryItems.Keys)
                    {
                        if (schema2.QueryItems.ContainsKey(key))
                        {
                            var schemaOneValue = schema1.QueryItems[key];
                            var schemaTwoValue = schema2.QueryItems[key];

                            // Values match when they are equal, when either is null or empty, or
                            // when either is "*". Example: a=5 matches a=* and a= but not a=6.
                            if (String.IsNullOrEmpty(schemaOneValue) || String.IsNullOrEmpty(schemaTwoValue)
                                || schemaOneValue.CompareTo(schemaTwoValue) == 0
                                || schemaOneValue.CompareTo("*") == 0
                                || 0 == schemaTwoValue.CompareTo("*"))
                            {
                                equal = true;
                            }
                        }
                    }
                }
            }
            return equal;
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <returns>
        /// A hash code for the specified object.
        /// </returns>
        /// <param name="schema">The <see cref="SchemaEntry"/> for which a hash code is to be returned.</param>
        public int GetHashCode(SchemaEntry schema)
        {
            // only hash by the schema, we don't know we want all entries from all queries, because of the hierachical and/or behavior.
            return schema.BasePath.GetHashCode();
        }

        #endregion
    }
}
