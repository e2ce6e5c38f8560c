/*
 * A user control exposing a string Text dependency property, empty by default, for its own markup
 * to bind to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Ralrazo.Controls
{
    public partial class ProgressOverlay : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ProgressOverlay),
            new PropertyMetadata(string.Empty));

        public ProgressOverlay()
        {
            InitializeComponent();

            // Giving only the inner root this DataContext lets its bindings reach Text while the
            // control's own DataContext still inherits from its parent.
            LayoutRoot.DataContext = this;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}
