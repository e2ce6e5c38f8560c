/*
 * Drives the photo flows end to end: picking from the gallery or capturing with the camera,
 * cropping, straightening, filtering, captioning, placing and tagging, posting, retrying or
 * dismissing failed uploads, and sharing. Tests act on the screen through PhoneDriver, then check
 * the server's records and the posted image itself, decoded with StbImageSharp so its pixel
 * colours can be sampled. Wait is called after steps whose outcome arrives later, before anything
 * about that outcome is asserted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using Ralrazo.Host;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.Server;
using Ralrazo.ViewModels;
using StbImageSharp;
using Windows.Phone.Media.Capture;
using Xunit;

namespace Ralrazo.Tests
{
    /// <summary>
    /// Taking or picking a photo, editing it and posting it; sharing a post, from the app's screen.
    /// </summary>
    public class CaptureTests : FreshPhone
    {
        /// <summary>
        /// Server keys of the seeded users; owners and tags in the server's records are compared
        /// against them.
        /// </summary>
        private const long Alice = 1001;
        private const long Bob = 1002;

        /// <summary>
        /// Finds the line that starts with the list's name and " [", then returns the item lines
        /// right after it, each starting with "[". A missing list gives FindIndex -1 and Skip(0),
        /// so the result is empty unless the screen's first line is itself an item.
        /// </summary>
        private static string[] Items(PhoneDriver phone, string list)
        {
            string[] lines = Lines(phone);
            int start = Array.FindIndex(lines, line => line.StartsWith(list + " ["));
            return lines.Skip(start + 1).TakeWhile(line => line.StartsWith("[")).ToArray();
        }

        private static string AppBarLine(PhoneDriver phone)
        {
            // First throws when no app bar line is on the screen, failing the test.
            return Lines(phone).First(line => line.StartsWith("app bar:"));
        }

        /// <summary>
        /// The gallery's newest picture, cropped as the crop page first shows it: on the edit page.
        /// </summary>
        private static void PickFromGallery(PhoneDriver phone)
        {
            phone.Open("/Views/CustomGalleryPicker.xaml");
            // The first Done leaves the picker for the crop page, the second accepts the crop as
            // shown, and Wait lets the cropped image be made before the edit page is checked.
            phone.Tap("PictureLongListSelector", 0);
            phone.AppBar(StringLibrary.AppBar_Done);
            Assert.Equal("ScaleAndCropPage", phone.Page.GetType().Name);
            phone.AppBar(StringLibrary.AppBar_Done);
            phone.Wait();
            Assert.Equal("EditImagePage", phone.Page.GetType().Name);
        }

        private MediaRecord Newest(long ownerPk)
        {
            // Taking First treats MediaBy's order as newest first; the caption asserts after each
            // post rely on that.
            return this.Server.State.MediaBy(new[] { ownerPk }).First();
        }

        [Fact]
        public void APhotoFromTheGalleryIsCroppedEditedAndPostedWithCaptionPlaceAndTag()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                PickFromGallery(phone);
                // Filter index 2 is chosen; the stored FilterType is later checked to be 2, and
                // the colour check at the end ties it to sepia.
                phone.Select("FilterStrip", 2);
                phone.Tap("RotateButton");
                // Done on the edit page moves on to the caption and details page.
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();

                // The caption's @-mention offers the people alice knows.
                phone.Type("Caption", "Golden hour #sunset with @b");
                Assert.Equal(new[] { "[0] bob" }, Items(phone, "AutocompleteItemsControl"));
                phone.Tap("AutocompleteItemsControl", 0);
                // Picking the suggestion completes "@b" to "@bob" and adds a trailing space, which
                // is why the stored caption ends in a space too.
                Assert.Equal("Caption [RalrazoTextBoxControl]: \"Golden hour #sunset with @bob \"", Line(phone, "Caption"));

                // The places near the phone's position.
                phone.Tap("LocationTextBox");
                phone.Wait();
                Assert.StartsWith("[0] Harbour Steps", Items(phone, "LocationList")[0]);
                // The third argument names a control inside the list item, so the venue button of
                // item 0 is what gets tapped.
                phone.Tap("LocationList", 0, "VenueButton");
                Assert.EndsWith(": \"Harbour Steps\"", Line(phone, "LocationTextBox"));

                // bob is tagged where the photo is touched.
                phone.Tap("TagPeopleButton");
                // The tag is placed where the image is tapped; its X is checked below at 0.5, the
                // middle across.
                phone.Tap("TaggingImage");
                phone.Type("SearchText", "bo");
                Assert.StartsWith("[0] bob Bob Example", Items(phone, "UserList")[0]);
                phone.Tap("UserList", 0, "UserButton");
                phone.AppBar(StringLibrary.AppBar_Done);
                // Done returns from tagging to the details page, which now counts the one tag.
                Assert.EndsWith(": 1 people tagged", Line(phone, "TaggedPeopleText"));

                // With the photo map switch on, the post carries coordinates, checked through Lat
                // below.
                phone.Check("AddToPhotoMapToggle", true);
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();

                Assert.Equal("MainPage", phone.Page.GetType().Name);
                Assert.StartsWith("[0] alice Harbour Steps Golden hour #sunset with @bob", Items(phone, "FeedList")[0]);
                // An empty upload list means the post did not fail and wait for a retry.
                Assert.Empty(Items(phone, "UploadList"));

                MediaRecord post = Newest(Alice);
                Assert.Equal("Golden hour #sunset with @bob ", post.CaptionText);
                Assert.Equal(2, post.FilterType);
                Assert.Equal("Harbour Steps", post.Location.Name);
                Assert.True(post.Lat.HasValue);
                // Single fails the test unless exactly one person is tagged on the post.
                UserTagRecord tag = this.Server.State.UserTags(post.Id).Single();
                Assert.Equal(Bob, tag.UserPk);
                // X is compared to two decimal places.
                Assert.Equal(0.5, tag.X, 2);
                // The post must also appear among the photos bob is tagged in.
                Assert.Contains(post.Id, this.Server.State.PhotosOf(Bob).Select(m => m.Id));

                // The photo sent is the full-size render, through the sepia filter: red over green over blue.
                ImageResult image = ImageResult.FromMemory(this.Server.State.MediaImage(post, 640), ColorComponents.RedGreenBlue);
                // The decoded image is asserted at 1024 by 1024 although 640 is passed to
                // MediaImage.
                Assert.Equal(1024, image.Width);
                Assert.Equal(1024, image.Height);
                // Steps 3 × 4099 bytes, so every 4099th pixel is sampled; the step is a multiple
                // of 3, so i is always a red byte and i + 1 and i + 2 stay in range. 1024 × 1024 ×
                // 3 = 3,145,728 bytes gives 256 samples.
                for (int i = 0; i < image.Data.Length; i += 3 * 4099)
                {
                    // Red must reach green and green reach blue within 8; for example R 120, G
                    // 125, B 110 passes, since 120 + 8 ≥ 125 and 125 + 8 ≥ 110.
                    Assert.True(image.Data[i] + 8 >= image.Data[i + 1] && image.Data[i + 1] + 8 >= image.Data[i + 2]);
                }
            }
        }

        [Fact]
        public void APhotoTakenWithTheCameraReachesTheEditPageAndIsPosted()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // The app bar's camera button opens the camera page; Wait lets it start before the
                // capture.
                phone.AppBar(StringLibrary.AppBar_Camera);
                phone.Wait();
                phone.Tap("CaptureButton");
                phone.Wait();

                Assert.Equal("EditImagePage", phone.Page.GetType().Name);
                // The captured photo must reach the edit page's view model as its preview.
                Assert.NotNull(((EditImageViewModel)phone.Page.DataContext).ImagePreview);
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                phone.Type("Caption", "Straight from the camera");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();

                Assert.StartsWith("[0] alice Straight from the camera", Items(phone, "FeedList")[0]);
                byte[] posted = this.Server.State.MediaImage(Newest(Alice), 640);
                Assert.Equal(1024, ImageResult.FromMemory(posted, ColorComponents.RedGreenBlue).Width);

                // The viewfinder's square (15, 112, 450 wide on the 480-wide screen) of the camera's
                // upright 1536 x 2048 picture, whose red grows left to right and green top to bottom.
                double[] topLeft = MeanColour(posted, 0, 0, 0.01, 0.01);
                double[] bottomRight = MeanColour(posted, 0.99, 0.99, 1, 1);
                // Traced: 480 screen pixels span the picture's 1536, a factor of 3.2, so the
                // square covers x 48 to 1488 and y 358 to 1798. Red is about 48/1536 × 255 ≈ 8 at
                // the left and 1488/1536 × 255 ≈ 247 at the right; green is about 358/2048 × 255 ≈
                // 45 at the top and 1798/2048 × 255 ≈ 224 at the bottom. Each range allows 4
                // either way.
                Assert.InRange(topLeft[0], 4, 12);
                Assert.InRange(topLeft[1], 41, 49);
                Assert.InRange(bottomRight[0], 243, 251);
                Assert.InRange(bottomRight[1], 220, 228);

                // The original is kept in the camera roll too.
                using (MediaLibrary library = new MediaLibrary())
                {
                    // Four pictures in the first album, a count that includes the captured
                    // original.
                    Assert.Equal(4, library.RootPictureAlbum.Albums.First().Pictures.Count);
                }
            }
        }

        [Fact]
        public void AStraightenedPhotoIsPosted()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                PickFromGallery(phone);
                phone.Tap("StraightenButton");
                phone.Wait();
                Assert.Equal("ImageStraighteningPage", phone.Page.GetType().Name);
                phone.Tap("IncreaseRotationButton");
                phone.Tap("IncreaseRotationButton");
                // Each tap on the increase button adds one to the shown rotation, so two taps read
                // 2.
                Assert.EndsWith(": 2", Line(phone, "RotationText"));
                // No errors may be logged while the straightening page adjusts the picture.
                Assert.Empty(phone.Errors);

                // Done applies the rotation and returns to the edit page, which is checked before
                // posting.
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal("EditImagePage", phone.Page.GetType().Name);
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                phone.Type("Caption", "A little straighter");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();

                Assert.StartsWith("[0] alice A little straighter", Items(phone, "FeedList")[0]);
                Assert.Empty(phone.Errors);

                // The picture's red grows left to right and its green top to bottom: across the
                // middle, the green gained against the red gives the angle it was turned by.
                byte[] posted = this.Server.State.MediaImage(Newest(Alice), 640);
                // Two thin boxes on the middle row, near the left and right edges; their mean
                // colours are compared below.
                double[] left = MeanColour(posted, 0.1, 0.48, 0.12, 0.52);
                double[] right = MeanColour(posted, 0.88, 0.48, 0.9, 0.52);
                // Red rises across the row, so an upright picture has almost no change in green.
                // Turned by θ, green changes by about tan θ times the red change, and Abs makes
                // the direction irrelevant. For example, a red change of 200 and a green change of
                // 7 give atan(0.035) ≈ 2.0°, inside 1.5 to 2.5, matching the two steps shown.
                double degrees = Math.Atan2(Math.Abs(right[1] - left[1]), right[0] - left[0]) * 180 / Math.PI;
                Assert.InRange(degrees, 1.5, 2.5);
            }
        }

        [Fact]
        public void AnUploadThatFailedWhileTheServerWasDownIsPostedOnRetry()
        {
            // The address is kept so that a new server can be started at the same URL after this
            // one is disposed.
            string url = this.Server.BaseUrl;
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                PickFromGallery(phone);
                // The server goes down after the crop and edit have run, so only the upload meets
                // no server.
                this.Server.Dispose();
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                phone.Type("Caption", "Sent again");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();

                Assert.Equal("MainPage", phone.Page.GetType().Name);
                // The one failed upload is listed with its status and its retry and dismiss
                // buttons.
                Assert.Equal(new[] { "[0] Fail Retry Dismiss" }, Items(phone, "UploadList"));

                // A fresh server at the old address, not this.Server, receives the retry, so the
                // post is checked in its state.
                using (ApiServer back = ApiServer.Start(url))
                {
                    phone.Tap("UploadList", 0, "RetryButton");
                    phone.Wait();

                    Assert.Empty(Items(phone, "UploadList"));
                    Assert.StartsWith("[0] alice Sent again", Items(phone, "FeedList")[0]);
                    Assert.Equal("Sent again", back.State.MediaBy(new[] { Alice }).First().CaptionText);
                }
            }
        }

        [Fact]
        public void DismissRemovesAFailedUpload()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // The post count is taken before the attempt, so the count after dismissing can be
                // compared with it.
                int posts = this.Server.State.MediaCount(Alice);
                PickFromGallery(phone);
                // FailNext is given the upload path; the failed item listed below shows the upload
                // did not go through.
                this.Server.State.FailNext("/api/v1/upload/photo/");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal(new[] { "[0] Fail Retry Dismiss" }, Items(phone, "UploadList"));

                phone.Tap("UploadList", 0, "DismissButton");
                Assert.Empty(Items(phone, "UploadList"));
                // An unchanged count means dismissing removed the item without posting it.
                Assert.Equal(posts, this.Server.State.MediaCount(Alice));
            }
        }

        [Fact]
        public void APostIsSharedToALinkedNetworkWithItsToken()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // The tokens are set directly on the settings model, so the network counts as
                // linked without a sign-in flow.
                App.SettingsModel.TwitterAccessToken = "twitter-token";
                App.SettingsModel.TwitterTokenSecret = "twitter-secret";
                App.SettingsModel.TwitterUserName = "alice_tw";
                // MediaBy(null) lists every post; Single fails if this caption is not unique.
                MediaRecord roof = this.Server.State.MediaBy(null).Single(m => m.CaptionText == "Sunset from the roof #sky");

                phone.Tap("FeedList", 0, "ShareMediaButton");
                Assert.Equal("ShareMediaPage", phone.Page.GetType().Name);
                // Done stays disabled until a network is checked, and is disabled again once it is
                // unchecked.
                Assert.EndsWith("(disabled)", AppBarLine(phone));

                phone.Check("TwitterCheckBox", true);
                Assert.DoesNotContain("(disabled)", AppBarLine(phone));
                phone.Check("TwitterCheckBox", false);
                Assert.EndsWith("(disabled)", AppBarLine(phone));

                phone.Check("TwitterCheckBox", true);
                // &, = and % are special in URL encoding; the stored caption must come back
                // exactly as typed.
                phone.Type("Caption", "Roof & sky = 100% #sky");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();

                Assert.Equal("MainPage", phone.Page.GetType().Name);
                // Contains is used instead of Last, so the success notice may be followed by other
                // messages.
                Assert.Contains(StringLibrary.SharingSucceeded, phone.Messages);
                // The share is recorded under the roof post's id, which ties feed item 0 to that
                // post.
                ShareRecord share = this.Server.State.Shares(roof.Id).Single();
                Assert.Equal("twitter", share.Network);
                Assert.Equal("twitter-token", share.Token);
                Assert.Equal("twitter-secret", share.Secret);
                Assert.Equal("alice_tw", share.Username);
                Assert.Equal("Roof & sky = 100% #sky", share.Caption);
            }
        }

        [Fact]
        public void ThePhoneShareSheetIsAskedWithTheSavedPhoto()
        {
            // Cleared first so that the Single below counts only the task this test launches.
            LaunchedTasks.Clear();
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Tap("FeedList", 0, "ShareButton");
                phone.Wait();

                ShareMediaTask task = LaunchedTasks.All.OfType<ShareMediaTask>().Single();
                Assert.Equal("Pictures/Saved Pictures/shared_photo.jpg", task.FilePath);
                using (MediaLibrary library = new MediaLibrary())
                {
                    // Exactly one picture is in the Saved Pictures album, and it matches the path
                    // passed to the task.
                    Picture saved = library.RootPictureAlbum.Albums.Single(album => album.Name == "Saved Pictures").Pictures.Single();
                    using (Stream jpeg = saved.GetImage())
                    {
                        Assert.Equal(640, ImageResult.FromStream(jpeg, ColorComponents.RedGreenBlue).Width);
                    }
                }
            }
        }

        [Fact]
        public void ThePeopleTaggedOnAPostAreChangedByItsOwner()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                MediaRecord roof = this.Server.State.MediaBy(null).Single(m => m.CaptionText == "Sunset from the roof #sky");
                // carol is tagged directly on the server first, so the update below has a tag to
                // remove.
                this.Server.State.AddUserTag(roof.Id, 1003, 0.2, 0.2);
                // Position holds X then Y; the stored Y is later checked to be 0.75.
                var bob = new UserTagItemResponse { User = new User { Key = Bob, Username = "bob" }, Position = new[] { 0.25, 0.75 } };
                var carol = new UserTagItemResponse { User = new User { Key = 1003, Username = "carol" }, Position = new[] { 0.2, 0.2 } };
                ConfirmTagResponse answer = null;
                using (var done = new System.Threading.ManualResetEventSlim())
                {
                    // The first list holds tags to add and the second tags to remove.
                    App.ApiModel.SetUserTagUpdate(roof.Id, new List<UserTagItemResponse> { bob }, new List<UserTagItemResponse> { carol }, (response, e) =>
                    {
                        answer = response;
                        done.Set();
                    });
                    // The API answers through a callback, so the event carries the reply to the
                    // test thread; waiting at most 10 seconds fails the test instead of hanging
                    // it.
                    Assert.True(done.Wait(10000));
                }

                Assert.True(answer.IsValid);
                Assert.Equal(new[] { "bob" }, answer.Media.UserTags.In.Select(t => t.User.Username));
                // Single shows carol's tag is gone and bob's is the only one left.
                UserTagRecord tag = this.Server.State.UserTags(roof.Id).Single();
                Assert.Equal(Bob, tag.UserPk);
                Assert.Equal(0.75, tag.Y);
            }
        }

        [Fact]
        public void SelectFromCameraRollOnTheCameraPageOpensThePickerAndReachesACropWithAPhoto()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Open("/Views/CameraPage.xaml");
                phone.Tap("OpenCameraRoll");
                phone.Wait();

                Assert.Equal("CustomGalleryPicker", phone.Page.GetType().Name);
                phone.Tap("PictureLongListSelector", 0);
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Wait();
                Assert.Equal("ScaleAndCropPage", phone.Page.GetType().Name);
                // The crop page's app bar holds Done alone.
                Assert.Equal("app bar: [" + StringLibrary.AppBar_Done + "]", AppBarLine(phone));
            }
        }

        [Fact]
        public void APhotoSharedFromThePhotosHubOpensOnTheCropPageWithThePhoto()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                // The main page is opened with Action=ShareContent and a FileId, the query that
                // starts the shared-photo flow; it must end on the crop page.
                phone.Open("/views/mainpage.xaml?Action=ShareContent&FileId=Picture0.jpg");
                phone.Wait();

                Assert.Equal("ScaleAndCropPage", phone.Page.GetType().Name);
                Assert.Equal("app bar: [" + StringLibrary.AppBar_Done + "]", AppBarLine(phone));
            }
        }

        [Fact]
        public void TheCameraPagesButtonsCycleTheFlashAndSwitchToTheFrontCameraWithItsFlashOn()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.AppBar(StringLibrary.AppBar_Camera);
                CameraViewModel camera = (CameraViewModel)phone.Page.DataContext;
                FlashState first = camera.SelectedFlashState;
                phone.Tap("SetFlashState");
                // One tap on the flash button moves to another flash state.
                Assert.NotEqual(first, camera.SelectedFlashState);

                // The back camera's state is kept so it can be compared after switching back.
                FlashState back = camera.SelectedFlashState;
                phone.Tap("ToggleCamera");
                phone.Wait();
                Assert.True(camera.IsFrontCameraActivated);
                // On the front camera the flash reads On and its button is disabled.
                Assert.Equal(FlashState.On, camera.SelectedFlashState);
                Assert.False(camera.IsFlashButtonEnabled);

                phone.Tap("ToggleCamera");
                phone.Wait();
                Assert.False(camera.IsFrontCameraActivated);
                // Returning to the back camera restores the flash state it had before.
                Assert.Equal(back, camera.SelectedFlashState);
            }
        }

        [Fact]
        public void TheCameraIsReadyToCaptureOnceLoaded()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.Open("/Views/CameraPage.xaml");
                phone.Wait();
                CameraViewModel camera = (CameraViewModel)phone.Page.DataContext;
                // Once loaded, the page is ready to capture with no focus set.
                Assert.Equal(ViewModelStatesEnum.CameraReadyNoFocus, camera.State);

                // A tap on the viewfinder focuses there and captures.
                phone.Tap("RalrazoPreviewTapTarget");
                phone.Wait();
                Assert.Equal("EditImagePage", phone.Page.GetType().Name);
            }
        }

        [Fact]
        public void BackFromTheEditPageShowsTheCameraAgainAndASecondCaptureIsPosted()
        {
            using (PhoneDriver phone = SignedIn("alice", "alice123"))
            {
                phone.AppBar(StringLibrary.AppBar_Camera);
                phone.Tap("CaptureButton");
                // Back from the edit page returns to the camera, and no error may be logged on the
                // way.
                phone.Back();
                Assert.Equal("CameraPage", PageOf(phone));
                Assert.Empty(phone.Errors);

                phone.Tap("CaptureButton");
                phone.AppBar(StringLibrary.AppBar_Done);
                phone.Type("Caption", "Second try");
                phone.AppBar(StringLibrary.AppBar_Done);
                Assert.StartsWith("[0] alice Second try", Items(phone, "FeedList")[0]);
            }
        }
    }
}
