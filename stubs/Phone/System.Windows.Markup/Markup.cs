// Stand-in for Silverlight's System.Windows.Markup: XamlReader, XmlLanguage, ContentProperty and the
// XAML parse error. The reader itself is XamlLoader beside this file.
using System.Collections.Generic;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message)
            : base(message)
        {
        }

        public XamlParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public static class XamlReader
    {
        /// <summary>Builds the object tree of a XAML string (its root gets its own name scope).</summary>
        public static object Load(string xaml)
        {
            XElement root = XDocument.Parse(xaml).Root;
            return XamlLoader.LoadTree(root, null, null);
        }
    }

    public sealed class XmlLanguage
    {
        private XmlLanguage(string tag)
        {
            IetfLanguageTag = tag;
        }

        public string IetfLanguageTag { get; private set; }

        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            return new XmlLanguage(ietfLanguageTag);
        }
    }

    /// <summary>The names declared in one XAML file or one template instance.</summary>
    internal sealed class NameScope
    {
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        internal void Register(string name, object item)
        {
            names[name] = item;
        }

        internal bool TryFind(string name, out object item)
        {
            return names.TryGetValue(name, out item);
        }
    }
}
