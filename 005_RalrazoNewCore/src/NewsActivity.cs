/*
 * Plain holder of a username, activity text and timestamp, all strings.
 */
namespace Ralrazo.NewCore
{
    public class NewsActivity
    {
        public string Username { get; set; }
        public string Activity { get; set; }
        public string TimeStamp { get; set; }

    }
}
