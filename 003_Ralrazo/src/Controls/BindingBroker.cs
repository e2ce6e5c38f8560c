/*
 * Holds a single value outside the visual tree. SetBinding attaches a binding to the Value
 * dependency property, and callers read the bound result back from Value.
 */
using System.Windows;
using System.Windows.Data;

namespace Ralrazo.Controls
{
    public class BindingBroker : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty
		.Register("Value", typeof(object), typeof(BindingBroker), new PropertyMetadata(null));
 
		public object Value
		{
		       get { return GetValue(ValueProperty); }
		       // The setter is private, so outside code changes Value only through the attached
		       // binding.
		       private set { SetValue(ValueProperty, value); }
		}
 
		public void SetBinding(Binding binding)
		{
		      BindingOperations.SetBinding(this, ValueProperty, binding);
		}
    }
}
