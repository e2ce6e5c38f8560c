/*
 * Wraps a Windows Phone PhotoCaptureDevice. It opens and disposes the camera, answers sensor,
 * flash and focus queries, builds a viewfinder brush with a rotate, scale and mirror transform,
 * and runs focusing and single-frame capture. BeginFocus, ClearFocus and PrepareCaptureAsync
 * coordinate through the shared focusTask, focusing and capturing fields. The expected order is
 * LoadCamera, then GetVideoBrush, optionally BeginFocus or ClearFocus, then PrepareCaptureAsync,
 * then CaptureAsync with the sequence it returned, and finally UnloadCamera.
 */
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Windows.Foundation;
using Windows.Phone.Media.Capture;
using Point = Windows.Foundation.Point;
using Rect = Windows.Foundation.Rect;
using Size = Windows.Foundation.Size;

namespace Ralrazo.Models
{
    public class CameraEngine
    {
        /// <summary>
        /// Null until LoadCamera and again after UnloadCamera; several properties below fall back
        /// to defaults while it is null.
        /// </summary>
        private PhotoCaptureDevice camera = null;
        /// <summary>
        /// Holds the most recent FocusAsync operation, so that concurrent BeginFocus callers and
        /// ClearFocus can await the same task.
        /// </summary>
        private Task<CameraFocusStatus> focusTask = null;
        /// <summary>
        /// True while a focus operation is in flight; a BeginFocus call that sees it set joins the
        /// running focusTask instead of starting another.
        /// </summary>
        private bool focusing = false;
        /// <summary>
        /// Set by PrepareCaptureAsync and cleared when preparation fails or CaptureAsync ends;
        /// while it is set, ClearFocus does nothing.
        /// </summary>
        private bool capturing = false;
        /// <summary>
        /// Static, so one lock is shared by every CameraEngine instance.
        /// </summary>
        private static object focusPadlock = new object();

        public uint ViewfinderRotation
        {
            get
            {
                return (camera == null)
                    ? 90
                    : camera.SensorRotationInDegrees;
            }
        }
        public bool IsFrontFacingPhotoCameraSupported
        {
            get
            {
                // A static query, so it works before any camera is loaded.
                return (PhotoCaptureDevice.AvailableSensorLocations)
                    .Contains(CameraSensorLocation.Front);
            }
        }
        public bool IsFlashSupported
        {
            get
            {
                // Checks the current sensor, which is Back when nothing is loaded, and is true
                // only if On is among the supported flash values.
                return GetAvailableFlashStates(CameraSensorLocation)
                    .Contains(FlashState.On);
            }
        }
        public PageOrientation Orientation { get; set; }
        public Size PreviewResolution
        {
            [System.Security.SecuritySafeCritical]
            get
            {
                // Needs a loaded camera, because there is no null check here.
                return camera.PreviewResolution;
            }
        }
        public FlashState FlashState
        {
            [System.Security.SecuritySafeCritical]
            get
            {
                // The property comes back boxed and is cast through uint to the enum; Auto is
                // reported when no camera is loaded.
                return (camera == null)
                    ? FlashState.Auto
                    : (FlashState)(uint)camera.GetProperty(KnownCameraPhotoProperties.FlashMode);
            }
            [System.Security.SecuritySafeCritical]
            set
            {
                // Setting the flash while unloaded is silently ignored.
                if (camera != null)
                    camera.SetProperty(
                        KnownCameraPhotoProperties.FlashMode,
                        value);
            }
        }

        public CameraSensorLocation CameraSensorLocation
        {
            get
            {
                return (camera == null)
                    ? CameraSensorLocation.Back
                    : camera.SensorLocation;
            }
        }
        public bool IsFocusRegionSupported
        {
            get
            {
                return PhotoCaptureDevice.IsFocusRegionSupported(CameraSensorLocation);
            }
        }
        public bool IsFocusSupported
        {
            get
            {
                return PhotoCaptureDevice.IsFocusSupported(CameraSensorLocation);
            }
        }
        public bool IsShutterSoundEnabledByUser
        {
            get
            {
                // Needs a loaded camera, because there is no null check here.
                return (bool)camera.GetProperty(
                    KnownCameraGeneralProperties.IsShutterSoundEnabledByUser);
            }
        }

        /// <summary>
        /// Loads the camera at the given location and assigns settings.
        /// </summary>
        public void LoadCamera(CameraSensorLocation cameraSensorLocation, Size captureResolution)
        {
            // Blocks the calling thread until the device opens; a failure surfaces from Wait as an
            // AggregateException.
            var openTask = PhotoCaptureDevice.OpenAsync(cameraSensorLocation, captureResolution).AsTask();
            openTask.Wait();
            camera = openTask.Result;
            // Must come after camera is assigned, because IsShutterSoundEnabledByUser reads from
            // it; this copies the user's shutter-sound setting into capture playback.
            camera.SetProperty(
                KnownCameraGeneralProperties.PlayShutterSoundOnCapture,
                IsShutterSoundEnabledByUser);
            Ralrazo.NewCore.Logging.Logger.Info("Camera Loaded");
        }
        public VideoBrush GetVideoBrush()
        {
            // No stretch and top-left alignment leave placement and size entirely to the
            // transform.
            var previewBrush = new VideoBrush
            {
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top
            };
            // Without a loaded camera, the brush is returned with no source or transform.
            if (camera != null)
            {
                previewBrush.SetSource(camera);
                previewBrush.Transform = CalculatePreviewTransform();
            }
            return previewBrush;
        }
        public Transform CalculatePreviewTransform()
        {
            // The viewfinder is always displayed in landscape mode.  
            double heightScaleFactor = Math.Min(
                camera.PreviewResolution.Width,
                camera.PreviewResolution.Height);
            // Used only to offset the mirrored front-camera image.
            double widthScaleFactor = Math.Max(
                camera.PreviewResolution.Width,
                camera.PreviewResolution.Height);

            // Scale the smallest preview dimension (x in this case) by the
            // ratio of current and potential widths
            double scale = Application.Current.Host.Content.ActualWidth / heightScaleFactor;

            // Allow for software rotation of the image
            uint rotation = camera.SensorRotationInDegrees;

            // Derive sin and cos
            double sin = Math.Sin(rotation * Math.PI / 180);
            // With a rotation of 90, sin is 1 and cos is 0.
            double cos = Math.Cos(rotation * Math.PI / 180);

            // Apply rotation, scale and non-uniform scalar to x and y dimensions to
            // preview viewfinder appropriately
            Matrix matrix = Matrix.Identity;
            // Points map as x' = x*M11 + y*M21 + OffsetX and y' = x*M12 + y*M22 + OffsetY. At 90
            // degrees and scale 1 on a 640x480 preview, (0,0) maps to (480,0) and (640,480) maps
            // to (0,640), since OffsetX shifts the rotated image back on screen.
            matrix.M11 = cos * scale;
            matrix.M12 = sin * scale;
            matrix.M21 = -sin * scale;
            matrix.M22 = cos * scale;
            matrix.OffsetX = heightScaleFactor * scale;
            matrix.OffsetY = 0;

            // Adjust matrix for mirroring of image as the front facing camera is
            // mirrored by the viewfinder
            if (CameraSensorLocation == CameraSensorLocation.Front)
            {
                // Negating M12 flips y, and OffsetY moves it back into view: for a 640-wide
                // preview at scale 1, x 0 maps to y' 640 and x 640 maps to y' 0.
                matrix.M12 *= -1;
                matrix.OffsetY = widthScaleFactor * scale;
            }

            return new MatrixTransform() { Matrix = matrix };
        }

        /// <summary>
        /// Returns NotLocked without doing anything when no camera is loaded or the sensor cannot
        /// focus.
        /// </summary>
        public async Task<CameraFocusStatus> BeginFocus(Point? focusPoint)
        {
            Ralrazo.NewCore.Logging.Logger.Info("Started");
            var output = CameraFocusStatus.NotLocked;
            if (camera != null &&
                PhotoCaptureDevice.IsFocusSupported(camera.SensorLocation))
            {
                // Double-checked locking. The outer test skips the lock in the common case, and
                // the inner test ensures only one caller starts FocusAsync; a joining caller's
                // focusPoint is ignored.
                if (!focusing)
                {
                    lock (focusPadlock)
                        if (!focusing)
                        {
                            focusing = true;
                            if (focusPoint.HasValue)
                            { // SetFocusRegion
                                // The inverse of the viewfinder transform turns a screen tap back
                                // into preview-pixel coordinates.
                                var previewSpace = CalculatePreviewTransform().Inverse.Transform(
                                    new System.Windows.Point(focusPoint.Value.X, focusPoint.Value.Y));
                                // The region is a 100x100 box centred on the point, clipped at the
                                // left and top edges and shrunk near the right and bottom. For
                                // example, in a 640x480 preview a point at (620, 470) gives x 570,
                                // y 420, width 70 and height 60.
                                var focusRect = new Rect(
                                    Math.Max(0, previewSpace.X - 50),
                                    Math.Max(0, previewSpace.Y - 50),
                                    Math.Min(camera.PreviewResolution.Width, previewSpace.X + 50) - Math.Max(0, previewSpace.X - 50),
                                    Math.Min(camera.PreviewResolution.Height, previewSpace.Y + 50) - Math.Max(0, previewSpace.Y - 50));
                                // Assigned before FocusAsync so the new focus uses this region;
                                // with no point, any region set earlier stays in effect.
                                camera.FocusRegion = focusRect;
                            }
                            focusTask = camera.FocusAsync().AsTask();
                        }
                }
                try
                {
                    // Every caller, whether it started the focus or joined it, awaits the same
                    // task and gets the same status; any exception becomes NotLocked.
                    output = await focusTask;
                }
                catch
                {
                    Ralrazo.NewCore.Logging.Logger.Warning("Focus failed");
                    output = CameraFocusStatus.NotLocked;
                }
                finally
                {
                    // Cleared even after a failure, so the next call starts a fresh focus; the
                    // first awaiting caller to finish clears it.
                    focusing = false;
                }
            }
            Ralrazo.NewCore.Logging.Logger.Info("Finished");
            return output;
        }
        public async Task<CameraFocusStatus> ClearFocus()
        {
            Ralrazo.NewCore.Logging.Logger.Info("Started");
            // Returned when the call is aborted because there is no camera or a capture is
            // underway, or when the reset fails.
            const CameraFocusStatus output = CameraFocusStatus.NotLocked;
            if (camera != null && !capturing)
            {
                // Lets an in-flight focus finish before resetting, but only when that task has not
                // already faulted or been cancelled.
                if (focusing && focusTask != null && !focusTask.IsFaulted && !focusTask.IsCanceled)
                    await focusTask;
                try
                {
                    // On success the reset status is returned directly; on an exception, control
                    // falls through to return NotLocked.
                    var status = await camera.ResetFocusAsync();

                    Ralrazo.NewCore.Logging.Logger.Info("Finished");
                    return status;
                }
                catch
                {
                    Ralrazo.NewCore.Logging.Logger.Warning("Clear focus failed");
                }
            }
            else
                Ralrazo.NewCore.Logging.Logger.Info("Aborted");
            return output;
        }
        public void UnloadCamera()
        {
            if (camera == null)
                Ralrazo.NewCore.Logging.Logger.Warning("No Camera Loaded");
            else
            {
                // Nulling the field after Dispose makes the properties report defaults again and
                // allows LoadCamera to run again.
                camera.Dispose();
                camera = null;
                Ralrazo.NewCore.Logging.Logger.Info("Camera Disposed");
            }
        }

        public IReadOnlyList<FlashState> GetAvailableFlashStates(
            CameraSensorLocation cameraSensorLocation)
        {
            // A static query that needs no loaded camera; each boxed value is cast through uint,
            // as the FlashState getter does.
            var flashes = PhotoCaptureDevice.GetSupportedPropertyValues(
                cameraSensorLocation, KnownCameraPhotoProperties.FlashMode);
            var list = new List<FlashState>(flashes.Count);
            foreach (var flash in flashes)
                list.Add((FlashState)(uint)flash);
            return list.AsReadOnly();
        }
        public IReadOnlyList<Size> GetAvailableCaptureResolutions(
            CameraSensorLocation cameraSensorLocation)
        {
            return (PhotoCaptureDevice.GetAvailableCaptureResolutions(
                cameraSensorLocation));
        }

        public async Task<CameraCaptureSequence> PrepareCaptureAsync(
            bool focusRequired,
            Stream captureStream, int captureRotation)
        {
            // Set first so ClearFocus aborts during preparation. It is reset on the focus-failure
            // path and in the catch, but left set on success until CaptureAsync.
            capturing = true;
            Ralrazo.NewCore.Logging.Logger.Info("Started");
            CameraCaptureSequence sequence = null;
            // Needs a loaded camera, because camera is dereferenced without a null check.
            if (focusRequired &&
                PhotoCaptureDevice.IsFocusSupported(camera.SensorLocation))
            {
                Ralrazo.NewCore.Logging.Logger.Info("Focus Required");
                var status = await BeginFocus(null);
                // A focus that did not lock aborts the capture with a null result, which callers
                // must check for.
                if (status == CameraFocusStatus.NotLocked)
                {
                    Ralrazo.NewCore.Logging.Logger.Warning("Focus failed. Aborting capture");
                    capturing = false;
                    return null;
                }
                Ralrazo.NewCore.Logging.Logger.Info("Focus Aquired");
            }
            try
            {
                // Passes the caller's rotation to the encoder so the saved image carries that
                // orientation.
                camera.SetProperty(
                    KnownCameraGeneralProperties.EncodeWithOrientation,
                    captureRotation);
                // A one-frame sequence; frame 0's capture stream is where the image bytes are
                // written.
                sequence = camera.CreateCaptureSequence(1);

                sequence.Frames[0].CaptureStream = captureStream.AsOutputStream();
                await camera.PrepareCaptureSequenceAsync(sequence);
                Ralrazo.NewCore.Logging.Logger.Info("Finished");
            }
            catch
            {
                Ralrazo.NewCore.Logging.Logger.Warning("Capture prep failed");
                capturing = false;
            }
            return sequence;
        }

        /// <summary>
        /// Expects the sequence from PrepareCaptureAsync. It returns true only if StartCaptureAsync
        /// completes without throwing, and clears capturing in every case.
        /// </summary>
        public async Task<bool> CaptureAsync(CameraCaptureSequence sequence)
        {
            Ralrazo.NewCore.Logging.Logger.Info("Started");
            var output = false;
            try
            {
                await sequence.StartCaptureAsync();
                output = true;
            }
            catch
            {
                Ralrazo.NewCore.Logging.Logger.Warning("Capture failed");
            }
            finally
            {
                capturing = false;
            }
            Ralrazo.NewCore.Logging.Logger.Info("Finished");
            return output;
        }
    }
}
