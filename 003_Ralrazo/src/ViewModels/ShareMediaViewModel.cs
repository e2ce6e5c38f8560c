/*
 * Lets the user share one feed item's photo and caption to a chosen set of social services. The
 * constructor fills the thumbnail, caption and Foursquare availability from the feed item, and
 * InitializeSocialSettings then clears any service that has no stored access token. Each service
 * setter raises IsAnythingSelectedChanged, so listeners can re-read IsAnythingSelected. SharePhoto
 * collects the selected services' credentials from App.SettingsModel into a dictionary keyed by
 * service name and copies them onto a ShareMediaRequest. It then posts the request through
 * App.ApiModel.ShareMedia and, on success, reports back and navigates to the previous page on the
 * UI thread.
 */
namespace Ralrazo.ViewModels
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Media.Imaging;

  using Ralrazo.Localization;
  using Ralrazo.Models;
  using Ralrazo.Navigation;
  using Ralrazo.NewCore;
  using Ralrazo.NewCore.Interfaces;
  using Ralrazo.NewCore.Logging;
  using Ralrazo.NewCore.ViewModels;

  public class ShareMediaViewModel : ViewModelBase
  {
    private BitmapSource photoThumbnail;
    private string captionText;
    private bool facebookSelected;
    private bool twitterSelected;
    private bool tumblrSelected;
    private readonly FeedItem feedItem;
    private bool foursquareEnabled;
    /// <summary>
    /// Backing delegate for IsAnythingSelectedChanged, changed only through the compare-exchange
    /// loops in the event accessors.
    /// </summary>
    private EventHandler isAnythingSelectedChanged;
    private bool isFlickrSelected;
    private bool isFoursquareSelected;
    private bool isVKontakteSelected;

    /// <summary>
    /// Explicit accessors replace the field with a newly combined delegate, using a lock-free retry
    /// instead of a lock.
    /// </summary>
    public event EventHandler IsAnythingSelectedChanged
    {
      add
      {
        EventHandler eventHandler;
        EventHandler comparand = this.isAnythingSelectedChanged;
        // Retry loop: if another thread swapped the field after it was read, CompareExchange
        // returns that newer value, the loop recombines against it, and so no concurrent
        // subscription is lost.
        do
        {
          eventHandler = comparand;
          EventHandler value2 = (EventHandler) System.Delegate.Combine(eventHandler, value);
          comparand = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.isAnythingSelectedChanged, value2, eventHandler);
        }
        while (comparand != eventHandler);
      }
      remove
      {
        EventHandler eventHandler;
        EventHandler comparand = this.isAnythingSelectedChanged;
        // Same retry scheme as add, so a concurrent add or remove is never overwritten by this
        // one.
        do
        {
          eventHandler = comparand;
          EventHandler value2 = (EventHandler) System.Delegate.Remove(eventHandler, value);
          comparand = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.isAnythingSelectedChanged, value2, eventHandler);
        }
        while (comparand != eventHandler);
      }
    }

    protected virtual void OnIsAnythingSelectedChanged()
    {
      // Reading the field into a local first means a handler removed after the null check cannot
      // leave a null delegate to be invoked.
      var eventHandler = this.isAnythingSelectedChanged;
      if (eventHandler != null)
      {
        eventHandler(this, EventArgs.Empty);
      }
    }

    public bool FoursquareEnabled
    {
      get
      {
        return foursquareEnabled;
      }
      set
      {
        this.SetProperty(ref this.foursquareEnabled, value, "FoursquareEnabled");
      }
    }

    public ShareMediaViewModel(FeedItem feedItem)
    {
      this.feedItem = feedItem;

      // Only the first image of type Thumbnail is used; if there is none, PhotoThumbnail stays
      // null.
      foreach (var ver in feedItem.Images)
      {
        if (ver.Type != ImageType.Thumbnail)
          continue;

        PhotoThumbnail = new BitmapImage(new Uri(ver.ImageUrl));
        break;
      }

      var caption = feedItem.Caption;
      // A missing caption leaves CaptionText null rather than empty.
      if (caption != null)
      {
        CaptionText = caption.Text;
      }

      // A located item turns Foursquare on; nothing here turns it off again, so an item without a
      // location keeps the default false.
      if (this.feedItem.Location != null)
      {
        FoursquareEnabled = true;
      }

    }

    /// <summary>
    /// Only ever clears selections, never sets them: a service whose token is null or empty is
    /// deselected, and the others keep their current value.
    /// </summary>
    public void InitializeSocialSettings()
    {
      if (string.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
      {
        this.IsFacebookSelected = false;
      }

      if (string.IsNullOrEmpty(App.SettingsModel.TwitterAccessToken))
      {
        this.IsTwitterSelected = false;
      }

      if (string.IsNullOrEmpty(App.SettingsModel.TumblrAccessToken))
      {
        this.IsTumblrSelected = false;
      }

      if (string.IsNullOrEmpty(App.SettingsModel.FoursquareAccessToken))
      {
        this.IsFoursquareSelected = false;
      }

      if (string.IsNullOrEmpty(App.SettingsModel.FlickrAccessToken))
      {
        this.IsFlickrSelected = false;
      }

      if (string.IsNullOrEmpty(App.SettingsModel.VKontakteAccessToken))
      {
        this.IsVKontakteSelected = false;
      }
    }

    public BitmapSource PhotoThumbnail
    {
      get { return this.photoThumbnail; }
      set
      {
        this.SetProperty(ref this.photoThumbnail, value, "PhotoThumbnail");
      }
    }

    public string CaptionText
    {
      get { return this.captionText; }
      set { this.SetProperty(ref this.captionText, value, null, true); }
    }

    /// <summary>
    /// Every assignment raises IsAnythingSelectedChanged, even when the value is unchanged, so
    /// InitializeSocialSettings can fire it several times in a row.
    /// </summary>
    public bool IsFlickrSelected
    {
      get { return this.isFlickrSelected; }
      set
      {
        this.SetProperty(ref this.isFlickrSelected, value, "IsFlickrSelected");
        this.OnIsAnythingSelectedChanged();
      }
    }

    public bool IsFacebookSelected
    {
      get { return this.facebookSelected; }
      set
      {
        this.SetProperty(ref this.facebookSelected, value, "IsFacebookSelected");
        this.OnIsAnythingSelectedChanged();
      }
    }

    public bool IsTwitterSelected
    {
      get { return this.twitterSelected; }
      set
      {
        this.SetProperty(ref this.twitterSelected, value, "IsTwitterSelected");
        this.OnIsAnythingSelectedChanged();
      }
    }

    public bool IsTumblrSelected
    {
      get { return this.tumblrSelected; }
      set
      {
        this.SetProperty(ref this.tumblrSelected, value, "IsTumblrSelected");
        this.OnIsAnythingSelectedChanged();
      }
    }

    public bool IsFoursquareSelected
    {
      get { return this.isFoursquareSelected; }
      set
      {
        this.SetProperty(ref this.isFoursquareSelected, value, "IsFoursquareSelected");
        this.OnIsAnythingSelectedChanged();
      }
    }

    public bool IsVKontakteSelected
    {
      get { return this.isVKontakteSelected; }
      set
      {
        this.SetProperty(ref this.isVKontakteSelected, value, "IsVKontakteSelected");
        this.OnIsAnythingSelectedChanged();
      }
    }

    /// <summary>
    /// Computed on each read from the six selection flags and has no backing field;
    /// IsAnythingSelectedChanged is the signal that it may have changed.
    /// </summary>
    public bool IsAnythingSelected
    {
      get
      {
        return this.IsFacebookSelected || this.IsTwitterSelected || this.IsTumblrSelected || this.IsFlickrSelected || this.IsFoursquareSelected || this.IsVKontakteSelected;
      }
    }

    /// <summary>
    /// Builds one entry per selected service, each inner map holding that service's credential
    /// fields. The outer keys must match the ones SetShareTokens looks up exactly, including the
    /// lowercase "foursquare". Each block runs at most once per call, so Add never meets a
    /// duplicate key.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> GetShareTokens()
    {
      var dictionary = new Dictionary<string, Dictionary<string, string>>();

      if (this.IsFacebookSelected)
      {
        // A non-empty page token wins over the user token; for example, a page token of "" with a
        // user token of "abc" sends "abc".
        var appSettings = string.IsNullOrEmpty(App.SettingsModel.FacebookPageAccessToken)
                                         ? App.SettingsModel.FacebookAccessToken
                                         : App.SettingsModel.FacebookPageAccessToken;
        dictionary.Add(
          "Facebook",
          new Dictionary<string, string>
            { { "token", appSettings } });
      }

      if (this.IsTwitterSelected)
      {
        dictionary.Add(
          "Twitter",
          new Dictionary<string, string>
            {
              { "token", App.SettingsModel.TwitterAccessToken },
              { "secret", App.SettingsModel.TwitterTokenSecret },
              { "username", App.SettingsModel.TwitterUserName }
            });
      }

      if (this.IsTumblrSelected)
      {
        dictionary.Add(
          "Tumblr",
          new Dictionary<string, string>
            {
              { "token", App.SettingsModel.TumblrAccessToken },
              { "secret", App.SettingsModel.TumblrTokenSecret }
            });
      }

      if (this.IsFoursquareSelected)
      {
        dictionary.Add(
          "foursquare",
          new Dictionary<string, string>
            { { "token", App.SettingsModel.FoursquareAccessToken } });
      }

      if (this.IsFlickrSelected)
      {
        dictionary.Add(
          "Flickr",
          new Dictionary<string, string>
            {
              { "token", App.SettingsModel.FlickrAccessToken },
              { "secret", App.SettingsModel.FlickrAccessTokenSecret }
            });
      }

      if (this.IsVKontakteSelected)
      {
        dictionary.Add(
          "VKontakte",
          new Dictionary<string, string>
            { { "token", App.SettingsModel.VKontakteAccessToken } });
      }

      return dictionary;
    }

    public void SharePhoto()
    {
      var tokens = this.GetShareTokens();
      // Captured into a local so the API lambda below uses the same id that was written into the
      // request.
      var mediaId = this.feedItem.Id;
      var shareMediaRequest = new ShareMediaRequest
        {
          MediaID = mediaId,
          Caption = this.CaptionText
        };

      if (tokens != null)
      {
        SetShareTokens(shareMediaRequest, tokens);
      }

      // The request is converted to post data only after all tokens have been set on it, so the
      // order of these steps matters.
      var postData = shareMediaRequest.GetPostData();

      ExecuteModelAction<ResponseBase>(
        (response) => App.ApiModel.ShareMedia(mediaId, postData, response),
        (response) =>
        {
          Logger.Info("Successfully shared media");
          NavigationExtension.PassMessageBack(StringLibrary.SharingSucceeded, NewCore.Interfaces.MessageType.InfoMessage);
          // Navigation is marshalled onto the UI thread because the success callback may run on
          // another thread.
          UiOperations.InvokeActionOnUiThread(() => ((INavigationService)UiOperations).GoBack());
        },
        (response, ex) =>
        {
          // An exception is both shown to the user and logged; with no exception the callback only
          // returns true.
          if (ex != null)
          {
            UiOperations.ShowErrorMessage(ex.Message);
            Logger.Error(ex.Message);
          }
          return true;
        });
    }

    /// <summary>
    /// Marks each service present in the dictionary with a "1" flag and copies its credentials onto
    /// the matching request fields. Missing inner keys come back from TryGetValue as null.
    /// </summary>
    private static void SetShareTokens(ShareMediaRequest request, Dictionary<string, Dictionary<string, string>> tokens)
    {
      if (tokens.ContainsKey("Facebook"))
      {
        request.ShareToFacebook = "1";
        tokens.TryGetValue("Facebook", out var service);
        // Starts as string.Empty, so a null Facebook entry yields an empty FbAccessToken. An entry
        // lacking "token" yields null, because TryGetValue overwrites the value.
        var result = string.Empty;
        service?.TryGetValue("token", out result);
        request.FbAccessToken = result;
      }

      if (tokens.ContainsKey("Twitter"))
      {
        request.ShareToTwitter = "1";
        tokens.TryGetValue("Twitter", out var service);
        if (service != null)
        {
          service.TryGetValue("token", out var token);
          request.TwitterAccessTokenKey = token;

          service.TryGetValue("secret", out var secret);
          request.TwitterAccessTokenSecret = secret;

          service.TryGetValue("username", out var userName);
          request.TwitterUsername = userName;
        }
      }

      if (tokens.ContainsKey("Tumblr"))
      {
        request.ShareToTumblr = "1";
        tokens.TryGetValue("Tumblr", out var service);
        if (service != null)
        {
          service.TryGetValue("token", out var token);
          request.TumblrAccessTokenKey = token;
          service.TryGetValue("secret", out var secret);
          request.TumblrAccessTokenSecret = secret;
        }
      }

      if (tokens.ContainsKey("foursquare"))
      {
        request.ShareToFoursquare = "1";
        tokens.TryGetValue("foursquare", out var service);

        if (service != null)
        {
          service.TryGetValue("token", out var token);
          request.FoursquareAccessToken = token;
        }
      }

      if (tokens.ContainsKey("Flickr"))
      {
        request.ShareToFlickr = "1";
        tokens.TryGetValue("Flickr", out var service);

        if (service != null)
        {
          service.TryGetValue("token", out var token);
          request.FlickrAccessToken = token;

          service.TryGetValue("secret", out var secret);
          request.FlickrAccessTokenSecret = secret;
        }
      }

      if (tokens.ContainsKey("VKontakte"))
      {
        request.ShareToVKontakte = "1";
        tokens.TryGetValue("VKontakte", out var service);
        service.TryGetValue("token", out var token);

        request.VKontakteAccessToken = token;
      }
    }
  }
}
