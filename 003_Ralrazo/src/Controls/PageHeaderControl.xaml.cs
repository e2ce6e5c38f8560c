/*
 * Page header control with a title and title colours set through three dependency properties. Each
 * property has a static change callback that copies the new value onto the matching element from
 * the XAML. The title goes to the title text block, the background to LayoutRoot and the
 * foreground to the title text. A null new value is ignored, so the element keeps whatever it
 * showed before.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;


namespace Ralrazo.Controls
{
    public partial class PageHeaderControl : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title",
                                                                                              typeof(string), typeof(PageHeaderControl), new PropertyMetadata(OnTitleChanged));
        /// <summary>
        /// Runs on each change of Title and pushes the new value into the text block.
        /// </summary>
        private static void OnTitleChanged(DependencyObject d,
                                           DependencyPropertyChangedEventArgs e)
        {
            var pageHeaderControl = d as PageHeaderControl;
            if (pageHeaderControl != null)
            {
                var title = e.NewValue as string;
                // A null title leaves the previous text on screen rather than clearing it.
                if (title != null)
                {
                    // Upper-cased with the invariant culture, so "Profile" becomes "PROFILE" the
                    // same way under every device culture.
                    pageHeaderControl.PageTitleTextBlock.Text =title.ToUpper(CultureInfo.InvariantCulture);
                }
            }
        }
        public string Title
        {
            // The getter returns the raw value as set, not the upper-cased text that is displayed.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        
        public static readonly DependencyProperty TitleBackgroundProperty = DependencyProperty.Register("TitleBackground",
                                                                                              typeof(Brush), typeof(PageHeaderControl), new PropertyMetadata(OnTitleBackgroundChanged));

        private static void OnTitleBackgroundChanged(DependencyObject d,
                                   DependencyPropertyChangedEventArgs e)
        {
            var pageHeaderControl = d as PageHeaderControl;
            if (pageHeaderControl != null)
            {
                var background = e.NewValue as Brush;
                // Setting the property to null leaves LayoutRoot with its previous background
                // brush.
                if (background != null)
                {
                    pageHeaderControl.LayoutRoot.Background = background;
                }
            }
        }

        public Brush TitleBackground
        {
            get { return (Brush)GetValue(TitleBackgroundProperty); }
            set { SetValue(TitleBackgroundProperty, value); }
        }

        public static readonly DependencyProperty TitleForegroundProperty = DependencyProperty.Register("TitleForeground",
                                                                                              typeof(Brush), typeof(PageHeaderControl), new PropertyMetadata(OnTitleForegroundChanged));

        private static void OnTitleForegroundChanged(DependencyObject d,
                                   DependencyPropertyChangedEventArgs e)
        {
            var pageHeaderControl = d as PageHeaderControl;
            if (pageHeaderControl != null)
            {
                var foreground = e.NewValue as Brush;
                // Setting the property to null leaves the title text with its previous foreground
                // brush.
                if (foreground != null)
                {
                    pageHeaderControl.PageTitleTextBlock.Foreground = foreground;
                }
            }
        }

        public Brush TitleForeground
        {
            get { return (Brush)GetValue(TitleForegroundProperty); }
            set { SetValue(TitleForegroundProperty, value); }
        }


        public PageHeaderControl()
        {
            InitializeComponent();
        }

       
    }
}
