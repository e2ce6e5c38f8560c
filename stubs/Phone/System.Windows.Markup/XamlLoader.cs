// Stand-in for Silverlight's XAML parser behind Application.LoadComponent, XamlReader.Load and
// DataTemplate.LoadContent: reads the XAML with System.Xml.Linq and builds the objects. Elements map
// to types (the presentation namespace to the stand-in's System.Windows.* namespaces,
// "clr-namespace:X" to X in any loaded assembly); attributes set properties (converted from text),
// attached properties and events (handlers on the root object); child elements fill the content
// property or the named property; x:Name goes to the name scope, x:Key to resources; bindings,
// StaticResource, TemplateBinding and x:Null are understood. Unknown elements and attributes are
// skipped; a missing event handler is an error, as on the phone.
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal sealed class XamlLoader
    {
        internal const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Documents",
            "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
            "System.Windows.Data", "System.Windows.Input", "System.Windows.Navigation", "System.Windows.Markup",
        };

        private static readonly Dictionary<XName, Type> TypeCache = new Dictionary<XName, Type>();

        private static readonly Dictionary<Assembly, ResourceDictionary> Themes = new Dictionary<Assembly, ResourceDictionary>();

        private readonly object handlerTarget;
        private readonly NameScope scope;
        private readonly List<object> outer;
        private readonly List<object> stack = new List<object>();
        private readonly List<Action> deferred = new List<Action>();
        private readonly DependencyObject templatedParent;

        private XamlLoader(object handlerTarget, NameScope scope, List<object> outer, DependencyObject templatedParent = null)
        {
            this.handlerTarget = handlerTarget;
            this.scope = scope;
            this.outer = outer ?? new List<object>();
            this.templatedParent = templatedParent;
        }

        /// <summary>Builds the XAML resource "/Assembly;component/path" onto an existing root object.</summary>
        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            string name = resourceLocator.OriginalString.TrimStart('/');
            XElement root = ReadResource(component.GetType().Assembly, name);
            if (root == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!assembly.IsDynamic && (root = ReadResource(assembly, name)) != null)
                    {
                        break;
                    }
                }
            }

            if (root == null)
            {
                throw new XamlParseException("The XAML resource '" + resourceLocator.OriginalString + "' was not found.");
            }

            var scope = new NameScope();
            var element = component as FrameworkElement;
            if (element != null)
            {
                element.OwnedScope = scope;
            }

            var outer = new List<object>();
            if (Application.Current != null && !(component is Application))
            {
                outer.Add(Application.Current);
            }

            var loader = new XamlLoader(component, scope, outer);
            loader.Populate(root, component);
            loader.Finish();
        }

        /// <summary>Builds a tree from XAML (a XamlReader.Load string or a template's content).</summary>
        internal static object LoadTree(XElement root, object handlerTarget, List<object> outer, DependencyObject templatedParent = null)
        {
            var scope = new NameScope();
            var loader = new XamlLoader(handlerTarget, scope, outer, templatedParent);
            object result = loader.Create(root, true);
            loader.Finish();
            return result;
        }

        /// <summary>The default styles in the assembly's Themes/Generic.xaml (read once), or null.</summary>
        internal static ResourceDictionary GenericTheme(Assembly assembly)
        {
            lock (Themes)
            {
                ResourceDictionary theme;
                if (!Themes.TryGetValue(assembly, out theme))
                {
                    XElement root = ReadResource(assembly, assembly.GetName().Name + ";component/Themes/Generic.xaml");
                    theme = root != null ? LoadTree(root, null, null) as ResourceDictionary : null;
                    Themes[assembly] = theme;
                }

                return theme;
            }
        }

        private static XElement ReadResource(Assembly assembly, string name)
        {
            string found = null;
            try
            {
                foreach (string resource in assembly.GetManifestResourceNames())
                {
                    if (string.Equals(resource, name, StringComparison.OrdinalIgnoreCase))
                    {
                        found = resource;
                        break;
                    }
                }
            }
            catch (NotSupportedException)
            {
                return null;
            }

            if (found == null)
            {
                return null;
            }

            using (Stream stream = assembly.GetManifestResourceStream(found))
            {
                return XDocument.Load(stream).Root;
            }
        }

        private void Finish()
        {
            foreach (Action action in deferred)
            {
                action();
            }
        }

        private static void Warn(string message)
        {
            Debug.WriteLine("XAML: " + message);
        }

        // ---- types ----

        internal static Type ResolveType(XName name)
        {
            lock (TypeCache)
            {
                Type cached;
                if (TypeCache.TryGetValue(name, out cached))
                {
                    return cached;
                }
            }

            Type type = FindType(name.NamespaceName, name.LocalName);
            lock (TypeCache)
            {
                TypeCache[name] = type;
            }

            return type;
        }

        private static Type FindType(string xmlNamespace, string local)
        {
            if (xmlNamespace == XamlNamespace)
            {
                switch (local)
                {
                    case "String":
                        return typeof(string);
                    case "Double":
                        return typeof(double);
                    case "Int32":
                        return typeof(int);
                    case "Boolean":
                        return typeof(bool);
                    default:
                        return null;
                }
            }

            if (xmlNamespace.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string clr = xmlNamespace.Substring("clr-namespace:".Length);
                // The part after the semicolon, such as "assembly=Name", is dropped, and only
                // assemblies that are already loaded are searched. A type in an assembly that has
                // not been loaded yet therefore resolves to null here, whereas the Silverlight
                // parser loads the named assembly.
                int semicolon = clr.IndexOf(';');
                if (semicolon >= 0)
                {
                    clr = clr.Substring(0, semicolon);
                }

                string full = clr + "." + local;
                Type type = typeof(UIElement).Assembly.GetType(full) ?? Type.GetType(full);
                if (type != null)
                {
                    return type;
                }

                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic)
                    {
                        continue;
                    }

                    type = assembly.GetType(full);
                    if (type != null)
                    {
                        return type;
                    }
                }

                return null;
            }

            foreach (string clr in PresentationClrNamespaces)
            {
                Type type = typeof(UIElement).Assembly.GetType(clr + "." + local);
                if (type != null && type.IsPublic)
                {
                    return type;
                }
            }

            return null;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            return BindingExpression.FindProperty(type, name);
        }

        private static EventInfo FindEvent(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                EventInfo info = t.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return info;
                }
            }

            return null;
        }

        private static string ContentPropertyName(Type type)
        {
            var attribute = type.GetCustomAttribute<ContentPropertyAttribute>(true);
            return attribute != null ? attribute.Name : null;
        }

        // ---- objects ----

        private object Create(XElement element, bool isRoot = false)
        {
            Type type = ResolveType(element.Name);
            if (type == null)
            {
                // Here an unknown element only writes a debug message and yields null, so its
                // parent simply lacks that child. The Silverlight parser throws a
                // XamlParseException for an element type it cannot find.
                Warn("unknown element " + element.Name + " skipped");
                return null;
            }

            if (type == typeof(string))
            {
                return element.Value;
            }

            if (type.IsPrimitive)
            {
                object primitive;
                return XamlValues.TryConvert(element.Value, type, element, out primitive) ? primitive : null;
            }

            object item;
            try
            {
                item = Activator.CreateInstance(type);
            }
            catch (MissingMethodException)
            {
                Warn("element " + element.Name + " cannot be created, skipped");
                return null;
            }
            catch (TargetInvocationException e)
            {
                throw new XamlParseException("Creating " + type.FullName + " failed: " + e.InnerException.Message, e.InnerException);
            }

            if (isRoot)
            {
                var framework = item as FrameworkElement;
                if (framework != null)
                {
                    framework.OwnedScope = scope;
                }
            }

            var template = item as FrameworkTemplate;
            if (template != null)
            {
                XElement content = element.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
                var context = new List<object>(outer);
                context.AddRange(stack);
                template.Content = content != null ? new TemplateContent(content, handlerTarget, context) : null;
                SetAttributes(element, item);
                return item;
            }

            Populate(element, item);
            return item;
        }

        private void Populate(XElement element, object item)
        {
            var dependencyObject = item as DependencyObject;
            if (dependencyObject != null && dependencyObject.XamlScope == null)
            {
                dependencyObject.XamlScope = scope;
            }

            stack.Add(item);
            try
            {
                string name = (string)element.Attribute(XName.Get("Name", XamlNamespace));
                if (name == null && item is FrameworkElement)
                {
                    name = (string)element.Attribute("Name");
                }

                if (name != null)
                {
                    scope.Register(name, item);
                    var framework = item as FrameworkElement;
                    if (framework != null)
                    {
                        framework.Name = name;
                    }
                }

                SetAttributes(element, item);

                foreach (XNode node in element.Nodes())
                {
                    var child = node as XElement;
                    if (child != null)
                    {
                        if (child.Name.LocalName.Contains("."))
                        {
                            SetPropertyElement(item, child);
                        }
                        else
                        {
                            AddContent(item, child);
                        }

                        continue;
                    }

                    var text = node as XText;
                    if (text != null && text.Value.Trim().Length > 0)
                    {
                        AddText(item, element, text.Value.Trim());
                    }
                }
            }
            finally
            {
                stack.RemoveAt(stack.Count - 1);
            }
        }

        private void SetAttributes(XElement element, object item)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name.NamespaceName == XamlNamespace)
                {
                    continue;
                }

                string local = attribute.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    XNamespace ns = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() : attribute.Name.Namespace;
                    Type owner = ResolveType(ns + local.Substring(0, dot));
                    if (owner == null)
                    {
                        Warn("unknown attached property " + local + " skipped");
                        continue;
                    }

                    SetAttached(item, owner, local.Substring(dot + 1), attribute.Value, element);
                    continue;
                }

                if (attribute.Name.Namespace != XNamespace.None)
                {
                    continue;
                }

                if (local == "Name" && item is FrameworkElement)
                {
                    continue;
                }

                var setter = item as Setter;
                if (setter != null && local == "Property")
                {
                    setter.PropertyName = attribute.Value;
                    Type target = StyleTargetType();
                    setter.Property = target != null ? DependencyProperty.Find(target, attribute.Value) : null;
                    continue;
                }

                EventInfo info = FindEvent(item.GetType(), local);
                if (info != null)
                {
                    BindEvent(item, info, attribute.Value);
                    continue;
                }

                SetMember(item, local, attribute.Value, element);
            }
        }

        private Type StyleTargetType()
        {
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                var style = stack[i] as Style;
                if (style != null)
                {
                    return style.TargetType;
                }
            }

            return null;
        }

        private void SetMember(object item, string name, string text, XElement element)
        {
            PropertyInfo info = FindProperty(item.GetType(), name);
            var dependencyObject = item as DependencyObject;
            if (IsMarkup(text))
            {
                string kind;
                List<string> positional;
                Dictionary<string, string> named;
                ParseMarkup(text, out kind, out positional, out named);
                if (kind == "Binding" || (kind == "TemplateBinding" && templatedParent != null))
                {
                    Binding binding = kind == "Binding"
                        ? MakeBinding(positional, named)
                        : new Binding(positional.Count > 0 ? positional[0] : named["Property"]) { Source = templatedParent };
                    DependencyProperty dp = dependencyObject != null ? DependencyProperty.Find(item.GetType(), name) : null;
                    if (dp != null)
                    {
                        deferred.Add(() => dependencyObject.SetBindingCore(dp, binding));
                    }
                    else if (info != null && info.CanWrite && info.PropertyType.IsAssignableFrom(typeof(Binding))
                        && info.DeclaringType.Assembly != typeof(UIElement).Assembly)
                    {
                        // An app's own plain property of type object gets the Binding itself, as on the phone.
                        info.SetValue(item, binding);
                    }
                    else if (dependencyObject != null && info != null && info.CanWrite)
                    {
                        deferred.Add(() => dependencyObject.SetClrBindingCore(info, binding));
                    }
                    else
                    {
                        Warn("binding on " + item.GetType().Name + "." + name + " skipped");
                    }

                    return;
                }

                object value;
                if (!TryMarkupValue(kind, positional, named, out value))
                {
                    return;
                }

                Assign(item, info, name, value);
                return;
            }

            if (text.StartsWith("{}", StringComparison.Ordinal))
            {
                text = text.Substring(2);
            }

            // Here an attribute that names no writable property is skipped with a debug message.
            // The Silverlight parser throws a XamlParseException for an unknown attribute.
            if (info == null || !info.CanWrite)
            {
                Warn("unknown property " + item.GetType().Name + "." + name + " skipped");
                return;
            }

            object converted;
            if (XamlValues.TryConvert(text, info.PropertyType, element, out converted))
            {
                info.SetValue(item, converted);
            }
            else
            {
                Warn("value '" + text + "' for " + item.GetType().Name + "." + name + " skipped");
            }
        }

        private static void Assign(object item, PropertyInfo info, string name, object value)
        {
            if (info == null || !info.CanWrite)
            {
                Warn("unknown property " + item.GetType().Name + "." + name + " skipped");
                return;
            }

            object converted;
            if (XamlValues.TryConvertValue(value, info.PropertyType, out converted))
            {
                info.SetValue(item, converted);
            }
        }

        private void SetAttached(object item, Type owner, string name, string text, XElement element)
        {
            MethodInfo setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(item));
            DependencyProperty dp = DependencyProperty.Find(owner, name);
            if (setter == null && dp == null)
            {
                if (owner.IsInstanceOfType(item))
                {
                    SetMember(item, name, text, element);
                }
                else
                {
                    Warn("unknown attached property " + owner.Name + "." + name + " skipped");
                }

                return;
            }

            Type valueType = setter != null ? setter.GetParameters()[1].ParameterType : dp.PropertyType;
            object value;
            if (IsMarkup(text))
            {
                string kind;
                List<string> positional;
                Dictionary<string, string> named;
                ParseMarkup(text, out kind, out positional, out named);
                if (kind == "Binding")
                {
                    var dependencyObject = item as DependencyObject;
                    if (dp != null && dependencyObject != null)
                    {
                        Binding binding = MakeBinding(positional, named);
                        deferred.Add(() => dependencyObject.SetBindingCore(dp, binding));
                    }

                    return;
                }

                object raw;
                if (!TryMarkupValue(kind, positional, named, out raw) || !XamlValues.TryConvertValue(raw, valueType, out value))
                {
                    return;
                }
            }
            else if (!XamlValues.TryConvert(text, valueType, element, out value))
            {
                Warn("value '" + text + "' for " + owner.Name + "." + name + " skipped");
                return;
            }

            SetAttachedValue(item, setter, dp, value);
        }

        private static void SetAttachedValue(object item, MethodInfo setter, DependencyProperty dp, object value)
        {
            if (setter != null)
            {
                try
                {
                    setter.Invoke(null, new[] { item, value });
                }
                catch (TargetInvocationException e)
                {
                    throw new XamlParseException(e.InnerException.Message, e.InnerException);
                }
            }
            else if (item is DependencyObject)
            {
                ((DependencyObject)item).SetValue(dp, value);
            }
        }

        private void SetPropertyElement(object item, XElement propertyElement)
        {
            string local = propertyElement.Name.LocalName;
            int dot = local.IndexOf('.');
            Type owner = ResolveType(propertyElement.Name.Namespace + local.Substring(0, dot));
            string name = local.Substring(dot + 1);
            List<XElement> children = propertyElement.Elements().ToList();
            string text = children.Count == 0 ? propertyElement.Value.Trim() : null;

            if (owner != null && !owner.IsInstanceOfType(item))
            {
                // An attached property written as an element (ContextMenuService.ContextMenu).
                MethodInfo setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
                DependencyProperty dp = DependencyProperty.Find(owner, name);
                if (setter == null && dp == null)
                {
                    Warn("unknown property element " + local + " skipped");
                    return;
                }

                object value = children.Count > 0 ? Create(children[0]) : text;
                if (value != null)
                {
                    SetAttachedValue(item, setter, dp, value);
                }

                return;
            }

            PropertyInfo info = FindProperty(item.GetType(), name);
            if (info == null)
            {
                Warn("unknown property element " + local + " skipped");
                return;
            }

            if (children.Count == 0)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    SetMember(item, name, text, propertyElement);
                }

                return;
            }

            foreach (XElement child in children)
            {
                object value = Create(child);
                if (value == null)
                {
                    continue;
                }

                if (info.CanWrite && info.PropertyType.IsInstanceOfType(value))
                {
                    info.SetValue(item, value);
                }
                else if (!AddToCollection(info.CanRead ? info.GetValue(item) : null, value, child))
                {
                    Warn(child.Name + " cannot go into " + local + ", skipped");
                }
            }
        }

        private void AddContent(object item, XElement child)
        {
            string content = ContentPropertyName(item.GetType());
            object value = Create(child);
            if (value == null)
            {
                return;
            }

            if (content == null)
            {
                if (!AddToCollection(item, value, child))
                {
                    Warn(child.Name + " cannot go into " + item.GetType().Name + ", skipped");
                }

                return;
            }

            PropertyInfo info = FindProperty(item.GetType(), content);
            object current = info.CanRead ? info.GetValue(item) : null;
            if (info.CanWrite && info.PropertyType.IsInstanceOfType(value) && !(current is ICollection && !(value is ICollection)))
            {
                info.SetValue(item, value);
            }
            else if (!AddToCollection(current, value, child))
            {
                Warn(child.Name + " cannot go into " + item.GetType().Name + "." + content + ", skipped");
            }
        }

        private void AddText(object item, XElement element, string text)
        {
            var textBlock = item as TextBlock;
            if (textBlock != null)
            {
                textBlock.Text = text;
                return;
            }

            string content = ContentPropertyName(item.GetType());
            PropertyInfo info = content != null ? FindProperty(item.GetType(), content) : null;
            if (info == null)
            {
                return;
            }

            var inlines = info.GetValue(item) as Documents.InlineCollection;
            if (inlines != null)
            {
                inlines.Add(new Documents.Run { Text = text });
                return;
            }

            SetMember(item, content, text, element);
        }

        private static bool AddToCollection(object collection, object value, XElement element)
        {
            if (collection == null)
            {
                return false;
            }

            var resources = collection as ResourceDictionary;
            if (resources != null)
            {
                resources[ResourceKey(value, element)] = value;
                return true;
            }

            var dictionary = collection as IDictionary;
            if (dictionary != null)
            {
                dictionary[ResourceKey(value, element)] = value;
                return true;
            }

            MethodInfo add = collection.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (add != null)
            {
                add.Invoke(collection, new[] { value });
                return true;
            }

            var list = collection as IList;
            if (list != null)
            {
                try
                {
                    list.Add(value);
                    return true;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            return false;
        }

        private static object ResourceKey(object value, XElement element)
        {
            string key = (string)element.Attribute(XName.Get("Key", XamlNamespace)) ?? (string)element.Attribute(XName.Get("Name", XamlNamespace));
            if (key != null)
            {
                return key;
            }

            var style = value as Style;
            if (style != null && style.TargetType != null)
            {
                return style.TargetType;
            }

            // An entry with no x:Key, no x:Name and no style TargetType gets a fresh GUID as its
            // key. It is stored, but no lookup can ever find it. Silverlight rejects such a
            // resource dictionary entry instead.
            return (string)element.Attribute("Name") ?? Guid.NewGuid().ToString();
        }

        // ---- events ----

        private void BindEvent(object item, EventInfo info, string handlerName)
        {
            if (handlerTarget == null)
            {
                // With no handler object, as in XamlReader.Load or Generic.xaml, an event
                // attribute is skipped. Silverlight's XamlReader.Load refuses XAML that contains
                // event attributes and throws.
                Warn("handler " + handlerName + " has no object to be found on, skipped");
                return;
            }

            MethodInfo method = null;
            for (Type t = handlerTarget.GetType(); t != null && method == null; t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == handlerName && m.GetParameters().Length == 2);
            }

            if (method == null)
            {
                throw new XamlParseException("Failed to assign to " + info.Name + ": " + handlerTarget.GetType().FullName + " has no method " + handlerName + ".");
            }

            Delegate handler = Delegate.CreateDelegate(info.EventHandlerType, method.IsStatic ? null : handlerTarget, method, false);
            if (handler == null)
            {
                throw new XamlParseException("Failed to assign to " + info.Name + ": " + handlerName + " does not fit " + info.EventHandlerType.Name + ".");
            }

            info.AddEventHandler(item, handler);
        }

        // ---- markup extensions ----

        private static bool IsMarkup(string text)
        {
            return text.StartsWith("{", StringComparison.Ordinal) && !text.StartsWith("{}", StringComparison.Ordinal);
        }

        private static void ParseMarkup(string text, out string kind, out List<string> positional, out Dictionary<string, string> named)
        {
            positional = new List<string>();
            named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string body = text.Trim();
            body = body.Substring(1, body.Length - 2).Trim();
            int space = 0;
            while (space < body.Length && !char.IsWhiteSpace(body[space]) && body[space] != ',')
            {
                space++;
            }

            kind = body.Substring(0, space);
            int colon = kind.IndexOf(':');
            if (colon >= 0)
            {
                kind = kind.Substring(colon + 1);
            }

            if (kind.EndsWith("Extension", StringComparison.Ordinal))
            {
                kind = kind.Substring(0, kind.Length - "Extension".Length);
            }

            string rest = body.Substring(space);
            var parts = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in rest)
            {
                if (c == '\'' && depth == 0)
                {
                    quoted = !quoted;
                    continue;
                }

                if (!quoted)
                {
                    if (c == '{')
                    {
                        depth++;
                    }
                    else if (c == '}')
                    {
                        depth--;
                    }
                    else if (c == ',' && depth == 0)
                    {
                        parts.Add(current.ToString());
                        current.Clear();
                        continue;
                    }
                }

                current.Append(c);
            }

            parts.Add(current.ToString());
            foreach (string raw in parts)
            {
                string part = raw.Trim();
                if (part.Length == 0)
                {
                    continue;
                }

                int equals = IndexOfTopLevel(part, '=');
                if (equals > 0)
                {
                    named[part.Substring(0, equals).Trim()] = part.Substring(equals + 1).Trim();
                }
                else
                {
                    positional.Add(part);
                }
            }
        }

        private static int IndexOfTopLevel(string text, char wanted)
        {
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '{')
                {
                    depth++;
                }
                else if (text[i] == '}')
                {
                    depth--;
                }
                else if (text[i] == wanted && depth == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        private bool TryMarkupValue(string kind, List<string> positional, Dictionary<string, string> named, out object value)
        {
            value = null;
            switch (kind)
            {
                case "StaticResource":
                    {
                        string key = positional.Count > 0 ? positional[0] : (named.ContainsKey("ResourceKey") ? named["ResourceKey"] : null);
                        if (key != null && TryFindResource(key, out value))
                        {
                            return true;
                        }

                        Warn("resource " + key + " not found, skipped");
                        return false;
                    }

                case "Null":
                    return true;
                case "RelativeSource":
                    {
                        string mode = positional.Count > 0 ? positional[0] : (named.ContainsKey("Mode") ? named["Mode"] : "Self");
                        value = new RelativeSource((RelativeSourceMode)Enum.Parse(typeof(RelativeSourceMode), mode, true));
                        return true;
                    }

                default:
                    // TemplateBinding outside a control template and anything else leave the property as it is.
                    return false;
            }
        }

        private object MarkupOrText(string text)
        {
            if (!IsMarkup(text))
            {
                return text.StartsWith("{}", StringComparison.Ordinal) ? text.Substring(2) : text;
            }

            string kind;
            List<string> positional;
            Dictionary<string, string> named;
            ParseMarkup(text, out kind, out positional, out named);
            object value;
            return TryMarkupValue(kind, positional, named, out value) ? value : null;
        }

        private Binding MakeBinding(List<string> positional, Dictionary<string, string> named)
        {
            var binding = new Binding(positional.Count > 0 ? positional[0] : null);
            foreach (KeyValuePair<string, string> pair in named)
            {
                // Named arguments without a case here are dropped without a warning. Examples are
                // ValidatesOnExceptions, NotifyOnValidationError and ConverterCulture, which the
                // Silverlight Binding markup does apply.
                switch (pair.Key)
                {
                    case "Path":
                        binding.Path = new PropertyPath(pair.Value);
                        break;
                    case "Mode":
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), pair.Value, true);
                        break;
                    case "Converter":
                        binding.Converter = MarkupOrText(pair.Value) as IValueConverter;
                        break;
                    case "ConverterParameter":
                        binding.ConverterParameter = MarkupOrText(pair.Value);
                        break;
                    case "ElementName":
                        binding.ElementName = pair.Value;
                        break;
                    case "Source":
                        binding.Source = MarkupOrText(pair.Value);
                        break;
                    case "RelativeSource":
                        binding.RelativeSource = MarkupOrText(pair.Value) as RelativeSource;
                        break;
                    case "StringFormat":
                        // "{}" opens a value that starts with a brace.
                        binding.StringFormat = pair.Value.StartsWith("{}", StringComparison.Ordinal) ? pair.Value.Substring(2) : pair.Value;
                        break;
                    case "FallbackValue":
                        binding.FallbackValue = MarkupOrText(pair.Value);
                        break;
                    case "TargetNullValue":
                        binding.TargetNullValue = MarkupOrText(pair.Value);
                        break;
                    case "UpdateSourceTrigger":
                        binding.UpdateSourceTrigger = (UpdateSourceTrigger)Enum.Parse(typeof(UpdateSourceTrigger), pair.Value, true);
                        break;
                }
            }

            return binding;
        }

        private bool TryFindResource(object key, out object value)
        {
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                if (TryResources(stack[i], key, out value))
                {
                    return true;
                }
            }

            for (int i = outer.Count - 1; i >= 0; i--)
            {
                if (TryResources(outer[i], key, out value))
                {
                    return true;
                }
            }

            if (Application.Current != null && Application.Current.Resources.TryGet(key, out value))
            {
                return true;
            }

            value = null;
            return false;
        }

        private static bool TryResources(object holder, object key, out object value)
        {
            value = null;
            var element = holder as FrameworkElement;
            if (element != null)
            {
                return element.ResourcesIfAny != null && element.ResourcesIfAny.TryGet(key, out value);
            }

            var application = holder as Application;
            if (application != null)
            {
                return application.Resources.TryGet(key, out value);
            }

            var dictionary = holder as ResourceDictionary;
            return dictionary != null && dictionary.TryGet(key, out value);
        }
    }

    /// <summary>The XAML of a template, built anew for each instance.</summary>
    internal sealed class TemplateContent
    {
        private readonly XElement element;
        private readonly object handlerTarget;
        private readonly List<object> context;

        internal TemplateContent(XElement element, object handlerTarget, List<object> context)
        {
            this.element = element;
            this.handlerTarget = handlerTarget;
            this.context = context;
        }

        internal DependencyObject Build(DependencyObject templatedParent)
        {
            return XamlLoader.LoadTree(element, handlerTarget, context, templatedParent) as DependencyObject;
        }
    }

    /// <summary>Turns XAML attribute text (and binding values) into property values.</summary>
    internal static class XamlValues
    {
        internal static bool TryConvert(string text, Type type, XElement context, out object value)
        {
            value = null;
            try
            {
                return TryConvertCore(text, type, context, out value);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        private static bool TryConvertCore(string text, Type type, XElement context, out object value)
        {
            value = null;
            if (type == typeof(string) || type == typeof(object))
            {
                value = text;
                return true;
            }

            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
            {
                if (text.Length == 0 || text == "{x:Null}")
                {
                    return true;
                }

                type = nullable;
            }

            string trimmed = text.Trim();
            if (type.IsEnum)
            {
                value = Enum.Parse(type, trimmed, true);
                return true;
            }

            if (type == typeof(bool))
            {
                value = bool.Parse(trimmed);
                return true;
            }

            if (type == typeof(double))
            {
                value = Numbers.Parse(trimmed);
                return true;
            }

            if (type == typeof(float) || type == typeof(decimal) || type == typeof(int) || type == typeof(long)
                || type == typeof(short) || type == typeof(byte) || type == typeof(uint) || type == typeof(ulong))
            {
                value = Convert.ChangeType(trimmed, type, CultureInfo.InvariantCulture);
                return true;
            }

            if (type == typeof(Thickness))
            {
                value = Thickness.Parse(trimmed);
                return true;
            }

            if (type == typeof(CornerRadius))
            {
                value = CornerRadius.Parse(trimmed);
                return true;
            }

            if (type == typeof(GridLength))
            {
                value = GridLength.Parse(trimmed);
                return true;
            }

            if (type == typeof(Point))
            {
                value = Point.Parse(trimmed);
                return true;
            }

            if (type == typeof(Rect))
            {
                value = Rect.Parse(trimmed);
                return true;
            }

            if (type == typeof(Size))
            {
                double[] size = Numbers.List(trimmed);
                value = new Size(size[0], size[1]);
                return true;
            }

            if (type == typeof(Duration))
            {
                value = Duration.Parse(trimmed);
                return true;
            }

            if (type == typeof(TimeSpan))
            {
                value = TimeSpan.Parse(trimmed, CultureInfo.InvariantCulture);
                return true;
            }

            if (type == typeof(KeyTime))
            {
                value = KeyTime.Parse(trimmed);
                return true;
            }

            if (type == typeof(RepeatBehavior))
            {
                value = RepeatBehavior.Parse(trimmed);
                return true;
            }

            if (type == typeof(Color))
            {
                Color color;
                if (Color.TryParse(trimmed, out color))
                {
                    value = color;
                    return true;
                }

                return false;
            }

            if (type == typeof(Brush) || type == typeof(SolidColorBrush))
            {
                Color color;
                if (Color.TryParse(trimmed, out color))
                {
                    value = new SolidColorBrush(color);
                    return true;
                }

                return false;
            }

            if (type == typeof(ImageSource) || type == typeof(BitmapSource) || type == typeof(BitmapImage))
            {
                value = trimmed.Length > 0 ? new BitmapImage(new Uri(trimmed, UriKind.RelativeOrAbsolute)) : null;
                return true;
            }

            if (type == typeof(Uri))
            {
                value = new Uri(trimmed, UriKind.RelativeOrAbsolute);
                return true;
            }

            if (type == typeof(FontFamily))
            {
                value = new FontFamily(trimmed);
                return true;
            }

            if (type == typeof(FontWeight) || type == typeof(FontStyle))
            {
                PropertyInfo named = (type == typeof(FontWeight) ? typeof(FontWeights) : typeof(FontStyles)).GetProperty(trimmed, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                value = named != null ? named.GetValue(null) : null;
                return named != null;
            }

            if (type == typeof(PropertyPath))
            {
                value = new PropertyPath(trimmed);
                return true;
            }

            if (type == typeof(CacheMode))
            {
                value = trimmed == "BitmapCache" ? new BitmapCache() : null;
                return value != null;
            }

            if (type == typeof(InputScope))
            {
                var scope = new InputScope();
                scope.Names.Add(new InputScopeName((InputScopeNameValue)Enum.Parse(typeof(InputScopeNameValue), trimmed, true)));
                value = scope;
                return true;
            }

            if (type == typeof(Type))
            {
                XName name = trimmed.Contains(":") && context != null
                    ? context.GetNamespaceOfPrefix(trimmed.Substring(0, trimmed.IndexOf(':'))) + trimmed.Substring(trimmed.IndexOf(':') + 1)
                    : (context != null ? context.GetDefaultNamespace() : XNamespace.Get(XamlLoader.PresentationNamespace)) + trimmed;
                value = XamlLoader.ResolveType(name);
                return value != null;
            }

            // Target types without a case above give false, so the caller skips the attribute.
            // Examples are Geometry, Transform and other brush kinds. Silverlight's parser turns
            // path markup such as Data="M 0,0 L 10,10" into a Geometry, but here that attribute is
            // lost.
            return false;
        }

        /// <summary>Converts a value of any type (a binding's, a resource's) to the property's type.</summary>
        internal static bool TryConvertValue(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
            {
                result = type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
                return true;
            }

            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }

            Type nullable = Nullable.GetUnderlyingType(type);
            Type target = nullable ?? type;
            if (target.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }

            if (target == typeof(string))
            {
                result = Convert.ToString(value, CultureInfo.CurrentCulture);
                return true;
            }

            var text = value as string;
            if (text != null)
            {
                return TryConvert(text, type, null, out result);
            }

            try
            {
                if (target.IsEnum)
                {
                    result = Enum.ToObject(target, value);
                    return true;
                }

                if (value is IConvertible && target.IsPrimitive)
                {
                    result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (InvalidCastException)
            {
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }

            if ((target == typeof(Brush) || target == typeof(SolidColorBrush)) && value is Color)
            {
                result = new SolidColorBrush((Color)value);
                return true;
            }

            if ((target == typeof(ImageSource) || target == typeof(BitmapImage)) && value is Uri)
            {
                result = new BitmapImage((Uri)value);
                return true;
            }

            return false;
        }
    }
}
