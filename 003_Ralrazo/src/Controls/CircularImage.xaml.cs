/*
 * Shows an image clipped to a circle inside the control's CirImage element. Radius sizes that
 * element to a square twice the radius and clips it with a centred ellipse. UriSource builds a
 * bitmap from a URI string, while Source assigns a bitmap that is already built. Both properties
 * write to the same CirImage.Source, so whichever one changed last decides what is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ralrazo.Controls
{
    public partial class CircularImage : UserControl
    {
        public static readonly DependencyProperty UriSourceProperty = 
            DependencyProperty.Register("UriSource", typeof(string), typeof(CircularImage), new PropertyMetadata(new PropertyChangedCallback(CircularImage.UriSourceChanged)));
        /// <summary>
        /// The default is 0.0, and the callback runs only when the value changes. Until Radius is
        /// set to another value, the element keeps its markup size and has no clip.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = 
            DependencyProperty.Register("Radius", typeof(double), typeof(CircularImage), new PropertyMetadata((object) 0.0, new PropertyChangedCallback(CircularImage.RadiusChanged)));
        public static readonly DependencyProperty SourceProperty = 
            DependencyProperty.Register("Source", typeof(BitmapImage), typeof(CircularImage), new PropertyMetadata(new PropertyChangedCallback(CircularImage.SourceChanged)));

        private static void UriSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            string uriString = e.NewValue as string;
            CircularImage circularImage = d as CircularImage;
            // A null string, such as a cleared property, leaves the current image in place instead
            // of clearing it.
            if (uriString == null || circularImage == null)
                return;
            // Background creation decodes the bitmap off the UI thread. DecodePixelWidth decodes
            // it at 110 pixels wide whatever the source size; this width is fixed and does not
            // follow Radius.
            BitmapImage bitmapImage = new BitmapImage(new System.Uri(uriString))
            {
                CreateOptions = BitmapCreateOptions.BackgroundCreation
                ,DecodePixelWidth = 110
            };
            circularImage.CirImage.Source = (ImageSource)bitmapImage;
        }

        private static void RadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            double newValue = (double) e.NewValue;
            CircularImage circularImage = d as CircularImage;
            if (circularImage == null)
                return;
            // For example, Radius 55 gives a 110 by 110 element and an ellipse centred at (55, 55)
            // with radius 55, so the circle is inscribed exactly.
            circularImage.CirImage.Width = newValue * 2.0;
            circularImage.CirImage.Height = newValue * 2.0;
            circularImage.CirImage.Clip = (Geometry) new EllipseGeometry()
            {
                Center = new Point(newValue, newValue),
                RadiusX = newValue,
                RadiusY = newValue
            };
        }

        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BitmapImage bitmapImage = e.NewValue as BitmapImage;
            CircularImage circularImage = d as CircularImage;
            // As with UriSource, a null bitmap leaves the previous image shown.
            if (bitmapImage == null || circularImage == null)
                return;
            circularImage.CirImage.Source = (ImageSource) bitmapImage;
        }

        public string UriSource
        {
            get
            {
                return (string) this.GetValue(CircularImage.UriSourceProperty);
            }
            set
            {
                this.SetValue(CircularImage.UriSourceProperty, (object) value);
            }
        }

        public double Radius
        {
            get
            {
                return (double) this.GetValue(CircularImage.RadiusProperty);
            }
            set
            {
                this.SetValue(CircularImage.RadiusProperty, (object) value);
            }
        }

        public BitmapImage Source
        {
            get
            {
                return (BitmapImage) this.GetValue(CircularImage.SourceProperty);
            }
            set
            {
                this.SetValue(CircularImage.SourceProperty, (object) value);
            }
        }

        public CircularImage()
        {
            this.InitializeComponent();
        }
    }
}
