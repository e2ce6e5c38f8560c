// Stand-in for the phone's map control (Microsoft.Phone.Maps.Controls) and the Maps Toolkit's Pushpin
// (Microsoft.Phone.Maps.Toolkit): nothing is drawn; the map keeps its center, zoom level and layers
// of overlays, raises CenterChanged/ZoomLevelChanged when they change, and converts between screen
// points and coordinates with the usual web Mercator projection (a 256 pixel world at zoom 0,
// doubling with each zoom level).
using System;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Maps.Controls
{
    public enum MapAnimationKind
    {
        Parabolic
    }

    public class MapCenterChangedEventArgs : EventArgs
    {
    }

    public class MapZoomLevelChangedEventArgs : EventArgs
    {
    }

    public sealed class Map : Control
    {
        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register("Center", typeof(GeoCoordinate), typeof(Map), new PropertyMetadata(new GeoCoordinate(0, 0), OnCenterChanged));

        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register("ZoomLevel", typeof(double), typeof(Map), new PropertyMetadata(MinZoomLevel, OnZoomLevelChanged));

        private const double MinZoomLevel = 1;

        private const double MaxZoomLevel = 20;

        private const double TileSize = 256;

        private readonly MapLayerCollection layers = new MapLayerCollection();

        public GeoCoordinate Center
        {
            get { return (GeoCoordinate)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }

        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        public MapLayerCollection Layers
        {
            get { return layers; }
        }

        public event EventHandler<MapCenterChangedEventArgs> CenterChanged;

        public event EventHandler<MapZoomLevelChangedEventArgs> ZoomLevelChanged;

        /// <summary>The coordinate under a point of the map, null above or below the world.</summary>
        public GeoCoordinate ConvertViewportPointToGeoCoordinate(Point viewportPoint)
        {
            double world = WorldSize(ZoomLevel);
            double x = ToX(Center.Longitude) * world + viewportPoint.X - ActualWidth / 2;
            double y = ToY(Center.Latitude) * world + viewportPoint.Y - ActualHeight / 2;
            if (y < 0 || y > world)
            {
                return null;
            }

            double longitude = x / world * 360 - 180;
            longitude = ((longitude + 180) % 360 + 360) % 360 - 180;
            double latitude = 90 - 360 * Math.Atan(Math.Exp((y / world - 0.5) * 2 * Math.PI)) / Math.PI;
            return new GeoCoordinate(latitude, longitude);
        }

        /// <summary>Centers the map on the rectangle at the highest zoom level that shows all of it
        /// inside the margin.</summary>
        public void SetView(LocationRectangle boundingRectangle, Thickness margin, MapAnimationKind animationKind)
        {
            double left = ToX(boundingRectangle.West);
            double right = ToX(boundingRectangle.East);
            double top = ToY(boundingRectangle.North);
            double bottom = ToY(boundingRectangle.South);
            double width = ActualWidth - margin.Left - margin.Right;
            double height = ActualHeight - margin.Top - margin.Bottom;

            double zoom = MaxZoomLevel;
            double spanX = Math.Abs(right - left) * TileSize;
            double spanY = Math.Abs(bottom - top) * TileSize;
            if (spanX > 0 && width > 0)
            {
                zoom = Math.Min(zoom, Math.Log(width / spanX, 2));
            }

            if (spanY > 0 && height > 0)
            {
                zoom = Math.Min(zoom, Math.Log(height / spanY, 2));
            }

            double centerY = (top + bottom) / 2;
            double latitude = 90 - 360 * Math.Atan(Math.Exp((centerY - 0.5) * 2 * Math.PI)) / Math.PI;
            Center = new GeoCoordinate(latitude, (boundingRectangle.West + boundingRectangle.East) / 2);
            ZoomLevel = Math.Max(MinZoomLevel, zoom);
        }

        private static double WorldSize(double zoomLevel)
        {
            return TileSize * Math.Pow(2, zoomLevel);
        }

        /// <summary>The longitude as a fraction of the world's width from its west edge.</summary>
        private static double ToX(double longitude)
        {
            return (longitude + 180) / 360;
        }

        /// <summary>The latitude as a fraction of the world's height from its north edge.</summary>
        private static double ToY(double latitude)
        {
            double sin = Math.Sin(Math.Max(-85.05112878, Math.Min(85.05112878, latitude)) * Math.PI / 180);
            return 0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI);
        }

        private static void OnCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var map = (Map)d;
            if (map.CenterChanged != null)
            {
                map.CenterChanged(map, new MapCenterChangedEventArgs());
            }
        }

        private static void OnZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var map = (Map)d;
            if (map.ZoomLevelChanged != null)
            {
                map.ZoomLevelChanged(map, new MapZoomLevelChangedEventArgs());
            }
        }
    }

    public sealed class MapLayerCollection : Collection<MapLayer>
    {
    }

    public class MapLayer : Collection<MapOverlay>
    {
    }

    /// <summary>Content shown on the map at a coordinate, PositionOrigin being the content's point
    /// (in fractions of its size) that sits on it.</summary>
    public sealed class MapOverlay
    {
        public object Content { get; set; }

        public GeoCoordinate GeoCoordinate { get; set; }

        public Point PositionOrigin { get; set; }
    }

    public class LocationRectangle
    {
        public LocationRectangle(GeoCoordinate northWest, GeoCoordinate southEast)
            : this(northWest.Latitude, northWest.Longitude, southEast.Latitude, southEast.Longitude)
        {
        }

        public LocationRectangle(double north, double west, double south, double east)
        {
            North = north;
            West = west;
            South = south;
            East = east;
        }

        public double North { get; set; }

        public double West { get; set; }

        public double South { get; set; }

        public double East { get; set; }

        public double WidthInDegrees
        {
            get { return East >= West ? East - West : East - West + 360; }
        }

        public double HeightInDegrees
        {
            get { return North - South; }
        }
    }
}

namespace Microsoft.Phone.Maps.Toolkit
{
    public class Pushpin : ContentControl
    {
    }
}
