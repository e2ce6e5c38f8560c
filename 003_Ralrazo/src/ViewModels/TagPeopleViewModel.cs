/*
 * Prepares the photo for tagging people and submits the tags once the user confirms them. The
 * photo comes either from the camera flow's in-memory upload image or, when a file name is given,
 * from a temporary file read through IsolatedStorageImageService. ConfirmTags sends the tag
 * changes to the API when a media id exists, and otherwise hands the tags to the page.
 * CleanUpFiles deletes the temporary file only when one was loaded.
 */
namespace Ralrazo.ViewModels
{
  using System.Collections.Generic;
  using System.Windows.Media.Imaging;

  using Ralrazo.Models;
  using Ralrazo.NewCore;
  using Ralrazo.NewCore.Interfaces;
  using Ralrazo.NewCore.Logging;
  using Ralrazo.Views;
  using Ralrazo.Localization;

  public class TagPeopleViewModel : ExploreSearchViewModel
  {
    private WriteableBitmap imageSource;
    private string tempImageFilename;
    private IImageStorageService service;
    private readonly string mediaId;
    public WriteableBitmap ImageSource
    {
      get { return imageSource; }
      set { SetProperty(ref imageSource, value, "ImageSource"); }
    }

    public TagPeopleViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, string mediaId, string fileName = null)
      : base(uiOperations, apiModel)
    {
      // Initialize does not read mediaId, so running it before mediaId is assigned is harmless.
      Initialize(fileName);
      this.mediaId = mediaId;
    }

    private void Initialize(string fileName = null)
    {
      WriteableBitmap bitmap;
      if (fileName == null)
      {
        // Without a file name the service and temp file name stay null, which makes CleanUpFiles a
        // no-op.
        bitmap = CameraFlowManager.Instance.UploadImage;
      }
      else
      {
        this.tempImageFilename = fileName;
        this.service = new IsolatedStorageImageService();
        var stream = this.service.GetTempImageStream(fileName);
        var bitmapImage = new BitmapImage();
        bitmapImage.SetSource(stream);
        bitmap = new WriteableBitmap(bitmapImage);
      }

      ImageSource = bitmap;
    }

    public void ConfirmTags(List<UserTagItemResponse> userTags, List<UserTagItemResponse> removedTags)
    {
      var tagPeoplePage = this.UiOperations as TagPeoplePage;
      // Does nothing unless the UI object is a TagPeoplePage, because both outcomes below call
      // methods on that page.
      if (tagPeoplePage == null) return;

      if (!string.IsNullOrEmpty(this.mediaId))
      {
        ExecuteModelAction<ConfirmTagResponse>(
          (response) => this.apiModel.SetUserTagUpdate(this.mediaId, userTags, removedTags, response),
          (response) =>
          {
            Logger.Info("tags updated");
            tagPeoplePage.UpdateTags(response.Media.UserTags);
            this.UiOperations.InvokeActionOnUiThread(
              () => ((INavigationService)this.UiOperations).GoBack());
          },
          (response, exception) =>
            {
              // The message and log only appear for an exception, a null response or an invalid
              // response. The app bar is re-enabled and the tags rolled back in every case that
              // reaches this callback.
              if (exception != null || response == null || !response.IsValid)
              {
                this.UiOperations.ShowMessage(StringLibrary.Profile_Error_TagsAdded, NewCore.Interfaces.MessageType.Error);
                Logger.Error("Server error not handled");
              }
              tagPeoplePage.EnableAppBar();
              tagPeoplePage.RollbackTags();
              return true;
            });
      }
      else
      {
        // With no media id there is nothing to update on the server, so the tags go straight to
        // the page.
        tagPeoplePage.SendTags(userTags);
      }
    }

    public void CleanUpFiles()
    {
      if (this.service == null || string.IsNullOrEmpty(this.tempImageFilename)) return;
      this.service.RemoveTempImage(this.tempImageFilename);
    }
  }
}
