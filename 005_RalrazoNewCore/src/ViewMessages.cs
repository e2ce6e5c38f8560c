/*
 * Holds three state enums: how a message is displayed, a view model's loading and camera states,
 * and an upload item's state.
 */
namespace Ralrazo.NewCore
{
    public enum MessageDisplayType
    {
        Message,
        Error,
        Success,
        SingleButtonMessage
    }

    public enum ViewModelStatesEnum
    {
        /// <summary>
        /// Unloaded, Loading and Loaded describe loading; the members after them are named for
        /// camera focus, capture, crop and preview steps.
        /// </summary>
        Unloaded,
        Loading,
        Loaded,
        AutoFocusInProgress,
        PointFocusAndCaptureInProgress,
        AutoFocusAndCaptureInProgress,
        CaptureInProgress,
        CropInProgress,
        Preview,
        AutoFocusing,
        AutoFocused,
        PointFocusing,
        Capturing,

        // The camera page waits for these two; the camera view model sets Preview and AutoFocusing.
        CameraReadyNoFocus = Preview,
        CameraReadyFocusLocked = AutoFocusing
    }

    /// <summary>
    /// States of one upload item; Retrying and Remove sit alongside Success and Fail, so code
    /// switching on this enum must handle all seven.
    /// </summary>
    public enum UploadItemStateEnum
    {
        Initialised,
        InProgress,
        Success,
        Fail,
        Retrying,
        Remove,
        PreloadSuccess
    }
}
