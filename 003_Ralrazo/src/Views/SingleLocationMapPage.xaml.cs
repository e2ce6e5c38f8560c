/*
 * Centres a map on one location taken from the navigation parameter and drops a red pushpin there.
 */
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;
using Ralrazo.Navigation;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Maps.Toolkit;

namespace Ralrazo.Views
{
    public partial class SingleLocationMapPage : RalrazoPage
    {
        public SingleLocationMapPage()
            : base(false)
        {
            InitializeComponent();
        }

        protected override void OnPageNavigated(System.Windows.Navigation.NavigationEventArgs e, object param)
        {
            var locationMetadata = param as List<double>;
            // The parameter must be a List<double> of exactly two values, latitude then longitude,
            // as GeoCoordinate's constructor takes them. Anything else leaves the map unchanged.
            if (locationMetadata == null || locationMetadata.Count != 2)
                return;

            MapControl.Center = new GeoCoordinate(locationMetadata[0], locationMetadata[1]);
            var mapLayer = new MapLayer();
            // Each valid arrival adds a new layer holding one pin.
            MapControl.Layers.Add(mapLayer); 
            var pin = new Pushpin
            {
                Style = Application.Current.Resources["RedPushPin"] as Style
            };
            var inkPoint = new MapOverlay
            { 
                Content = pin, 
                GeoCoordinate = MapControl.Center, 
                PositionOrigin = new Point(0.5, 1) 
            };
            mapLayer.Add(inkPoint);
        }
    }
}
