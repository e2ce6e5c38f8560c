// Stand-in for Microsoft.Devices' hardware camera button: the phone has no shutter key here, so its
// events are never raised.
using System;

namespace Microsoft.Devices
{
    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyPressed;

        public static event EventHandler ShutterKeyHalfPressed;

        public static event EventHandler ShutterKeyReleased;
    }
}
