/*
 * Call states reported by IWebClientHelper.CallState; the later names alias the first four, and
 * Completed equals Error.
 */
namespace Ralrazo.NewCore
{
    public enum WebClientState
    {
        Idle,
        InProgress,
        Success,
        Error,
        NoneStarted = Idle,
        PostingData = InProgress,
        Completed = Error,
        Succeeded = Success
    }
}
