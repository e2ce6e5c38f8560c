/*
 * Shows who liked a feed item as a row of clickable name buttons inside a templated rich-text
 * paragraph. When no likers are loaded but the like count is positive, it shows one count button
 * instead. SetLikersText rebuilds the paragraph whenever the template is applied, Items change,
 * TotalLikes changes or the panel is resized to a non-zero height. LikerText_Click handles clicks
 * from both layouts and uses the displayedAsCount flag to tell which layout is currently built.
 */
namespace Ralrazo.Controls
{
    using Ralrazo.NewCore.Contracts.DTOs;
    using Ralrazo.NewCore.Logging;
    using System;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    [TemplatePart(Name="PART_LikersText", Type=typeof(Paragraph))]
    [TemplatePart(Name="PART_LikersPanel", Type=typeof(RichTextBox))]
    public class FeedItemLikersPresenter : ItemsControl
    {
        private const string PartLikersPanel = "PART_LikersPanel";
        private const string PartLikersText = "PART_LikersText";
        /// <summary>
        /// The default ", " is appended to every name except the last.
        /// </summary>
        public static readonly DependencyProperty LikesSeperatorTextProperty = DependencyProperty.Register("LikesSeperatorText", typeof(string), typeof(FeedItemLikersPresenter), new PropertyMetadata(", "));
        /// <summary>
        /// Counts rebuilds since the last diagnostic log, so one log is written per ten rebuilds.
        /// </summary>
        private int countSetLikersTextCalls;
        /// <summary>
        /// Set by SetLikersCountText and cleared only when Items change. LikerText_Click reads it
        /// to choose which event to raise.
        /// </summary>
        private bool displayedAsCount;
        public static readonly DependencyProperty MaxLikersToDisplayProperty = DependencyProperty.Register("MaxLikersToDisplay", typeof(int), typeof(FeedItemLikersPresenter), new PropertyMetadata(6));
        private RichTextBox likersPanel;
        private Paragraph likersText;
        /// <summary>
        /// Holds the height the panel wants for a single space, measured before the names are
        /// added; only the diagnostic log reads it.
        /// </summary>
        private double originalPanelHeight;
        /// <summary>
        /// Stored as a string and parsed as an integer when Items is empty. A change triggers a
        /// rebuild.
        /// </summary>
        public static readonly DependencyProperty TotalLikesProperty = DependencyProperty.Register("TotalLikes", typeof(string), typeof(FeedItemLikersPresenter), new PropertyMetadata("0", OnTotalLikesChanged));
        /// <summary>
        /// A composite format whose {0} receives TotalLikes, so "12" becomes "12 likers".
        /// </summary>
        public static readonly DependencyProperty TotalLikesTextProperty = DependencyProperty.Register("TotalLikesText", typeof(string), typeof(FeedItemLikersPresenter), new PropertyMetadata("{0} likers"));
        public static readonly DependencyProperty UsernameButtonStyleProperty = DependencyProperty.Register("UsernameButtonStyle", typeof(Style), typeof(FeedItemLikersPresenter), null);

        public event DisplayUserSelectedEventHandler DisplayUserSelected;

        public event EventHandler LikersLinkSelected;

        public FeedItemLikersPresenter()
        {
            base.DefaultStyleKey = typeof(FeedItemLikersPresenter);
        }

        private void InitialiseControlComponents()
        {
            if (this.likersPanel != null)
            {
                this.likersPanel.SizeChanged += new SizeChangedEventHandler(this.LikersPanel_SizeChanged);
            }
            this.SetLikersText();
        }

        /// <summary>
        /// Rebuilds only when the panel has real height, so a layout pass at height 0 does not
        /// trigger a rebuild.
        /// </summary>
        private void LikersPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.likersPanel.ActualHeight > 0.0)
            {
                this.SetLikersText();
            }
        }

        /// <summary>
        /// Handles only clicks whose OriginalSource is a Button. The count button has no Tag, which
        /// is why count mode raises LikersLinkSelected instead of reading a User.
        /// </summary>
        private void LikerText_Click(object sender, RoutedEventArgs e)
        {
            if ((e != null) && (e.OriginalSource is Button))
            {
                if (this.displayedAsCount)
                {
                    if (this.LikersLinkSelected != null)
                    {
                        this.LikersLinkSelected(this, EventArgs.Empty);
                    }
                }
                else
                {
                    Button originalSource = e.OriginalSource as Button;
                    User user = (User) originalSource.Tag;
                    if (this.DisplayUserSelected != null)
                    {
                        this.DisplayUserSelected(this, new DisplayUserSelectedEventArgs(user, string.Empty));
                    }
                }
            }
        }

        /// <summary>
        /// This can run before the template is applied; SetLikersText then returns at once because
        /// likersText is still null.
        /// </summary>
        private static void OnTotalLikesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FeedItemLikersPresenter) d).SetLikersText();
        }

        public override void OnApplyTemplate()
        {
            // Reads both parts before InitialiseControlComponents, so the size handler and the
            // first rebuild can use them.
            this.likersPanel = (RichTextBox) base.GetTemplateChild("PART_LikersPanel");
            this.likersText = (Paragraph) base.GetTemplateChild("PART_LikersText");
            base.OnApplyTemplate();
            this.InitialiseControlComponents();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Clears count mode and restarts the diagnostic counter, so the rebuild below counts
            // as call 1.
            this.displayedAsCount = false;
            this.countSetLikersTextCalls = 0;
            this.SetLikersText();
            base.OnItemsChanged(e);
        }

        /// <summary>
        /// Adds one button whose caption is TotalLikesText formatted with TotalLikes. The button
        /// carries no Tag.
        /// </summary>
        private void SetLikersCountText()
        {
            InlineUIContainer child = new InlineUIContainer();
            Button button = new Button();
            button.Click += new RoutedEventHandler(this.LikerText_Click);
            button.Style = this.UsernameButtonStyle;
            button.Content = string.Format(this.TotalLikesText, this.TotalLikes);
            button.IsHitTestVisible = true;
            child.Child = button;
            this.likersText.Inlines.Add(child);
            this.displayedAsCount = true;
        }

        private void SetLikersText()
        {
            if (this.likersText == null)
                return;

            // Each rebuild starts from an empty paragraph, so repeated calls replace the buttons
            // instead of appending to them.
            this.likersText.Inlines.Clear();

            this.countSetLikersTextCalls++;
            // On the tenth call the counter logs and resets to 0, and the zero check near the end
            // then also logs the measured heights.
            if (this.countSetLikersTextCalls % 10 == 0)
            {
                Logger.Error(string.Format("Called SetLikersText {0} times for {1} like-users and {2} likes-count",
                    this.countSetLikersTextCalls, this.Items.Count, this.TotalLikes));
                this.countSetLikersTextCalls = 0;
            }
            // Uses count mode only when no likers are loaded and the count is above zero. For
            // example, empty Items with TotalLikes "0" takes the else branch and leaves an empty
            // paragraph.
            if ((this.Items.Count == 0) && (this.TotalLikes != null) && (int.Parse(this.TotalLikes) > 0))
            {
                this.SetLikersCountText();
            }
            else
            {
                // Measures a single space at the control's width with unlimited height to get a
                // one-line baseline. The space is then cleared before the names are added.
                this.originalPanelHeight = 0.0;
                this.likersText.Inlines.Add(" ");
                this.likersPanel.Measure(new Size(this.ActualWidth, double.PositiveInfinity));
                this.originalPanelHeight = this.likersPanel.DesiredSize.Height;
                this.likersText.Inlines.Clear();

                for (int i = 0; i < this.Items.Count; i++)
                {
                    // Non-User items get no button.
                    if (!(this.Items[i] is User))
                        continue;

                    string username = ((CoreProfile)((User)this.Items[i])).Username;
                        InlineUIContainer container = new InlineUIContainer();
                        Button button = new Button();
                        button.Click += new RoutedEventHandler(this.LikerText_Click);
                        // The Tag holds the User so that LikerText_Click can pass it on through
                        // DisplayUserSelected.
                        button.Tag = this.Items[i];
                        button.Style = this.UsernameButtonStyle;
                        button.Content = username;
                        button.IsHitTestVisible = true;

                        // Adds the separator to every position except the last, so three users a,
                        // b and c give the captions "a, ", "b, " and "c".
                        if (i < this.Items.Count - 1)
                        {
                            button.Content = button.Content + this.LikesSeperatorText;
                        }


                        container.Child = button;
                        this.likersText.Inlines.Add(container);
                }
                // Measures again with the names in place; the new desired height is only reported
                // in the log below.
                this.likersPanel.Measure(new Size(this.ActualWidth, double.PositiveInfinity));
                // A zero here means the counter was just reset above, which happens once every ten
                // calls.
                if (this.countSetLikersTextCalls == 0)
                {
                    Logger.Error(string.Format("New sizes: likersPanel.DesiredSize.Height {0}, originalPanelHeight {1}", this.likersPanel.DesiredSize.Height, this.originalPanelHeight));
                }
            }
        }

        public string LikesSeperatorText
        {
            get
            {
                return (string) GetValue(LikesSeperatorTextProperty);
            }
            set
            {
                SetValue(LikesSeperatorTextProperty, value);
            }
        }

        public string TotalLikes
        {
            get
            {
                return (string) GetValue(TotalLikesProperty);
            }
            set
            {
                SetValue(TotalLikesProperty, value);
            }
        }

        public string TotalLikesText
        {
            get
            {
                return (string) GetValue(TotalLikesTextProperty);
            }
            set
            {
                SetValue(TotalLikesTextProperty, value);
            }
        }

        public Style UsernameButtonStyle
        {
            get
            {
                return (Style) GetValue(UsernameButtonStyleProperty);
            }
            set
            {
                SetValue(UsernameButtonStyleProperty, value);
            }
        }

        /// <summary>
        /// The handler type for DisplayUserSelected; LikerText_Click passes the clicked User and an
        /// empty string.
        /// </summary>
        public delegate void DisplayUserSelectedEventHandler(object sender, DisplayUserSelectedEventArgs e);
    }
}
