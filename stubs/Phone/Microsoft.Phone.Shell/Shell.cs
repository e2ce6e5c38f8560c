// Stand-in for Microsoft.Phone.Shell: the application service (lifetime events the Host raises, State),
// the application bar (buttons and menu items raise Click), the system tray and the start tiles (which
// keep what was set: an update sets the properties it gives that the tile's template has; the primary
// tile's template is the one WMAppManifest.xml names).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved)
        {
            IsApplicationInstancePreserved = isApplicationInstancePreserved;
        }

        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        private readonly Dictionary<string, object> state = new Dictionary<string, object>();

        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// An in-memory dictionary here that nothing serializes; on the phone State is serialized
        /// when the app is tombstoned and given back on activation.
        /// </summary>
        public IDictionary<string, object> State
        {
            get { return state; }
        }

        /// <summary>
        /// Only stored here; on the phone Disabled keeps the screen from locking while the user is
        /// idle.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        /// <summary>
        /// Only stored here; on the phone Disabled lets the app keep running under the lock screen.
        /// </summary>
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>Stand-in hook for the Host: the app is started from the start screen.</summary>
        public void RaiseLaunching()
        {
            if (Launching != null)
            {
                Launching(this, new LaunchingEventArgs());
            }
        }

        /// <summary>
        /// Stand-in hook for the Host: the user leaves the app (the page is left for outside, then
        /// Deactivated).
        /// </summary>
        public void RaiseDeactivated()
        {
            var frame = Application.Current != null ? Application.Current.RootVisual as Frame : null;
            if (frame != null)
            {
                frame.LeaveApp(System.Windows.Navigation.NavigationMode.New);
            }

            if (Deactivated != null)
            {
                Deactivated(this, new DeactivatedEventArgs());
            }
        }

        /// <summary>Stand-in hook for the Host: the user comes back (Activated, then the page is shown again).</summary>
        public void RaiseActivated(bool isApplicationInstancePreserved)
        {
            if (Activated != null)
            {
                Activated(this, new ActivatedEventArgs(isApplicationInstancePreserved));
            }

            var frame = Application.Current != null ? Application.Current.RootVisual as Frame : null;
            if (frame != null)
            {
                frame.ReturnToApp();
            }
        }

        /// <summary>Stand-in hook for the Host: the app closes (also raised by the back key on the first page).</summary>
        public void RaiseClosing()
        {
            if (Closing != null)
            {
                Closing(this, new ClosingEventArgs());
            }

            System.IO.IsolatedStorage.IsolatedStorageSettings.SaveOnClose();
        }
    }

    public enum ApplicationBarMode
    {
        Default,
        Minimized
    }

    public class ApplicationBarStateChangedEventArgs : EventArgs
    {
        public ApplicationBarStateChangedEventArgs(bool isMenuVisible)
        {
            IsMenuVisible = isMenuVisible;
        }

        public bool IsMenuVisible { get; private set; }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }

        double Opacity { get; set; }

        bool IsMenuEnabled { get; set; }

        Color BackgroundColor { get; set; }

        Color ForegroundColor { get; set; }

        ApplicationBarMode Mode { get; set; }

        IList Buttons { get; }

        IList MenuItems { get; }

        event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;
    }

    public interface IApplicationBarMenuItem
    {
        bool IsEnabled { get; set; }

        string Text { get; set; }

        event EventHandler Click;
    }

    public interface IApplicationBarIconButton : IApplicationBarMenuItem
    {
        Uri IconUri { get; set; }
    }

    [ContentProperty("Buttons")]
    public sealed class ApplicationBar : IApplicationBar
    {
        /// <summary>
        /// Plain lists here that take any number of items; the phone's application bar takes at
        /// most four buttons.
        /// </summary>
        private readonly List<object> buttons = new List<object>();
        private readonly List<object> menuItems = new List<object>();

        public ApplicationBar()
        {
            IsVisible = true;
            IsMenuEnabled = true;
            Opacity = 1.0;
        }

        public bool IsVisible { get; set; }

        public double Opacity { get; set; }

        public bool IsMenuEnabled { get; set; }

        public Color BackgroundColor { get; set; }

        public Color ForegroundColor { get; set; }

        public ApplicationBarMode Mode { get; set; }

        public double DefaultSize
        {
            get { return 72; }
        }

        public double MiniSize
        {
            get { return 30; }
        }

        public IList Buttons
        {
            get { return buttons; }
        }

        public IList MenuItems
        {
            get { return menuItems; }
        }

        /// <summary>
        /// Never raised in this stub; on the phone it fires when the menu opens or closes.
        /// </summary>
        public event EventHandler<ApplicationBarStateChangedEventArgs> StateChanged;
    }

    public class ApplicationBarMenuItem : IApplicationBarMenuItem
    {
        public ApplicationBarMenuItem()
        {
            IsEnabled = true;
        }

        public ApplicationBarMenuItem(string text)
            : this()
        {
            Text = text;
        }

        public bool IsEnabled { get; set; }

        public string Text { get; set; }

        public event EventHandler Click;

        /// <summary>Stand-in hook for the Host: the item is tapped (raises Click).</summary>
        public void PerformClick()
        {
            // Raised even when IsEnabled is false; on the phone a disabled item cannot be tapped.
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem, IApplicationBarIconButton
    {
        public ApplicationBarIconButton()
        {
        }

        public ApplicationBarIconButton(Uri iconUri)
        {
            IconUri = iconUri;
        }

        public Uri IconUri { get; set; }
    }

    /// <summary>
    /// Plain properties here, so XAML cannot bind them as it can the phone's dependency properties,
    /// and nothing is drawn.
    /// </summary>
    public class ProgressIndicator : DependencyObject
    {
        public bool IsVisible { get; set; }

        public bool IsIndeterminate { get; set; }

        public string Text { get; set; }

        public double Value { get; set; }
    }

    public class SystemTray : DependencyObject
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));

        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.RegisterAttached("Opacity", typeof(double), typeof(SystemTray), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ProgressIndicatorProperty =
            DependencyProperty.RegisterAttached("ProgressIndicator", typeof(ProgressIndicator), typeof(SystemTray), null);

        private static bool isVisible = true;

        public static bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        public static double Opacity { get; set; }

        public static Color BackgroundColor { get; set; }

        public static Color ForegroundColor { get; set; }

        public static ProgressIndicator ProgressIndicator { get; set; }

        public static bool GetIsVisible(DependencyObject element)
        {
            return (bool)element.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(DependencyObject element, bool isVisible)
        {
            element.SetValue(IsVisibleProperty, isVisible);
            IsVisible = isVisible;
        }

        public static double GetOpacity(DependencyObject element)
        {
            return (double)element.GetValue(OpacityProperty);
        }

        public static void SetOpacity(DependencyObject element, double opacity)
        {
            element.SetValue(OpacityProperty, opacity);
        }

        public static ProgressIndicator GetProgressIndicator(DependencyObject element)
        {
            return (ProgressIndicator)element.GetValue(ProgressIndicatorProperty);
        }

        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator)
        {
            element.SetValue(ProgressIndicatorProperty, progressIndicator);
            ProgressIndicator = progressIndicator;
        }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }

        public int? Count { get; set; }

        public string BackTitle { get; set; }

        public Uri BackBackgroundImage { get; set; }

        public string BackContent { get; set; }
    }

    public class IconicTileData : ShellTileData
    {
        public int? Count { get; set; }

        public Color BackgroundColor { get; set; }

        public Uri IconImage { get; set; }

        public Uri SmallIconImage { get; set; }

        public string WideContent1 { get; set; }

        public string WideContent2 { get; set; }

        public string WideContent3 { get; set; }
    }

    public class CycleTileData : ShellTileData
    {
        public int? Count { get; set; }

        public Uri SmallBackgroundImage { get; set; }

        public IEnumerable<Uri> CycleImages { get; set; }
    }

    public class FlipTileData : ShellTileData
    {
        public int? Count { get; set; }

        public Uri SmallBackgroundImage { get; set; }

        public Uri BackgroundImage { get; set; }

        public Uri WideBackgroundImage { get; set; }

        public string BackTitle { get; set; }

        public string BackContent { get; set; }

        public Uri BackBackgroundImage { get; set; }
    }

    public sealed class ShellTile
    {
        private static readonly List<ShellTile> Tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative)) { Data = PrimaryTemplate() } };

        private ShellTile(Uri navigationUri)
        {
            NavigationUri = navigationUri;
        }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get
            {
                lock (Tiles)
                {
                    return Tiles.ToList();
                }
            }
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>Stand-in hook for the Host: the data the tile was last created or updated with.</summary>
        public ShellTileData Data { get; private set; }

        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            lock (Tiles)
            {
                // Duplicates are added and supportsWideTile is ignored here; on the phone a second
                // tile with the same NavigationUri throws, and creating a tile takes the user to
                // the start screen.
                Tiles.Add(new ShellTile(navigationUri) { Data = initialData });
            }
        }

        public void Update(ShellTileData data)
        {
            if (Data == null)
            {
                Data = data;
                return;
            }

            foreach (System.Reflection.PropertyInfo given in data.GetType().GetProperties())
            {
                System.Reflection.PropertyInfo kept = Data.GetType().GetProperty(given.Name);
                if (kept != null && given.GetValue(data) != null)
                {
                    kept.SetValue(Data, given.GetValue(data));
                }
            }
        }

        /// <summary>Empty data of the primary tile's template (TemplateCycle: CycleTileData), if the
        /// manifest names one.</summary>
        private static ShellTileData PrimaryTemplate()
        {
            System.Xml.Linq.XElement template = System.Xml.Linq.XDocument.Load("WMAppManifest.xml").Descendants("PrimaryToken").SelectMany(token => token.Elements()).FirstOrDefault();
            return template == null ? null
                : (ShellTileData)Activator.CreateInstance(Type.GetType("Microsoft.Phone.Shell." + template.Name.LocalName.Substring("Template".Length) + "TileData"));
        }

        public void Delete()
        {
            lock (Tiles)
            {
                // Any tile is removed here, the primary one included; the phone does not let the
                // primary tile be deleted.
                Tiles.Remove(this);
            }
        }
    }
}
