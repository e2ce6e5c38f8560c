namespace Ralrazo.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// The app's text box.
    /// </summary>
    public class RalrazoTextBoxControl : TextBox
    {
        public void FocusOnTextBox()
        {
            this.Focus();
        }
    }
}
