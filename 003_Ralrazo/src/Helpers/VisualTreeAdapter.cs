/*
 * Exposes a DependencyObject's visual tree through ILinqTree, so the tree can be walked by parent
 * and children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Ralrazo.Helpers
{
    public class VisualTreeAdapter : ILinqTree<DependencyObject>
    {
        private readonly DependencyObject item;

        public VisualTreeAdapter(DependencyObject item)
        {
            this.item = item;
        }

        public DependencyObject Parent
        {
            get { return VisualTreeHelper.GetParent(this.item); }
        }

        public IEnumerable<DependencyObject> Children()
        {
            // Because of yield return, the count and the children are read from VisualTreeHelper
            // when enumeration starts, so each enumeration sees the live tree.
            var count = VisualTreeHelper.GetChildrenCount(this.item);
            for (var i = 0; i < count; i++)
            {
                yield return VisualTreeHelper.GetChild(this.item, i);
            }
        }
    }
}
