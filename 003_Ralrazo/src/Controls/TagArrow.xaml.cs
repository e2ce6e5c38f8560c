using System.Windows.Controls;

namespace Ralrazo.Controls
{
    /// <summary>
    /// The arrow between a tag box and the tagged point: it points up at a point above the box,
    /// or down at a point below it.
    /// </summary>
    public partial class TagArrow : UserControl
    {
        public TagArrow()
        {
            InitializeComponent();
        }

        public void ShowUpArrow()
        {
            this.ArrowDirection.ScaleY = 1;
        }

        public void ShowDownArrow()
        {
            this.ArrowDirection.ScaleY = -1;
        }
    }
}
