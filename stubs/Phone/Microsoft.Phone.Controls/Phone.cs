// Stand-in for Microsoft.Phone.Controls' pages and frame: PhoneApplicationPage (ApplicationBar, back
// key, orientation), PhoneApplicationFrame (back stack, RemoveBackEntry, the back key) and the
// toolkit's TransitionFrame.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0,
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18,
        LandscapeRight = 34
    }

    public enum SupportedPageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitOrLandscape = 3
    }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation)
        {
            Orientation = orientation;
        }

        public PageOrientation Orientation { get; private set; }
    }

    public class PhoneApplicationPage : Page
    {
        private readonly Dictionary<string, object> state = new Dictionary<string, object>();

        public PhoneApplicationPage()
        {
            SupportedOrientations = SupportedPageOrientation.Portrait;
            Orientation = PageOrientation.PortraitUp;
        }

        public IApplicationBar ApplicationBar { get; set; }

        public SupportedPageOrientation SupportedOrientations { get; set; }

        public PageOrientation Orientation { get; set; }

        public IDictionary<string, object> State
        {
            get { return state; }
        }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
            if (BackKeyPress != null)
            {
                BackKeyPress(this, e);
            }
        }

        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            if (OrientationChanged != null)
            {
                OrientationChanged(this, e);
            }
        }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            OnBackKeyPress(e);
        }
    }

    public class PhoneApplicationFrame : Frame
    {
        public IEnumerable<JournalEntry> BackStack
        {
            get { return BackStackEntries; }
        }

        public PageOrientation Orientation
        {
            // This stub always reports PortraitUp, whatever the pages' orientations are, while the
            // phone's frame reports the orientation currently shown.
            get { return PageOrientation.PortraitUp; }
        }

        public event EventHandler<CancelEventArgs> BackKeyPress;

        /// <summary>
        /// Obscured and Unobscured are never raised in this stub, while the phone raises them when
        /// the lock screen or a call covers the app and when it is uncovered.
        /// </summary>
        public event EventHandler<ObscuredEventArgs> Obscured;

        public event EventHandler Unobscured;

        /// <summary>
        /// Nothing raises this event or the page's OrientationChanged here, while on the phone both
        /// fire when the device is rotated.
        /// </summary>
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        public JournalEntry RemoveBackEntry()
        {
            return RemoveBackEntryCore();
        }

        /// <summary>
        /// Stand-in hook for the Host: the hardware back key (call it on the UI thread). The page's
        /// OnBackKeyPress runs first; if nothing cancels, the frame goes back, or with an empty back
        /// stack the app closes (the page is left for outside, then PhoneApplicationService raises
        /// Closing). Returns false when the app closed.
        /// </summary>
        public bool PressBack()
        {
            var args = new CancelEventArgs();
            var page = Content as PhoneApplicationPage;
            if (page != null)
            {
                page.RaiseBackKeyPress(args);
            }

            if (!args.Cancel && BackKeyPress != null)
            {
                BackKeyPress(this, args);
            }

            if (args.Cancel)
            {
                return true;
            }

            if (CanGoBack)
            {
                GoBack();
                return true;
            }

            LeaveApp(NavigationMode.Back);
            if (PhoneApplicationService.Current != null)
            {
                PhoneApplicationService.Current.RaiseClosing();
            }

            return false;
        }
    }

    public class ObscuredEventArgs : EventArgs
    {
        public bool IsLocked { get; internal set; }
    }

    /// <summary>
    /// This stub adds nothing to PhoneApplicationFrame, so navigation plays no page transitions,
    /// while the toolkit's frame animates them.
    /// </summary>
    public class TransitionFrame : PhoneApplicationFrame
    {
    }
}
