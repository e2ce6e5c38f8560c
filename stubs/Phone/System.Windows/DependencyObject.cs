// Stand-in for Silverlight's dependency property system: a value store per object with metadata
// defaults, changed callbacks, attached properties and the inherited DataContext.
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
        {
            PropertyChangedCallback = propertyChangedCallback;
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; set; }

        public PropertyChangedCallback PropertyChangedCallback { get; set; }
    }

    public class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        private static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> Registry =
            new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        private readonly object defaultValue;

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata;
            IsAttached = attached;
            defaultValue = metadata != null && metadata.DefaultValue != null
                ? metadata.DefaultValue
                : (propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null);
        }

        internal string Name { get; private set; }

        internal Type PropertyType { get; private set; }

        internal Type OwnerType { get; private set; }

        internal PropertyMetadata Metadata { get; private set; }

        internal bool IsAttached { get; private set; }

        /// <summary>Inherited down the element tree when not set locally (DataContext).</summary>
        internal bool Inherits { get; set; }

        internal object DefaultValue
        {
            get { return defaultValue; }
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        public PropertyMetadata GetMetadata(Type forType)
        {
            return Metadata;
        }

        private static DependencyProperty Add(DependencyProperty property)
        {
            lock (Registry)
            {
                Dictionary<string, DependencyProperty> byName;
                if (!Registry.TryGetValue(property.OwnerType, out byName))
                {
                    byName = new Dictionary<string, DependencyProperty>();
                    Registry[property.OwnerType] = byName;
                }

                byName[property.Name] = property;
            }

            return property;
        }

        /// <summary>Finds a property registered by the type or one of its base types.</summary>
        internal static DependencyProperty Find(Type ownerType, string name)
        {
            for (Type type = ownerType; type != null; type = type.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                lock (Registry)
                {
                    Dictionary<string, DependencyProperty> byName;
                    DependencyProperty property;
                    if (Registry.TryGetValue(type, out byName) && byName.TryGetValue(name, out property))
                    {
                        return property;
                    }
                }
            }

            return null;
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }

    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        private Dictionary<object, BindingExpression> bindings;

        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.Dispatcher; }
        }

        /// <summary>The name scope of the XAML this object was read from (set by the XAML reader).</summary>
        internal Markup.NameScope XamlScope { get; set; }

        /// <summary>Where an inherited value (DataContext) comes from when not set here.</summary>
        internal virtual DependencyObject InheritanceParent
        {
            get { return null; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (values.TryGetValue(dp, out value))
            {
                return value;
            }

            if (dp.Inherits)
            {
                DependencyObject parent = InheritanceParent;
                if (parent != null)
                {
                    return parent.GetValue(dp);
                }
            }

            return dp.DefaultValue;
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Stores a value of any type from any thread. There is no type check and no thread check,
        /// whereas Silverlight throws ArgumentException for a value the property's type cannot take
        /// and UnauthorizedAccessException for a call made off the UI thread.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            BindingExpression binding;
            if (bindings != null && bindings.TryGetValue(dp, out binding) && !binding.IsUpdatingTarget
                && binding.ParentBinding.Mode != BindingMode.TwoWay)
            {
                // A local value replaces a one-way binding, as on the phone.
                binding.Detach();
                bindings.Remove(dp);
            }

            SetValueCore(dp, value);
        }

        public void ClearValue(DependencyProperty dp)
        {
            object old = GetValue(dp);
            values.Remove(dp);
            object now = GetValue(dp);
            if (!Equals(old, now))
            {
                Changed(dp, old, now);
            }
        }

        internal void SetValueCore(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            bool hadLocal = values.ContainsKey(dp);
            values[dp] = value;
            if (!Equals(old, value) || (!hadLocal && dp.Inherits))
            {
                Changed(dp, old, value);
            }
        }

        /// <summary>Raised after any property value changes (bindings that read this object listen).</summary>
        internal event Action<DependencyObject, DependencyProperty> ValueChanged;

        private void Changed(DependencyProperty dp, object old, object now)
        {
            var args = new DependencyPropertyChangedEventArgs(dp, old, now);
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
            {
                dp.Metadata.PropertyChangedCallback(this, args);
            }

            OnPropertyValueChanged(args);

            BindingExpression binding;
            if (bindings != null && bindings.TryGetValue(dp, out binding))
            {
                binding.OnTargetChanged(now);
            }

            if (dp.Inherits)
            {
                OnInheritedValueChanged(dp);
            }

            Action<DependencyObject, DependencyProperty> changed = ValueChanged;
            if (changed != null)
            {
                changed(this, dp);
            }
        }

        internal virtual void OnPropertyValueChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>Refreshes bindings that read the inherited DataContext here and below.</summary>
        internal void OnInheritedValueChanged(DependencyProperty dp)
        {
            RefreshContextBindings();
            foreach (DependencyObject child in InheritanceChildren())
            {
                if (!child.values.ContainsKey(dp))
                {
                    child.OnInheritedValueChanged(dp);
                }
                else
                {
                    // A DataContext bound to the parent's DataContext has to be read again.
                    child.RefreshBinding(dp);
                }
            }
        }

        internal virtual IEnumerable<DependencyObject> InheritanceChildren()
        {
            yield break;
        }

        internal BindingExpression SetBindingCore(DependencyProperty dp, Binding binding)
        {
            if (bindings == null)
            {
                bindings = new Dictionary<object, BindingExpression>();
            }

            BindingExpression old;
            if (bindings.TryGetValue(dp, out old))
            {
                old.Detach();
            }

            var expression = new BindingExpression(this, dp, binding);
            bindings[dp] = expression;
            expression.Refresh();
            return expression;
        }

        /// <summary>A one-way binding to a plain property (one that has no dependency property).</summary>
        internal BindingExpression SetClrBindingCore(System.Reflection.PropertyInfo property, Binding binding)
        {
            if (bindings == null)
            {
                bindings = new Dictionary<object, BindingExpression>();
            }

            BindingExpression old;
            if (bindings.TryGetValue(property, out old))
            {
                old.Detach();
            }

            var expression = new BindingExpression(this, property, binding);
            bindings[property] = expression;
            expression.Refresh();
            return expression;
        }

        internal BindingExpression GetBindingExpressionCore(DependencyProperty dp)
        {
            BindingExpression expression;
            return bindings != null && bindings.TryGetValue(dp, out expression) ? expression : null;
        }

        internal void RefreshContextBindings()
        {
            if (bindings == null)
            {
                return;
            }

            foreach (BindingExpression expression in new List<BindingExpression>(bindings.Values))
            {
                if (expression.UsesDataContext)
                {
                    expression.Refresh();
                }
            }
        }

        /// <summary>
        /// Reads bindings to named elements again: on the phone they are read once the element
        /// is loaded, after its owner's constructor has run.
        /// </summary>
        internal void RefreshElementNameBindings()
        {
            if (bindings == null)
            {
                return;
            }

            foreach (BindingExpression expression in new List<BindingExpression>(bindings.Values))
            {
                if (expression.ParentBinding.ElementName != null)
                {
                    expression.Refresh();
                }
            }
        }

        internal void RefreshAllBindings()
        {
            if (bindings == null)
            {
                return;
            }

            foreach (BindingExpression expression in new List<BindingExpression>(bindings.Values))
            {
                expression.Refresh();
            }
        }

        private void RefreshBinding(DependencyProperty dp)
        {
            BindingExpression expression = GetBindingExpressionCore(dp);
            if (expression != null)
            {
                expression.Refresh();
            }
        }
    }
}
