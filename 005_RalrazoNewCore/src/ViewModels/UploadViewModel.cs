/*
 * Tracks image uploads as a two-step process: the image data is sent first, which moves its item
 * to PreloadSuccess or Fail, and then its metadata is sent through ConfigureMedia, which moves it
 * to Success or Fail. Each new item is subscribed to UploadStateChangedHandler, so state changes
 * drive the next step: PreloadSuccess starts the metadata call if one was asked for, Retrying
 * resends the image, and Success flags that a refresh is needed. SetUploadOutcome matches service
 * results back to items by their AsyncState or Id. Unfinished uploads can be saved to, or removed
 * from, SettingsModel's persisted list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ralrazo.NewCore.Contracts.Requests;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using System.Collections.ObjectModel;

namespace Ralrazo.NewCore.ViewModels
{
    public class UploadViewModel : ViewModelBase, IUploadViewModel
    {
        /// <summary>
        /// Service that performs both the image upload and the ConfigureMedia metadata call.
        /// </summary>
        private readonly IRalrazoModel uploadService;
        /// <summary>
        /// Set when an upload reaches Success and cleared by RemoveCompletedItems.
        /// </summary>
        private bool getRequired;
        private readonly ObservableCollection<UploadItemViewModel> operationsInProgress;

        public UploadViewModel(IUiOperations uiOperations, IRalrazoModel ralrazoModel)
        {
            uploadService = ralrazoModel;
            operationsInProgress = new ObservableCollection<UploadItemViewModel>();
        }

        public bool IsGetRequired
        {
            get { return getRequired; }
            set { SetProperty(ref getRequired, value); }
        }

        public ObservableCollection<UploadItemViewModel> OperationsInProgress
        {
            get { return operationsInProgress; }
        }

        public void ClearOperationsInProgress()
        {
            if (operationsInProgress != null)
                operationsInProgress.Clear();
        }

        public UploadItemViewModel BeginUploadImage(MediaRequest uploadRequest, string isolatedStoragePath, object imageThumbnail)
        {
            // MetadataUploadRequested starts false; BeginUploadMetadata sets it once the caller
            // supplies the metadata.
            UploadItemViewModel uploadItemViewModel = new UploadItemViewModel(UiOperations, uploadRequest, isolatedStoragePath, imageThumbnail) { MetadataUploadRequested = false };
            BeginUploadImage(uploadItemViewModel);
            return uploadItemViewModel;
        }

        public void ClearIncompleteUploads()
        {
            // Drops items whose image is still uploading or already uploaded but for which no
            // metadata was requested; failed items and items waiting for their metadata call stay.
            // ToList takes a snapshot so the collection can be changed inside the loop.
            var uploadTobeRemoved = OperationsInProgress.Where(item => ((item.UploadState == UploadItemStateEnum.PreloadSuccess || item.UploadState == UploadItemStateEnum.InProgress) && !item.MetadataUploadRequested)).ToList();
            foreach (UploadItemViewModel i in uploadTobeRemoved)
            {
                OperationsInProgress.Remove(i);
            }
        }

        public void BeginUploadMetadata(MediaRequest uploadRequest, ConfigureMediaRequest configureRequest)
        {
            if (uploadRequest == null)
            {
                throw new ArgumentNullException("uploadRequest");
            }

            // Single throws InvalidOperationException when no item, or more than one, has this Id,
            // so the image upload must already have been started through BeginUploadImage.
            var uploadItemViewModel = OperationsInProgress.Single(u => u.Id == uploadRequest.Id);
            uploadItemViewModel.ConfigureMediaRequest = configureRequest;
            // Recording the request even before the image is uploaded lets
            // UploadStateChangedHandler call this method again once the item reaches
            // PreloadSuccess.
            uploadItemViewModel.MetadataUploadRequested = true;
            
            // An item that is still InProgress keeps the stored request and returns here; metadata
            // is only sent after the image itself succeeded.
            if (uploadItemViewModel.UploadState != UploadItemStateEnum.PreloadSuccess)
            {
                return;
            }

            this.ExecuteModelAction<ConfigureMediaResponse>(response => uploadService.ConfigureMedia(configureRequest, response),
                response =>
                    {
                        // Clearing the flag before changing state keeps the PreloadSuccess branch
                        // of the handler from resending metadata for this item.
                        uploadItemViewModel.MetadataUploadRequested = false;
                        // The resulting change to Success makes the handler set UploadRefresh and
                        // IsGetRequired.
                        SetUploadOutcome(UploadItemStateEnum.Success, uploadRequest.AsyncState);
                        // Removing any existing entry first lets Add store a fresh timestamp under
                        // a key that is already present.
                        if (RefreshTimeStamps.ContainsKey("UploadPhoto"))
                        {
                            RefreshTimeStamps.Remove("UploadPhoto");
                        }
                        RefreshTimeStamps.Add("UploadPhoto", DateTime.Now);
                    },
                (response, exception) =>
                    {
                        uploadItemViewModel.MetadataUploadRequested = false;
                        Logger.Error(string.Format("failed to set the metadata, error: {0}", exception == null ? response.Message : exception.Message));
                        SetUploadOutcome(UploadItemStateEnum.Fail, uploadRequest.AsyncState);
                        return true;
                    },
                false);
        }

        public void RemoveCompletedItems()
        {
            // Without UI operations there is no UI thread to run the removals on, so nothing is
            // removed.
            if (UiOperations == null)
            {
                return;
            }

            if (OperationsInProgress == null || OperationsInProgress.Count == 0)
            {
                IsGetRequired = false;
                return;
            }

            // Items the user removed and items fully uploaded both count as finished; ToList
            // snapshots them because the collection is changed in the loop.
            var uploadTobeRemoved = OperationsInProgress.Where(operation => (operation.UploadState == UploadItemStateEnum.Remove || operation.UploadState == UploadItemStateEnum.Success)).ToList();
            if (uploadTobeRemoved.Any())
            {
                foreach (UploadItemViewModel i in uploadTobeRemoved)
                {
                    // A local copy, so each queued UI-thread lambda removes its own item.
                    UploadItemViewModel viewModel = i;
                    UiOperations.InvokeActionOnUiThread(
                        () =>
                        {
                            OperationsInProgress.Remove(viewModel);
                        });

                    // The finished upload is also taken out of the persisted list, so it is not
                    // offered again as incomplete.
                    SettingsModel.Instance.RemoveIncompleteUpload(new IncompleteMediaUpload()
                    {
                        MediaPath = i.IsolatedStoragePath,
                        MediaRequest = i.MediaRequest,
                        ConfigureMediaRequest = i.ConfigureMediaRequest
                    });
                }
            }

            IsGetRequired = false;
        }

        public void RetrySelected(UploadItemViewModel uploadItemViewModel)
        {
            BeginUploadImage(uploadItemViewModel, true);
        }

        /// <summary>
        /// Starts or restarts sending an item's image. The running-operation count is raised here
        /// and lowered in Upload once the service answers or throws.
        /// </summary>
        public void BeginUploadImage(UploadItemViewModel uploadItemViewModel, bool isRetry = false)
        {
            IncrementRunningOperationCount();
            if (isRetry)
            {
                // A retried item is already in the collection and already subscribed, so only its
                // state is reset; subscribing again would run the handler twice for each change.
                uploadItemViewModel.UploadState = UploadItemStateEnum.InProgress;
            }
            else
            {
                // The item is subscribed before it is added, so none of its state changes are
                // missed.
                uploadItemViewModel.PropertyChanged += UploadStateChangedHandler;
                UiOperations.InvokeActionOnUiThread(
                    () =>
                    {
                        OperationsInProgress.Add(uploadItemViewModel);
                    });
            }

            // Actual Upload service call
            Upload(uploadItemViewModel);
        }

        /// <summary>
        /// Event handler for the uploadstate propertychange, reacts to the new upload state of an item
        /// </summary>
        /// <param name="s">Views model object</param>
        /// <param name="e">Property Changed value</param>
        public void UploadStateChangedHandler(object s, PropertyChangedEventArgs e)
        {
            var state = s as UploadItemViewModel;
            // Only UploadState changes of upload items are acted on; other property notifications
            // are ignored.
            if (state == null || !e.PropertyName.Equals("UploadState"))
            {
                return;
            }

            switch (state.UploadState)
            {
                case UploadItemStateEnum.Remove:
                    OperationsInProgress.Remove(state);

                    break;
                case UploadItemStateEnum.Success:
                    state.UploadRefresh = true;
                    IsGetRequired = true;
                    UiOperations.OnUploadSuccess();
                    break;
                case UploadItemStateEnum.Retrying:
                    // The flag marks metadata as already requested, so when the resent image
                    // reaches PreloadSuccess the stored ConfigureMediaRequest is sent as well.
                    state.MetadataUploadRequested = true;
                    RetrySelected(state);
                    break;
                case UploadItemStateEnum.PreloadSuccess:
                    // If the image is done but no metadata has been supplied yet, nothing happens
                    // until BeginUploadMetadata is called.
                    if (state.MetadataUploadRequested)
                    {
                        BeginUploadMetadata(state.MediaRequest, state.ConfigureMediaRequest);
                    }
                    break;
                default:
                    break;
            }
        }

        private void Upload(UploadItemViewModel uploadItemViewModel)
        {
            try
            {
                uploadService.Upload(uploadItemViewModel.MediaRequest.DeviceTimestamp, uploadItemViewModel.MediaRequest.Data, (response, e) =>
                    {
                        // A missing response, an invalid response or an exception all count as
                        // failure.
                        if (e != null || response == null || !response.IsValid)
                        {
                            // Logging needs a response; when only an exception came back, the
                            // failure is recorded without a log entry.
                            if (response != null)
                            {
                                Logger.Error(string.Format("failed to send the image, error: {0}", e == null ? response.Message : e.Message));
                            }
                            SetUploadOutcome(UploadItemStateEnum.Fail, uploadItemViewModel.MediaRequest.AsyncState);
                        }
                        else
                        {
                            SetUploadOutcome(UploadItemStateEnum.PreloadSuccess, uploadItemViewModel.MediaRequest.AsyncState);
                        }

                        // Paired with IncrementRunningOperationCount in BeginUploadImage; it runs
                        // for both success and failure.
                        DecrementRunningOperationCount();
                    }
               );
            }
            catch (UploadException e)
            {
                // A synchronous UploadException identifies the item by FailedUploadId, which
                // SetUploadOutcome compares against item Ids.
                SetUploadOutcome(UploadItemStateEnum.Fail, e.FailedUploadId);
                DecrementRunningOperationCount();
            }
        }

        private void SetUploadOutcome(UploadItemStateEnum state, string asyncState)
        {
            if (OperationsInProgress != null && OperationsInProgress.Count > 0)
            {
                // asyncState may be either a request's AsyncState or an item's Id. The first item
                // matching either one gets the state, and an unknown value changes nothing.
                var imageAsyncState = OperationsInProgress.FirstOrDefault(u => u.MediaRequest.AsyncState == asyncState || u.Id == asyncState);
                if (imageAsyncState != null)
                {
                    imageAsyncState.UploadState = state;
                }
            }
        }

        public void CheckUploads()
        {
            foreach (var operation in OperationsInProgress)
            {
                if (operation.UploadState == UploadItemStateEnum.Fail)
                {
                    // Failed items pass through InProgress and straight back to Fail, so anything
                    // reacting to UploadState changes sees Fail set again; no upload is started.
                    operation.UploadState = UploadItemStateEnum.InProgress;
                    operation.UploadState = UploadItemStateEnum.Fail;
                }
            }
        }

        public void SaveIncompleteUploads()
        {
            // The persisted list is rebuilt from scratch, so entries for items no longer in the
            // collection disappear.
            SettingsModel.Instance.IncompleteMediaUploads.Clear();

            // Success and PreloadSuccess items are skipped; every other state, including Fail and
            // InProgress, is saved with its media path and both requests.
            foreach (var upload in OperationsInProgress.Where(upload => upload.UploadState != UploadItemStateEnum.Success && upload.UploadState != UploadItemStateEnum.PreloadSuccess))
            {
                SettingsModel.Instance.AddOrUpdateIncompleteMediaUpload(new IncompleteMediaUpload()
                {
                    MediaPath = upload.IsolatedStoragePath,
                    MediaRequest = upload.MediaRequest,
                    ConfigureMediaRequest = upload.ConfigureMediaRequest
                });
            }
        }
    }
}
