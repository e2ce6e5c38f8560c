/*
 * Header like the grid/list one, plus a map button: checking the grid or list toggle raises
 * GridViewSelected or ListViewSelected, and tapping the map button raises OpenMapSelected, each
 * with the control as sender and empty arguments.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralrazo.Controls
{
    public partial class LocationGridListHeaderControl
    {
        public event EventHandler GridViewSelected;

        public event EventHandler ListViewSelected;

        public event EventHandler OpenMapSelected;

        public LocationGridListHeaderControl()
        {
            InitializeComponent();
        }

        private void Gridview_OnChecked(object sender, RoutedEventArgs e)
        {
            if (GridViewSelected != null)
            {
                GridViewSelected(this, EventArgs.Empty);
            }
        }

        private void ListView_OnChecked(object sender, RoutedEventArgs e)
        {
            if (ListViewSelected != null)
            {
                ListViewSelected(this, EventArgs.Empty);
            }
        }

        private void OpenMapButton_OnTap(object sender, GestureEventArgs e)
        {
            // Raised only when a handler is attached; otherwise the tap has no effect here.
            if (OpenMapSelected != null)
            {
                OpenMapSelected(this, EventArgs.Empty);
            }
        }
    }
}
