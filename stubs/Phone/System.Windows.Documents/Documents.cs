// Stand-in for Silverlight's System.Windows.Documents: runs of text inside a TextBlock.
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        public Brush Foreground { get; set; }

        public double FontSize { get; set; }

        public FontFamily FontFamily { get; set; }

        public FontWeight FontWeight { get; set; }

        public FontStyle FontStyle { get; set; }
    }

    public abstract class Inline : TextElement
    {
        internal virtual string PlainText
        {
            get { return string.Empty; }
        }
    }

    public sealed class InlineCollection : Collection<Inline>
    {
        /// <summary>Adds the text as a run.</summary>
        public void Add(string text)
        {
            Add(new Run { Text = text });
        }
    }

    [ContentProperty("Text")]
    public sealed class Run : Inline
    {
        public Run()
        {
            Text = string.Empty;
        }

        public string Text { get; set; }

        internal override string PlainText
        {
            get { return Text; }
        }
    }

    public sealed class LineBreak : Inline
    {
        internal override string PlainText
        {
            get { return "\n"; }
        }
    }

    [ContentProperty("Inlines")]
    public class Span : Inline
    {
        private readonly InlineCollection inlines = new InlineCollection();

        public InlineCollection Inlines
        {
            get { return inlines; }
        }

        internal override string PlainText
        {
            get
            {
                var text = new StringBuilder();
                foreach (Inline inline in inlines)
                {
                    text.Append(inline.PlainText);
                }

                return text.ToString();
            }
        }
    }

    public sealed class Bold : Span
    {
    }

    public sealed class Italic : Span
    {
    }
}
