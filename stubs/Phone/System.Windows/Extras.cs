// Stand-in for smaller Silverlight System.Windows members: the clipboard (kept in memory), visual
// states (nothing to show), template parts, font stretches and routed event identifiers.
using System.Windows.Controls;

namespace System.Windows
{
    public static class Clipboard
    {
        private static string text;

        public static void SetText(string text)
        {
            Clipboard.text = text;
        }

        public static string GetText()
        {
            return text ?? string.Empty;
        }

        public static bool ContainsText()
        {
            return !string.IsNullOrEmpty(text);
        }
    }

    public class VisualStateManager : DependencyObject
    {
        /// <summary>
        /// Always true here, whereas Silverlight returns false when the control has no template or
        /// the state name is not found in it.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }

        public Type Type { get; set; }
    }

    public struct FontStretch
    {
        internal FontStretch(int stretch)
            : this()
        {
            Stretch = stretch;
        }

        internal int Stretch { get; private set; }
    }

    public static class FontStretches
    {
        public static FontStretch Normal { get { return new FontStretch(5); } }

        public static FontStretch Condensed { get { return new FontStretch(3); } }
    }

    /// <summary>Names a routed event for AddHandler.</summary>
    public sealed class RoutedEvent
    {
        internal RoutedEvent(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }
}
