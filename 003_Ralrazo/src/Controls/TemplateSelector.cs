namespace Ralrazo.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Shows its content with the template the subclass picks for it.
    /// </summary>
    public abstract class TemplateSelector : ContentControl
    {
        public abstract DataTemplate SelectTemplate(object item, DependencyObject container);

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            this.ContentTemplate = this.SelectTemplate(newContent, this);
        }
    }
}
