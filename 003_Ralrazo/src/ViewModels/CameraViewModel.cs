/*
 * Drives a camera page: it loads a CameraEngine on a background task, keeps a ViewModelStatesEnum
 * state machine (Unloaded, Loading, Preview, focusing, Capturing) and exposes flash, sensor and
 * focus settings for binding. Focus calls (auto, point or centre) report through OnFocusComplete,
 * which raises the matching UI event and can return the state to Preview. A capture runs once at a
 * time under a shared lock: the engine fills a memory stream, a copy may be saved to the camera
 * roll in the background, and the stream's bytes plus a viewport scaled from the on-screen
 * viewfinder are handed to the CameraFlowManager. EnsureCameraLoaded must run before focus or
 * capture, and UnloadCamera waits for any pending load before releasing the engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ralrazo.ImageProcessing;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.ViewModels;
using Microsoft.Phone.Controls;
using Windows.Phone.Media.Capture;
using Ralrazo.NewCore.Navigation;

namespace Ralrazo.ViewModels
{
    /// <summary>
    /// A ViewModel for a page that is capable of capturing one or more images.
    /// </summary>
    public class CameraViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for GDR2Mode; it is set to false in the constructor and is not otherwise
        /// read within this class.
        /// </summary>
        private bool gdr2Launch;
        /// <summary>
        /// Cached answer from the engine's IsFlashSupported, filled lazily by the
        /// IsFlashButtonEnabled getter; once true it stays true, while false is re-queried on each
        /// read.
        /// </summary>
        private  bool flashSupported;
        /// <summary>
        /// Passed to PrepareCaptureAsync to tell the engine whether to focus before capturing; it
        /// is set by InitializeCameraSettings and ClearAutoFocus and cleared after a successful
        /// focus.
        /// </summary>
        private  bool focusRequired;
        private  VideoBrush previewBrush;
        private  ViewModelStatesEnum state;
        private bool showGridlines;
        private FlashState selectedFlashState;
        private CameraEngine cameraEngine;
        private bool frontCameraActivated;
        /// <summary>
        /// Flash state restored when switching back to the rear camera; the front camera forces On,
        /// so the rear choice is parked here.
        /// </summary>
        private FlashState previousFlashState;
        private readonly CameraFlowManager cameraFlowManager;

        public bool GDR2Mode
        {
            get { return this.gdr2Launch; }
            set { this.SetProperty(ref this.gdr2Launch, value); }
        }

        /// <summary>
        /// Capture resolution picked during loading; GetScaledViewport uses it to map viewfinder
        /// coordinates into image pixels.
        /// </summary>
        private Windows.Foundation.Size outputResolution;

        /// <summary>
        /// Cycle order for the flash button: Auto, then Off, then On, then back to Auto.
        /// </summary>
        private readonly IList<FlashState> orderedFlashStates = new List<FlashState>() {FlashState.Auto, FlashState.Off, FlashState.On};
        private CameraSensorLocation cameraSensorLocation = CameraSensorLocation.Back;
        private ICommand updateFlashStateCommand = null;
        private ICommand switchCameraCommand = null;
        private ICommand selectFromCameraRollCommand = null;
        private bool flashButtonEnabled = true;
        private bool capturing = false;
        /// <summary>
        /// Background task started by EnsureCameraLoaded; UnloadCamera waits on it so the engine is
        /// not unloaded while it is still loading.
        /// </summary>
        private Task cameraLoading = null;

        /// <summary>
        /// Fails fast on a missing flow manager because captures and the gallery picker both depend
        /// on it; the camera itself is not loaded here.
        /// </summary>
        public CameraViewModel(IUiOperations uiOperations, CameraFlowManager cameraFlowManager)
        {
            if (cameraFlowManager == null)
                throw new ArgumentNullException("cameraFlowManager");
            this.cameraFlowManager = cameraFlowManager;
            
            this.State = ViewModelStatesEnum.Unloaded;

            this.cameraEngine = new CameraEngine();
            this.gdr2Launch = false;
            this.InitialiseCommands();
        }

        /// <summary>
        /// ReviewImageAvailable and StillCaptureComplete are raised on the capture's own context,
        /// AutoFocusStarted and PointFocusStarted on the caller's, and the Locked and Cleared
        /// events are marshalled to the UI thread.
        /// </summary>
        public event Action StillCaptureComplete;
        public event Action ReviewImageAvailable;
        public event Action AutoFocusStarted;
        public event Action PointFocusStarted;
        public event Action AutoFocusLocked;
        public event Action PointFocusLocked;
        public event Action FocusCleared;

        public ViewModelStatesEnum State
        {
            get { return this.state; }
            private set
            {
                // Every transition is logged, so the log shows the full sequence of states across
                // focus, capture and load.
                Logger.Info(value.ToString());
                this.SetProperty(ref this.state, value);
            }
        }

        public FlashState SelectedFlashState
        {
            // When the engine reports no flash support the getter always answers On, whatever was
            // stored; flashSupported is only filled in by IsFlashButtonEnabled, so before that
            // getter runs this also answers On.
            get { return (this.cameraEngine != null && !this.flashSupported) ? FlashState.On : this.selectedFlashState; }
            set
            {
                // The requested value is stored even when the engine rejects it, so it can be
                // applied again after the next load.
                this.selectedFlashState = value;

                // The engine is only touched when its value differs and the state is offered for
                // the current sensor; a list with exactly one entry leaves nothing to choose, so
                // it is skipped. An ArgumentException from the engine is swallowed and the stored
                // value stays.
                if (this.cameraEngine != null && this.selectedFlashState != this.cameraEngine.FlashState)
                {
                    var availableFlashStates = this.cameraEngine.GetAvailableFlashStates(this.CameraSensorLocation);

                    if (availableFlashStates.Contains(this.selectedFlashState) && availableFlashStates.Count != 1)
                    {
                        try
                        {
                            this.cameraEngine.FlashState = value;
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                }

                this.OnPropertyChanged();
            }
        }

        public Size PreviewResolution
        {
            [SecuritySafeCritical]
            get
            {
                // Converts the engine's Windows.Foundation size into a System.Windows size for the
                // view.
                var size = this.cameraEngine.PreviewResolution;

                return new Size(size.Width, size.Height);
            }
        }

        public PageOrientation Orientation
        {
            get { return this.cameraEngine.Orientation; }
            set
            {
                this.cameraEngine.Orientation = value;
                this.OnPropertyChanged();
            }
        }

        public CameraSensorLocation CameraSensorLocation
        {
            [SecuritySafeCritical]
            get { return this.cameraSensorLocation; }
            [SecuritySafeCritical]
            private set
            {
                // Besides updating the location, the setter drives flash: on Front the current
                // flash choice is saved, flash is forced to On and the button is disabled; on Back
                // the saved choice comes back and the button is re-enabled.
                this.SetProperty(ref this.cameraSensorLocation, value);

                this.IsFrontCameraActivated = this.CameraSensorLocation == CameraSensorLocation.Front;

                if (this.CameraSensorLocation == CameraSensorLocation.Front)
                {
                    this.previousFlashState = this.SelectedFlashState;
                    this.SelectedFlashState = FlashState.On;
                    this.IsFlashButtonEnabled = false;
                }
                else
                {
                    this.SelectedFlashState = this.previousFlashState;
                    this.IsFlashButtonEnabled = true;
                }
            }
        }

        public bool FrontFacingPhotoCameraSupported { get { return cameraEngine.IsFrontFacingPhotoCameraSupported; } }

        public VideoBrush PreviewBrush
        {
            get { return this.previewBrush; }
            set { this.SetProperty(ref this.previewBrush, value); }
        }

        public double ViewfinderRotation
        {
            get { return cameraEngine.ViewfinderRotation; }
        }

        public IReadOnlyList<FlashState> AvailableFlashStates
        {
            [SecuritySafeCritical]
            get
            {
                return this.cameraEngine.GetAvailableFlashStates(this.CameraSensorLocation);
            }
        }

        public bool IsFocusSupported { get { return cameraEngine.IsFocusSupported; } }
        public bool IsFocusRegionSupported { get { return cameraEngine.IsFocusRegionSupported; } }
        public bool IsShutterSoundEnabledByUser { get { return cameraEngine.IsShutterSoundEnabledByUser; } }

        public bool ShowGridlines
        {
            get { return this.showGridlines; }
            set { this.SetProperty(ref this.showGridlines, value); }
        }

        public bool IsFrontCameraActivated
        {
            get { return this.frontCameraActivated; }
            set { this.SetProperty(ref this.frontCameraActivated, value); }
        }

        public bool IsFlashButtonEnabled
        {
            get
            {
                // Fills the flashSupported cache that the SelectedFlashState getter relies on.
                if (!this.flashSupported)
                    this.flashSupported = this.cameraEngine.IsFlashSupported;

                return this.flashButtonEnabled && this.flashSupported;
            }
            set { this.SetProperty(ref this.flashButtonEnabled, value); }
        }

        public bool IsFrontFacingButtonEnabled { get { return this.cameraEngine != null && cameraEngine.IsFrontFacingPhotoCameraSupported; } }

        public ICommand UpdateFlashStateCommand
        {
            get { return this.updateFlashStateCommand; }
        }

        public ICommand SwitchCameraCommand
        {
            get { return this.switchCameraCommand; }
        } 

        public ICommand SelectFromCameraRollCommand
        {
            get { return this.selectFromCameraRollCommand; }
        }
        
        /// <summary>
        /// Starts loading if needed, requests focus before the first capture and makes On the flash
        /// state restored when returning from the front camera.
        /// </summary>
        public void InitializeCameraSettings()
        {
            this.EnsureCameraLoaded();
            this.focusRequired = true;
            this.previousFlashState = FlashState.On;
        }

        /// <summary>
        /// Called after a focus attempt. On success the Locked event matching the state is raised
        /// and focusRequired is cleared; from AutoFocusing the state also returns to Preview, while
        /// AutoFocused and PointFocusing keep theirs for the capture that follows. On failure
        /// FocusCleared is raised and the state returns to Preview, both only when that event has a
        /// subscriber.
        /// </summary>
        public void OnFocusComplete(bool succeeded)
        {
            Logger.Info("Succeeded: " + succeeded + ", State: " + this.State);
            if (succeeded)
            {
                switch (this.State)
                {
                    case ViewModelStatesEnum.AutoFocused:
                        if (this.AutoFocusLocked != null)
                        {
                            this.UiOperations.InvokeActionOnUiThread(AutoFocusLocked);
                        }
                        break;
                    case ViewModelStatesEnum.AutoFocusing:
                        if (this.AutoFocusLocked != null)
                        {
                            this.UiOperations.InvokeActionOnUiThread(AutoFocusLocked);
                            this.State = ViewModelStatesEnum.Preview;
                        }
                        break;
                    case ViewModelStatesEnum.PointFocusing:
                        if (this.PointFocusLocked != null)
                        {
                            this.UiOperations.InvokeActionOnUiThread(PointFocusLocked);
                        }
                        break;
                }
                this.focusRequired = false;
            }
            else
            {
                if (this.FocusCleared != null)
                {
                    this.UiOperations.InvokeActionOnUiThread(FocusCleared);
                    this.State = ViewModelStatesEnum.Preview;
                }
            }
        }

        // The camera is not actually released when we navigate away so we have to make
        // sure we don't call Load more than once (it'll throw, yo!)
        public void EnsureCameraLoaded()
        {
            // The Unloaded check is the only guard against a second load; the state becomes
            // Loading only once the task body starts running.
            Logger.Info(string.Format("State is {0}", this.State));
            if (this.State == ViewModelStatesEnum.Unloaded)
            {
                this.cameraLoading = Task.Run(() =>
                {
                    this.State = ViewModelStatesEnum.Loading;

                    // Picks the capture size whose shorter edge is the first at or above 1024
                    // pixels for the current sensor, before loading the camera with it.
                    var availableResolutions = this.cameraEngine.GetAvailableCaptureResolutions(this.cameraSensorLocation);
                    this.outputResolution = CalculateClosestResolution(availableResolutions, 1024);

                    this.cameraEngine.LoadCamera(this.cameraSensorLocation, this.outputResolution);
                    // Re-runs the SelectedFlashState setter so a choice made before the engine was
                    // loaded is pushed to it now.
                    this.SelectedFlashState = this.selectedFlashState;

                    this.State = ViewModelStatesEnum.Preview;

                    Logger.Info("Camera Loaded");
                    this.UiOperations.InvokeActionOnUiThread(() =>
                    {
                        // Checked again on the UI thread because an unload or a capture may have
                        // changed the state between the load finishing and this callback running.
                        if (this.State == ViewModelStatesEnum.Preview)
                        {
                            // PreviewBrush cannot be set until camera preview resolution is initialized in CameraEngine
                            this.PreviewBrush = this.cameraEngine.GetVideoBrush();
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Blocks the caller until a pending load finishes, unless that task was cancelled or
        /// faulted, then clears the brush and releases the engine.
        /// </summary>
        public void UnloadCamera()
        {
            Logger.Info(string.Format("Unloading camera. State was {0}", this.State));
            if (this.cameraLoading != null)
            {
                if (!this.cameraLoading.IsCanceled && !this.cameraLoading.IsFaulted)
                {
                    Task.WaitAll(this.cameraLoading);
                }
            }
            this.State = ViewModelStatesEnum.Unloaded;
            this.PreviewBrush = null;
            this.cameraEngine.UnloadCamera();
        }
        
        /// <summary>
        /// Hardware shutter path: only accepted from Preview or AutoFocusing; the capture task is
        /// started without being awaited.
        /// </summary>
        public void TakePhotoWithCameraButton(Rect viewfinderPosition)
        {
            if (this.State == ViewModelStatesEnum.Preview || this.State == ViewModelStatesEnum.AutoFocusing)
            {
                this.State = ViewModelStatesEnum.Capturing;
                var t = this.BeginStillCaptureAsync(viewfinderPosition);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; the state goes back to Preview only after the
        /// engine has cleared focus, and only when focus is supported.
        /// </summary>
        public async void ClearAutoFocus()
        {
            if (this.cameraEngine.IsFocusSupported)
            {
                // Always try to reset the focus mode
                CameraFocusStatus focusStatus = await this.cameraEngine.ClearFocus();

                // If we're clearing up after a capture we need to let the UI know
                if (this.FocusCleared != null)
                {
                    this.UiOperations.InvokeActionOnUiThread(FocusCleared);
                }
                this.State = ViewModelStatesEnum.Preview;
                
                // Flag that the next capture event should try to focus
                this.focusRequired = true;
            }
        }

        /// <summary>
        /// Focuses the whole frame (no point is passed) and only from Preview; the outcome goes
        /// through OnFocusComplete, which returns the state from AutoFocusing to Preview when
        /// AutoFocusLocked has a subscriber.
        /// </summary>
        public async void BeginAutoFocusIfSupported()
        {
            if (this.cameraEngine.IsFocusSupported && this.State == ViewModelStatesEnum.Preview)
            {
                this.AutoFocusStarted();
                this.State = ViewModelStatesEnum.AutoFocusing;

                CameraFocusStatus focusStatus = await this.cameraEngine.BeginFocus((Windows.Foundation.Point?)null);

                if (focusStatus == CameraFocusStatus.Locked)
                {
                    this.OnFocusComplete(true);
                }
                else
                {
                    this.OnFocusComplete(false);
                }
            }
        }

        /// <summary>
        /// Tap-to-capture: only from Preview. It focuses on the tapped point when regions are
        /// supported, otherwise on the centre of the preview, and treats a device without focus as
        /// already locked.
        /// </summary>
        public async void BeginPointFocusAndCapture(Rect viewfinderPosition, System.Windows.Point focusPoint)
        {
            if (this.State == ViewModelStatesEnum.Preview)
            {
                CameraFocusStatus focusStatus = CameraFocusStatus.NotLocked;

                if(this.cameraEngine.IsFocusRegionSupported)
                {
                    this.State = ViewModelStatesEnum.PointFocusing;
                    Logger.Info("Point focus starting");
                    this.PointFocusStarted();
                    focusStatus = await this.cameraEngine.BeginFocus(new Windows.Foundation.Point(focusPoint.X, focusPoint.Y));
                    Logger.Info("Point focus finished");
                }
                else if (this.cameraEngine.IsFocusSupported)
                {
                    
                    // AutoFocused, not AutoFocusing, so OnFocusComplete keeps this state for the
                    // capture instead of dropping to Preview.
                    this.State = ViewModelStatesEnum.AutoFocused;
                    Logger.Info("Auto focus started");
                    this.AutoFocusStarted();
                    // Centre of the preview, e.g. a 640x480 preview focuses at (320, 240).
                    focusStatus = await this.cameraEngine.BeginFocus(new Windows.Foundation.Point(this.cameraEngine.PreviewResolution.Width/ 2, this.cameraEngine.PreviewResolution.Height / 2));
                    Logger.Info("Auto focus finished");
                }
                else
                {
                    focusStatus = CameraFocusStatus.Locked;
                }

                if (focusStatus == CameraFocusStatus.Locked)
                {
                    Logger.Info("Capture started");
                    this.OnFocusComplete(true);
                    // The capture task is not awaited, so execution continues here once the
                    // capture reaches its first pending await.
                    var t = this.BeginStillCaptureAsync(viewfinderPosition);
                    Logger.Info("Capture finished");
                }
                else
                {
                    this.OnFocusComplete(false);
                }
            }
        }

        /// <summary>
        /// Only from Preview. Setting the sensor location first also applies the flash rules for
        /// that side before the camera is unloaded and loaded again.
        /// </summary>
        public void ToggleBackFrontFacingCamera()
        {
            if (this.State == ViewModelStatesEnum.Preview)
            {
                if (this.CameraSensorLocation == CameraSensorLocation.Back)
                {
                    this.CameraSensorLocation = CameraSensorLocation.Front;
                }
                else
                {
                    this.CameraSensorLocation = CameraSensorLocation.Back;
                }

                this.UnloadCamera();

                // Load the new camera
                this.EnsureCameraLoaded();
                // Set straight away because EnsureCameraLoaded's task sets the brush later and
                // only if the state is Preview at that moment.
                this.PreviewBrush = this.cameraEngine.GetVideoBrush();
            }
        }

        /// <summary>
        /// Sorts by shorter edge and returns the first size that reaches the target, or the largest
        /// if none does. For 640x480, 1280x720 and 2048x1536 with target 1024 the shorter edges are
        /// 480, 720 and 1536, so 2048x1536 is returned; an empty list returns 0x0.
        /// </summary>
        private static Windows.Foundation.Size CalculateClosestResolution(IReadOnlyList<Windows.Foundation.Size> resolutions, int targetSmallestEdge)
        {
            var sorted = from r in resolutions
                         orderby CalculateSmallestEdge(r) ascending
                         select r;

            var resolution = new Windows.Foundation.Size(0, 0);
            foreach (var r in sorted)
            {
                resolution = r;
                if (CalculateSmallestEdge(r) >= targetSmallestEdge)
                    break;
            }

            return resolution;
        }

        private static double CalculateSmallestEdge(Windows.Foundation.Size resolution)
        {
            return Math.Min(resolution.Width, resolution.Height);
        }

        /// <summary>
        /// Maps the viewfinder rectangle, in screen units, to a square crop in output pixels,
        /// accounting for sensor side and landscape rotation.
        /// </summary>
        private Viewport GetScaledViewport(Rect viewfinderPosition)
        {
            // Ratio of the output's shorter edge to the screen width, e.g. 1536 / 480 = 3.2.
            var outputToViewfinderScaleFactor = CalculateSmallestEdge(this.outputResolution) / Application.Current.Host.Content.ActualWidth;

            // Default mapping keeps Left and Top. With factor 3.2, Left 0, Top 100 and Width 480
            // give X 0, Y 320 and Length 1536.
            double scaledX = viewfinderPosition.Left;
            double scaledY = viewfinderPosition.Top;
            double scaledLength = viewfinderPosition.Width;
            if ((cameraSensorLocation == CameraSensorLocation.Back && this.Orientation == PageOrientation.LandscapeLeft) 
                || (cameraSensorLocation == CameraSensorLocation.Front && this.Orientation == PageOrientation.LandscapeRight))
            {
                // Has additional +90 degree rotation from the default
                scaledX = viewfinderPosition.Top;
                scaledY = viewfinderPosition.Left;
            }
            else if (cameraSensorLocation == CameraSensorLocation.Back && this.Orientation == PageOrientation.LandscapeRight)
            {
                // The rectangle's bottom is measured from the far end of the screen's long edge so
                // X runs in the rotated direction.
                scaledX = Application.Current.Host.Content.ActualHeight - viewfinderPosition.Bottom;     // Height is longest edge in landscape
                scaledY = viewfinderPosition.Left;
            }
            else if (cameraSensorLocation == CameraSensorLocation.Front && this.Orientation == PageOrientation.LandscapeLeft)
            {
                // Converts the output width back to screen units and measures from the opposite
                // side, subtracting the crop length so X marks the crop's near edge.
                scaledX = (this.outputResolution.Width / outputToViewfinderScaleFactor) - viewfinderPosition.Top - scaledLength;
                scaledY = viewfinderPosition.Left;
            }

            return new Viewport() { X = (uint)Math.Round(scaledX * outputToViewfinderScaleFactor), Y = (uint)Math.Round(scaledY * outputToViewfinderScaleFactor),
                                    Length = (uint)Math.Round(scaledLength * outputToViewfinderScaleFactor) };
        }

        private async Task BeginStillCaptureAsync(Rect viewfinderPosition)
        {
            // Cheap early exit before taking the lock; the check is repeated inside the lock so
            // that only one caller can set the flag.
            if (capturing)
            {
                Logger.Warning("Second capture requested");
                return;
            }

            lock (captureLock)
            {
                if (capturing)
                {
                    return;
                }
                this.capturing = true;
            }

            Logger.Info("Capture process begining");

            using (var imgStream = new MemoryStream())
            {
                // Rotation is fixed from the current orientation before preparing, and the engine
                // writes the image into imgStream.
                int initialRotation = this.CalculateInitialRotation();

                Logger.Info("Capture Preparing");
                CameraCaptureSequence sequence = await this.cameraEngine.PrepareCaptureAsync(this.focusRequired, imgStream, initialRotation);
                // A null sequence means preparation failed; the flag is released and the state
                // goes back to Preview unless the camera was unloaded meanwhile.
                if (sequence == null)
                {
                    Logger.Warning("Capture prep failed");
                    this.capturing = false;
                    if (this.State != ViewModelStatesEnum.Unloaded)
                        this.State = ViewModelStatesEnum.Preview;
                    return;
                }

                Logger.Info("Capture starting");
                // Raised before the capture is awaited, so the UI can react while the engine is
                // still capturing.
                this.ReviewImageAvailable();
                bool captured = await this.cameraEngine.CaptureAsync(sequence);

                if (!captured)
                {
                    Logger.Warning("Capture failed");
                    this.capturing = false;
                    // Only the states set on the way into a capture are reset; any other state,
                    // such as Unloaded, is left alone.
                    if ((this.State == ViewModelStatesEnum.Capturing) || (this.State == ViewModelStatesEnum.AutoFocused) || (this.State == ViewModelStatesEnum.PointFocusing))
                    {
                        Logger.Warning("Resetting viewState");
                        this.State = ViewModelStatesEnum.Preview;
                    }
                    return;
                }

                Logger.Info("Captured");

                // The camera roll save runs in the background and is not awaited, so it reads its
                // own copy of the captured bytes while the crop below reads the stream's buffer.
                // The copy starts at the beginning, whatever position the capture left.
                var originalBytes = imgStream.ToArray();
                var originalTask = Task.Run(() =>
                {
                    if (SettingsModel.Instance.SaveOriginalPhotos)
                    {
                        var originalStream = new MemoryStream(originalBytes);
                        using (var cameraRollImageService = new CameraRollImageService())
                        {
                            cameraRollImageService.SetImage(originalStream);
                        }
                    }
                });

                // Cleared before the crop and hand-off, so a new capture may start while the flow
                // manager is still processing this one.
                capturing = false;

                var viewport = this.GetScaledViewport(viewfinderPosition);

                // Passes the stream's underlying array without copying; the using block keeps the
                // stream alive until LoadImageAsync has completed.
                await this.cameraFlowManager.LoadImageAsync(imgStream.GetBuffer(), viewport);

                this.State = ViewModelStatesEnum.Preview;
                // The state is set to Preview before this event is raised.
                StillCaptureComplete();
            }
        }

        /// <summary>
        /// Adjusts the viewfinder rotation by orientation: LandscapeLeft subtracts 90 and
        /// LandscapeRight adds 90, so 90 becomes 0 or 180. Only in portrait does the front camera
        /// add 180; in landscape that case is not reached.
        /// </summary>
        private int CalculateInitialRotation() 
        {
            uint initialRotation = this.cameraEngine.ViewfinderRotation;
            if (this.Orientation == PageOrientation.LandscapeLeft)
            {
                initialRotation -= 90;
            }
            else if (this.Orientation == PageOrientation.LandscapeRight)
            {
                initialRotation += 90;
            }
            else if (this.CameraSensorLocation == CameraSensorLocation.Front)
            {
                initialRotation += 180;
            }

            return (int)initialRotation;
        }
        
        [SecuritySafeCritical]
        void InitialiseCommands()
        {
            this.updateFlashStateCommand = new DelegateCommand(
                (_) => 
                {
                    // A state missing from the cycle gives index -1, so the next index is 0
                    // (Auto).
                    int currentIndex = this.orderedFlashStates.IndexOf(this.SelectedFlashState);
                    int nextIndex = (currentIndex + 1) % this.orderedFlashStates.Count;  // Wrap back to the beginning
                    
                    // Skips states the current sensor does not offer. With Off selected and only
                    // Auto and Off available, index 2 (On) is skipped and the index wraps to 0,
                    // Auto.
                    while (!this.AvailableFlashStates.Contains(this.orderedFlashStates[nextIndex]))
                    {
                        nextIndex = (nextIndex + 1) % this.orderedFlashStates.Count;      
                    }
                    
                    // Goes through the setter, so the engine is updated and change notification is
                    // raised.
                    this.SelectedFlashState = this.orderedFlashStates[nextIndex];
                },
                (_) => true);


            this.switchCameraCommand = new DelegateCommand(
                (_) =>
                {
                    this.ToggleBackFrontFacingCamera();

                },
                (_) => true); 
            
            this.selectFromCameraRollCommand = new DelegateCommand(
                (_) =>
                {
                    this.OpenCameraRoll();
                },
                (_) => true); 
        }

        /// <summary>
        /// Opens the gallery picker, passing an empty image location and this view model's
        /// CameraFlowManager under the key cfm.
        /// </summary>
        private void OpenCameraRoll()
        {
            var parameters = new Dictionary<string, object>
            {
                { "image_location", string.Empty },
                { "cfm", this.cameraFlowManager}
            };

            this.UiOperations.NavigateTo(NavigationUtility.GetNavigationUri(RalrazoBaseUris.GalleryPickerPage), parameters);
        }

        /// <summary>
        /// Static, so the lock is shared by every CameraViewModel instance rather than held per
        /// page.
        /// </summary>
        private static object captureLock = new object();
    }

}
