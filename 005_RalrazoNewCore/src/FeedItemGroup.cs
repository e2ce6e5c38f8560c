/*
 * Holds a list of items under a string Key that is set once by the constructor, and exposes the
 * first item, throwing InvalidOperationException naming the key when the group is empty.
 */
using System.Collections.Generic;

namespace Ralrazo.NewCore
{
    public class FeedItemGroup<T> : List<T>
    {
        public delegate string GetKeyDelegate(T item);

        public FeedItemGroup(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }

        public T FirstItem
        {
            get
            {
                // Returns the first item; an empty group throws.
                if (Count == 0)
                {
                    throw new System.InvalidOperationException("The FeedItemGroup is empty for key:" + Key);
                }
                return this[0];
            }
        }
    }
}
