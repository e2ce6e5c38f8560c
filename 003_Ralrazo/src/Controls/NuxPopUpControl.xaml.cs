using System.Windows.Media.Animation;
using Ralrazo.Common.Threading;
using System.Windows;
using System.Windows.Controls;
using Ralrazo.NewCore.Common;
using System.Device.Location;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Resources;

namespace Ralrazo.Controls
{
    public partial class NuxPopUpControl : UserControl
    {
        /// <summary>
        /// Loads the markup only; the layout root starts empty.
        /// </summary>
        public NuxPopUpControl()
        {
            this.InitializeComponent();
        }
    }
}
