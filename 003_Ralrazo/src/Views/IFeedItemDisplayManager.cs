/*
 * Declares the handlers a feed list forwards for layout updates and for item realization and
 * unrealization. It also declares one call that removes every media element.
 */
using Microsoft.Phone.Controls;


namespace Ralrazo.Views
{
    public interface IFeedItemDisplayManager
    {
        void FeedList_LayoutUpdated(object sender, System.EventArgs e);
        void FeedList_ItemRealized(object sender, ItemRealizationEventArgs e);
        void FeedList_ItemUnrealized(object sender, ItemRealizationEventArgs e);

        void RemoveAllMediaElements();
    }
}
