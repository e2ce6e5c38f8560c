/*
 * Extension helpers for looking up elements in a XAML visual tree. FindVisualChild tries the
 * root's own name lookup, then each direct visual child's lookup, and returns the first match or
 * null. GetVisualChildren supplies those direct children by walking one level down with
 * VisualTreeHelper.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System;
using System.Linq;

namespace Ralrazo.Helpers
{
    public static class Extensions
    {
        public static FrameworkElement FindVisualChild(this FrameworkElement root, string name)
        {
            var element = root.FindName(name) as FrameworkElement;
            if (element != null)
                return element;

            foreach (FrameworkElement child in root.GetVisualChildren())
            {
                element = child.FindName(name) as FrameworkElement;
                if (element != null)
                    return element;
            }

            return null;
        }

        public static IEnumerable<DependencyObject> GetVisualChildren(this DependencyObject element)
        {
            if (element == null) throw new ArgumentNullException("element");

            // The null check sits outside the iterator, so it throws at call time rather than on
            // first enumeration. Skip(1) drops the element itself, leaving only its direct
            // children.
            return element.GetVisualChildrenAndSelfIterator().Skip(1);
        }

        private static IEnumerable<DependencyObject> GetVisualChildrenAndSelfIterator(this DependencyObject element)
        {
            yield return element;

            var visualChildrenCount = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < visualChildrenCount; i++)
            {
                yield return VisualTreeHelper.GetChild(element, i);
            }
        }
    }
}
