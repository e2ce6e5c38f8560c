/*
 * Following-feed entry listing several liked photos; the list stays null until assigned.
 */
using System.Collections.Generic;

namespace Ralrazo.NewCore.Model
{    
    public class MultipleLikeFollowingItem : FollowingNewsFeedItem
    {
        public List<LikePhoto> LikedPhotos { get; set; }

        public MultipleLikeFollowingItem() : base()
        {

        }
    }
}
