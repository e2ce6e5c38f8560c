/*
 * Holds only a delegate type for loading the next feed page with a force flag.
 */
using Microsoft.Phone.Controls;
using Ralrazo.Controls;
using System.Windows.Controls;
using Ralrazo.NewCore.ViewModels;
using System.Windows;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.Utilities
{
    public static class FeedItemUtils
    {
        public delegate void LoadNextFeedPage(bool force);
    }
}
