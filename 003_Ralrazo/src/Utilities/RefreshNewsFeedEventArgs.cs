/*
 * Declares an empty class that carries no data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Ralrazo.NewCore;

namespace Ralrazo.Utilities
{
    public class RefreshNewsFeedEventArgs
    {
    }
}
