/*
 * Each setter or command passes the choice to CameraFlowManager, then UpdatePreview has the
 * manager render and raises ImagePreview, which reads the manager's UploadImage. The tilt-shift
 * mask is only held here until ApplyTiltShiftCommand hands it over or clears it. Next renders the
 * full-size image on a worker task while IsLoading is set, then opens the share page.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Ralrazo.ImageProcessing;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    /// <summary>
    /// The edit page's choices (filter, Lux, tilt-shift, rotation) go to the camera flow manager,
    /// which renders the preview again after each; Next renders the full-size picture for sharing.
    /// </summary>
    public class EditImageViewModel : ViewModelBase
    {
        private readonly CameraFlowManager cameraFlowManager;
        /// <summary>
        /// Setting TiltShiftMask raises no change and renders nothing; the mask reaches the manager
        /// only through ApplyTiltShiftCommand.
        /// </summary>
        private WriteableBitmap tiltShiftMask;
        private TiltShiftState tiltShiftState;

        public EditImageViewModel(IUiOperations uiOperations, CameraFlowManager cameraFlowManager)
        {
            this.cameraFlowManager = cameraFlowManager;

            NextCommand = new DelegateCommand(_ => Next(), _ => true);
            ApplyTiltShiftCommand = new DelegateCommand(_ =>
                                                        {
                                                            // A null mask clears the blur in the manager; either
                                                            // way the preview renders again.
                                                            if (tiltShiftMask == null)
                                                            {
                                                                cameraFlowManager.ClearBlurMask();
                                                            }
                                                            else
                                                            {
                                                                cameraFlowManager.SetBlurMask(tiltShiftMask);
                                                            }

                                                            UpdatePreview();
                                                        }, _ => true);

            // The parameter tells whether tilt-shift is off: when it is on, the page applies the mask
            // again after the turn, and that renders the preview.
            RotateCommand = new DelegateCommand(tiltShiftDisabled =>
                                                {
                                                    cameraFlowManager.Rotate(90);
                                                    // The parameter is unboxed to bool, so the command
                                                    // must be given a boxed bool; null would throw here.
                                                    if ((bool)tiltShiftDisabled)
                                                    {
                                                        UpdatePreview();
                                                    }
                                                }, _ => true);
        }

        public ICommand NextCommand { get; private set; }

        public ICommand ApplyTiltShiftCommand { get; private set; }

        public ICommand RotateCommand { get; private set; }

        public ReadOnlyCollection<FilterDetail> Filters
        {
            get { return cameraFlowManager.Filters; }
        }

        public FilterDetail CurrentFilter
        {
            get { return cameraFlowManager.CurrentFilter; }
            set
            {
                // Choosing the current filter again, or null, is ignored, so no change is raised
                // and nothing is rendered.
                if (value == null || value == cameraFlowManager.CurrentFilter)
                {
                    return;
                }

                cameraFlowManager.CurrentFilter = value;
                OnPropertyChanged("CurrentFilter");
                UpdatePreview();
            }
        }

        public bool LuxEnabled
        {
            get { return cameraFlowManager.LuxEnabled; }
            set
            {
                // Unlike CurrentFilter, setting the same value still renders the preview again.
                cameraFlowManager.LuxEnabled = value;
                OnPropertyChanged("LuxEnabled");
                UpdatePreview();
            }
        }

        /// <summary>
        /// The picture as edited so far.
        /// </summary>
        public BitmapSource ImagePreview
        {
            get { return cameraFlowManager.UploadImage; }
        }

        /// <summary>
        /// The mask the blur is applied through; null takes the blur off.
        /// </summary>
        public WriteableBitmap TiltShiftMask
        {
            get { return tiltShiftMask; }
            set { tiltShiftMask = value; }
        }

        public TiltShiftState TiltShiftState
        {
            get { return tiltShiftState; }
            set
            {
                SetProperty(ref tiltShiftState, value);
                // TiltShiftChecked is derived from the state, so its change is raised too, for the
                // three-state box bound to it.
                OnPropertyChanged("TiltShiftChecked");
            }
        }

        /// <summary>
        /// The three-state tilt-shift box: checked is radial, indeterminate linear, unchecked off.
        /// </summary>
        public bool? TiltShiftChecked
        {
            // Any state other than Radial and Linear reads as unchecked.
            get { return tiltShiftState == TiltShiftState.Radial ? true : tiltShiftState == TiltShiftState.Linear ? (bool?)null : false; }
            set { TiltShiftState = value == true ? TiltShiftState.Radial : value == null ? TiltShiftState.Linear : TiltShiftState.Disabled; }
        }

        public void Dispose()
        {
            // Only the held mask is dropped; a mask already given to the manager stays there.
            tiltShiftMask = null;
        }

        private void UpdatePreview()
        {
            cameraFlowManager.RenderPreview();
            OnPropertyChanged("ImagePreview");
        }

        private async void Next()
        {
            IsLoading = true;
            // The render runs off the calling thread, and the await resumes on the caller's
            // context, so IsLoading and navigation stay there. The share page opens only after the
            // full-size render has finished.
            await Task.Run(() => cameraFlowManager.RenderFullSize());
            IsLoading = false;
            UiOperations.NavigateTo(NavigationUtility.GetNavigationUri(RalrazoBaseUris.SharePhotoPage));
        }
    }
}
