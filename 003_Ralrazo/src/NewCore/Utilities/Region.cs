/*
 * Describes a longitude/latitude rectangle and tests points, media and other rectangles against
 * it. Top is the larger latitude, because ContainsPoint accepts y only between Bottom and Top.
 * When Left exceeds Right, the box is treated as crossing the 180 meridian.
 */
using Ralrazo.NewCore.Contracts.Responses;

namespace Ralrazo.NewCore.Utilities
{
    public class Region
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        // Returns the longitude of the center
        public double CenterX
        {
            get
            {
                return (Right + Left) / 2;
            }
        }

        // Returns the latitude of the center
        public double CenterY
        {
            get
            {
                return (Top + Bottom) / 2;
            }
        }

        public Region(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public bool ContainsMedia(GeoMedia media)
        {
            // Longitude is passed as x and latitude as y, matching ContainsPoint.
            if (ContainsPoint(media.Longitude, media.Latitude))
            {
                return true;
            }

            return false;
        }

        public bool ContainsRegion(Region region)
        {
            // Only the top-left and bottom-right corners are tested, and both must be inside,
            // edges included.
            return ContainsPoint(region.Left, region.Top) && ContainsPoint(region.Right, region.Bottom);
        }

        public bool InsersectsRegion(Region region)
        {
            // True unless one box lies wholly above, below, left or right of the other; boxes that
            // only share an edge count as not intersecting.
            return !(Top <= region.Bottom ||
                Bottom >= region.Top ||
                Left >= region.Right ||
                Right <= region.Left);
        }

        public bool ContainsPoint(double x, double y)
        {
            var isContained = false;

            // For a box from Left 170 to Right -170, x = 175 passes x >= Left and x = -175 passes
            // x <= Right.
            if (Left < Right)
            {
                isContained = (Left <= x && Right >= x && Top >= y && Bottom <= y);
            }
            else
            {
                // Special case when the rectangle spans the -180/180 longitude
                isContained = (x >= Left || x <= Right) && Top >= y && Bottom <= y;
            }

            return isContained;
        }
    }

}
