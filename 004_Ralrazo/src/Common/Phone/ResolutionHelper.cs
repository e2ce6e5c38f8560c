/*
 * Works out the phone's screen class from the root frame's height and scale factor, and reports
 * matching pixel sizes and scale values through static properties. The state lives in four static
 * flags. SetResolution(Content) fills them: it first checks the physical width for a 1080p screen,
 * then sets at most one of the WVGA, WXGA and 720p flags. Every property reads those flags, so a
 * SetResolution overload must run before any property is read. Otherwise CurrentResolution and
 * CurrentScale throw, and the size properties throw through CurrentResolution.
 */
using System;
using System.Windows;
using Microsoft.Phone.Info;
using System.Windows.Interop;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.Common.Phone
{
    public enum Resolutions { WVGA, WXGA, HD720p, HD = HD720p }        //hides the fact that HD720 is also WXGA

    public static class ResolutionHelper
    {
        #region private variables
        /// <summary>
        /// SetResolution(double, int) clears these three flags and then sets at most one of them,
        /// so they act as a single choice.
        /// </summary>
        static bool iswvga = false;
        static bool iswxga = false;
        static bool is720P = false;
        /// <summary>
        /// Only SetExtendedScreenInfo assigns this flag, and it only ever sets it to true.
        /// </summary>
        static bool is1080P;
        #endregion

        #region resolution methods
        /// <summary>
        /// The flags are tested in order and the first true one wins. If no flag is set, it throws:
        /// SetResolution was never called, or its inputs matched no case.
        /// </summary>
        public static Resolutions CurrentResolution
        {
            get
            {
                if (iswvga) { return Resolutions.WVGA; }
                if (iswxga) { return Resolutions.WXGA; }
                if (is720P) { return Resolutions.HD720p; }
                throw new InvalidOperationException("Unknown resolution");
            }
        }

        /// <summary>
        /// is1080P is tested first, so once it is set, 2.25 is returned whatever the other three
        /// flags hold. CurrentResolution ignores is1080P.
        /// </summary>
        public static double CurrentScale
        {
            get
            {
                if (is1080P) { return 2.25; }
                if (iswvga) { return 1.0; }
                if (iswxga) { return 1.6; }
                if (is720P) { return 1.5; }
                throw new InvalidOperationException("Unknown resolution");
            }

        }

        /// <summary>
        /// Gives the height in physical pixels. WXGA and 720p both return 1280; only their widths
        /// differ.
        /// </summary>
        public static int DeviceHeight
        {
            get
            {
                int value = int.MinValue;
                switch (CurrentResolution)
                {
                    case (Resolutions.WVGA):
                        value = 800;
                        break;
                    case (Resolutions.WXGA):
                        value = 1280;
                        break;
                    case (Resolutions.HD720p):
                        value = 1280;
                        break;
                }
                return value;
            }
        }

        /// <summary>
        /// Gives the width in physical pixels for the current resolution: 480, 768 or 720.
        /// </summary>
        public static int DeviceWidth
        {
            get
            {
                int value = int.MinValue;
                switch (CurrentResolution)
                {
                    case (Resolutions.WVGA):
                        value = 480;
                        break;
                    case (Resolutions.WXGA):
                        value = 768;
                        break;
                    case (Resolutions.HD720p):
                        value = 720;
                        break;
                }
                return value;
            }
        }

        /// <summary>
        /// Gives the height in view pixels, which is the physical height divided by the scale. WXGA
        /// gives 1280 / 1.6 = 800, and 720p gives 1280 / 1.5 = 853.3, truncated to 853.
        /// </summary>
        public static int ScaledScreenHeight
        {
            get
            {
                int value = int.MinValue;
                switch (CurrentResolution)
                {
                    case (Resolutions.WVGA):
                    case (Resolutions.WXGA):
                        value = 800;
                        break;
                    case (Resolutions.HD720p):
                        value = 853;
                        break;
                }
                return value;
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Determines resolution based on XAML and scaleFactor(see static methods and properties for properties/methods that can then be used).
        /// </summary>
        /// <param name="actualHeight">actualHeight of Root frame from App.Xaml.cs</param>
        /// <param name="scaleFactor">scaleFactor from App.RootFrame.Content</param>
        public static void SetResolution(double actualHeight, int scaleFactor)
        {
            //Reset all switches
            iswvga = false;
            iswxga = false;
            // The checks that follow choose the flag. Height 800 (within 0.1) with factor 100
            // gives WVGA. Factor 160 gives WXGA and factor 150 gives 720p, whatever the height.
            // Any other pair, for example height 853 with factor 100, leaves all three flags
            // false.
            is720P = false;

            //Work out resolution
            if (Math.Abs(actualHeight - 800) < 0.1 && scaleFactor == 100) { iswvga = true; }
            else if (scaleFactor == 160) { iswxga = true; }
            else if (scaleFactor == 150) { is720P = true; }
        }

        #endregion

        /// <summary>
        /// Uses DeviceExtendedProperties to compare the physical screen width with the content's
        /// view width. It only ever raises is1080P. If either property is missing, or RawDpiX is
        /// zero, it logs and leaves the flags alone.
        /// </summary>
        private static void SetExtendedScreenInfo(System.Windows.Interop.Content content)
        {
            object resolutionValue;

            if (!DeviceExtendedProperties.TryGetValue("PhysicalScreenResolution", out resolutionValue))
            {
                Logger.Info("not available, sorry");
            }
            else
            {
                // This is an unboxing cast, so a stored value that is not a Size throws
                // InvalidCastException out of this method.
                var resolution = (Size)resolutionValue;

                object rawPixelsPerViewPixel;

                // Short-circuiting means RawDpiX is cast to double only when the lookup succeeded;
                // the value itself is not used beyond this zero check.
                if (!DeviceExtendedProperties.TryGetValue("RawDpiX", out rawPixelsPerViewPixel) || 0 == (double)rawPixelsPerViewPixel)
                {
                    Logger.Info("not available, sorry");
                }
                else
                {
                    // remember, the Silverlight app uses a view port that scales WVGA content 
                    // to the higher resolution.

                    double actualWidth = content.ActualWidth;
                    // The flag is set when the physical width is more than twice the view width.
                    // With content 480 wide, 1080 / 480 = 2.25 sets it, while 720 / 480 = 1.5 and
                    // 768 / 480 = 1.6 do not.
                    if ((resolution.Width / actualWidth) > 2)
                    {
                        is1080P = true;
                    }
                }
            }
        }
        /// <summary>
        /// The 1080p check runs first, then the basic resolution flags are set. Both steps read the
        /// same content object, so they see the same measurements.
        /// </summary>
        public static void SetResolution(System.Windows.Interop.Content content)
        {
            SetExtendedScreenInfo(content);
            SetResolution(content.ActualHeight, content.ScaleFactor);
        }
    }
}
