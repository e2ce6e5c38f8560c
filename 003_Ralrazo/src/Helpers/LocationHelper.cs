/*
 * Tracks the device position and gives the latest coordinate to callers. StartWatcher starts a
 * watcher whose PositionChanged handler stores the location and fires any pending callback once.
 * GetLastLocation either answers at once or parks its callback until the first fix arrives.
 */
using System;
using System.Device.Location;
using System.Globalization;
using Ralrazo.NewCore.Interfaces;

namespace Ralrazo.Helpers
{
    class LocationHelper : ILocationHelper
    {
        private static LocationHelper instance;

        private static GeoCoordinateWatcher watcher;

        private GeoCoordinate lastLocation;

        private Action<GeoCoordinate> callback;

        public void StartWatcher()
        {
			watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default)
			{
				MovementThreshold = 50
			};

            watcher.PositionChanged += WatcherOnPositionChanged;
			watcher.Start();
        }

	    /// <summary>
	    /// Lazily creates one shared instance; the watcher field is static, while lastLocation
	    /// belongs to the instance.
	    /// </summary>
	    public static LocationHelper GetInstance()
	    {
		    return instance ?? (instance = new LocationHelper());
	    }

        private void WatcherOnPositionChanged(object sender,
                                              GeoPositionChangedEventArgs<GeoCoordinate>
                                                  geoPositionChangedEventArgs)
        {
            lastLocation = geoPositionChangedEventArgs.Position.Location;
            if (callback != null)
            {
                callback(lastLocation);
                // Cleared after the call so each parked callback runs only once.
                callback = null;
            }
        }

        public void GetLastLocation(Action<GeoCoordinate> callback)
        {
            if (lastLocation == null)
            {
                // Only one callback is held, so a second call made before the first fix replaces
                // the earlier one.
                this.callback = callback;
            }
            else
            {
                callback(lastLocation);
            }
        }

        public string getLastLatitude()
        {
            // Invariant culture keeps a dot as the decimal separator, so the result is "52.37" and
            // not "52,37"; it is null before the first fix.
            return lastLocation == null ? null : lastLocation.Latitude.ToString(CultureInfo.InvariantCulture);
        }

        public string getLastLongitude()
        {
            return lastLocation == null ? null : lastLocation.Longitude.ToString(CultureInfo.InvariantCulture);
        }
    }
}
