/*
 * Declares one parameterless operation, with no result, that implementers run to generate a lock
 * screen.
 */
namespace Ralrazo.Common.Phone
{
    public interface ILockScreenImageGenerator
    {
        void GenerateLockScreen();
    }
}
