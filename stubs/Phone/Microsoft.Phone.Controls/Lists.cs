// Stand-in for the phone's Pivot/PivotItem, Panorama/PanoramaItem and LongListSelector: item controls
// that realize every item (the first pivot item is selected and announced when the pivot is loaded;
// a long list raises ItemRealized for each realized item).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Microsoft.Phone.Controls
{
    public class PivotItem : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(PivotItem), null);

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }

    public class PivotItemEventArgs : EventArgs
    {
        public PivotItemEventArgs(PivotItem item)
        {
            Item = item;
        }

        public PivotItem Item { get; private set; }
    }

    /// <summary>A selector over pages of content; the first item starts selected.</summary>
    public class Pivot : Selector
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(Pivot), null);

        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(Pivot), null);

        private bool announced;

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// IsLocked is only stored and never read, so it has no effect on selection here; on the
        /// phone a locked Pivot stays on its current item.
        /// </summary>
        public bool IsLocked { get; set; }

        public event EventHandler<PivotItemEventArgs> LoadingPivotItem;

        public event EventHandler<PivotItemEventArgs> LoadedPivotItem;

        public event EventHandler<PivotItemEventArgs> UnloadingPivotItem;

        /// <summary>
        /// Only the loading and loaded events are raised, one after the other on each selection
        /// change. The unloading pair is never raised in this stub, unlike the phone's Pivot, which
        /// raises it for the item being left.
        /// </summary>
        public event EventHandler<PivotItemEventArgs> UnloadedPivotItem;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PivotItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is PivotItem;
        }

        internal override void OnItemsChangedCore()
        {
            base.OnItemsChangedCore();
            if (SelectedIndex < 0 && Items.Count > 0)
            {
                SelectQuietly(0, Items[0]);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            announced = true;
            base.OnSelectionChanged(e);
            PivotItem item = ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as PivotItem;
            if (item != null)
            {
                if (LoadingPivotItem != null)
                {
                    LoadingPivotItem(this, new PivotItemEventArgs(item));
                }

                if (LoadedPivotItem != null)
                {
                    LoadedPivotItem(this, new PivotItemEventArgs(item));
                }
            }
        }

        internal override void OnLoadedCore()
        {
            base.OnLoadedCore();
            if (!announced && SelectedItem != null)
            {
                RaiseSelectionChanged(null, SelectedItem);
            }
        }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Panorama : Pivot
    {
        /// <summary>
        /// DefaultItem is stored but never read, so the first item always starts selected here; on
        /// the phone it sets the item the panorama opens on.
        /// </summary>
        public object DefaultItem { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PanoramaItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is PanoramaItem;
        }
    }

    public enum LongListSelectorLayoutMode
    {
        List,
        Grid
    }

    public enum LongListSelectorItemKind
    {
        ListHeader,
        GroupHeader,
        Item,
        GroupFooter,
        ListFooter,
        Group
    }

    public class ItemRealizationEventArgs : EventArgs
    {
        internal ItemRealizationEventArgs(ContentPresenter container, LongListSelectorItemKind kind)
        {
            Container = container;
            ItemKind = kind;
        }

        public ContentPresenter Container { get; private set; }

        public LongListSelectorItemKind ItemKind { get; private set; }
    }

    /// <summary>A list of every item of ItemsSource, with an optional header and footer.</summary>
    public class LongListSelector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(LongListSelector), new PropertyMetadata(OnSelectedItemChanged));

        public static readonly DependencyProperty ListHeaderProperty =
            DependencyProperty.Register("ListHeader", typeof(object), typeof(LongListSelector), new PropertyMetadata(OnHeaderChanged));

        public static readonly DependencyProperty ListHeaderTemplateProperty =
            DependencyProperty.Register("ListHeaderTemplate", typeof(DataTemplate), typeof(LongListSelector), new PropertyMetadata(OnHeaderChanged));

        public static readonly DependencyProperty ListFooterProperty =
            DependencyProperty.Register("ListFooter", typeof(object), typeof(LongListSelector), new PropertyMetadata(OnFooterChanged));

        public static readonly DependencyProperty ListFooterTemplateProperty =
            DependencyProperty.Register("ListFooterTemplate", typeof(DataTemplate), typeof(LongListSelector), new PropertyMetadata(OnFooterChanged));

        public static readonly DependencyProperty IsGroupingEnabledProperty =
            DependencyProperty.Register("IsGroupingEnabled", typeof(bool), typeof(LongListSelector), new PropertyMetadata(OnGroupingChanged));

        public static readonly DependencyProperty LayoutModeProperty =
            DependencyProperty.Register("LayoutMode", typeof(LongListSelectorLayoutMode), typeof(LongListSelector), null);

        public static readonly DependencyProperty GridCellSizeProperty =
            DependencyProperty.Register("GridCellSize", typeof(Size), typeof(LongListSelector), null);

        private readonly ContentPresenter header = new ContentPresenter();
        private readonly ContentPresenter footer = new ContentPresenter();

        public LongListSelector()
        {
            AttachChild(header);
            AttachChild(footer);
        }

        public new IList ItemsSource
        {
            get { return base.ItemsSource as IList; }
            set { base.ItemsSource = value; }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public object ListHeader
        {
            get { return GetValue(ListHeaderProperty); }
            set { SetValue(ListHeaderProperty, value); }
        }

        public DataTemplate ListHeaderTemplate
        {
            get { return (DataTemplate)GetValue(ListHeaderTemplateProperty); }
            set { SetValue(ListHeaderTemplateProperty, value); }
        }

        public object ListFooter
        {
            get { return GetValue(ListFooterProperty); }
            set { SetValue(ListFooterProperty, value); }
        }

        public DataTemplate ListFooterTemplate
        {
            get { return (DataTemplate)GetValue(ListFooterTemplateProperty); }
            set { SetValue(ListFooterTemplateProperty, value); }
        }

        public DataTemplate GroupHeaderTemplate { get; set; }

        /// <summary>
        /// GroupFooterTemplate is never read, so groups show no footer in this stub, unlike the
        /// phone's list, which puts one after each group's items.
        /// </summary>
        public DataTemplate GroupFooterTemplate { get; set; }

        /// <summary>
        /// JumpListStyle and HideEmptyGroups are stored but never read. No jump list opens when a
        /// group header is tapped, and empty groups keep their header in this stub, unlike on the
        /// phone.
        /// </summary>
        public Style JumpListStyle { get; set; }

        public bool HideEmptyGroups { get; set; }

        public bool IsGroupingEnabled
        {
            get { return (bool)GetValue(IsGroupingEnabledProperty); }
            set { SetValue(IsGroupingEnabledProperty, value); }
        }

        /// <summary>
        /// LayoutMode and GridCellSize are stored but never read, so Grid mode is still laid out as
        /// a plain list here, unlike the phone's cells of GridCellSize.
        /// </summary>
        public LongListSelectorLayoutMode LayoutMode
        {
            get { return (LongListSelectorLayoutMode)GetValue(LayoutModeProperty); }
            set { SetValue(LayoutModeProperty, value); }
        }

        public Size GridCellSize
        {
            get { return (Size)GetValue(GridCellSizeProperty); }
            set { SetValue(GridCellSizeProperty, value); }
        }

        public ManipulationState ManipulationState
        {
            // This is always Idle and ManipulationStateChanged is never raised here; on the phone
            // the state follows the list's scrolling.
            get { return ManipulationState.Idle; }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        public event EventHandler<ItemRealizationEventArgs> ItemRealized;

        public event EventHandler<ItemRealizationEventArgs> ItemUnrealized;

        public event EventHandler ManipulationStateChanged;

        internal override IList<UIElement> ChildElements
        {
            get
            {
                var children = new List<UIElement>();
                children.Add(header);
                children.AddRange(base.ChildElements);
                children.Add(footer);
                return children;
            }
        }

        /// <summary>
        /// The empty body means the list never scrolls in this stub; the phone's list brings the
        /// given item into view.
        /// </summary>
        public void ScrollTo(object item)
        {
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }

        internal override void OnContainerRealized(DependencyObject container, object item)
        {
            var presenter = container as ContentPresenter;
            Dispatcher.BeginInvoke(() =>
            {
                if (ItemRealized == null || presenter == null || !Containers.Contains(presenter))
                {
                    return;
                }

                var group = presenter.Content as GroupPanel;
                if (group == null)
                {
                    ItemRealized(this, new ItemRealizationEventArgs(presenter, LongListSelectorItemKind.Item));
                    return;
                }

                // A group: its header (whose content is the group), then each of its items.
                ItemRealized(this, new ItemRealizationEventArgs((ContentPresenter)group.Children[0], LongListSelectorItemKind.Group));
                for (int i = 1; i < group.Children.Count; i++)
                {
                    ItemRealized(this, new ItemRealizationEventArgs((ContentPresenter)group.Children[i], LongListSelectorItemKind.Item));
                }
            });
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var items = item as IEnumerable;
            if (!IsGroupingEnabled || items == null || item is string)
            {
                base.PrepareContainerForItemOverride(element, item);
                return;
            }

            var group = new GroupPanel();
            group.Children.Add(new ContentPresenter { DataContext = item, ContentTemplate = GroupHeaderTemplate, Content = GroupHeaderTemplate == null ? null : item });
            foreach (object inner in items)
            {
                group.Children.Add(new ContentPresenter { DataContext = inner, ContentTemplate = ItemTemplate, Content = inner });
            }

            var presenter = (ContentPresenter)element;
            presenter.DataContext = item;
            presenter.ContentTemplate = null;
            presenter.Content = group;
        }

        private static void OnGroupingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LongListSelector)d).ResetContainers();
        }

        /// <summary>A group of a grouped list, as shown: its header, then its items.</summary>
        private sealed class GroupPanel : StackPanel
        {
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var presenter = element as ContentPresenter;
            if (ItemUnrealized != null && presenter != null)
            {
                ItemUnrealized(this, new ItemRealizationEventArgs(presenter, LongListSelectorItemKind.Item));
            }
        }

        internal override void OnContainerTapped(DependencyObject container)
        {
            object item = ItemContainerGenerator.ItemFromContainer(container);
            if (item != null)
            {
                SelectedItem = item;
            }
        }

        internal override void OnItemsChangedCore()
        {
            if (SelectedItem != null && Items.IndexOf(SelectedItem) < 0)
            {
                SelectedItem = null;
            }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = (LongListSelector)d;
            if (list.SelectionChanged != null)
            {
                var removed = new List<object>();
                var added = new List<object>();
                if (e.OldValue != null)
                {
                    removed.Add(e.OldValue);
                }

                if (e.NewValue != null)
                {
                    added.Add(e.NewValue);
                }

                list.SelectionChanged(list, new SelectionChangedEventArgs(removed, added));
            }
        }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = (LongListSelector)d;
            list.header.ContentTemplate = list.ListHeaderTemplate;
            list.header.Content = list.ListHeader;
        }

        private static void OnFooterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = (LongListSelector)d;
            list.footer.ContentTemplate = list.ListFooterTemplate;
            list.footer.Content = list.ListFooter;
        }
    }
}
