// Stand-in for the Windows Phone Toolkit controls the app uses: ContextMenu/MenuItem/ContextMenuService
// (an open menu shows as a child of its owner) and CustomMessageBox (asks the Host through
// CustomMessageBox.Ask).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class HeaderedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl), new PropertyMetadata(OnHeaderPropertyChanged));

        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(HeaderedItemsControl), null);

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        protected virtual void OnHeaderChanged(object oldHeader, object newHeader)
        {
        }

        private static void OnHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HeaderedItemsControl)d).OnHeaderChanged(e.OldValue, e.NewValue);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public abstract class MenuBase : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MenuItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is MenuItem;
        }
    }

    public class ContextMenu : MenuBase
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ContextMenu), new PropertyMetadata(OnIsOpenChanged));

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// IsZoomEnabled, IsFadeEnabled and VerticalOffset are only stored here and change nothing,
        /// while the toolkit menu zooms the page, fades in and is placed by the offset.
        /// </summary>
        public bool IsZoomEnabled { get; set; }

        public bool IsFadeEnabled { get; set; }

        public double VerticalOffset { get; set; }

        public event RoutedEventHandler Opened;

        public event RoutedEventHandler Closed;

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menu = (ContextMenu)d;
            FrameworkElement owner = menu.LogicalOwner;
            bool open = (bool)e.NewValue;
            if (owner != null)
            {
                if (open)
                {
                    owner.AttachChild(menu);
                }
                else
                {
                    owner.DetachChild(menu);
                }
            }

            RoutedEventHandler handler = open ? menu.Opened : menu.Closed;
            if (handler != null)
            {
                handler(menu, new RoutedEventArgs { OriginalSource = menu });
            }
        }
    }

    public class MenuItem : HeaderedItemsControl, IClickTarget
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuItem), null);

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(MenuItem), null);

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

        public event RoutedEventHandler Click;

        bool IClickTarget.CanClick
        {
            get { return IsEnabled; }
        }

        /// <summary>Stand-in hook for the Host: the item is tapped (Click, Command, then the menu closes).</summary>
        public void PerformClick()
        {
            OnClick();
        }

        protected virtual void OnClick()
        {
            var menu = ItemsControlFromItemContainer(this) as ContextMenu;
            if (menu != null)
            {
                menu.IsOpen = false;
            }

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
    }

    public static class ContextMenuService
    {
        public static readonly DependencyProperty ContextMenuProperty =
            DependencyProperty.RegisterAttached("ContextMenu", typeof(ContextMenu), typeof(ContextMenuService), new PropertyMetadata(OnContextMenuChanged));

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            return (ContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        /// <summary>
        /// Setting a menu here only gives it its owner and data context; no tap-and-hold opens it,
        /// unlike the toolkit, which opens it on a hold gesture, so the menu opens only when IsOpen
        /// is set.
        /// </summary>
        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menu = e.NewValue as ContextMenu;
            if (menu != null)
            {
                menu.LogicalOwner = d as FrameworkElement;
                menu.OnInheritedValueChanged(FrameworkElement.DataContextProperty);
            }
        }
    }

    public enum ListPickerMode
    {
        Normal,
        Expanded,
        Full
    }

    /// <summary>A picker of one item of a list (no popup here: the Host selects by index).</summary>
    public class ListPicker : Selector
    {
        public object Header { get; set; }

        public string FullModeHeader { get; set; }

        public DataTemplate FullModeItemTemplate { get; set; }

        /// <summary>
        /// This stub always reports Normal, and ItemCountThreshold has no effect; the toolkit
        /// picker switches to Expanded or Full while open and uses the threshold to choose between
        /// them.
        /// </summary>
        public ListPickerMode ListPickerMode
        {
            get { return ListPickerMode.Normal; }
        }

        public int ItemCountThreshold { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListPickerItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListPickerItem;
        }

        internal override void OnItemsChangedCore()
        {
            base.OnItemsChangedCore();
            if (SelectedIndex < 0 && Items.Count > 0)
            {
                SelectQuietly(0, Items[0]);
            }
        }
    }

    public class ListPickerItem : ContentControl
    {
    }

    public enum CustomMessageBoxResult
    {
        LeftButton,
        RightButton,
        None
    }

    public class DismissedEventArgs : EventArgs
    {
        public DismissedEventArgs(CustomMessageBoxResult result)
        {
            Result = result;
        }

        public CustomMessageBoxResult Result { get; private set; }
    }

    public class DismissingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public DismissingEventArgs(CustomMessageBoxResult result)
        {
            Result = result;
        }

        public CustomMessageBoxResult Result { get; private set; }
    }

    public class CustomMessageBox : ContentControl
    {
        /// <summary>
        /// Stand-in hook for the Host and tests: answers a shown box. Called on the UI thread after
        /// Show returns; unset, every box is answered with its left button.
        /// </summary>
        public static Func<CustomMessageBox, CustomMessageBoxResult> Ask { get; set; }

        public string Caption { get; set; }

        public string Message { get; set; }

        public object Title { get; set; }

        public object LeftButtonContent { get; set; }

        public object RightButtonContent { get; set; }

        /// <summary>
        /// IsFullScreen is only stored here and has no effect.
        /// </summary>
        public bool IsFullScreen { get; set; }

        public event EventHandler<DismissingEventArgs> Dismissing;

        public event EventHandler<DismissedEventArgs> Dismissed;

        public void Show()
        {
            Dispatcher.BeginInvoke(() =>
            {
                Func<CustomMessageBox, CustomMessageBoxResult> ask = Ask;
                Dismiss(ask != null ? ask(this) : CustomMessageBoxResult.LeftButton);
            });
        }

        public void Dismiss()
        {
            Dismiss(CustomMessageBoxResult.None);
        }

        /// <summary>
        /// If a Dismissing handler cancels, Dismissed is not raised, and in this stub Ask is not
        /// called again, so the box stays unanswered; on the phone the box stays open and the user
        /// can tap again.
        /// </summary>
        private void Dismiss(CustomMessageBoxResult result)
        {
            if (Dismissing != null)
            {
                var args = new DismissingEventArgs(result);
                Dismissing(this, args);
                if (args.Cancel)
                {
                    return;
                }
            }

            if (Dismissed != null)
            {
                Dismissed(this, new DismissedEventArgs(result));
            }
        }
    }
}
