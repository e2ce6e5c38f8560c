using System.Windows.Media;

namespace Ralrazo.Common
{
    /// <summary>
    /// The application bar of the photo pages: dark grey, slightly see-through.
    /// </summary>
    public static class Constants
    {
        public const double ApplicationBarOpacity = 0.9;

        public static readonly Color ApplicationBarBackgroundColor = Color.FromArgb(255, 51, 51, 51);
    }
}
