namespace Ralrazo.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A text field, or a password field when IsPassword is set.
    /// </summary>
    public partial class TextInputControl : UserControl
    {
        public TextInputControl()
        {
            this.InitializeComponent();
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
            return this.IsPassword ? this.InputPasswordBox.Password : this.InputTextBox.Text;
        }
    }
}
