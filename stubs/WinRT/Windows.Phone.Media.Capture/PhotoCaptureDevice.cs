// Stand-in for the phone camera of Windows.Phone.Media.Capture: a back camera (autofocus, flash) and
// a front camera (fixed focus, no flash). Opening, focusing and capturing complete at once; a
// capture writes a generated JPEG at the capture resolution into each frame's stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using StbImageWriteSharp;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Phone.Media.Capture
{
    public enum CameraSensorLocation
    {
        Back,
        Front
    }

    public enum CameraFocusStatus
    {
        Locked,
        NotLocked
    }

    public enum FlashState : uint
    {
        Auto,
        Off,
        On
    }

    public static class KnownCameraPhotoProperties
    {
        /// <summary>
        /// A new GUID on each run, here and for the general properties below, while the phone's API
        /// uses fixed identifiers.
        /// </summary>
        public static readonly Guid FlashMode = Guid.NewGuid();
    }

    public static class KnownCameraGeneralProperties
    {
        public static readonly Guid IsShutterSoundEnabledByUser = Guid.NewGuid();

        public static readonly Guid PlayShutterSoundOnCapture = Guid.NewGuid();

        public static readonly Guid EncodeWithOrientation = Guid.NewGuid();
    }

    public sealed class PhotoCaptureDevice : IDisposable
    {
        private readonly Dictionary<Guid, object> properties = new Dictionary<Guid, object>();

        private PhotoCaptureDevice(CameraSensorLocation sensorLocation, Size captureResolution)
        {
            SensorLocation = sensorLocation;
            CaptureResolution = captureResolution;
            PreviewResolution = new Size(640, 480);
            SensorRotationInDegrees = sensorLocation == CameraSensorLocation.Back ? 90u : 270u;
            properties[KnownCameraPhotoProperties.FlashMode] = GetSupportedPropertyValues(sensorLocation, KnownCameraPhotoProperties.FlashMode)[0];
            properties[KnownCameraGeneralProperties.IsShutterSoundEnabledByUser] = true;
        }

        /// <summary>
        /// Always both sensors here, while on a phone this lists only the cameras it has.
        /// </summary>
        public static IReadOnlyList<CameraSensorLocation> AvailableSensorLocations
        {
            get { return new[] { CameraSensorLocation.Back, CameraSensorLocation.Front }; }
        }

        public CameraSensorLocation SensorLocation { get; private set; }

        public uint SensorRotationInDegrees { get; private set; }

        public Size PreviewResolution { get; private set; }

        public Size CaptureResolution { get; private set; }

        public Rect? FocusRegion { get; set; }

        public static bool IsFocusSupported(CameraSensorLocation sensor)
        {
            return sensor == CameraSensorLocation.Back;
        }

        public static bool IsFocusRegionSupported(CameraSensorLocation sensor)
        {
            return sensor == CameraSensorLocation.Back;
        }

        /// <summary>The values a property can take on that camera; flash modes come boxed as uint.</summary>
        public static IReadOnlyList<object> GetSupportedPropertyValues(CameraSensorLocation sensor, Guid propertyId)
        {
            if (propertyId != KnownCameraPhotoProperties.FlashMode)
            {
                return new object[0];
            }

            return sensor == CameraSensorLocation.Back
                ? new object[] { (uint)FlashState.Auto, (uint)FlashState.Off, (uint)FlashState.On }
                : new object[] { (uint)FlashState.Off };
        }

        public static IReadOnlyList<Size> GetAvailableCaptureResolutions(CameraSensorLocation sensor)
        {
            return sensor == CameraSensorLocation.Back
                ? new[] { new Size(640, 480), new Size(1280, 960), new Size(2048, 1536) }
                : new[] { new Size(640, 480), new Size(1280, 960) };
        }

        public static IAsyncOperation<PhotoCaptureDevice> OpenAsync(CameraSensorLocation sensor, Size initialResolution)
        {
            return new TaskAsyncOperation<PhotoCaptureDevice>(Task.FromResult(new PhotoCaptureDevice(sensor, initialResolution)));
        }

        public object GetProperty(Guid propertyId)
        {
            object value;
            properties.TryGetValue(propertyId, out value);
            return value;
        }

        public void SetProperty(Guid propertyId, object value)
        {
            properties[propertyId] = value;
        }

        /// <summary>
        /// Gives Locked for the back camera without focusing anything, and FocusRegion goes unused
        /// here, while a real device focuses the lens first.
        /// </summary>
        public IAsyncOperation<CameraFocusStatus> FocusAsync()
        {
            var status = IsFocusSupported(SensorLocation) ? CameraFocusStatus.Locked : CameraFocusStatus.NotLocked;
            return new TaskAsyncOperation<CameraFocusStatus>(Task.FromResult(status));
        }

        public IAsyncOperation<CameraFocusStatus> ResetFocusAsync()
        {
            FocusRegion = null;
            return new TaskAsyncOperation<CameraFocusStatus>(Task.FromResult(CameraFocusStatus.NotLocked));
        }

        public CameraCaptureSequence CreateCaptureSequence(uint numberOfFrames)
        {
            return new CameraCaptureSequence(this, numberOfFrames);
        }

        /// <summary>
        /// Prepares nothing here, while the real call readies the camera for the sequence.
        /// </summary>
        public IAsyncAction PrepareCaptureSequenceAsync(CameraCaptureSequence sequence)
        {
            return new TaskAsyncAction(Task.CompletedTask);
        }

        /// <summary>
        /// Releases nothing here, while the real Dispose frees the camera.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// A picture at the capture resolution, turned upright when EncodeWithOrientation says
        /// 90 or 270 degrees: a plain colour gradient, as JPEG.
        /// </summary>
        internal byte[] TakePicture()
        {
            int width = (int)CaptureResolution.Width;
            int height = (int)CaptureResolution.Height;
            object orientation = GetProperty(KnownCameraGeneralProperties.EncodeWithOrientation);
            if (orientation != null && ((Convert.ToInt32(orientation) % 360) + 360) % 180 == 90)
            {
                width = (int)CaptureResolution.Height;
                height = (int)CaptureResolution.Width;
            }

            var pixels = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 3;
                    pixels[i] = (byte)(x * 255 / width);
                    pixels[i + 1] = (byte)(y * 255 / height);
                    pixels[i + 2] = 128;
                }
            }

            using (var jpeg = new MemoryStream())
            {
                new ImageWriter().WriteJpg(pixels, width, height, ColorComponents.RedGreenBlue, jpeg, 90);
                return jpeg.ToArray();
            }
        }
    }

    public sealed class CameraCaptureSequence
    {
        private readonly PhotoCaptureDevice device;

        internal CameraCaptureSequence(PhotoCaptureDevice device, uint numberOfFrames)
        {
            this.device = device;
            var frames = new List<CameraCaptureFrame>();
            for (uint i = 0; i < numberOfFrames; i++)
            {
                frames.Add(new CameraCaptureFrame());
            }

            Frames = frames;
        }

        public IReadOnlyList<CameraCaptureFrame> Frames { get; private set; }

        public IAsyncAction StartCaptureAsync()
        {
            return new TaskAsyncAction(Task.Run(async () =>
            {
                foreach (CameraCaptureFrame frame in Frames)
                {
                    if (frame.CaptureStream != null)
                    {
                        await frame.CaptureStream.WriteAsync(device.TakePicture());
                    }
                }
            }));
        }
    }

    public sealed class CameraCaptureFrame
    {
        public IOutputStream CaptureStream { get; set; }
    }
}
