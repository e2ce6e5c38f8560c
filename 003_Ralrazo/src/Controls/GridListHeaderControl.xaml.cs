/*
 * Header with grid and list toggles that relays each toggle's Checked event to subscribers as
 * GridViewSelected or ListViewSelected, sent with the control as sender and empty arguments.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralrazo.Controls
{
    public partial class GridListHeaderControl
    {
        public event EventHandler GridViewSelected;

        public event EventHandler ListViewSelected;

        public GridListHeaderControl()
        {
            InitializeComponent();
        }

        private void Gridview_OnChecked(object sender, RoutedEventArgs e)
        {
            // With no subscriber the check is ignored.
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
    }
}
