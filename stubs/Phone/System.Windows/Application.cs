// Stand-in for Silverlight's Application, Deployment, the host (screen 480 x 800 at scale 100),
// ResourceDictionary (the application's falls back to the phone's theme resources), Style and
// MessageBox (which asks the Host through MessageBox.Ask).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        private ResourceDictionary resources;
        private UIElement rootVisual;

        public Application()
        {
            Current = this;
            resources = new ResourceDictionary { IsApplicationDictionary = true };
            ApplicationLifetimeObjects = new List<object>();
            Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources
        {
            get
            {
                return resources;
            }

            set
            {
                value.IsApplicationDictionary = true;
                resources = value;
            }
        }

        public UIElement RootVisual
        {
            get
            {
                return rootVisual;
            }

            set
            {
                rootVisual = value;
                var element = value as FrameworkElement;
                if (element != null)
                {
                    element.SetLive(true);
                }
            }
        }

        public SilverlightHost Host { get; private set; }

        public IList ApplicationLifetimeObjects { get; private set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public event EventHandler Exit;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>
        /// Reads a file shipped with the app: a path relative to the app's folder (the Host's
        /// working folder, then the folder of the program).
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            // Only a file on disk is looked up, after a leading slash is dropped and backslashes
            // become slashes, unlike Silverlight, which also reads resources packed in the
            // application and in assemblies named by a ";component/" path.
            string path = uriResource.OriginalString.TrimStart('/').Replace('\\', '/');
            foreach (string folder in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                string full = Path.Combine(folder, path);
                if (File.Exists(full))
                {
                    return new StreamResourceInfo(File.OpenRead(full), null);
                }
            }

            return null;
        }

        public void Terminate()
        {
            // This only raises Exit and the program keeps running, whereas on the phone Terminate
            // ends the app.
            if (Exit != null)
            {
                Exit(this, EventArgs.Empty);
            }
        }

        /// <summary>An exception no code caught on the UI thread goes to UnhandledException.</summary>
        internal static void ReportUnhandledException(Exception exception)
        {
            Application app = Current;
            var args = new ApplicationUnhandledExceptionEventArgs(exception, false);
            if (app != null && app.UnhandledException != null)
            {
                app.UnhandledException(app, args);
            }
            else
            {
                // With no handler, the exception is only written to standard error, and the UI
                // thread carries on.
                Console.Error.WriteLine("Unhandled exception on the UI thread: " + exception);
            }
        }
    }

    public class Deployment
    {
        private static readonly Deployment Instance = new Deployment();

        public static Deployment Current
        {
            get { return Instance; }
        }

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }
    }

    public class ResourceDictionary : DependencyObject, IEnumerable
    {
        private readonly Dictionary<object, object> items = new Dictionary<object, object>();

        internal bool IsApplicationDictionary { get; set; }

        public int Count
        {
            get { return items.Count; }
        }

        public object this[object key]
        {
            get
            {
                object value;
                return TryGet(key, out value) ? value : null;
            }

            set
            {
                items[key] = value;
            }
        }

        public void Add(object key, object value)
        {
            items.Add(key, value);
        }

        public bool Contains(object key)
        {
            return items.ContainsKey(key);
        }

        public void Remove(object key)
        {
            items.Remove(key);
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        internal bool TryGet(object key, out object value)
        {
            if (items.TryGetValue(key, out value))
            {
                return true;
            }

            return IsApplicationDictionary && ThemeResources.TryGet(key, out value);
        }
    }

    /// <summary>The phone's own theme resources (dark theme) that apps look up by key.</summary>
    internal static class ThemeResources
    {
        private static Dictionary<object, object> items;

        internal static bool TryGet(object key, out object value)
        {
            if (items == null)
            {
                // This is a fixed dark-theme subset: a key not listed gives false, whereas the
                // phone supplies many more theme resources and follows the user's light or dark
                // theme and accent choice.
                items = new Dictionary<object, object>
                {
                    { "PhoneDarkThemeVisibility", Visibility.Visible },
                    { "PhoneLightThemeVisibility", Visibility.Collapsed },
                    { "PhoneForegroundBrush", new SolidColorBrush(Colors.White) },
                    { "PhoneBackgroundBrush", new SolidColorBrush(Colors.Black) },
                    { "PhoneAccentBrush", new SolidColorBrush(Color.FromArgb(255, 27, 161, 226)) },
                    { "PhoneSubtleBrush", new SolidColorBrush(Color.FromArgb(153, 255, 255, 255)) },
                    { "PhoneChromeBrush", new SolidColorBrush(Color.FromArgb(255, 31, 31, 31)) },
                    { "PhoneDisabledBrush", new SolidColorBrush(Color.FromArgb(102, 255, 255, 255)) },
                    { "PhoneAccentColor", Color.FromArgb(255, 27, 161, 226) },
                    { "PhoneFontSizeSmall", 18.667 },
                    { "PhoneFontSizeNormal", 20.0 },
                    { "PhoneFontSizeMedium", 22.667 },
                    { "PhoneFontSizeMediumLarge", 25.333 },
                    { "PhoneFontSizeLarge", 32.0 },
                    { "PhoneFontSizeExtraLarge", 42.667 },
                    { "PhoneFontFamilyNormal", new FontFamily("Segoe WP") },
                    { "PhoneFontFamilySemiBold", new FontFamily("Segoe WP Semibold") },
                    { "PhoneFontFamilySemiLight", new FontFamily("Segoe WP SemiLight") },
                    { "PhoneHorizontalMargin", new Thickness(12, 0, 12, 0) },
                    { "PhoneMargin", new Thickness(12) },
                };
            }

            return items.TryGetValue(key, out value);
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        private readonly List<Setter> setters = new List<Setter>();

        public Style()
        {
        }

        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }

        public Style BasedOn { get; set; }

        public IList<Setter> Setters
        {
            get { return setters; }
        }

        /// <summary>Sets each setter's value where the element has no value of its own.</summary>
        internal void ApplyTo(FrameworkElement element)
        {
            if (BasedOn != null)
            {
                BasedOn.ApplyTo(element);
            }

            foreach (Setter setter in setters)
            {
                DependencyProperty property = setter.Property ?? (setter.PropertyName != null ? DependencyProperty.Find(element.GetType(), setter.PropertyName) : null);
                // A setter whose property cannot be found is skipped silently, and so is one whose
                // text cannot be converted, where Silverlight reports an error for such a style
                // instead.
                if (property == null || element.ReadLocalValue(property) != DependencyProperty.UnsetValue)
                {
                    continue;
                }

                object value = setter.Value;
                var text = value as string;
                if (text != null && property.PropertyType != typeof(string) && property.PropertyType != typeof(object))
                {
                    if (!XamlValues.TryConvert(text, property.PropertyType, null, out value))
                    {
                        continue;
                    }
                }

                element.SetValue(property, value);
            }
        }
    }

    public sealed class Setter
    {
        public Setter()
        {
        }

        public Setter(DependencyProperty property, object value)
        {
            Property = property;
            Value = value;
        }

        public DependencyProperty Property { get; set; }

        public object Value { get; set; }

        /// <summary>The property as XAML names it, resolved against the element the style is on.</summary>
        internal string PropertyName { get; set; }
    }

    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public sealed class MessageBox
    {
        /// <summary>
        /// Stand-in hook for the Host and tests: answers a message box (text, caption, buttons). It is
        /// called on the thread that shows the box (the UI thread, which waits for the answer). Unset,
        /// every box is answered OK.
        /// </summary>
        public static Func<string, string, MessageBoxButton, MessageBoxResult> Ask { get; set; }

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Func<string, string, MessageBoxButton, MessageBoxResult> ask = Ask;
            return ask != null ? ask(messageBoxText, caption, button) : MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Resources
{
    using System.IO;

    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; private set; }

        public string ContentType { get; private set; }
    }
}

namespace System.Windows.Interop
{
    public sealed class SilverlightHost
    {
        internal SilverlightHost()
        {
            Content = new Content();
            Settings = new Settings();
        }

        public Content Content { get; private set; }

        public Settings Settings { get; private set; }
    }

    public sealed class Content
    {
        public double ActualWidth
        {
            get { return 480; }
        }

        public double ActualHeight
        {
            get { return 800; }
        }

        public int ScaleFactor
        {
            get { return 100; }
        }
    }

    public sealed class Settings
    {
        /// <summary>
        /// Setting these flags changes nothing in this stub, unlike the phone, where they turn on
        /// the frame rate counter, the redraw region overlay and the cache visualization.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }

        public bool EnableRedrawRegions { get; set; }

        public bool EnableCacheVisualization { get; set; }
    }
}
