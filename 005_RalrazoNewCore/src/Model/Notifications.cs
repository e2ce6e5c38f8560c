/*
 * Holds three news counters and sums them. TotalNotifications adds the three on each read, and Add
 * builds a new object from two, leaving both unchanged.
 */
namespace Ralrazo.NewCore.Model
{
    /// <summary>
    /// Counts of new likes, comments and relationship requests since the user last looked.
    /// </summary>
    public class Notifications
    {
        public Notifications()
        {
        }

        public Notifications(int likes, int comments, int relationships)
        {
            this.Likes = likes;
            this.Comments = comments;
            this.Relationships = relationships;
        }

        public int Likes { get; set; }

        public int Comments { get; set; }

        public int Relationships { get; set; }

        public int TotalNotifications
        {
            get { return this.Likes + this.Comments + this.Relationships; }
        }

        /// <summary>
        /// Throws NullReferenceException when other is null. For example, (2 likes, 1 comment, 0
        /// requests) plus (1, 0, 3) gives (3, 1, 3), whose TotalNotifications is 7.
        /// </summary>
        public Notifications Add(Notifications other)
        {
            return new Notifications(this.Likes + other.Likes, this.Comments + other.Comments, this.Relationships + other.Relationships);
        }
    }
}
