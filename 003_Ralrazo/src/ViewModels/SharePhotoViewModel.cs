/*
 * Encodes the flow manager's full-size bitmap as JPEG and wraps the bytes in a MediaRequest keyed
 * by a new GUID. It saves a copy to isolated storage and hands both to the shared UploadViewModel,
 * which returns the item that CleanUp later dismisses. The bound properties gather the user's
 * choices, and ReceivedTags and ReceivedVenue are filled in from outside. SharePhoto turns all of
 * them into a ConfigureMediaRequest and passes it with the same MediaRequest to
 * BeginUploadMetadata, then goes home without waiting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ralrazo.Helpers;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.Requests;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    /// <summary>
    /// Shares the edited photo. The photo starts uploading as soon as the page opens; Share sends the
    /// caption, place, tags, photo map choice and the chosen networks' tokens as its metadata, which
    /// the upload view model sends once the photo is up. Back drops the upload.
    /// </summary>
    public class SharePhotoViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept after construction because FilterType and SharePhoto read the current bitmap,
        /// filter list and chosen filter from it.
        /// </summary>
        private readonly CameraFlowManager cameraFlowManager;
        /// <summary>
        /// Built once in the constructor and reused at share time: its DeviceTimestamp becomes the
        /// UploadId, and its Caption is set just before the metadata goes out.
        /// </summary>
        private readonly MediaRequest mediaRequest;
        private readonly UploadViewModel uploadViewModel;
        /// <summary>
        /// The entry the upload view model returned for this photo; CleanUp dismisses it through
        /// its DismissCommand.
        /// </summary>
        private readonly UploadItemViewModel uploadItem;
        private string caption;
        private Location location;
        /// <summary>
        /// Starts as an empty list so the Count check in SharePhoto works before any tags are
        /// received.
        /// </summary>
        private List<UserTagItemResponse> userTags = new List<UserTagItemResponse>();
        private bool addToPhotoMap;
        private bool facebookSelected;
        private bool twitterSelected;
        private bool tumblrSelected;
        private bool foursquareSelected;
        private bool flickrSelected;
        private bool vkontakteSelected;

        public SharePhotoViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, CameraFlowManager cameraFlowManager)
        {
            this.cameraFlowManager = cameraFlowManager;

            // The full-size picture is rendered when the edit page is done.
            WriteableBitmap photo = cameraFlowManager.FullSizeImage;
            byte[] data;
            using (var stream = new MemoryStream())
            {
                // Writes the bitmap at its own pixel size with orientation 0 and JPEG quality 90.
                photo.SaveJpeg(stream, photo.PixelWidth, photo.PixelHeight, 0, 90);
                data = stream.ToArray();
            }

            // The same GUID string serves as both Id and AsyncState of the request.
            string id = Guid.NewGuid().ToString();
            mediaRequest = new MediaRequest
                               {
                                   Id = id,
                                   AsyncState = id,
                                   DeviceTimestamp = DateTime.Now,
                                   Data = data,
                                   FilterType = FilterType
                               };

            // A fresh MemoryStream over the same bytes is needed because the first stream was
            // disposed; the stored path goes to BeginUploadImage with the request.
            string path = new IsolatedStorageImageService().SetImage(new MemoryStream(data));
            // The cast throws InvalidCastException if App hands back any other kind of view model.
            uploadViewModel = (UploadViewModel)App.GetUploadViewModel(uiOperations);
            uploadItem = uploadViewModel.BeginUploadImage(mediaRequest, path, cameraFlowManager.UploadImage);

            // Can-execute always returns true, so this view model never disables Share.
            SharePhotoCommand = new DelegateCommand(_ => SharePhoto(), _ => true);
        }

        public ICommand SharePhotoCommand { get; private set; }

        public string Caption
        {
            get { return caption; }
            set { SetProperty(ref caption, value); }
        }

        /// <summary>
        /// The place the photo was taken at, or null.
        /// </summary>
        public Location Location
        {
            get { return location; }
            set { SetProperty(ref location, value); }
        }

        public List<UserTagItemResponse> UserTags
        {
            get { return userTags; }
            private set { SetProperty(ref userTags, value); }
        }

        public bool AddToPhotoMap
        {
            get { return addToPhotoMap; }
            set { SetProperty(ref addToPhotoMap, value); }
        }

        public bool IsFacebookSelected
        {
            get { return facebookSelected; }
            set { SetProperty(ref facebookSelected, value); }
        }

        public bool IsTwitterSelected
        {
            get { return twitterSelected; }
            set { SetProperty(ref twitterSelected, value); }
        }

        public bool IsTumblrSelected
        {
            get { return tumblrSelected; }
            set { SetProperty(ref tumblrSelected, value); }
        }

        public bool IsFoursquareSelected
        {
            get { return foursquareSelected; }
            set { SetProperty(ref foursquareSelected, value); }
        }

        public bool IsFlickrSelected
        {
            get { return flickrSelected; }
            set { SetProperty(ref flickrSelected, value); }
        }

        public bool IsVKontakteSelected
        {
            get { return vkontakteSelected; }
            set { SetProperty(ref vkontakteSelected, value); }
        }

        /// <summary>
        /// The filter as the server knows it: its place in the processor's list.
        /// </summary>
        private string FilterType
        {
            // For example, if the current filter is third in Filters, IndexOf gives 2 and the
            // server gets "2"; a filter not in the list gives "-1". Invariant culture keeps the
            // digits plain on any phone locale.
            get { return cameraFlowManager.Filters.IndexOf(cameraFlowManager.CurrentFilter).ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Replaces the whole list; SharePhoto sends whatever list is here when Share runs.
        /// </summary>
        public void ReceivedTags(List<UserTagItemResponse> tags)
        {
            UserTags = tags;
        }

        public void ReceivedVenue(Location venue)
        {
            Location = venue;
            // A null venue also clears the Foursquare choice, so GetShareTokens adds no Foursquare
            // token unless the user picks it again.
            if (venue == null)
            {
                IsFoursquareSelected = false;
            }
        }

        /// <summary>
        /// The photo is not shared after all: its upload is dropped.
        /// </summary>
        public void CleanUp()
        {
            uploadItem.DismissCommand.Execute(null);
        }

        private void SharePhoto()
        {
            // Read again only for its pixel size, sent as SourceWidth and SourceHeight.
            WriteableBitmap photo = cameraFlowManager.FullSizeImage;
            // UploadId is the request's DeviceTimestamp in Unix milliseconds, taken from the same
            // MediaRequest that started the image upload.
            var configureRequest = new ConfigureMediaRequest
                                       {
                                           Caption = Caption,
                                           UploadId = mediaRequest.DeviceTimestamp.ToUnixTimeAsMilliseconds().ToString(CultureInfo.InvariantCulture),
                                           FilterType = FilterType,
                                           ExtraData = new Extra { SourceWidth = photo.PixelWidth, SourceHeight = photo.PixelHeight }
                                       };

            if (Location != null)
            {
                // The converter yields JSON bytes, which are decoded as UTF-8 into the string
                // field the request carries.
                configureRequest.Location = Encoding.UTF8.GetString(new JsonConverter<Location>().Convert(Location));
                configureRequest.FoursquareRequestId = Location.FoursquareRequestId;
            }

            // The photo map puts the photo where the phone is, or at its place when there is no fix.
            if (AddToPhotoMap)
            {
                string latitude = LocationHelper.GetInstance().getLastLatitude();
                string longitude = LocationHelper.GetInstance().getLastLongitude();
                // Only latitude is tested; longitude is taken along with it. With no fix and a
                // venue at 52.5, 13.4, MediaLat becomes "52.5" and MediaLong "13.4". With neither,
                // both stay null.
                if (latitude == null && Location != null)
                {
                    latitude = Location.Latitude.ToString(CultureInfo.InvariantCulture);
                    longitude = Location.Longitude.ToString(CultureInfo.InvariantCulture);
                }

                // The flag is a string, "1", not a bool.
                configureRequest.GeoTagEnabled = "1";
                configureRequest.MediaLat = latitude;
                configureRequest.MediaLong = longitude;
            }

            if (UserTags.Count > 0)
            {
                // Each tag becomes the tagged user's key plus its position, gathered under In,
                // then serialized to compact JSON.
                var tags = new UserTagData
                               {
                                   In = UserTags.Select(tag => new UserTagItemRequest { UserId = tag.User.Key, Position = tag.Position }).ToList()
                               };
                configureRequest.UserTags = Newtonsoft.Json.JsonConvert.SerializeObject(tags, Newtonsoft.Json.Formatting.None);
            }

            // The tokens must be set before the request is handed on, since BeginUploadMetadata
            // takes it as it stands.
            ConcreteModelHelper.SetShareTokens(configureRequest, GetShareTokens());
            // The caption also goes on the media request, not only on the metadata.
            mediaRequest.Caption = Caption;
            uploadViewModel.BeginUploadMetadata(mediaRequest, configureRequest);
            // Navigation happens right after the metadata upload is begun, not after it ends.
            UiOperations.GoToHome();
        }

        /// <summary>
        /// The stored tokens of the chosen networks, by network, as ConcreteModelHelper.SetShareTokens
        /// reads them.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> GetShareTokens()
        {
            var settings = App.SettingsModel;
            // Networks not chosen get no entry; with none chosen an empty dictionary is returned.
            var tokens = new Dictionary<string, Dictionary<string, string>>();
            if (IsFacebookSelected)
            {
                // A Facebook page token wins when set; otherwise the user's own access token is
                // sent.
                tokens.Add("Facebook", new Dictionary<string, string> { { "token", string.IsNullOrEmpty(settings.FacebookPageAccessToken) ? settings.FacebookAccessToken : settings.FacebookPageAccessToken } });
            }

            if (IsTwitterSelected)
            {
                tokens.Add("Twitter", new Dictionary<string, string> { { "token", settings.TwitterAccessToken }, { "secret", settings.TwitterTokenSecret }, { "username", settings.TwitterUserName } });
            }

            if (IsTumblrSelected)
            {
                tokens.Add("Tumblr", new Dictionary<string, string> { { "token", settings.TumblrAccessToken }, { "secret", settings.TumblrTokenSecret } });
            }

            if (IsFoursquareSelected)
            {
                // Dictionary keys compare case-sensitively by default, so this lowercase key is
                // distinct from the capitalised spelling the other networks use.
                tokens.Add("foursquare", new Dictionary<string, string> { { "token", settings.FoursquareAccessToken } });
            }

            if (IsFlickrSelected)
            {
                tokens.Add("Flickr", new Dictionary<string, string> { { "token", settings.FlickrAccessToken }, { "secret", settings.FlickrAccessTokenSecret } });
            }

            if (IsVKontakteSelected)
            {
                tokens.Add("VKontakte", new Dictionary<string, string> { { "token", settings.VKontakteAccessToken } });
            }

            return tokens;
        }
    }
}
