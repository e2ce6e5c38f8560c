/*
 * Tracks photo uploads in an observable list of UploadItemViewModel entries. Starting an upload is
 * split into BeginUploadImage, which returns the tracking item, and BeginUploadMetadata, which
 * takes the same kind of MediaRequest plus a ConfigureMediaRequest. The remaining members clear,
 * prune, retry, check and save unfinished items. UploadStateChangedHandler has the PropertyChanged
 * handler shape.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Ralrazo.NewCore.Contracts.Requests;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore.Interfaces
{
    public interface IUploadViewModel
    {
        ObservableCollection<UploadItemViewModel> OperationsInProgress { get; }
        bool IsGetRequired { get; set; }

        void ClearOperationsInProgress();
        void RemoveCompletedItems();
        void ClearIncompleteUploads();
        UploadItemViewModel BeginUploadImage(MediaRequest uploadRequest, string imagePath, object thumbnailImage);
        void UploadStateChangedHandler(object s, PropertyChangedEventArgs e);
        void BeginUploadMetadata(MediaRequest uploadRequest, ConfigureMediaRequest configureRequest);
        void RetrySelected(UploadItemViewModel uploadItemViewModel);
        void CheckUploads();
        void SaveIncompleteUploads();
    }
}
