/*
 * A list of items under a string key, with a request count and a header-hiding flag for display,
 * plus FirstItem for reading the first element.
 */
using System;
using System.Collections.Generic;

namespace Ralrazo.NewCore
{
    public class NewsItemGroup<T> : List<T>
    {
        public delegate string GetKeyDelegate(T item);

        public NewsItemGroup(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public string Key { get; private set; }

        public int RequestCount {get; set;}

        public bool HideHeader {get; set;}

        public T FirstItem
        {
            get
            {
                // Throws when the group holds no items.
                if (Count == 0)
                    throw new InvalidOperationException("The NewsItemGroup is empty for key:" + Key);
                return this[0];
            }
        }
    }
}
