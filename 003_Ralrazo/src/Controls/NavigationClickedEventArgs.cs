/*
 * Event data that carries the navigation bar item selected by a navigation click.
 */
using System;

namespace Ralrazo.Controls
{
    public class NavigationClickedEventArgs : EventArgs
    {
        public NavigationClickedEventArgs(NavigationBarItem navigationBarItem)
        {
            SelectedNavigationBarItem = navigationBarItem;
        }

        public NavigationBarItem SelectedNavigationBarItem { get; set; }
    }
}
