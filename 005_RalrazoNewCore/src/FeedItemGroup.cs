using System.Collections.Generic;

namespace Ralrazo.NewCore
{
    /// <summary>
    /// A list of items that share one key, for grouped display.
    /// </summary>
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
                // Succeeds only when the group holds exactly one item; both empty and multi-item
                // groups throw.
                if (Count != 1)
                {
                    throw new System.InvalidOperationException("The FeedItemGroup is empty for key:" + Key);
                }
                return this[0];
            }
        }
    }
}
