// Stand-in for System.Device.Location: the watcher reports one position, read from RALRAZO_GPS
// ("lat,lng"), else a fixed point, soon after it starts.
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy
    {
        Default,
        High
    }

    public enum GeoPositionStatus
    {
        Ready,
        Initializing,
        NoData,
        Disabled
    }

    public class GeoCoordinate : IEquatable<GeoCoordinate>
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate(double.NaN, double.NaN);

        public GeoCoordinate()
            : this(double.NaN, double.NaN)
        {
        }

        /// <summary>
        /// No range check is made here. The library's GeoCoordinate throws
        /// ArgumentOutOfRangeException for a latitude outside -90..90 or a longitude outside
        /// -180..180.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public double HorizontalAccuracy { get; set; }

        public double VerticalAccuracy { get; set; }

        public double Speed { get; set; }

        public double Course { get; set; }

        public bool IsUnknown
        {
            get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); }
        }

        public bool Equals(GeoCoordinate other)
        {
            return other != null && Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GeoCoordinate);
        }

        public override int GetHashCode()
        {
            return Latitude.GetHashCode() ^ Longitude.GetHashCode();
        }

        public override string ToString()
        {
            return Latitude.ToString(CultureInfo.InvariantCulture) + ", " + Longitude.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(DateTimeOffset timestamp, T position)
        {
            Timestamp = timestamp;
            Location = position;
        }

        public DateTimeOffset Timestamp { get; set; }

        public T Location { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status)
        {
            Status = status;
        }

        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoCoordinateWatcher : IDisposable
    {
        private readonly SynchronizationContext context;

        public GeoCoordinateWatcher()
            : this(GeoPositionAccuracy.Default)
        {
        }

        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
            DesiredAccuracy = desiredAccuracy;
            Status = GeoPositionStatus.Disabled;
            Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);
            context = SynchronizationContext.Current;
        }

        public GeoPositionAccuracy DesiredAccuracy { get; private set; }

        /// <summary>
        /// Stored only: this stub reports its one position whatever the threshold. The library's
        /// watcher skips position changes smaller than this distance.
        /// </summary>
        public double MovementThreshold { get; set; }

        public GeoPositionStatus Status { get; private set; }

        public GeoPosition<GeoCoordinate> Position { get; private set; }

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        public void Start()
        {
            Task.Run(() => Raise(() =>
            {
                Status = GeoPositionStatus.Ready;
                Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, Here());
                if (StatusChanged != null)
                {
                    StatusChanged(this, new GeoPositionStatusChangedEventArgs(Status));
                }

                if (PositionChanged != null)
                {
                    PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
                }
            }));
        }

        /// <summary>
        /// Both arguments are ignored here and the result is always true. The library's TryStart
        /// waits up to the timeout and returns false if the watcher has not started by then.
        /// </summary>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            Start();
            return true;
        }

        public void Stop()
        {
            Status = GeoPositionStatus.Disabled;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Raise(Action action)
        {
            if (context != null)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        private static GeoCoordinate Here()
        {
            string text = Environment.GetEnvironmentVariable("RALRAZO_GPS");
            if (!string.IsNullOrEmpty(text))
            {
                string[] parts = text.Split(',');
                double latitude, longitude;
                if (parts.Length == 2
                    && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                    && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
                {
                    return new GeoCoordinate(latitude, longitude);
                }
            }

            return new GeoCoordinate(47.6097, -122.3331);
        }
    }
}
