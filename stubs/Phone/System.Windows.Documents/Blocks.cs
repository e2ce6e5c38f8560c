// Stand-in for Silverlight's rich text: paragraphs of inlines in a RichTextBox, hyperlinks (Click),
// and UI elements inside text (children of the RichTextBox, so they can be found and tapped).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Documents
{
    public abstract class Block : TextElement
    {
    }

    public sealed class BlockCollection : Collection<Block>
    {
        private readonly RichTextBox owner;

        internal BlockCollection(RichTextBox owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Block item)
        {
            base.InsertItem(index, item);
            item.Owner = owner;
            owner.SyncChildren();
        }

        protected override void SetItem(int index, Block item)
        {
            this[index].Owner = null;
            base.SetItem(index, item);
            item.Owner = owner;
            owner.SyncChildren();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
            owner.SyncChildren();
        }

        protected override void ClearItems()
        {
            foreach (Block block in this)
            {
                block.Owner = null;
            }

            base.ClearItems();
            owner.SyncChildren();
        }
    }

    [ContentProperty("Inlines")]
    public sealed class Paragraph : Block
    {
        private readonly InlineCollection inlines;

        public Paragraph()
        {
            inlines = new InlineCollection(this);
        }

        public InlineCollection Inlines
        {
            get { return inlines; }
        }
    }

    public sealed class TextDecorationCollection
    {
    }

    public sealed class Hyperlink : Span
    {
        public Uri NavigateUri { get; set; }

        public string TargetName { get; set; }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        public Brush MouseOverForeground { get; set; }

        public TextDecorationCollection TextDecorations { get; set; }

        public TextDecorationCollection MouseOverTextDecorations { get; set; }

        public event RoutedEventHandler Click;

        /// <summary>Stand-in hook for the Host: the link is tapped (Click, then its Command).</summary>
        public void PerformClick()
        {
            // NavigateUri and TargetName are only stored, so a tap never navigates. In
            // Silverlight, clicking a link that has a NavigateUri opens that address.
            if (Click != null)
            {
                Click(this, new RoutedEventArgs { OriginalSource = this });
            }

            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }

    [ContentProperty("Child")]
    public sealed class InlineUIContainer : Inline
    {
        private UIElement child;

        public UIElement Child
        {
            get
            {
                return child;
            }

            set
            {
                child = value;
                ContentChanged();
            }
        }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Documents;

    [ContentProperty("Blocks")]
    public sealed class RichTextBox : Control
    {
        private readonly BlockCollection blocks;
        private readonly List<UIElement> children = new List<UIElement>();

        public RichTextBox()
        {
            blocks = new BlockCollection(this);
        }

        public BlockCollection Blocks
        {
            get { return blocks; }
        }

        /// <summary>
        /// IsReadOnly is only stored. Links and embedded elements act the same either way here,
        /// while in Silverlight they are interactive only in a read-only box.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public TextWrapping TextWrapping { get; set; }

        /// <summary>The UI elements in the text (InlineUIContainer children), in text order.</summary>
        internal override IList<UIElement> ChildElements
        {
            get { return children.ToArray(); }
        }

        /// <summary>Makes the UI elements now in the text the children, and those no longer in it not.</summary>
        internal void SyncChildren()
        {
            var now = new List<UIElement>();
            foreach (Block block in blocks)
            {
                var paragraph = block as Paragraph;
                if (paragraph != null)
                {
                    Collect(paragraph.Inlines, now);
                }
            }

            var old = new List<UIElement>(children);
            children.Clear();
            children.AddRange(now);
            foreach (UIElement element in old)
            {
                if (!now.Contains(element))
                {
                    DetachChild(element);
                }
            }

            foreach (UIElement element in now)
            {
                if (!old.Contains(element))
                {
                    AttachChild(element);
                }
            }
        }

        private static void Collect(InlineCollection inlines, List<UIElement> into)
        {
            foreach (Inline inline in inlines)
            {
                var container = inline as InlineUIContainer;
                if (container != null && container.Child != null)
                {
                    into.Add(container.Child);
                }

                var span = inline as Span;
                if (span != null)
                {
                    Collect(span.Inlines, into);
                }
            }
        }
    }
}
