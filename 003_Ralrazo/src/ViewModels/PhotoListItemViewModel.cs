/*
 * Represents one thumbnail in a photo list, whose command opens the photo page for the item's
 * media id.
 */
using System.Windows.Input;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;

namespace Ralrazo.ViewModels
{
    public class PhotoListItemViewModel : ViewModelBase
    {
        private string smallPhoto;

        public string SmallPhoto
        {
            get { return smallPhoto; }
            set { SetProperty(ref this.smallPhoto, value); }
        }

        private string mediaId;

        public string MediaId
        {
            get { return mediaId; }
            set { SetProperty(ref this.mediaId, value); }
        }

        private ICommand photoCommand;
        public ICommand PhotoCommand{ get { return photoCommand; } private set { photoCommand = value; }}

        public PhotoListItemViewModel(IUiOperations uiOperations) : base()
        {
            // The command ignores its parameter and uses whatever MediaId holds at the moment it
            // runs.
            PhotoCommand = new DelegateCommand(NavigateToPhotoAction);
        }

        private void NavigateToPhotoAction(object obj)
        {
            // Passes mediaId as the navigation argument together with the URI built for the photo
            // page.
            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/photopage.xaml"),mediaId);
        }

    }
}
