/*
 * Defines an attached Source property that loads an Image from an address through the isolated
 * storage cache of CachedImageWorker. Each change clears the Image, then starts a new worker for a
 * well-formed absolute address. The worker later compares this property with its own address, so
 * only the latest value is shown.
 */
using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.ImageCaching
{
    public class Cached : DependencyObject
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source", typeof(string), typeof(Cached), new PropertyMetadata(OnImageSourceChanged));
        public static void SetSource(UIElement element, string value)
        {
            element.SetValue(SourceProperty, value);
        }
        public static string GetSource(UIElement element)
        {
            var v = (string)element.GetValue(SourceProperty);
            return v;
        }
        static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uri = e.NewValue as string;
            var target = d as Image;

            if (uri != null)
            {
                if (target != null)
                {
                    // Cleared first so the old picture is not shown while the new one loads; a
                    // relative or malformed address leaves the Image blank.
                    target.Source = null;
                    if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute)) return;
                    var bitmapUri = new Uri(uri, UriKind.Absolute);
                    // In the design tool the bitmap loads directly, bypassing the cache.
                    if (!DesignerProperties.IsInDesignTool)
                    {
                        var image = new CachedImageWorker(bitmapUri, target);
                        image.GetUrlRequest();
                    }
                    else
                    {
                        target.Source = new BitmapImage(bitmapUri);
                    }
                }
            }
            else
            {
                if (target != null) target.Source = null;
            }
        }
    }
}
