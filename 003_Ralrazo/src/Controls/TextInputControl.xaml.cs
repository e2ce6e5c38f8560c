/*
 * Holds a text box and a password box, and IsPassword shows one and collapses the other. A new
 * Text value is copied into both boxes, so switching modes keeps the given text. GetText reads
 * whichever box is visible, and IsEmpty and IsDirty build on it.
 */
namespace Ralrazo.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A text field, or a password field when IsPassword is set.
    /// </summary>
    public partial class TextInputControl : UserControl
    {
        /// <summary>
        /// The text the field was given (from its binding); the user's edits make it dirty.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextInputControl), new PropertyMetadata(null, OnTextChanged));

        public TextInputControl()
        {
            this.InitializeComponent();
        }

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        public PasswordBox PasswordBox
        {
            get { return this.InputPasswordBox; }
        }

        public bool IsPassword
        {
            get
            {
                return this.InputPasswordBox.Visibility == Visibility.Visible;
            }

            set
            {
                this.InputPasswordBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.InputTextBox.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string GetText()
        {
            // A null from either box reads as empty, so IsEmpty and IsDirty never see null.
            return (this.IsPassword ? this.InputPasswordBox.Password : this.InputTextBox.Text) ?? string.Empty;
        }

        public bool IsEmpty()
        {
            return this.GetText().Length == 0;
        }

        public bool IsDirty()
        {
            // Example: with Text null and nothing typed, "" equals "", so the field is not dirty;
            // typing "a" makes it dirty, and deleting it again makes it clean.
            return this.GetText() != (this.Text ?? string.Empty);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TextInputControl)d;
            // Both boxes get the value whatever the mode, so IsPassword may be set before or after
            // Text.
            control.InputTextBox.Text = (string)e.NewValue;
            control.InputPasswordBox.Password = (string)e.NewValue;
        }
    }
}
