/*
 * Drives the explore, search, hashtag, place and photo-map screens, comparing list item lines with
 * the server's seeded posts, then tests the map's clustering and region logic directly on
 * IGQuadTree and Region. The last tests build GeoMedia points and regions and inspect clusters
 * without a phone. PhotosMapPage.RemovedMedia is static state that the clustering reads, so the
 * test that adds to it clears it before and after.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Ralrazo.Host;
using Ralrazo.Localization;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Utilities;
using Ralrazo.Views;
using Xunit;

namespace Ralrazo.Tests
{
    /// <summary>
    /// Explore, search, hashtags, places and the photo map, from the app's screen; then the clustering.
    /// </summary>
    public class ExploreTests : FreshPhone
    {
        private const long Alice = 1001;

        private static string[] Items(PhoneDriver phone, string list)
        {
            string[] lines = Lines(phone);
            int start = System.Array.FindIndex(lines, line => line.StartsWith(list + " ["));
            // Past the list's header line, any lines before the first item are skipped, so items
            // after some other line are still found; reading stops at the first line that is not
            // an item.
            return lines.Skip(start + 1).SkipWhile(line => !line.StartsWith("[")).TakeWhile(line => line.StartsWith("[")).ToArray();
        }

        private static void Search(PhoneDriver phone, string text)
        {
            // The text is typed, then the button is tapped, and Wait lets the results arrive
            // before they are read.
            phone.Type("SearchText", text);
            phone.Tap("SearchButton");
            phone.Wait();
        }

        [Fact]
        public void TheExploreTabShowsPopularPostsAndOpensOne()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Tap("ExploreButton");
                phone.Wait();
                string[] items = Items(phone, "PopularList");
                // The popular list holds one item per post on the server.
                Assert.Equal(this.Server.State.MediaBy(null).Count, items.Length);
                Assert.Equal("[0] alice Sunset from the roof #sky", items[0]);

                // The photo inside item 0 opens that post's page with its caption.
                phone.Tap("PopularList", 0, "PhotoImage");
                Assert.Equal("PhotoPage", PageOf(phone));
                Assert.EndsWith(": Sunset from the roof #sky", Line(phone, "OwnerCommentText"));
            }
        }

        [Fact]
        public void UsersAndHashtagsAreFoundAndOpenedAndKeptInTheHistoryUntilCleared()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.AppBar(StringLibrary.AppBar_Search);
                // "aro" appears in one username only, so carol is the single match.
                Search(phone, "aro");
                Assert.Equal(new[] { "[0] carol Carol Example" }, Items(phone, "UserList"));
                phone.Tap("UserList", 0, "UserButton");
                Assert.Equal("ProfilePage", PageOf(phone));
                Assert.EndsWith(": carol", Line(phone, "UsernameText"));
                phone.Back();

                // Pivot index 1 is the tag tab; its search lists the tag with its post count.
                phone.Select("PivotControl", 1);
                Search(phone, "week");
                Assert.Equal(new[] { "[0] weekend 1" }, Items(phone, "TagList"));
                phone.Tap("TagList", 0, "TagButton");
                phone.Wait();
                Assert.Equal("TagSearchResultsPage", PageOf(phone));
                Assert.Equal(new[] { "[0] Bike ride #weekend" }, Items(phone, "PhotoGrid"));
                phone.Back();

                // An empty search shows what was opened before.
                phone.Select("PivotControl", 0);
                Search(phone, string.Empty);
                Assert.Equal(new[] { "[0] carol Carol Example" }, Items(phone, "UserList"));
                Assert.Equal(new[] { "[0] weekend 1" }, Items(phone, "TagList"));

                // The settings entry at index 3 is the one the two empty searches after it show to
                // clear the history.
                phone.Back();
                phone.Open("/views/settingspage.xaml");
                phone.Select("UserListBox", 3);
                phone.Back();
                phone.AppBar(StringLibrary.AppBar_Search);
                Search(phone, string.Empty);
                Assert.Empty(Items(phone, "UserList"));
                Assert.Empty(Items(phone, "TagList"));
            }
        }

        [Fact]
        public void APlaceOpensFromAPostWithItsPostsAndMap()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // The place text of feed item 2 opens the place page, whose title is the place
                // name in capitals.
                phone.Tap("FeedList", 2, "PhotoLocationText");
                phone.Wait();
                Assert.Equal("LocationSearchResultsPage", PageOf(phone));
                Assert.Contains("PageTitleTextBlock [TextBlock]: OLD BRIDGE", Lines(phone));
                Assert.Contains("center 47.6475,-122.3497", Line(phone, "MapControl"));
                Assert.Equal(new[] { "[0] Old bridge" }, Items(phone, "PhotoGrid"));
            }
        }

        [Fact]
        public void ThePhotoMapClustersTheGeotagsListsThemAndRemovesSome()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Tap("ProfileButton");
                phone.Wait();
                phone.Tap("PhotoMapsButton");
                phone.Wait();
                Assert.Equal("PhotosMapPage", PageOf(phone));
                // The map starts with two overlays for alice's geotagged photos.
                Assert.EndsWith("overlays 2", Line(phone, "MapControl"));

                phone.AppBar(StringLibrary.AppBar_Edit);
                // In edit mode all three photos start selected.
                Assert.EndsWith("(selected 0,1,2)", Line(phone, "PhotoGrid"));
                string lunch = this.Server.State.MediaBy(new[] { Alice }).Single(m => m.CaptionText == "Lunch in the park").Id;
                // Tapping item 1 clears its selection; after Done the lunch photo's geotag is
                // gone, so the photo left unselected is the one removed.
                phone.Tap("PhotoGrid", 1);
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal("PhotosMapPage", PageOf(phone));
                Assert.DoesNotContain(this.Server.State.GeoMedia(Alice), m => m.Id == lunch);

                phone.AppBar(StringLibrary.AppBar_List);
                // The list then shows only the two photos that remain.
                Assert.Equal(2, Items(phone, "PhotoGrid").Length);
                Assert.DoesNotContain(Items(phone, "PhotoGrid"), item => item.Contains(lunch));
            }
        }

        [Fact]
        public void AnotherMapStaysWhenAsManyOfOnesOwnPhotosWereDeleted()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // Two deletions, as many as the pins on bob's map, none of them on it.
                phone.Tap("FeedList", 0, "DeleteButton");
                phone.Wait();
                phone.Tap("FeedList", 2, "DeleteButton");
                phone.Wait();

                // Item 1's action button opens bob's profile, whose map is shown next.
                phone.Tap("FeedList", 1, "ActionButton");
                phone.Wait();
                phone.Tap("PhotoMapsButton");
                phone.Wait();
                phone.AppBar(StringLibrary.AppBar_List);
                phone.Back();
                phone.Wait();
                // Back from the list must land on bob's map page again, despite the two deletions
                // just made.
                Assert.Equal("PhotosMapPage", PageOf(phone));
            }
        }

        private static GeoMedia At(string id, double lat, double lng)
        {
            return new GeoMedia { MediaId = id, Latitude = lat, Longitude = lng };
        }

        [Fact]
        public void NearPhotosShareAClusterAndFarOnesDoNot()
        {
            // RemovedMedia is static, so it is cleared first; any entry would drop points from the
            // clusters.
            PhotosMapPage.RemovedMedia.Clear();
            // a and b are about 0.01 degrees apart, while c lies far away.
            var tree = new IGQuadTree(new List<GeoMedia> { At("a", 47.60, -122.34), At("b", 47.61, -122.33), At("c", 38.70, -9.13) });
            List<Cluster> clusters = tree.GetClustersInRegion(new Region(-180, 90, 180, -90), 1.0);
            // Cluster sizes are sorted, so the test passes whatever order the clusters come back
            // in.
            Assert.Equal(new[] { 2, 1 }, clusters.Select(c => c.GeoMediaList.Count).OrderByDescending(n => n));

            // A removed photo is left out.
            PhotosMapPage.RemovedMedia.Add("c");
            // With c left out, only the cluster of a and b remains.
            Assert.Single(tree.GetClustersInRegion(new Region(-180, 90, 180, -90), 1.0));
            // Cleared again, so later tests start with nothing removed.
            PhotosMapPage.RemovedMedia.Clear();
        }

        [Fact]
        public void ARegionAcrossTheDateLineHoldsOnlyItsOwnLongitudes()
        {
            // Same argument order as the whole-world region: west, north, east, south. With west
            // at 170 and east at -170, the region wraps across ±180, so 175 and -175 lie inside
            // while 0 does not, and latitude 20 falls outside 10 to -10.
            var region = new Region(170, 10, -170, -10);
            Assert.True(region.ContainsPoint(175, 0));
            Assert.True(region.ContainsPoint(-175, 0));
            Assert.False(region.ContainsPoint(0, 0));
            Assert.False(region.ContainsPoint(175, 20));
        }

        [Fact]
        public void ASearchWithNoMatchSaysSoAndTheHashtagTabWorksOnASecondStart()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // The first launch signs in and closes; the second starts already signed in.
                phone.Close();
            }

            NewStart();
            using (PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK))
            {
                phone.AppBar(StringLibrary.AppBar_Search);
                phone.Select("PivotControl", 1);
                Search(phone, "zzqq");
                // With no match, each tab shows its localized notice in place of a list.
                Assert.EndsWith(": " + StringLibrary.Explore_No_Users_Found, Line(phone, "NoUsersText"));
                Assert.EndsWith(": " + StringLibrary.Explore_No_Tags_Found, Line(phone, "NoTagsText"));
            }
        }

        [Fact]
        public void APinOfOnePhotoOpensItsPreviewAndAClustersPinZoomsInThenOpensItsList()
        {
            // A second photo of alice's where her park photo is.
            this.Server.State.SetGeotag(this.Server.State.MediaBy(new[] { Alice })[0].Id, null, 47.615, -122.32);
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Tap("ProfileButton");
                phone.Tap("PhotoMapsButton");
                // Two pins: item 0 groups the moved photo with the park photo, and item 1 is a
                // single photo.
                Assert.Equal(new[] { "[0] 47.615,-122.32", "[1] 38.7077,-9.1365" }, Items(phone, "MapControl"));

                // A pin of one photo opens its preview image.
                phone.Tap("MapControl", 1);
                Assert.Contains("DisplayPhoto [Image]", Lines(phone));
                phone.Back();

                phone.Tap("MapControl", 0);
                // The first tap on the cluster's pin zooms the map to 20 and leaves one overlay.
                Assert.Contains("zoom 20 overlays 1", Line(phone, "MapControl"));
                phone.Tap("MapControl", 0);
                // A second tap opens the list, which holds both of the cluster's photos.
                Assert.Equal("PhotoMapListPage", PageOf(phone));
                Assert.Equal(2, Items(phone, "PhotoGrid").Length);
            }
        }
    }
}
