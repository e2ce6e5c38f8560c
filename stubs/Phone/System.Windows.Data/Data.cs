// Stand-in for Silverlight's System.Windows.Data bindings: the source is the inherited DataContext (or
// ElementName, Source, RelativeSource Self); the target follows INotifyPropertyChanged (and the
// properties of a source element); TwoWay writes the target's new value back to the source at once.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3
    }

    public enum UpdateSourceTrigger
    {
        Default = 0,
        PropertyChanged = 1,
        Explicit = 3
    }

    public enum RelativeSourceMode
    {
        TemplatedParent = 1,
        Self = 2
    }

    public class RelativeSource
    {
        public RelativeSource()
        {
        }

        public RelativeSource(RelativeSourceMode mode)
        {
            Mode = mode;
        }

        public RelativeSourceMode Mode { get; set; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public object FallbackValue { get; set; }

        public object TargetNullValue { get; set; }

        public string StringFormat { get; set; }
    }

    public class Binding : BindingBase
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
        }

        public Binding(string path)
            : this()
        {
            if (path != null)
            {
                Path = new PropertyPath(path);
            }
        }

        public PropertyPath Path { get; set; }

        public BindingMode Mode { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public CultureInfo ConverterCulture { get; set; }

        public string ElementName { get; set; }

        public object Source { get; set; }

        public RelativeSource RelativeSource { get; set; }

        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }

        /// <summary>
        /// Neither this nor NotifyOnValidationError is ever read: a setter that throws during
        /// write-back is only logged, while Silverlight, with ValidatesOnExceptions set, turns the
        /// exception into a validation error on the target and, with NotifyOnValidationError,
        /// raises BindingValidationError.
        /// </summary>
        public bool ValidatesOnExceptions { get; set; }

        public bool NotifyOnValidationError { get; set; }
    }

    public abstract class BindingExpressionBase
    {
    }

    public static class BindingOperations
    {
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, BindingBase binding)
        {
            return target.SetBindingCore(dp, (Binding)binding);
        }
    }

    public sealed class BindingExpression : BindingExpressionBase
    {
        private readonly DependencyObject target;
        private readonly DependencyProperty property;
        private readonly PropertyInfo clrProperty;
        private readonly List<Action> unsubscribe = new List<Action>();
        private object leafOwner;
        private PropertyInfo leafProperty;
        private bool updatingSource;
        private bool detached;

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            ParentBinding = binding;
        }

        internal BindingExpression(DependencyObject target, PropertyInfo clrProperty, Binding binding)
        {
            this.target = target;
            this.clrProperty = clrProperty;
            ParentBinding = binding;
        }

        public Binding ParentBinding { get; private set; }

        public object DataItem { get; private set; }

        internal bool IsUpdatingTarget { get; private set; }

        internal bool UsesDataContext
        {
            get { return ParentBinding.Source == null && ParentBinding.ElementName == null && ParentBinding.RelativeSource == null; }
        }

        private Type TargetType
        {
            get { return property != null ? property.PropertyType : clrProperty.PropertyType; }
        }

        public void UpdateSource()
        {
            WriteBack(property != null ? target.GetValue(property) : clrProperty.GetValue(target), true);
        }

        internal void Detach()
        {
            detached = true;
            Unsubscribe();
        }

        internal void Refresh()
        {
            if (detached || updatingSource)
            {
                return;
            }

            if (!target.CheckAccess())
            {
                target.Dispatcher.BeginInvoke(Refresh);
                return;
            }

            Unsubscribe();
            leafOwner = null;
            leafProperty = null;
            object source = ResolveSource();
            DataItem = source;
            if (source == null)
            {
                return;
            }

            string path = ParentBinding.Path != null ? ParentBinding.Path.Path : null;
            object value = source;
            bool resolved = true;
            if (!string.IsNullOrEmpty(path) && path != ".")
            {
                // Splitting on every dot leaves parenthesised attached-property steps such as
                // (Grid.Row), and any dot inside an indexer key, broken apart, so those pieces are
                // looked up as names that keep their parenthesis or bracket; Silverlight's
                // PropertyPath reads attached properties written in parentheses.
                string[] parts = path.Split('.');
                for (int i = 0; i < parts.Length; i++)
                {
                    if (value == null)
                    {
                        resolved = false;
                        break;
                    }

                    // Change handlers are attached whatever the Mode, so a OneTime binding keeps
                    // following its source just like OneWay, while Silverlight reads a OneTime
                    // source only once.
                    Subscribe(value, parts[i]);
                    if (i == parts.Length - 1)
                    {
                        leafOwner = value;
                        leafProperty = FindProperty(value.GetType(), parts[i]);
                    }

                    if (!TryGet(value, parts[i], out value))
                    {
                        resolved = false;
                        value = null;
                        break;
                    }
                }
            }

            if (!resolved)
            {
                if (ParentBinding.FallbackValue != null)
                {
                    SetTarget(ParentBinding.FallbackValue);
                }

                return;
            }

            if (ParentBinding.Converter != null)
            {
                value = ParentBinding.Converter.Convert(value, TargetType, ParentBinding.ConverterParameter, ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
                if (value == DependencyProperty.UnsetValue)
                {
                    return;
                }
            }

            if (value == null && ParentBinding.TargetNullValue != null)
            {
                value = ParentBinding.TargetNullValue;
            }

            if (ParentBinding.StringFormat != null && value != null)
            {
                string format = ParentBinding.StringFormat;
                value = string.Format(CultureInfo.CurrentCulture, format.Contains("{0") ? format : "{0:" + format + "}", value);
            }

            SetTarget(value);
        }

        internal void OnTargetChanged(object value)
        {
            // Default is handled like PropertyChanged, so a TwoWay TextBox.Text binding writes
            // back on every change, while Silverlight's default for TextBox.Text waits until the
            // box loses focus.
            if (IsUpdatingTarget || ParentBinding.Mode != BindingMode.TwoWay || ParentBinding.UpdateSourceTrigger == UpdateSourceTrigger.Explicit)
            {
                return;
            }

            WriteBack(value, false);
        }

        private void WriteBack(object value, bool explicitly)
        {
            if (leafOwner == null || leafProperty == null || !leafProperty.CanWrite)
            {
                return;
            }

            try
            {
                if (ParentBinding.Converter != null)
                {
                    value = ParentBinding.Converter.ConvertBack(value, leafProperty.PropertyType, ParentBinding.ConverterParameter, ParentBinding.ConverterCulture ?? CultureInfo.CurrentCulture);
                }

                object converted;
                if (XamlValues.TryConvertValue(value, leafProperty.PropertyType, out converted))
                {
                    updatingSource = true;
                    try
                    {
                        leafProperty.SetValue(leafOwner, converted);
                    }
                    finally
                    {
                        updatingSource = false;
                    }
                }
            }
            catch (TargetInvocationException e)
            {
                // As on the phone, a source that refuses the value leaves the binding as it is.
                System.Diagnostics.Debug.WriteLine("Binding could not write back: " + e.InnerException);
            }
        }

        private void SetTarget(object value)
        {
            object converted;
            if (!XamlValues.TryConvertValue(value, TargetType, out converted))
            {
                return;
            }

            IsUpdatingTarget = true;
            try
            {
                if (property != null)
                {
                    target.SetValueCore(property, converted);
                }
                else
                {
                    clrProperty.SetValue(target, converted);
                }
            }
            finally
            {
                IsUpdatingTarget = false;
            }
        }

        private object ResolveSource()
        {
            Binding binding = ParentBinding;
            if (binding.Source != null)
            {
                return binding.Source;
            }

            if (binding.RelativeSource != null)
            {
                // TemplatedParent gives no source here, so such bindings never set their target,
                // while Silverlight resolves it to the control whose template holds the target.
                return binding.RelativeSource.Mode == RelativeSourceMode.Self ? target : null;
            }

            if (binding.ElementName != null)
            {
                for (DependencyObject d = target; d != null; d = d.InheritanceParent)
                {
                    var element = d as FrameworkElement;
                    if (element != null)
                    {
                        return element.FindName(binding.ElementName);
                    }
                }

                object found;
                return target.XamlScope != null && target.XamlScope.TryFind(binding.ElementName, out found) ? found : null;
            }

            if (property == FrameworkElement.DataContextProperty)
            {
                DependencyObject parent = target.InheritanceParent;
                return parent != null ? parent.GetValue(FrameworkElement.DataContextProperty) : null;
            }

            return target.GetValue(FrameworkElement.DataContextProperty);
        }

        private void Subscribe(object source, string part)
        {
            string name = part;
            int bracket = name.IndexOf('[');
            if (bracket >= 0)
            {
                name = name.Substring(0, bracket);
            }

            var notifier = source as INotifyPropertyChanged;
            if (notifier != null)
            {
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (name.Length == 0 && e.PropertyName == "Item[]"))
                    {
                        Refresh();
                    }
                };
                notifier.PropertyChanged += handler;
                unsubscribe.Add(() => notifier.PropertyChanged -= handler);
            }

            var dependencyObject = source as DependencyObject;
            if (dependencyObject != null)
            {
                DependencyProperty sourceProperty = DependencyProperty.Find(source.GetType(), name);
                if (sourceProperty != null)
                {
                    Action<DependencyObject, DependencyProperty> handler = (d, p) =>
                    {
                        if (p == sourceProperty)
                        {
                            Refresh();
                        }
                    };
                    dependencyObject.ValueChanged += handler;
                    unsubscribe.Add(() => dependencyObject.ValueChanged -= handler);
                }
            }
        }

        private void Unsubscribe()
        {
            foreach (Action action in unsubscribe)
            {
                action();
            }

            unsubscribe.Clear();
        }

        private static bool TryGet(object source, string part, out object value)
        {
            value = null;
            string name = part;
            string index = null;
            int bracket = part.IndexOf('[');
            if (bracket >= 0)
            {
                name = part.Substring(0, bracket);
                index = part.Substring(bracket + 1, part.IndexOf(']') - bracket - 1);
            }

            object current = source;
            if (name.Length > 0)
            {
                PropertyInfo info = FindProperty(source.GetType(), name);
                if (info != null)
                {
                    current = info.GetValue(source);
                }
                else
                {
                    var dependencyObject = source as DependencyObject;
                    DependencyProperty dp = dependencyObject != null ? DependencyProperty.Find(source.GetType(), name) : null;
                    if (dp == null)
                    {
                        return false;
                    }

                    current = dependencyObject.GetValue(dp);
                }
            }

            if (index != null && current != null)
            {
                int number;
                var list = current as IList;
                if (list != null && int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    current = number >= 0 && number < list.Count ? list[number] : null;
                }
                else
                {
                    PropertyInfo indexer = current.GetType().GetProperty("Item");
                    if (indexer == null)
                    {
                        return false;
                    }

                    object key = index;
                    ParameterInfo[] parameters = indexer.GetIndexParameters();
                    if (parameters.Length == 1 && parameters[0].ParameterType == typeof(int))
                    {
                        key = int.Parse(index, CultureInfo.InvariantCulture);
                    }

                    current = indexer.GetValue(current, new[] { key });
                }
            }

            value = current;
            return true;
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo info = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null && info.GetIndexParameters().Length == 0)
                {
                    return info;
                }
            }

            foreach (Type face in type.GetInterfaces())
            {
                PropertyInfo info = face.GetProperty(name);
                if (info != null)
                {
                    return info;
                }
            }

            return null;
        }
    }
}
