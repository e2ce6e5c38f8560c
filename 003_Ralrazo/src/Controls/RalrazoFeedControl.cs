/*
 * Base for feed controls that gives them a settable IsInitialized flag.
 */
using System.Windows.Controls;

namespace Ralrazo.Controls
{
    public abstract class RalrazoFeedControl : UserControl
    {
        public bool IsInitialized { get; set; }
    }
}
