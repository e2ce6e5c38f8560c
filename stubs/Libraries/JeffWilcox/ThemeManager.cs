// Stand-in for Jeff Wilcox's phone theme manager (in the phone's Microsoft.Phone.Controls namespace,
// as the app names it): ToLightTheme puts the light theme's brushes in the application's resources,
// over the phone's own (dark) ones.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Phone.Controls
{
    public enum ThemeManagerOverrideOptions
    {
        None
    }

    public static class ThemeManager
    {
        /// <summary>What else the theme change may recolour (system tray, app bar); None is nothing else.</summary>
        public static ThemeManagerOverrideOptions OverrideOptions { get; set; }

        public static void ToLightTheme()
        {
            ResourceDictionary resources = Application.Current.Resources;
            resources["PhoneForegroundBrush"] = new SolidColorBrush(Colors.Black);
            resources["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.White);
            resources["PhoneSubtleBrush"] = new SolidColorBrush(Color.FromArgb(102, 0, 0, 0));
            resources["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
            resources["PhoneDisabledBrush"] = new SolidColorBrush(Color.FromArgb(77, 0, 0, 0));
        }
    }
}
