// Stand-in for Silverlight's System.Windows.Documents: runs of text inside a TextBlock or a RichTextBox
// (a change inside a rich text box tells it, so the UI elements in its text stay its children).
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        /// <summary>
        /// These are plain properties with no inheritance. A value set on a Span or Paragraph is
        /// not seen by the runs inside it, unlike Silverlight, where text elements inherit these
        /// values from their container.
        /// </summary>
        public Brush Foreground { get; set; }

        public double FontSize { get; set; }

        public FontFamily FontFamily { get; set; }

        public FontWeight FontWeight { get; set; }

        public FontStyle FontStyle { get; set; }

        /// <summary>The element or rich text box this one is in.</summary>
        internal object Owner { get; set; }

        /// <summary>Tells the rich text box this element is in (if any) that its text changed.</summary>
        internal void ContentChanged()
        {
            object owner = this;
            while (owner is TextElement)
            {
                owner = ((TextElement)owner).Owner;
            }

            var box = owner as RichTextBox;
            if (box != null)
            {
                box.SyncChildren();
            }
        }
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
        private readonly TextElement owner;

        internal InlineCollection(TextElement owner)
        {
            this.owner = owner;
        }

        /// <summary>Adds the text as a run.</summary>
        public void Add(string text)
        {
            Add(new Run { Text = text });
        }

        protected override void InsertItem(int index, Inline item)
        {
            base.InsertItem(index, item);
            item.Owner = owner;
            Changed();
        }

        protected override void SetItem(int index, Inline item)
        {
            this[index].Owner = null;
            base.SetItem(index, item);
            item.Owner = owner;
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            foreach (Inline inline in this)
            {
                inline.Owner = null;
            }

            base.ClearItems();
            Changed();
        }

        private void Changed()
        {
            if (owner != null)
            {
                owner.ContentChanged();
            }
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
        private readonly InlineCollection inlines;

        public Span()
        {
            inlines = new InlineCollection(this);
        }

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
