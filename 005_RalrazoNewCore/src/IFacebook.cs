/*
 * Declares posting a like, or a photo with caption, to Facebook.
 */
namespace Ralrazo.NewCore
{
    public interface IFacebook
    {
        void PostLikeToFacebook(string code);
        void PostPhoto(string fileName, string caption, byte[] imageByteArray);
    }
}
