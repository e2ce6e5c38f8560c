// Stand-in for Silverlight's everyday controls: TextBlock, TextBox, PasswordBox, Image, Button,
// HyperlinkButton, CheckBox, RadioButton (groups), ProgressBar, Slider, ScrollViewer, ViewportControl.
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls
{
    [ContentProperty("Inlines")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(20.0));

        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), null);

        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));

        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextBlock), new PropertyMetadata(FontStyles.Normal));

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));

        public static readonly DependencyProperty TextTrimmingProperty =
            DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), null);

        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));

        private readonly InlineCollection inlines = new InlineCollection(null);

        /// <summary>The text set, or else the text of its runs.</summary>
        public string Text
        {
            get
            {
                var text = (string)GetValue(TextProperty);
                if (string.IsNullOrEmpty(text) && inlines.Count > 0)
                {
                    var all = new StringBuilder();
                    foreach (Inline inline in inlines)
                    {
                        all.Append(inline.PlainText);
                    }

                    return all.ToString();
                }

                return text;
            }

            set
            {
                // Setting Text in this stub only empties Inlines and stores the string, unlike
                // Silverlight, which replaces Inlines with a single Run that holds the new text;
                // here Inlines stays empty after the set.
                inlines.Clear();
                SetValue(TextProperty, value);
            }
        }

        public InlineCollection Inlines
        {
            get { return inlines; }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public TextTrimming TextTrimming
        {
            get { return (TextTrimming)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public FontStretch FontStretch { get; set; }

        public Thickness Padding { get; set; }

        public double LineHeight { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty, OnTextChanged));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBox), null);

        public static readonly DependencyProperty AcceptsReturnProperty =
            DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TextBox), null);

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), new PropertyMetadata(TextWrapping.NoWrap));

        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBox), null);

        public static readonly DependencyProperty InputScopeProperty =
            DependencyProperty.Register("InputScope", typeof(InputScope), typeof(TextBox), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty) ?? string.Empty; }
            set { SetValue(TextProperty, value ?? string.Empty); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public bool AcceptsReturn
        {
            get { return (bool)GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public InputScope InputScope
        {
            get { return (InputScope)GetValue(InputScopeProperty); }
            set { SetValue(InputScopeProperty, value); }
        }

        public int SelectionStart { get; set; }

        public int SelectionLength { get; set; }

        public string SelectedText
        {
            get
            {
                string text = Text;
                int start = Math.Min(SelectionStart, text.Length);
                return text.Substring(start, Math.Min(SelectionLength, text.Length - start));
            }
        }

        public Brush SelectionBackground { get; set; }

        public Brush SelectionForeground { get; set; }

        public Brush CaretBrush { get; set; }

        public event TextChangedEventHandler TextChanged;

        public event RoutedEventHandler SelectionChanged;

        /// <summary>
        /// Select stores start and length exactly as given and never raises SelectionChanged,
        /// unlike Silverlight, which throws ArgumentOutOfRangeException for a negative start or
        /// length and raises SelectionChanged when the selection moves.
        /// </summary>
        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
        }

        public void SelectAll()
        {
            Select(0, Text.Length);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (TextBox)d;
            int length = box.Text == null ? 0 : box.Text.Length;
            if (box.SelectionStart > length)
            {
                box.SelectionStart = length;
            }

            if (box.TextChanged != null)
            {
                box.TextChanged(box, new TextChangedEventArgs { OriginalSource = box });
            }
        }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata(string.Empty, OnPasswordChanged));

        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(PasswordBox), null);

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value ?? string.Empty); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public char PasswordChar { get; set; }

        public event RoutedEventHandler PasswordChanged;

        /// <summary>
        /// The body is empty in this stub, so nothing is selected, unlike Silverlight, where
        /// SelectAll selects every character of the password.
        /// </summary>
        public void SelectAll()
        {
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (PasswordBox)d;
            if (box.PasswordChanged != null)
            {
                box.PasswordChanged(box, new RoutedEventArgs { OriginalSource = box });
            }
        }
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), new PropertyMetadata(OnSourceChanged));

        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Stretch Stretch
        {
            get { return (Stretch)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public event EventHandler<RoutedEventArgs> ImageOpened;

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        private void SourceOpened(object sender, RoutedEventArgs e)
        {
            if (ImageOpened != null && ReferenceEquals(sender, Source))
            {
                ImageOpened(this, e);
            }
        }

        private void SourceFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (ImageFailed != null && ReferenceEquals(sender, Source))
            {
                ImageFailed(this, e);
            }
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (Image)d;
            var old = e.OldValue as BitmapImage;
            if (old != null)
            {
                old.ImageOpened -= image.SourceOpened;
                old.ImageFailed -= image.SourceFailed;
            }

            var now = e.NewValue as BitmapImage;
            if (now != null)
            {
                now.ImageOpened += image.SourceOpened;
                now.ImageFailed += image.SourceFailed;
            }
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }

        public string TargetName { get; set; }

        /// <summary>Click, then the app's frame goes to NavigateUri when it is set.</summary>
        protected override void OnClick()
        {
            base.OnClick();
            var frame = Application.Current.RootVisual as Frame;
            if (NavigateUri != null && frame != null)
            {
                frame.Navigate(NavigateUri);
            }
        }
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButton), null);

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        protected internal override void OnToggle()
        {
            IsChecked = true;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            foreach (RadioButton other in GroupMembers())
            {
                if (!ReferenceEquals(other, this) && other.IsChecked == true)
                {
                    other.IsChecked = false;
                }
            }

            base.OnChecked(e);
        }

        /// <summary>Buttons with the same group name under the same root, or else the same parent.</summary>
        private IEnumerable<RadioButton> GroupMembers()
        {
            UIElement root = this;
            if (string.IsNullOrEmpty(GroupName))
            {
                root = visualParent;
            }
            else
            {
                while (root.visualParent != null)
                {
                    root = root.visualParent;
                }
            }

            var found = new List<RadioButton>();
            if (root != null)
            {
                Collect(root, found);
            }

            return found;
        }

        private void Collect(UIElement element, List<RadioButton> found)
        {
            var radio = element as RadioButton;
            if (radio != null && radio.GroupName == GroupName)
            {
                found.Add(radio);
            }

            var framework = element as FrameworkElement;
            if (framework != null)
            {
                foreach (UIElement child in framework.VisualChildren)
                {
                    Collect(child, found);
                }
            }
        }
    }

    public class ProgressBar : RangeBase
    {
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(ProgressBar), null);

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }
    }

    public class Slider : RangeBase
    {
        public Orientation Orientation { get; set; }
    }

    public sealed class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Visible));

        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), new PropertyMetadata(ScrollBarVisibility.Disabled));

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); }
            set { SetValue(HorizontalScrollBarVisibilityProperty, value); }
        }

        public double VerticalOffset { get; private set; }

        public double HorizontalOffset { get; private set; }

        public double ViewportHeight
        {
            get { return ActualHeight; }
        }

        public double ViewportWidth
        {
            get { return ActualWidth; }
        }

        /// <summary>
        /// The extent here is the viewer's own ActualHeight, as ExtentWidth is its ActualWidth,
        /// unlike Silverlight, where the extent is the size of the scrolled content.
        /// </summary>
        public double ExtentHeight
        {
            get { return ActualHeight; }
        }

        public double ExtentWidth
        {
            get { return ActualWidth; }
        }

        /// <summary>
        /// The scrollable height and width are fixed at 0 in this stub, unlike Silverlight, which
        /// gives the extent minus the viewport (never less than 0).
        /// </summary>
        public double ScrollableHeight
        {
            get { return 0; }
        }

        public double ScrollableWidth
        {
            get { return 0; }
        }

        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility visibility)
        {
            element.SetValue(VerticalScrollBarVisibilityProperty, visibility);
        }

        public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element)
        {
            return (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty);
        }

        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility visibility)
        {
            element.SetValue(HorizontalScrollBarVisibilityProperty, visibility);
        }

        public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element)
        {
            return (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty);
        }

        /// <summary>
        /// The offset is stored as given, with no clamping and no movement of the content, unlike
        /// Silverlight, which limits it to the range from 0 to ScrollableHeight or ScrollableWidth
        /// and scrolls the content.
        /// </summary>
        public void ScrollToVerticalOffset(double offset)
        {
            VerticalOffset = offset;
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            HorizontalOffset = offset;
        }
    }
}
