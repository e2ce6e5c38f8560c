// Stand-in for Silverlight's System.Windows.Input: keys, gestures, manipulations, focus and input
// scopes. The phone's touch and keyboard come from the Host through the UIElement hooks.
using System.Collections.Generic;

namespace System.Windows.Input
{
    /// <summary>
    /// Only a few keys are listed here, with A as the sole letter; Silverlight's Key enum also has
    /// B to Z, the function keys and the number pad keys.
    /// </summary>
    public enum Key
    {
        None = 0,
        Back = 1,
        Tab = 2,
        Enter = 3,
        Shift = 4,
        Ctrl = 5,
        Alt = 6,
        CapsLock = 7,
        Escape = 8,
        Space = 9,
        PageUp = 10,
        PageDown = 11,
        End = 12,
        Home = 13,
        Left = 14,
        Up = 15,
        Right = 16,
        Down = 17,
        Insert = 18,
        Delete = 19,
        D0 = 20,
        D1 = 21,
        D2 = 22,
        D3 = 23,
        D4 = 24,
        D5 = 25,
        D6 = 26,
        D7 = 27,
        D8 = 28,
        D9 = 29,
        A = 30,
        Unknown = 255
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key, int platformKeyCode)
        {
            Key = key;
            PlatformKeyCode = platformKeyCode;
        }

        public Key Key { get; private set; }

        public int PlatformKeyCode { get; private set; }

        public bool Handled { get; set; }

        internal override bool IsHandled
        {
            get { return Handled; }
        }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        internal override bool IsHandled
        {
            get { return Handled; }
        }

        public Point GetPosition(UIElement relativeTo)
        {
            // This always gives the point (0, 0) whatever element is passed. Silverlight gives the
            // touch position relative to that element.
            return new Point(0, 0);
        }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        public Point GetPosition(UIElement relativeTo)
        {
            // This always gives (0, 0), unlike Silverlight, which gives the pointer position
            // relative to the element passed.
            return new Point(0, 0);
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }

        internal override bool IsHandled
        {
            get { return Handled; }
        }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public struct ManipulationDelta
    {
        public Point Translation { get; set; }

        public Point Scale { get; set; }
    }

    public struct ManipulationVelocities
    {
        public Point LinearVelocity { get; set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        public UIElement ManipulationContainer { get; internal set; }

        public Point ManipulationOrigin { get; internal set; }

        internal override bool IsHandled
        {
            get { return Handled; }
        }

        /// <summary>
        /// This does nothing, so the manipulation goes on. In Silverlight, Complete ends the
        /// manipulation at once.
        /// </summary>
        public void Complete()
        {
        }
    }

    public class PinchContactPoints
    {
        public Point PrimaryContact { get; set; }

        public Point SecondaryContact { get; set; }

        public Point Center
        {
            get { return new Point((PrimaryContact.X + SecondaryContact.X) / 2, (PrimaryContact.Y + SecondaryContact.Y) / 2); }
        }
    }

    public class PinchManipulation
    {
        public PinchContactPoints Original { get; set; }

        public PinchContactPoints Current { get; set; }

        public double DeltaScale { get; set; }

        public double CumulativeScale { get; set; }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        public PinchManipulation PinchManipulation { get; internal set; }

        public ManipulationDelta CumulativeManipulation { get; internal set; }

        public ManipulationDelta DeltaManipulation { get; internal set; }

        public UIElement ManipulationContainer { get; internal set; }

        public Point ManipulationOrigin { get; internal set; }

        public bool IsInertial { get; internal set; }

        internal override bool IsHandled
        {
            get { return Handled; }
        }

        /// <summary>
        /// This is empty, so the manipulation is not ended here, unlike Silverlight's Complete.
        /// </summary>
        public void Complete()
        {
        }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        public ManipulationDelta TotalManipulation { get; internal set; }

        public ManipulationVelocities FinalVelocities { get; internal set; }

        public Point ManipulationOrigin { get; internal set; }

        public bool IsInertial { get; internal set; }

        internal override bool IsHandled
        {
            get { return Handled; }
        }
    }

    public static class FocusManager
    {
        private static object focused;

        public static object GetFocusedElement()
        {
            return focused;
        }

        internal static bool Focus(UIElement element)
        {
            if (ReferenceEquals(focused, element))
            {
                return true;
            }

            var old = focused as UIElement;
            focused = element;
            if (old != null)
            {
                old.RaiseLostFocus();
            }

            if (element != null)
            {
                element.RaiseGotFocus();
            }

            return true;
        }
    }

    /// <summary>
    /// Only a handful of input scope names are listed here; Silverlight's enum has many more.
    /// </summary>
    public enum InputScopeNameValue
    {
        Default = 0,
        Url = 1,
        EmailSmtpAddress = 5,
        Number = 29,
        TelephoneNumber = 32,
        Text = 49,
        Chat = 50,
        Search = 51,
        EmailNameOrAddress = 53,
        NameOrPhoneNumber = 55
    }

    public class InputScopeName
    {
        public InputScopeName()
        {
        }

        public InputScopeName(InputScopeNameValue nameValue)
        {
            NameValue = nameValue;
        }

        public InputScopeNameValue NameValue { get; set; }
    }

    public class InputScope
    {
        private readonly List<InputScopeName> names = new List<InputScopeName>();

        public IList<InputScopeName> Names
        {
            get { return names; }
        }
    }
}
