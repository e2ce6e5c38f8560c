// Stand-in for Silverlight's System.Windows.Controls.Primitives: buttons (Click, Command), toggle
// buttons (Checked/Unchecked), range controls, Selector (SelectedIndex/SelectedItem/SelectionChanged)
// and Popup.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls.Primitives
{
    /// <summary>An element the Host's tap clicks (a button, a menu item).</summary>
    internal interface IClickTarget
    {
        bool CanClick { get; }

        void PerformClick();
    }

    public abstract class ButtonBase : ContentControl, IClickTarget
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), new PropertyMetadata(OnCommandChanged));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), new PropertyMetadata(OnCommandChanged));

        public static readonly DependencyProperty ClickModeProperty =
            DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(ButtonBase), null);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Stored only: PerformClick clicks at once whatever the mode. In Silverlight the mode
        /// decides whether Click comes on press, on release or on hover.
        /// </summary>
        public ClickMode ClickMode
        {
            get { return (ClickMode)GetValue(ClickModeProperty); }
            set { SetValue(ClickModeProperty, value); }
        }

        /// <summary>
        /// Never set in this stub, so it stays false. Silverlight's ButtonBase turns it on while a
        /// pointer holds the button down.
        /// </summary>
        public bool IsPressed { get; protected set; }

        /// <summary>No finger rests on a button here: the Host's taps are over at once.</summary>
        public bool IsMouseOver { get; protected set; }

        public event RoutedEventHandler Click;

        bool IClickTarget.CanClick
        {
            get { return IsEnabled; }
        }

        /// <summary>Stand-in hook for the Host: the button is clicked (Click, then its Command).</summary>
        public void PerformClick()
        {
            OnClick();
        }

        protected virtual void OnClick()
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs { OriginalSource = this });
            }

            ICommand command = Command;
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ButtonBase)d;
            if (e.Property == CommandProperty)
            {
                var old = e.OldValue as ICommand;
                if (old != null)
                {
                    old.CanExecuteChanged -= button.CommandCanExecuteChanged;
                }

                var now = e.NewValue as ICommand;
                if (now != null)
                {
                    now.CanExecuteChanged += button.CommandCanExecuteChanged;
                }
            }

            button.CommandCanExecuteChanged(null, EventArgs.Empty);
        }

        private void CommandCanExecuteChanged(object sender, EventArgs e)
        {
            // A bound IsEnabled stays bound; the command is still asked before it runs.
            ICommand command = Command;
            if (command != null && GetBindingExpression(IsEnabledProperty) == null)
            {
                IsEnabled = command.CanExecute(CommandParameter);
            }
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, OnIsCheckedChanged));

        public static readonly DependencyProperty IsThreeStateProperty =
            DependencyProperty.Register("IsThreeState", typeof(bool), typeof(ToggleButton), null);

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool IsThreeState
        {
            get { return (bool)GetValue(IsThreeStateProperty); }
            set { SetValue(IsThreeStateProperty, value); }
        }

        public event RoutedEventHandler Checked;

        public event RoutedEventHandler Unchecked;

        public event RoutedEventHandler Indeterminate;

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        protected internal virtual void OnToggle()
        {
            if (IsChecked == true)
            {
                IsChecked = IsThreeState ? (bool?)null : false;
            }
            else
            {
                IsChecked = IsChecked.HasValue;
            }
        }

        protected virtual void OnChecked(RoutedEventArgs e)
        {
            if (Checked != null)
            {
                Checked(this, e);
            }
        }

        protected virtual void OnUnchecked(RoutedEventArgs e)
        {
            if (Unchecked != null)
            {
                Unchecked(this, e);
            }
        }

        protected virtual void OnIndeterminate(RoutedEventArgs e)
        {
            if (Indeterminate != null)
            {
                Indeterminate(this, e);
            }
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ToggleButton)d;
            var now = (bool?)e.NewValue;
            var args = new RoutedEventArgs { OriginalSource = button };
            if (now == true)
            {
                button.OnChecked(args);
            }
            else if (now == false)
            {
                button.OnUnchecked(args);
            }
            else
            {
                button.OnIndeterminate(args);
            }
        }
    }

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), null);

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(OnValueChanged));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Nothing brings the value into range here, so a Value outside Minimum..Maximum is kept as
        /// set. Silverlight's RangeBase coerces it back into the range.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// These are plain properties that start at 0 in this stub. Silverlight's SmallChange and
        /// LargeChange are dependency properties that start at 0.1 and 1.
        /// </summary>
        public double SmallChange { get; set; }

        public double LargeChange { get; set; }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue) { OriginalSource = this });
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RangeBase)d).OnValueChanged((double)e.OldValue, (double)e.NewValue);
        }
    }

    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, OnSelectedIndexChanged));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(OnSelectedItemChanged));

        private bool syncing;
        private object lastSelected;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        internal override void OnItemsChangedCore()
        {
            object selected = SelectedItem;
            if (selected == null)
            {
                return;
            }

            int index = Items.IndexOf(selected);
            if (index < 0)
            {
                Apply(-1, null, true);
            }
            else if (index != SelectedIndex)
            {
                SelectQuietly(index, selected);
            }
        }

        internal override void OnContainerTapped(DependencyObject container)
        {
            int index = ItemContainerGenerator.IndexFromContainer(container);
            if (index >= 0)
            {
                SelectedIndex = index;
            }
        }

        /// <summary>Sets both selection properties without raising SelectionChanged.</summary>
        internal void SelectQuietly(int index, object item)
        {
            Apply(index, item, false);
        }

        private void Apply(int index, object item, bool raise)
        {
            object old = lastSelected;
            syncing = true;
            SelectedIndex = index;
            SelectedItem = item;
            syncing = false;
            lastSelected = item;
            UpdateContainerSelection();
            if (raise && !ReferenceEquals(old, item))
            {
                RaiseSelectionChanged(old, item);
            }
        }

        internal void RaiseSelectionChanged(object removed, object added)
        {
            var removedItems = new List<object>();
            var addedItems = new List<object>();
            if (removed != null)
            {
                removedItems.Add(removed);
            }

            if (added != null)
            {
                addedItems.Add(added);
            }

            OnSelectionChanged(new SelectionChangedEventArgs(removedItems, addedItems) { OriginalSource = this });
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

        internal virtual void UpdateContainerSelection()
        {
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            if (selector.syncing)
            {
                return;
            }

            int index = (int)e.NewValue;
            bool valid = index >= 0 && index < selector.Items.Count;
            selector.Apply(valid ? index : -1, valid ? selector.Items[index] : null, true);
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            if (selector.syncing)
            {
                return;
            }

            int index = e.NewValue != null ? selector.Items.IndexOf(e.NewValue) : -1;
            selector.Apply(index, index >= 0 ? e.NewValue : null, true);
        }
    }

    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty =
            DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup), new PropertyMetadata(OnChildChanged));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup), new PropertyMetadata(OnIsOpenChanged));

        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Stored only and never used in this stub. In Silverlight these are dependency properties
        /// that shift the open popup from its place.
        /// </summary>
        public double HorizontalOffset { get; set; }

        public double VerticalOffset { get; set; }

        public event EventHandler Opened;

        public event EventHandler Closed;

        /// <summary>Stand-in hook for the Host: the popups open now (a popup need not be in a page).</summary>
        public static IList<Popup> OpenPopups
        {
            get
            {
                lock (Open)
                {
                    return new List<Popup>(Open);
                }
            }
        }

        private static readonly List<Popup> Open = new List<Popup>();

        internal override IList<UIElement> ChildElements
        {
            get { return IsOpen && Child != null ? new[] { Child } : new UIElement[0]; }
        }

        internal override bool ChildIsShown(FrameworkElement child)
        {
            return IsOpen;
        }

        internal override Size NaturalSize
        {
            get { return new Size(480, 800); }
        }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            popup.DetachChild(e.OldValue as UIElement);
            popup.AttachChild(e.NewValue as UIElement);
            var child = e.NewValue as FrameworkElement;
            if (child != null)
            {
                child.SetLive(popup.IsOpen && (popup.Parent == null || popup.IsLive));
            }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var popup = (Popup)d;
            bool open = (bool)e.NewValue;
            lock (Open)
            {
                Open.Remove(popup);
                if (open)
                {
                    Open.Add(popup);
                }
            }

            var child = popup.Child as FrameworkElement;
            if (child != null)
            {
                child.SetLive(open && (popup.Parent == null || popup.IsLive));
            }

            EventHandler handler = open ? popup.Opened : popup.Closed;
            if (handler != null)
            {
                handler(popup, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public enum ManipulationState
    {
        Idle,
        Manipulating,
        Animating
    }

    public class ViewportChangedEventArgs : EventArgs
    {
    }

    public sealed class ViewportControl : ContentControl
    {
        public Rect Viewport { get; private set; }

        public Rect Bounds { get; set; }

        public event EventHandler<ViewportChangedEventArgs> ViewportChanged;

        public void SetViewportOrigin(Point origin)
        {
            Viewport = new Rect(origin, new Size(ActualWidth, ActualHeight));
            if (ViewportChanged != null)
            {
                ViewportChanged(this, new ViewportChangedEventArgs());
            }
        }
    }
}

namespace System.Windows.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
