/*
 * Shows counts of likes, comments and relationships through a bindable Notifications dependency
 * property. Every time the property changes, a static callback updates each counter's text block
 * and its grid. A null value, or one that is not a Notifications object, hides the whole control.
 */
using System.Windows;
using System.Windows.Controls;
using Ralrazo.NewCore.Model;


namespace Ralrazo.Controls
{
    public partial class NewsNotificationsControl
    {
        /// <summary>
        /// The callback is registered in the metadata, so every change to this property reruns the
        /// update.
        /// </summary>
        public static readonly DependencyProperty NotificationsProperty =
            DependencyProperty.Register("Notifications", typeof (Notifications), typeof (NewsNotificationsControl),
                                        new PropertyMetadata(OnNotificationsChanged));

        private static void OnNotificationsChanged(DependencyObject d,
                                                   DependencyPropertyChangedEventArgs e)
        {
            var newsNotificationsControl = d as NewsNotificationsControl;

            if (newsNotificationsControl != null)
            {
                var notifications = e.NewValue as Notifications;
                if (notifications != null)
                {
                    // Example: Likes 3 shows "3" with the likes grid visible, while Likes 0 resets
                    // the text to "0" and collapses the grid. The comments and relationships
                    // counters follow the same rule.
                    if (notifications.Likes > 0)
                    {
                        newsNotificationsControl.LikesTextBlock.Text = notifications.Likes.ToString();
                        newsNotificationsControl.LikesGrid.Visibility=Visibility.Visible;
                    }
                    else
                    {
                        newsNotificationsControl.LikesTextBlock.Text = "0";
                        newsNotificationsControl.LikesGrid.Visibility = Visibility.Collapsed;
                    }
                    if (notifications.Comments > 0)
                    {
                        newsNotificationsControl.CommentsTextBlock.Text = notifications.Comments.ToString();
                        newsNotificationsControl.CommentsGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        newsNotificationsControl.CommentsTextBlock.Text = "0";
                        newsNotificationsControl.CommentsGrid.Visibility = Visibility.Collapsed;
                    }
                    if (notifications.Relationships > 0)
                    {
                        newsNotificationsControl.RelationshipTextBlock.Text = notifications.Relationships.ToString();
                        newsNotificationsControl.RelationshipsGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        newsNotificationsControl.RelationshipTextBlock.Text = "0";
                        newsNotificationsControl.RelationshipsGrid.Visibility = Visibility.Collapsed;
                    }
                    // The control is made visible again here, even after an earlier null value
                    // collapsed it.
                    newsNotificationsControl.Visibility = Visibility.Visible;
                }
                else
                {
                    // A null value collapses the whole control but leaves the counter text blocks
                    // as they were.
                    newsNotificationsControl.Visibility = Visibility.Collapsed;
                }
            }
        }

        public Notifications Notifications
        {
            get { return (Notifications)GetValue(NotificationsProperty); }
            set { SetValue(NotificationsProperty, value); }
        }

        public NewsNotificationsControl()
        {
            InitializeComponent();
        }
    }
}
