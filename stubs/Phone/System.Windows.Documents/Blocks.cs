// Stand-in for Silverlight's rich text: paragraphs of inlines in a RichTextBox, hyperlinks (Click),
// and UI elements inside text.
using System.Collections.ObjectModel;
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
    }

    [ContentProperty("Inlines")]
    public sealed class Paragraph : Block
    {
        private readonly InlineCollection inlines = new InlineCollection();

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
        public UIElement Child { get; set; }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Documents;

    [ContentProperty("Blocks")]
    public sealed class RichTextBox : Control
    {
        private readonly BlockCollection blocks = new BlockCollection();

        public BlockCollection Blocks
        {
            get { return blocks; }
        }

        public bool IsReadOnly { get; set; }

        public TextWrapping TextWrapping { get; set; }
    }
}
