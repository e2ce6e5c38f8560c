/*
 * Loads the mapped photos for one user and indexes their GeoMediaList in an IGQuadTree that
 * callers read through the public fields. Refresh is the only loader; MappedPhotoResponse and
 * PhotoQuadTree stay null until its success path runs, and the caller's handler is invoked only
 * after both are set.
 */
using System;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    public class PhotosMapViewModel : ViewModelBase
    {
        public MappedPhotoResponse MappedPhotoResponse;
        public IGQuadTree PhotoQuadTree;

        private IRalrazoModel apiModel;
        private string userId;

        public PhotosMapViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, string userId) : base()
        {
            this.apiModel = apiModel;
            this.userId = userId;
        }

        public void Refresh(Action handler)
        {
            // The error callback shows the message and navigates back only when an exception with
            // a non-empty message arrives; a null exception or empty message is ignored, and it
            // returns true in every case.
            ExecuteModelAction<MappedPhotoResponse>(response => apiModel.GetMappedPhotos(userId, response), response =>
                                                                     {
                                                                         MappedPhotoResponse = response;

                                                                         // Each successful refresh builds a new tree that
                                                                         // replaces the previous one instead of updating it.
                                                                         PhotoQuadTree = new IGQuadTree(MappedPhotoResponse.GeoMediaList);
                                                                         handler();
                                                                     }
                                                                     ,
                               (response, e) =>
                               {
                                   if (e != null)
                                   {
                                       if (!string.IsNullOrEmpty(e.Message))
                                       {
                                           this.UiOperations.ShowMessage(e.Message, Ralrazo.NewCore.Interfaces.MessageType.Error);
                                           this.UiOperations.InvokeActionOnUiThread(() => UiOperations.GoBack());
                                       }
                                   }

                                   return true;
                               }
                               );
        }
    }
}
