/*
 * User control whose code only loads its markup; it defines no behaviour of its own.
 */
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Device.Location;
using Ralrazo.NewCore.Interfaces;

namespace Ralrazo.Controls
{
    public partial class NuxPopUpControl : UserControl
    {
        public NuxPopUpControl()
        {
            this.InitializeComponent();
        }
    }
}
