/*
 * Declares a tree node contract with one parent and enumerable children.
 */
using System.Collections.Generic;

namespace Ralrazo.Helpers
{
    public interface ILinqTree<T>
    {
        T Parent { get; }
        IEnumerable<T> Children();
    }
}
