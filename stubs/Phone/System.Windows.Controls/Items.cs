// Stand-in for Silverlight's ItemsControl, ItemCollection, ListBox and ListBoxItem: every item is
// realized (no virtualization) as a container showing it through ItemTemplate with the item as its
// DataContext; ItemsSource changes (INotifyCollectionChanged) update the containers.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public sealed class ItemCollection : Collection<object>, INotifyCollectionChanged
    {
        private readonly ItemsControl owner;
        private bool fromSource;

        internal ItemCollection(ItemsControl owner)
        {
            this.owner = owner;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void InsertItem(int index, object item)
        {
            CheckWritable();
            base.InsertItem(index, item);
            Inserted(index, item);
        }

        protected override void RemoveItem(int index)
        {
            CheckWritable();
            object item = this[index];
            base.RemoveItem(index);
            Removed(index, item);
        }

        protected override void SetItem(int index, object item)
        {
            CheckWritable();
            object old = this[index];
            base.RemoveItem(index);
            Removed(index, old);
            base.InsertItem(index, item);
            Inserted(index, item);
        }

        protected override void ClearItems()
        {
            CheckWritable();
            base.ClearItems();
            owner.ResetContainers();
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        internal void UseSource(IEnumerable source)
        {
            fromSource = source != null;
            base.ClearItems();
            if (source != null)
            {
                foreach (object item in source)
                {
                    base.InsertItem(Count, item);
                }
            }

            owner.ResetContainers();
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        internal void SourceChanged(IEnumerable source, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null && e.NewStartingIndex >= 0
                && e.NewStartingIndex <= Count)
            {
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    base.InsertItem(e.NewStartingIndex + i, e.NewItems[i]);
                    Inserted(e.NewStartingIndex + i, e.NewItems[i]);
                }

                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null && e.OldStartingIndex >= 0
                && e.OldStartingIndex + e.OldItems.Count <= Count)
            {
                for (int i = 0; i < e.OldItems.Count; i++)
                {
                    object item = this[e.OldStartingIndex];
                    base.RemoveItem(e.OldStartingIndex);
                    Removed(e.OldStartingIndex, item);
                }

                return;
            }

            // Replace, Move, Reset, and any Add or Remove whose index does not fit the current
            // items, all reload every item from the source and create every container again, while
            // Silverlight's generator replaces or moves only the containers that Replace and Move
            // affect.
            UseSource(source);
        }

        private void Inserted(int index, object item)
        {
            owner.InsertContainer(index, item);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        private void Removed(int index, object item)
        {
            owner.RemoveContainer(index, item);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        private void Raise(NotifyCollectionChangedEventArgs e)
        {
            owner.ItemsChanged(e);
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        private void CheckWritable()
        {
            if (fromSource)
            {
                throw new InvalidOperationException("Operation not supported while ItemsSource is set.");
            }
        }
    }

    public sealed class ItemContainerGenerator
    {
        private readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < owner.Containers.Count ? owner.Containers[index] : null;
        }

        public DependencyObject ContainerFromItem(object item)
        {
            return ContainerFromIndex(owner.Items.IndexOf(item));
        }

        public int IndexFromContainer(DependencyObject container)
        {
            return owner.Containers.IndexOf(container);
        }

        public object ItemFromContainer(DependencyObject container)
        {
            int index = IndexFromContainer(container);
            return index >= 0 ? owner.Items[index] : null;
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(OnItemsSourceChanged));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(OnItemTemplateChanged));

        /// <summary>
        /// Only stored: no panel is ever built from this template, and containers become direct
        /// children of the control, while Silverlight hosts them in a panel made from ItemsPanel
        /// inside the ItemsPresenter.
        /// </summary>
        public static readonly DependencyProperty ItemsPanelProperty =
            DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);

        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), new PropertyMetadata(OnItemTemplateChanged));

        private readonly ItemCollection items;
        private readonly ItemContainerGenerator generator;
        private readonly List<DependencyObject> containers = new List<DependencyObject>();

        public ItemsControl()
        {
            items = new ItemCollection(this);
            generator = new ItemContainerGenerator(this);
        }

        public ItemCollection Items
        {
            get { return items; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public ItemsPanelTemplate ItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); }
            set { SetValue(ItemsPanelProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get { return generator; }
        }

        internal IList<DependencyObject> Containers
        {
            get { return containers; }
        }

        /// <summary>The template when it has one (the stand-in has no items presenter), else the containers.</summary>
        internal override IList<UIElement> ChildElements
        {
            get
            {
                if (TemplateRoot != null)
                {
                    return base.ChildElements;
                }

                var children = new List<UIElement>(containers.Count);
                foreach (DependencyObject container in containers)
                {
                    var element = container as UIElement;
                    if (element != null)
                    {
                        children.Add(element);
                    }
                }

                return children;
            }
        }

        public static ItemsControl ItemsControlFromItemContainer(DependencyObject container)
        {
            var element = container as UIElement;
            return element != null ? element.visualParent as ItemsControl : null;
        }

        /// <summary>
        /// Silverlight's GetItemsOwner takes an items host panel and gives the ItemsControl it
        /// hosts items for; with no items panel here, the element is handled as a container and
        /// only its direct visual parent is checked.
        /// </summary>
        public static ItemsControl GetItemsOwner(DependencyObject element)
        {
            return ItemsControlFromItemContainer(element);
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (ReferenceEquals(element, item))
            {
                return;
            }

            object content = item;
            if (ItemTemplate == null && !string.IsNullOrEmpty(DisplayMemberPath) && item != null)
            {
                // Only one public property named by DisplayMemberPath is read, once and by
                // reflection, so a dotted path falls back to the item itself and later changes of
                // the value are not shown; Silverlight binds the path, so nested properties and
                // change notifications are followed.
                System.Reflection.PropertyInfo property = item.GetType().GetProperty(DisplayMemberPath);
                content = property != null ? property.GetValue(item) : item;
            }

            var control = element as ContentControl;
            if (control != null)
            {
                if (!(item is UIElement))
                {
                    control.DataContext = item;
                }

                control.ContentTemplate = ItemTemplate;
                control.Content = content;
                return;
            }

            var presenter = element as ContentPresenter;
            if (presenter != null)
            {
                if (!(item is UIElement))
                {
                    presenter.DataContext = item;
                }

                presenter.ContentTemplate = ItemTemplate;
                presenter.Content = content;
            }
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item)
        {
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        internal virtual void OnItemsChangedCore()
        {
        }

        internal virtual void OnContainerRealized(DependencyObject container, object item)
        {
        }

        internal virtual void OnContainerTapped(DependencyObject container)
        {
        }

        internal override void OnTapReached(GestureEventArgs args, UIElement fromChild)
        {
            if (fromChild != null && containers.Contains(fromChild))
            {
                OnContainerTapped(fromChild);
            }
        }

        internal void ItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            OnItemsChangedCore();
            OnItemsChanged(e);
        }

        internal void InsertContainer(int index, object item)
        {
            DependencyObject container = IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : GetContainerForItemOverride();
            containers.Insert(index, container);
            AttachChild(container as UIElement);
            PrepareContainerForItemOverride(container, item);
            OnContainerRealized(container, item);
        }

        internal void RemoveContainer(int index, object item)
        {
            DependencyObject container = containers[index];
            containers.RemoveAt(index);
            DetachChild(container as UIElement);
            ClearContainerForItemOverride(container, item);
        }

        internal void ResetContainers()
        {
            for (int i = containers.Count - 1; i >= 0; i--)
            {
                DependencyObject container = containers[i];
                containers.RemoveAt(i);
                DetachChild(container as UIElement);
            }

            for (int i = 0; i < items.Count; i++)
            {
                InsertContainer(i, items[i]);
            }
        }

        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CheckAccess())
            {
                items.SourceChanged(ItemsSource, e);
            }
            else
            {
                // A list changed away from the UI thread is read again on it.
                Dispatcher.BeginInvoke(() => items.UseSource(ItemsSource));
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ItemsControl)d;
            var old = e.OldValue as INotifyCollectionChanged;
            if (old != null)
            {
                old.CollectionChanged -= control.SourceCollectionChanged;
            }

            var now = e.NewValue as INotifyCollectionChanged;
            if (now != null)
            {
                now.CollectionChanged += control.SourceCollectionChanged;
            }

            control.items.UseSource((IEnumerable)e.NewValue);
        }

        private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemsControl)d).ResetContainers();
        }
    }

    public class ListBox : Selector
    {
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(ListBox), null);

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        private readonly List<object> selectedItems = new List<object>();

        /// <summary>The items selected: in Multiple mode a tap adds or removes one.</summary>
        public IList SelectedItems
        {
            get
            {
                if (SelectionMode == SelectionMode.Multiple)
                {
                    // A new view over the same list is made on each get, and changing it updates
                    // the containers' IsSelected but raises no SelectionChanged, while in
                    // Silverlight adding to or removing from SelectedItems raises
                    // SelectionChanged.
                    return new ObservableSelection(this);
                }

                // Outside Multiple mode a new list holding at most SelectedItem is built on every
                // get, so adding to it or removing from it changes nothing, while Silverlight
                // returns one live collection.
                return SelectedItem != null ? new List<object> { SelectedItem } : new List<object>();
            }
        }

        internal override void OnContainerTapped(DependencyObject container)
        {
            object item = ItemContainerGenerator.ItemFromContainer(container);
            if (SelectionMode != SelectionMode.Multiple || item == null)
            {
                base.OnContainerTapped(container);
                return;
            }

            bool removed = selectedItems.Remove(item);
            if (!removed)
            {
                selectedItems.Add(item);
            }

            UpdateContainerSelection();
            OnSelectionChanged(new SelectionChangedEventArgs(removed ? new List<object> { item } : new List<object>(), removed ? new List<object>() : new List<object> { item }) { OriginalSource = this });
        }

        /// <summary>A live view of the selected items that keeps the containers in step.</summary>
        private sealed class ObservableSelection : System.Collections.ObjectModel.Collection<object>
        {
            private readonly ListBox owner;

            internal ObservableSelection(ListBox owner)
                : base(owner.selectedItems)
            {
                this.owner = owner;
            }

            protected override void InsertItem(int index, object item)
            {
                base.InsertItem(index, item);
                owner.UpdateContainerSelection();
            }

            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                owner.UpdateContainerSelection();
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                owner.UpdateContainerSelection();
            }
        }

        /// <summary>
        /// Does nothing in this stub; Silverlight's ListBox scrolls its ScrollViewer until the
        /// item's container is in view.
        /// </summary>
        public void ScrollIntoView(object item)
        {
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        internal override void UpdateContainerSelection()
        {
            for (int i = 0; i < Containers.Count; i++)
            {
                var item = Containers[i] as ListBoxItem;
                if (item != null)
                {
                    item.IsSelected = SelectionMode == SelectionMode.Multiple ? selectedItems.Contains(Items[i]) : i == SelectedIndex;
                }
            }
        }
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), null);

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
    }
}
