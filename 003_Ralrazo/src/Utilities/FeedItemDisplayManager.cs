/*
 * Tracks the realized item containers of a LongListSelector in list layout, keyed by data context,
 * and reads their Canvas positions to work out which feed items are on screen. A throttled layout
 * handler auto-plays the video at the viewport centre while the list is idle and removes media
 * elements from items that scrolled out of view. Unrealized items get the same cleanup before they
 * are forgotten. It also requests the next feed page when an item near the end is realized, unless
 * FeedLoadingStarted has flagged a load that FeedLoadingFinished has not cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Phone.Controls;
using Ralrazo.Controls;

namespace Ralrazo.Utilities
{
    public class FeedItemDisplayManager : Views.IFeedItemDisplayManager
    {
        /// <summary>
        /// PaginationCheckAndLoad always passes true.
        /// </summary>
        public delegate void LoadNextFeedPage(bool force);

        /// <summary>
        /// Added to the viewport top, so an item must reach more than 200 pixels below it to count
        /// as visible.
        /// </summary>
        private const int TopOffset = 200;

        private LongListSelector FeedList;
        /// <summary>
        /// Data context to container, filled on realize and emptied on unrealize, only in list
        /// layout.
        /// </summary>
        private Dictionary<object, ContentPresenter> items;
        /// <summary>
        /// Visible set from the last layout pass; null until the first pass, which only records it.
        /// </summary>
        private HashSet<ContentPresenter> previousVisibleItems;

        private bool feedLoading;

        public FeedItemDisplayManager(LongListSelector longList)
        {
            this.FeedList = longList;
            items = new Dictionary<object, ContentPresenter>();
        }

        private int lastLayoutUpdateTick;
        private bool isUpdatingLayout;

        public void FeedList_LayoutUpdated(object sender, EventArgs e)
        {
            var now = Environment.TickCount;
            // Throttle example: last tick 1000, now 1050 returns early, now 1100 runs. The flag
            // also stops a nested call during a pass.
            if (now - lastLayoutUpdateTick < 100 || isUpdatingLayout) return;

            lastLayoutUpdateTick = now;

            try
            {
                isUpdatingLayout = true;

                var visibleItems = new HashSet<ContentPresenter>(GetVisibleItems(FeedList));
                var itemAtCenter = GetItemAtCenter(this.FeedList);
                // Auto-play runs before the set comparison, so it is tried even when the visible
                // set is unchanged.
                TryToAutoPlay(sender, itemAtCenter);

                if (previousVisibleItems == null)
                {
                    previousVisibleItems = visibleItems;
                    return;
                }
                else if (visibleItems.SetEquals(previousVisibleItems))
                {
                    return;
                }

                // Find only the items that are no longer visible
                previousVisibleItems.ExceptWith(visibleItems);
                // Select is lazy, so the control lookup happens inside the loop, over the set
                // already reduced by ExceptWith.
                var removedItems = previousVisibleItems.Select(UiHelper.FindVisualChild<FeedImageControl>);

                // Stop playing videos for these items
                foreach (var item in removedItems)
                {
                    if (item != null)
                        item.RemoveMediaElement();
                }

                // The old set was changed in place above, so it is replaced rather than reused.
                previousVisibleItems = visibleItems;
            }
            finally
            {
                isUpdatingLayout = false;
            }
        }

        private static void TryToAutoPlay(object sender, ContentPresenter itemAtCenter)
        {
            var longList = sender as LongListSelector;
            // Only acts when the list is idle, so nothing starts playing mid-scroll.
            if (longList == null || itemAtCenter == null || longList.ManipulationState != System.Windows.Controls.Primitives.ManipulationState.Idle)
                return;

            var player = UiHelper.FindVisualChild<FeedImageControl>(itemAtCenter);
            if (player != null && player.IsVideo && player.FeedPlayerState != Ralrazo.Controls.FeedImageControl.PlayerState.Playing)
            {
                player.HandleAutoPlay();
            }
        }

        /// <summary>
        /// Example: viewport Top 1000 and Bottom 1800 give topOffset 1200. An item at 900 with
        /// height 250 ends at 1150 and is left out. An item starting at 1700 is kept. Results are
        /// sorted by Canvas top, and an empty list comes back when there is no viewport or no
        /// tracked items.
        /// </summary>
        private IEnumerable<ContentPresenter> GetVisibleItems(LongListSelector longListSelector)
        {
            var viewPort = UiHelper.FindViewport(longListSelector);

            if (viewPort != null)
            {
                var topOffset = viewPort.Viewport.Top + TopOffset;
                var bottomOffset = viewPort.Viewport.Bottom;

                if (this.items.Count <= 0)
                    return new List<ContentPresenter>();

                var list = items
                    .Where(x => Canvas.GetTop(x.Value) + x.Value.ActualHeight > topOffset &&
                        Canvas.GetTop(x.Value) < bottomOffset)
                    .OrderBy(x => Canvas.GetTop(x.Value))
                    .Select(x => x.Value)
                    .ToList();

                return list;
            }

            return new List<ContentPresenter>();
        }

        private ContentPresenter GetItemAtCenter(LongListSelector longListSelector)
        {
            var viewport = UiHelper.FindViewport(longListSelector);

            if (viewport == null)
                return null;

            // Example: Top 1000 and Bottom 1800 give 1400. The first container whose span strictly
            // contains it wins, and null is returned when none does.
            double center = (viewport.Viewport.Top + viewport.Viewport.Bottom) / 2;

            var list = items.Where(x => Canvas.GetTop(x.Value) < center && Canvas.GetTop(x.Value) + x.Value.ActualHeight > center)
                            .Select(x => x.Value).FirstOrDefault();
            return list;
        }

        public void FeedList_ManipulationStateChanged(object sender, EventArgs e)
        {
            // Calls the layout handler directly, clearing the 100 ms throttle so this pass always runs.
            lastLayoutUpdateTick = Environment.TickCount - 100;
            FeedList_LayoutUpdated(this.FeedList, null);
        }

        public void FeedList_ItemRealized(object sender, ItemRealizationEventArgs e)
        {
            if (e.ItemKind == LongListSelectorItemKind.Item && this.FeedList.LayoutMode == LongListSelectorLayoutMode.List)
            {
                var contentPresenter = (ContentPresenter)e.Container;
                object context = contentPresenter.DataContext;
                // The indexer overwrites any earlier container stored for the same data context.
                items[context] = contentPresenter;
            }
        }

        public void FeedList_ItemUnrealized(object sender, ItemRealizationEventArgs e)
        {
            if (e.ItemKind == LongListSelectorItemKind.Item && this.FeedList.LayoutMode == LongListSelectorLayoutMode.List)
            {
                var contentPresenter = (ContentPresenter)e.Container;
                object context = contentPresenter.DataContext;
                if (context != null && items.ContainsKey(context))
                {
                    // Cleanup uses the stored container for this context, not necessarily
                    // e.Container.
                    var container = items[context];
                    if (container != null)
                    {
                        var child = UiHelper.FindVisualChild<FeedImageControl>(container);

                        if (child != null)
                        {
                            child.RemoveMediaElement();
                            child.HideUserTags();
                        }
                    }

                    // The entry is removed even when no FeedImageControl was found.
                    items.Remove(context);
                }
            }
        }

        /// <summary>
        /// Acts on the last recorded visible set, which stays set afterwards; does nothing before
        /// the first layout pass.
        /// </summary>
        public void RemoveAllMediaElements()
        {
            if (previousVisibleItems == null)
                return;

            var removedItems = this.previousVisibleItems.Select(UiHelper.FindVisualChild<FeedImageControl>);

            // Stop playing videos for these items
            foreach (var item in removedItems)
            {
                if (item != null)
                    item.RemoveMediaElement();
            }
        }

        public void PaginationCheckAndLoad(LongListSelector feedList, bool allItemsLoaded, ItemRealizationEventArgs e, int triggerCount, LoadNextFeedPage loadFunc)
        {
            if (feedLoading) return;

            if (DesignerProperties.IsInDesignTool)
                return;

            // ItemsSource must also implement ICollection for the count casts here.
            if (feedList.ItemsSource != null && ((ICollection)feedList.ItemsSource).Count > 0 &&
                !allItemsLoaded)
            {
                // Counts items in flat mode and group headers in grouped mode.
                if ((e.ItemKind == LongListSelectorItemKind.Item && !feedList.IsGroupingEnabled) ||
                     (e.ItemKind == LongListSelectorItemKind.Group && feedList.IsGroupingEnabled))
                {
                    lock (this)
                    {

                        var itemsCount = ((ICollection)feedList.ItemsSource).Count;

                        var index = feedList.ItemsSource.IndexOf(e.Container.Content);
                        // Example: 50 items and triggerCount 5 give 45, so realizing index 45 or
                        // later loads. A triggerCount above the count gives 0. IndexOf returning
                        // -1 for unknown content never triggers.
                        var indexToTestAgainst = Math.Max(itemsCount - triggerCount, 0);
                        if (index >= indexToTestAgainst)
                        {
                            loadFunc(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set by the caller around a page load so PaginationCheckAndLoad skips overlapping
        /// requests.
        /// </summary>
        public void FeedLoadingStarted()
        {
            feedLoading = true;
        }

        public void FeedLoadingFinished()
        {
            feedLoading = false;
        }
    }
}
