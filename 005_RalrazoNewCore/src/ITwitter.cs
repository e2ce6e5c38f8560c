/*
 * Declares posting a tweet made of a URL and a caption.
 */
namespace Ralrazo.NewCore
{
    public interface ITwitter
    {
        void Tweet(string url, string caption);
    }
}
