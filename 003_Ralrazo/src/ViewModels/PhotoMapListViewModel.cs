/*
 * Builds a flat, bindable list of photo items from map clusters and keeps its count in sync, with
 * two ways to shrink it. RemoveDeletedMedia prunes items whose ids appear in DeletedPhotos, while
 * RemoveMedia asks the model to delete the given items, records their ids in PhotosMapPage's
 * shared RemovedMedia list and navigates back. PhotoListSize is reassigned after list changes so
 * bindings see the new count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralrazo.Navigation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.Responses;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Views;

namespace Ralrazo.ViewModels
{
    public class PhotoMapListViewModel : ViewModelBase
    {
        private ObservableCollection<PhotoListItemViewModel> photoList;

        private bool isEditing;

        public int PhotoListSize
        {
            get { return photoListSize; }
            set { SetProperty(ref photoListSize, value); }
        }

        public ObservableCollection<PhotoListItemViewModel> PhotoList
        {
            get { return photoList; }
            set { SetProperty(ref photoList, value); }
        }
        
        public bool IsEditing
        {
            get { return isEditing ; }
            set { SetProperty(ref isEditing, value); }
        }

        public PhotoMapListViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, IEnumerable<Cluster> clusterList, bool isEditing) : base()
        {
            photoList = new ObservableCollection<PhotoListItemViewModel>();
            this.apiModel = apiModel;

            // Every GeoMedia of every cluster becomes its own item, so two clusters of 3 and 2
            // photos give five items and PhotoListSize 5.
            foreach (Cluster item in clusterList)
            {
                foreach (GeoMedia media in item.GeoMediaList)
                {
                    photoList.Add(new PhotoListItemViewModel(uiOperations){SmallPhoto = media.Thumbnail ,MediaId = media.MediaId});
                }
            }            
            PhotoListSize = photoList.Count;
            
            this.IsEditing = isEditing;
        }

        public void RemoveDeletedMedia()
        {
            // Matches are gathered first and removed afterwards because removing from photoList
            // while enumerating it would throw; a duplicate id in DeletedPhotos adds the same item
            // twice, and the second Remove finds nothing.
            List<PhotoListItemViewModel> photosToRemove = new List<PhotoListItemViewModel>();

            foreach (var photo in DeletedPhotos)
            {
                foreach (var photoListItemViewModel in photoList)
                {
                    if (photoListItemViewModel.MediaId.Equals(photo.MediaId))
                    {
                        photosToRemove.Add(photoListItemViewModel);   
                    }
                }
            }

            foreach(var photo in photosToRemove)
            {
                photoList.Remove(photo);
            }

            PhotoListSize = photoList.Count;
        }

        public void RemoveMedia(List<PhotoListItemViewModel> mediaToRemove)
        {
            List<string> idsToRemove = mediaToRemove.Select(viewModel => viewModel.MediaId).ToList();

            ExecuteModelAction(response => apiModel.RemoveGeoMediaIds(idsToRemove, response), (Action<RemoveGeoMediaIdsResponse>)(response =>
            {
                // On success the returned ticket goes back to the model, then the ids are merged
                // into RemovedMedia without duplicates and RemovedMediaChanged is set.
                apiModel.RequestGeoMediaTicket(response.Ticket, HandleGeoMediaTicketResponse);

                foreach (var id in idsToRemove)
                {
                    if (!PhotosMapPage.RemovedMedia.Contains(id))
                    {
                        PhotosMapPage.RemovedMedia.Add(id);
                    }
                }

                PhotosMapPage.RemovedMediaChanged = true;

                // The current user's info is re-requested with true before navigation back is
                // posted to the UI thread.
                App.ApiModel.GetCurrentUserInfo(true);

                UiOperations.InvokeActionOnUiThread(() => this.UiOperations.GoBack());
            }), (response, exception) =>
            {
                UiOperations.InvokeActionOnUiThread(() => ShowMessageControl(MessageDisplayType.Error, exception.Message));
                return true;
            });
        }

        private void HandleGeoMediaTicketResponse(GeoMediaTicketResponse response, Exception exception)
        {
        }

        private int photoListSize;
        
        private readonly IRalrazoModel apiModel;
    }
}
