/*
 * Holds static visual helpers: SaveTheme replaces two app-wide brush resources to match the
 * phone's light or dark theme and records which one it chose, visual-tree searches find the first
 * or all descendants of a type, and GetBitmapSource loads a temporary image into a
 * WriteableBitmap. GetTheme returns only what the last SaveTheme call recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Microsoft.Phone.Shell;

namespace Ralrazo.Utilities
{
    public class UiHelper
    {
        /// <summary>
        /// Set only by SaveTheme, so GetTheme reflects the theme as it was at the last SaveTheme
        /// call.
        /// </summary>
        private static Theme _theme;
        

        public static void SaveTheme()
        {
            // Existing entries are removed first because adding a key that a ResourceDictionary
            // already holds throws.
            if (Application.Current.Resources.Contains("ThemeSpecificMain"))
            {
                Application.Current.Resources.Remove("ThemeSpecificMain");
            }

            if (Application.Current.Resources.Contains("ThemeSpecificExtra"))
            {
                Application.Current.Resources.Remove("ThemeSpecificExtra");
            }

            if (DarkThemeUsed())
            {
                _theme = Theme.DarkTheme;
                Application.Current.Resources.Add("ThemeSpecificMain", new SolidColorBrush(Colors.White));
                Application.Current.Resources.Add("ThemeSpecificExtra", new SolidColorBrush(Color.FromArgb(255, 182, 182, 184)));
            }
            else
            {
                _theme = Theme.LightTheme;
                Application.Current.Resources.Add("ThemeSpecificMain", new SolidColorBrush(Colors.Black));
                Application.Current.Resources.Add("ThemeSpecificExtra", new SolidColorBrush(Color.FromArgb(255, 73, 73, 71)));
            }
        }

        public static Theme GetTheme()
        {
            return _theme;
        }

        private static bool DarkThemeUsed()
        {
            // Reads the system PhoneDarkThemeVisibility resource; Visible means the dark theme is
            // active.
            return ((Visibility)(Application.Current.Resources["PhoneDarkThemeVisibility"])) == Visibility.Visible;
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it, returning the first
        /// descendant of type T, or null when none is found or the start object is null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject dependencyObject)
                                          where T : DependencyObject
        {
            if (dependencyObject != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(dependencyObject, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }


        /// <summary>
        /// Gets the viewport from just below the surface.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        public static ViewportControl FindViewport(DependencyObject parent)
        {
            // Same depth-first order as FindVisualChild, but with no null check on parent.
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject dependency = VisualTreeHelper.GetChild(parent, i);

                if (dependency is ViewportControl)
                {
                    return dependency as ViewportControl;
                }

                ViewportControl result = FindViewport(dependency);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds every descendant of type T in depth-first order to the caller's list, including
        /// ones nested under an earlier match.
        /// </summary>
        public static void GetItemsRecursive<T>(DependencyObject parents, ref List<T> objectList)
            where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parents);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject dependency = VisualTreeHelper.GetChild(parents, i);

                if (dependency is T)
                {
                    objectList.Add(dependency as T);
                }

                GetItemsRecursive(dependency, ref objectList);

            }

        }

        public static BitmapSource GetBitmapSource(string filename)
        {
            var service = new IsolatedStorageImageService();
            // Reads from the temporary directory, so filename must be the bare name SetTempImage
            // returned.
            Stream sourceStream = service.GetTempImageStream(filename);
            BitmapImage bm = new BitmapImage();
            bm.SetSource(sourceStream);

            // The decoded image is copied into a WriteableBitmap, which is returned as its
            // BitmapSource base type.
            var writeableBitmap = new WriteableBitmap(bm);
            return writeableBitmap;
        }
    }
}
