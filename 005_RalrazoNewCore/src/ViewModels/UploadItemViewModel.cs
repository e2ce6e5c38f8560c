/*
 * Holds the display state of one media upload: the request, its isolated storage path, a
 * thumbnail, and an UploadState raised through SetProperty. Neither command does work itself; each
 * only sets UploadState, to Retrying or Remove. The second constructor rebuilds an item from an
 * IncompleteMediaUpload and also keeps its ConfigureMediaRequest.
 */
using System.Windows.Input;
using Ralrazo.NewCore.Contracts.Requests;
using Ralrazo.NewCore.Interfaces;

namespace Ralrazo.NewCore.ViewModels
{
    public class UploadItemViewModel : ViewModelBase
    {
        private readonly ICommand dismissCommand;
        private readonly MediaRequest mediaRequest;
        private ConfigureMediaRequest configureMediaRequest;
        private UploadItemStateEnum uploadState;
        private bool uploadRefresh;

        public UploadItemViewModel(IUiOperations uiOperations, MediaRequest uploadRequest, string path, object imageThumbnail)
        {
            mediaRequest = uploadRequest;
            IsolatedStoragePath = path;
            // Every new item starts InProgress, including those restored from an incomplete
            // upload.
            UploadState = UploadItemStateEnum.InProgress;
            ImageThumbnail = imageThumbnail;
            // Both commands can always execute and only change UploadState.
            RetryCommand = new DelegateCommand(_ => UploadState = UploadItemStateEnum.Retrying, _ => true);
            dismissCommand = new DelegateCommand(_ => UploadState = UploadItemStateEnum.Remove, _ => true);
        }

        /// <summary>
        /// Chains to the main constructor with the stored request, path and thumbnail, then sets
        /// the configure request directly on the field, so no change notification is raised for it.
        /// </summary>
        public UploadItemViewModel(IUiOperations uiOperations, IncompleteMediaUpload incompleteMediaUpload, object bitmapSource) : this(uiOperations, incompleteMediaUpload.MediaRequest, incompleteMediaUpload.MediaPath, bitmapSource)
        {
            configureMediaRequest = incompleteMediaUpload.ConfigureMediaRequest;
        }

        public UploadItemStateEnum UploadState
        {
            get
            {
                return uploadState;
            }
            set
            {
                SetProperty(ref uploadState, value, "UploadState");
            }
        }
        
        public MediaRequest MediaRequest
        {
            get { return mediaRequest; }
        }

        public ConfigureMediaRequest ConfigureMediaRequest
        {
            get
            {
                return configureMediaRequest;
            }
            set
            {
                SetProperty(ref configureMediaRequest, value, "ConfigureMediaRequest");
            }
        }

        public string IsolatedStoragePath { get; private set; }

        public object ImageThumbnail { get; private set; }

        public bool UploadRefresh
        {
            get
            {
                return uploadRefresh;
            }
            set
            {
                SetProperty(ref uploadRefresh, value, "UploadRefresh");
            }
        }

        public string Id
        {
            // Delegates to the request given at construction; the field is readonly, so the Id
            // follows that one request.
            get { return MediaRequest.Id; }
        }

        public ICommand DismissCommand
        {
            get
            {
                return dismissCommand;
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, unlike UploadState,
        /// ConfigureMediaRequest and UploadRefresh.
        /// </summary>
        public bool MetadataUploadRequested { get; set; }
    }
}
