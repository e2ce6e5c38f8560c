/*
 * Applies a rotation angle, held in a bindable property, to a shared CameraFlowManager through a
 * command, and can re-render the preview so bound views pick up the changed image. The manager
 * passed to the constructor holds the image and its preview; this view model only forwards the
 * angle and reads PreviewImage back.
 */
using System.Windows.Input;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using Microsoft.Phone.Controls;

namespace Ralrazo.ViewModels
{
    public class ImageStraighteningViewModel : ViewModelBase
    {
        private CameraFlowManager cameraFlowManager = null;
        private int currentRotation;

        public ImageStraighteningViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, CameraFlowManager newCameraFlowManager)
        {
            cameraFlowManager = newCameraFlowManager;

            // The command parameter is unboxed to bool, so callers must pass true or false: true
            // rotates and then re-renders the preview, false only rotates.
            applyRotationCommand = new DelegateCommand(doUpdate =>
                                                       {
                                                           cameraFlowManager.Rotate(currentRotation);

                                                           if ((bool)doUpdate)
                                                           {
                                                               UpdatePreview();
                                                           }
                                                       }, _ => true);
        }

        public int CurrentRotation
        {
            get { return currentRotation; }
            set { SetProperty(ref currentRotation, value); }
        }

        public ICommand RotateCommand
        {
            get { return applyRotationCommand; }
        }

        private void UpdatePreview()
        {
            // Rendering comes before the notifications so that bindings re-reading ImagePreview
            // get the newly rendered image rather than the old one.
            cameraFlowManager.RenderPreview();

            OnPropertyChanged("ImagePreview");
            OnPropertyChanged("LuxImagePreview");
        }

        public System.Windows.Media.Imaging.BitmapSource ImagePreview
        {
            get
            {
                return cameraFlowManager.PreviewImage;
            }
        }

        private ICommand applyRotationCommand;
    }
}
