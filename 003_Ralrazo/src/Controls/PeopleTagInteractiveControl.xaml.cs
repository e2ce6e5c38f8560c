/*
 * Lets the user place people tags on a square 480-unit image. Each tag is a TagBox plus a TagArrow
 * on TaggingCanvas, with the arrow pointing at the tagged spot and the box kept inside the image.
 * A touch on the image creates one pending tag (currentTagBox) and blocks further creation until
 * one of three things happens: FinishEditingCurrentTag attaches a user, RemoveTagBox deletes it,
 * or CleanCanvas discards it when another tag is touched. Dragging a tag runs SetTagPositionDelta,
 * which clamps box and arrow to the image edges and flips the arrow up or down near the bottom.
 * tagCount, allowTagging and currentTagBox are shared by all handlers and change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralrazo.Localization;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.Utilities;
using System.Windows.Media.Imaging;

namespace Ralrazo.Controls
{
    public partial class PeopleTagInteractiveControl
    {
        #region Fields

        // 不变量声明
        private const int MaxTagCount = 20;
        /// <summary>
        /// Side length of the square tagging area. Saved tag positions are fractions of this value,
        /// so [0.5, 0.25] maps to the point (240, 120).
        /// </summary>
        private const int ImageSize = 480;
        /// <summary>
        /// Margin kept between a tag box and the image edges, so a box spans at most from 5 to 475.
        /// It also bounds the arrow's vertical position.
        /// </summary>
        private const int TagBoxBound = 5;
        /// <summary>
        /// Horizontal margin for the arrow: its left edge is clamped to [12, 480 - 12 - arrow
        /// width].
        /// </summary>
        private const int TagArrowBound = 12;

        // 当前活动的标签框
        private TagBox currentTagBox;
        // 当前标签的数量
        private int tagCount;

        #endregion

        #region Public Events
        /// <summary>
        /// Raised after a touch creates a new pending tag, with TagEditingEventArgs whose Target is
        /// the touch point on the image.
        /// </summary>
        public event EventHandler OnTagEditingStarted;
        /// <summary>
        /// Raised with plain EventArgs when editing stops: a tag is finished, a close button is
        /// clicked, or another tag is tapped or grabbed.
        /// </summary>
        public event EventHandler OnTagEditingEnded;
        /// <summary>
        /// Raised with a null sender and the box's AbsolutePosition as Target, only after the
        /// pending tag has actually been dragged.
        /// </summary>
        public event EventHandler OnCurrentTagMoved; 
        #endregion

        #region Public Methods And Operators
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast yields null for anything that is not this control, and nothing is changed
            // in that case.
            var peopleTagControl = d as PeopleTagInteractiveControl;
            if (peopleTagControl != null)
            {
                // Mirrors the dependency property onto the image element, so setting or binding
                // Source is how the picture is shown.
                peopleTagControl.TaggingImage.Source = e.NewValue as WriteableBitmap;
            }
        }

        #region DependencyProperties
        public WriteableBitmap Source
        {
            get { return (WriteableBitmap)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        // Using a DependencyProperty as the backing store for Source.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(WriteableBitmap), typeof(PeopleTagInteractiveControl), new PropertyMetadata(OnSourceChanged));
        #endregion

        #endregion

        //只允许生成一个标签
        private bool allowTagging = true;
        public PeopleTagInteractiveControl()
        {
            InitializeComponent();
        }

        private void TaggingImage_OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // allowTagging is false while a pending tag exists, so a second touch on the image is
            // ignored until that tag is finished, removed or discarded.
            if (!allowTagging)
                return;
            // At 20 tags the touch only shows the limit message; tagCount includes the pending
            // tag.
            if (tagCount < MaxTagCount)
            {
                CreateInitialTagControl(e.ManipulationOrigin);
                if (OnTagEditingStarted != null)
                {
                    OnTagEditingStarted(this,new TagEditingEventArgs() { Target=e.ManipulationOrigin  });
                }
                // Set after the tag exists so later image touches are ignored; CleanCanvas,
                // RemoveTagBox and FinishEditingCurrentTag set it back to true.
                allowTagging = false;
            }
            else
            {
                MessageBox.Show(StringLibrary.Tagging_TaggingLimitReached);                
            }

        }

        /// <summary>
        /// Creates the initial tag control.
        /// </summary>
        /// <param name="origin">The origin.</param>
        private void CreateInitialTagControl(Point origin)
        {
            // Discards any earlier pending tag first, which also decrements tagCount, so the
            // increment at the end keeps the count right.
            CleanCanvas();
            var point = origin;

            #region tag arrow
            var tagArrow = new TagArrow();
            // Measuring with unbounded space fills DesiredSize, which every position calculation
            // below relies on before the elements are on the canvas.
            tagArrow.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            tagArrow.Arrange(new Rect(0, 0, ImageSize, ImageSize));
            #endregion

            #region tagbox
            var tagBoxControl = new TagBox();

            tagBoxControl.Tap += tagBoxControl_Tap;

            tagBoxControl.ManipulationStarted += tagBoxControl_ManipulationStarted;

            // Set the default text of an empty tag
            tagBoxControl.UsernameTextBlack.Text = StringLibrary.TagPeople_EmptyTag;
            // Both close buttons share one handler, which finds its tag through the clicked
            // button's Tag.
            tagBoxControl.RemoveTagButtonLeft.Click += RemoveTagButton_Click;

            tagBoxControl.RemoveTagButtonRight.Click += RemoveTagButton_Click;

            tagBoxControl.ManipulationDelta += tagBoxControl_ManipulationDelta;

            tagBoxControl.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            tagBoxControl.Arrange(new Rect(0, 0, ImageSize, ImageSize));
            #endregion

            #region calculate postioin
            // Find target position
            var arrowPosition = new Point(point.X - tagArrow.DesiredSize.Width / 2, point.Y);
            // Only the X of the returned point is used; the vertical placement is rebuilt below
            // from the arrow so box and arrow stay touching.
            var tagBoxPosition = PeopleTagInteractiveControl.GetTagBoxPosition(point, tagBoxControl.DesiredSize);
            var position = tagBoxPosition.Item3;

            // only tag box need to move
            var showDown = tagBoxPosition.Item1;
            var showRight = tagBoxPosition.Item2;
            Canvas.SetLeft(tagBoxControl, position.X);

            // arrow move to specific position
            arrowPosition.X = Math.Max(arrowPosition.X, TagArrowBound);
            // The arrow is centred on the touch, then clamped: a touch at X 5 with a 20-wide arrow
            // gives -5, which is raised to 12.
            arrowPosition.X = Math.Min(arrowPosition.X, ImageSize - TagArrowBound - tagArrow.DesiredSize.Width);
            Canvas.SetLeft(tagArrow, arrowPosition.X);

            double y;
            // showDown means the box would not fit below the touch. The arrow then points down
            // with its bottom at the touch and the box above it; otherwise the arrow starts at the
            // touch with the box under it.
            if (showDown)
            {
                //arrow should show down
                tagArrow.ShowDownArrow();
                y = arrowPosition.Y - tagArrow.DesiredSize.Height;

                Canvas.SetTop(tagArrow, arrowPosition.Y - tagArrow.DesiredSize.Height);
                Canvas.SetTop(tagBoxControl, y - tagBoxControl.DesiredSize.Height);
            }
            else
            {
                // In the upward case the arrow top is kept within [5, 475 - arrow height].
                arrowPosition.Y = Math.Max(TagBoxBound, arrowPosition.Y);
                arrowPosition.Y = Math.Min(arrowPosition.Y, ImageSize - TagBoxBound - tagArrow.DesiredSize.Height);
                Canvas.SetTop(tagArrow, arrowPosition.Y);
                Canvas.SetTop(tagBoxControl, arrowPosition.Y + tagArrow.DesiredSize.Height);

            }
            // showRight means the box was pushed against the right edge, so its close button is
            // placed on the left side.
            if (showRight)
            {
                tagBoxControl.ShowLeftCloseButton(false);
            }
            #endregion            

            // The box keeps a reference to its arrow so later moves and removals handle both
            // elements together.
            TaggingCanvas.Children.Add(tagArrow);
            TaggingCanvas.Children.Add(tagBoxControl);

            tagBoxControl.TagArrow = tagArrow;
            // Only a tag made by touch becomes the pending tag and gets the drag-completed
            // handler.
            currentTagBox = tagBoxControl;
            tagBoxControl.ManipulationCompleted += CurrentTagBoxManipulationCompleted;
            // Z-index 2 puts the pending tag over the other tags, which CleanCanvas sets to 1.
            Canvas.SetZIndex(tagArrow, 2);
            Canvas.SetZIndex(tagBoxControl, 2);
            tagCount++;
        }

        private void CurrentTagBoxManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            var tagBox = sender as TagBox;
            // && binds tighter than ||. The event is therefore skipped when there is no sender box
            // or subscriber, when both total translations are near zero, or when a close button
            // has focus.
            if (tagBox == null || OnCurrentTagMoved == null || NumberUtil.IsDoubleNearlyZero(e.TotalManipulation.Translation.X) &&
                NumberUtil.IsDoubleNearlyZero(e.TotalManipulation.Translation.Y) || tagBox.CloseButtonsHaveFocus())
                return;
            
            OnCurrentTagMoved(null, new TagEditingEventArgs() {Target = tagBox.AbsolutePosition});
        }
        private void tagBoxControl_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            var tagBox = sender as TagBox;
            // A box showing its close buttons is already the active one, so grabbing it only drags
            // it.
            if (tagBox == null || tagBox.CloseButtonsVisible)
                return;
            // Grabbing another tag discards the pending tag and sends every tag back to z-index 1
            // with hidden close buttons.
            CleanCanvas();
            if (OnTagEditingEnded != null)
            {
                OnTagEditingEnded(this, new EventArgs());
            }

            if (currentTagBox != null)
            {
                //The tagbox is not completed, so there are no event targets, and no tag point.
                currentTagBox.ManipulationCompleted -= CurrentTagBoxManipulationCompleted;

            }
        }


        /// <summary>
        /// Creates the initial tag control.
        /// </summary>
        /// <param name="userTagItemResponse">The user tag item response.</param>
        private void CreateInitialTagControl(UserTagItemResponse userTagItemResponse)
        {

            // Position holds fractions of the image side, scaled here to canvas units.
            var point = new Point(userTagItemResponse.Position[0] * ImageSize, userTagItemResponse.Position[1] * ImageSize);
            #region tag arrow
            var tagArrow = new TagArrow();
            tagArrow.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            tagArrow.Arrange(new Rect(0, 0, ImageSize, ImageSize));
            #endregion
            #region tagbox
            var tagBoxControl = new TagBox();
            // Loaded tags start without close buttons; the buttons appear only when the tag is
            // tapped.
            tagBoxControl.HideCloseButtons();

            tagBoxControl.Tap += tagBoxControl_Tap;

            tagBoxControl.ManipulationStarted += tagBoxControl_ManipulationStarted;
            // Setting the response marks the box as finished: GetUserTagItems returns it and
            // RemoveDupilicateTagBox can match its user.
            tagBoxControl.UserTagItemResponse = userTagItemResponse;

            tagBoxControl.RemoveTagButtonLeft.Click += RemoveTagButton_Click;

            tagBoxControl.RemoveTagButtonRight.Click += RemoveTagButton_Click;

            tagBoxControl.ManipulationDelta += tagBoxControl_ManipulationDelta;

            tagBoxControl.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            tagBoxControl.Arrange(new Rect(0, 0, ImageSize, ImageSize));
            #endregion
            #region calculate postioin
            // Find target position
            var arrowPosition = new Point(point.X - tagArrow.DesiredSize.Width / 2, point.Y);
            // The same layout as the touch overload: the box X comes from GetTagBoxPosition and
            // the vertical placement follows the arrow.
            var tagBoxPosition = PeopleTagInteractiveControl.GetTagBoxPosition(point, tagBoxControl.DesiredSize);
            var position = tagBoxPosition.Item3;

            // only tag box need to move
            var showDown = tagBoxPosition.Item1;
            var showRight = tagBoxPosition.Item2;
            Canvas.SetLeft(tagBoxControl, position.X);

            // arrow move to specific position
            arrowPosition.X = Math.Max(arrowPosition.X, TagArrowBound);
            arrowPosition.X = Math.Min(arrowPosition.X, ImageSize - TagArrowBound - tagArrow.DesiredSize.Width);
            Canvas.SetLeft(tagArrow, arrowPosition.X);

            double y;
            //当前位置是否留出箭头的空间

            if (showDown)
            {
                //arrow should show down
                tagArrow.ShowDownArrow();
                y = arrowPosition.Y - tagArrow.DesiredSize.Height;

                Canvas.SetTop(tagArrow, arrowPosition.Y - tagArrow.DesiredSize.Height);
                Canvas.SetTop(tagBoxControl, y - tagBoxControl.DesiredSize.Height);
            }
            else
            {
                arrowPosition.Y = Math.Max(TagBoxBound, arrowPosition.Y);
                arrowPosition.Y = Math.Min(arrowPosition.Y, ImageSize - TagBoxBound - tagArrow.DesiredSize.Height);
                Canvas.SetTop(tagArrow, arrowPosition.Y);
                Canvas.SetTop(tagBoxControl, arrowPosition.Y + tagArrow.DesiredSize.Height);

            }
            #endregion
            if (showRight)
            {
                tagBoxControl.ShowLeftCloseButton(false);
            }


            TaggingCanvas.Children.Add(tagArrow);
            TaggingCanvas.Children.Add(tagBoxControl);
            // Unlike the touch overload, this does not set currentTagBox, tagCount, z-index or the
            // completed handler; SetCurrentTags does the counting.
            tagBoxControl.TagArrow = tagArrow;
        }
        /// <summary>
        /// Removes the current tag.
        /// </summary>
        private void CleanCanvas()
        {
            // Only the pending tag is removed. Finished tags, whose reference
            // FinishEditingCurrentTag cleared, stay on the canvas.
            if (currentTagBox != null)
            {
                TaggingCanvas.Children.Remove(currentTagBox);
                TaggingCanvas.Children.Remove(currentTagBox.TagArrow);
                currentTagBox = null;
                allowTagging = true;
                tagCount--;
            }

            // Every remaining element goes to the back layer with close buttons hidden, so no tag
            // looks selected.
            foreach (UIElement child in TaggingCanvas.Children)
            {
                Canvas.SetZIndex(child, 1);
                var tagBox = child as TagBox;
                if (tagBox != null)
                {
                    tagBox.HideCloseButtons();
                }
            }
        }
        private void tagBoxControl_Tap(object sender, GestureEventArgs e)
        {

            var tagBox = sender as TagBox;
            // Tapping the tag whose close buttons already show does nothing.
            if (tagBox == null || tagBox.CloseButtonsVisible) return;
            CleanCanvas();

            if (OnTagEditingEnded != null)
            {
                OnTagEditingEnded(this, new EventArgs());
            }
            if (currentTagBox != null)
            {
                //The tagbox is not completed, so there are no event targets, and no tag point.
                currentTagBox.ManipulationCompleted -= CurrentTagBoxManipulationCompleted;

            }

            // Bring the tagbox and its arrow to the front
            Canvas.SetZIndex(tagBox, 2);

            // Z-index 2 puts the tapped tag over the others, which CleanCanvas just set to 1.
            Canvas.SetZIndex(tagBox.TagArrow, 2);

            //比较标签框中心与箭头中心的位置，判断是要在右边还是左边显示关闭和删除标志

            double tagBoxCenter = Canvas.GetLeft(tagBox) + tagBox.DesiredSize.Width / 2 - (tagBox.CloseButtonsVisible ? 15 : 0);
            // Chooses the close-button side. It goes right when the box centre is right of the
            // arrow centre and the box is pinned at the left margin. It goes left when the centre
            // is left of the arrow and the box's right edge sits at 475. In every other case it
            // goes right.
            if (tagBoxCenter > Canvas.GetLeft(tagBox.TagArrow) + tagBox.TagArrow.DesiredSize.Width / 2 && NumberUtil.IsDoubleNearlyZero(Canvas.GetLeft(tagBox) - TagBoxBound))
            {
                tagBox.ShowRightCloseButton(true);
            }
            else if (tagBoxCenter < Canvas.GetLeft(tagBox.TagArrow) + tagBox.TagArrow.DesiredSize.Width / 2 && NumberUtil.IsDoubleNearlyZero(Canvas.GetLeft(tagBox) + tagBox.DesiredSize.Width - (ImageSize - TagBoxBound)))
            {
                tagBox.ShowLeftCloseButton(true);
            }
            else
            {
                tagBox.ShowRightCloseButton(true);
            }

        }

        private void RemoveTagButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnTagEditingEnded != null)
            {
                OnTagEditingEnded(this, new EventArgs());
            }
            if (currentTagBox != null)
            {
                //The tagbox is not completed, so there are no event targets, and no tag point.
                currentTagBox.ManipulationCompleted -= CurrentTagBoxManipulationCompleted;

            }
            // The button's Tag must hold its TagBox; any other sender or Tag leaves the canvas
            // unchanged, after OnTagEditingEnded has already been raised.
            var button = sender as Button;
            if (button == null) return;
            var tagBox = button.Tag as TagBox;
            if (tagBox == null) return;

            RemoveTagBox(tagBox);
        }

        private void RemoveTagBox(TagBox tagBox)
        {
            // Clearing the reference first keeps CleanCanvas from removing or counting this tag a
            // second time.
            if (tagBox == currentTagBox)
            {
                currentTagBox = null;
            }
            TaggingCanvas.Children.Remove(tagBox.TagArrow);
            tagBox.TagArrow = null;
            TaggingCanvas.Children.Remove(tagBox);

            // Any removal frees the creation lock and one count slot, whether the tag was pending
            // or finished.
            allowTagging = true;
            tagCount--;
        }

        public void RemoveCurrentTagBox()
        {
            // Requires a pending tag, because RemoveTagBox reads the TagArrow of the box it
            // receives.
            RemoveTagBox(currentTagBox);
            currentTagBox = null;
        }
        private void tagBoxControl_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            var tagBox = sender as TagBox;
            if (tagBox == null) return;

            // The box moves before the z-index check, so even the first drag step of an unselected
            // tag is applied.
            SetTagPositionDelta(tagBox, e.DeltaManipulation.Translation);

            // A z-index above 1 means the box is already in front, so the canvas is not reset on
            // every drag step.
            if (Canvas.GetZIndex(tagBox) > 1) return;
            // The first drag on a tag in the back layer discards the pending tag and deselects all
            // others, then this tag is lifted.
            CleanCanvas();

            Canvas.SetZIndex(tagBox, 2);

            Canvas.SetZIndex(tagBox.TagArrow, 2);
        }


        /// <summary>
        /// Gets the tag box position.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="desiredSize">Size of the desired.</param>
        /// <returns>System.Windows.Point.</returns>
        private static Tuple<bool, bool, Point> GetTagBoxPosition(Point point, Size desiredSize)
        {
            // Example with a 200x40 box: the touch (470, 100) gives X = 470 - 100 + 15 = 385. That
            // is above the limit of 275 (480 - 5 - 200), so X becomes 275 and showRight is true.
            var showRight = false;
            point.X = point.X - desiredSize.Width / 2 + 15;
            point.X = Math.Max(point.X, TagBoxBound);
            var maxWidth = ImageSize - TagBoxBound - desiredSize.Width;
            if (maxWidth < point.X)
            {
                showRight = true;
                point.X = maxWidth;
            }

            // Continuing the example, Y 100 is under maxHeight 435, so showDown is false. A point
            // at Y 450 fails the strict check, so Y becomes 435 and showDown is true.
            point.Y = Math.Max(point.Y, 0);
            var maxHeight = ImageSize - TagBoxBound - desiredSize.Height;
            if (maxHeight > point.Y)
            {
                return new Tuple<bool, bool, Point>(false, showRight, point);
            }
            point.Y = maxHeight;
            return new Tuple<bool, bool, Point>(true, showRight, point);
        }

        /// <summary>
        /// Sets the tag position delta.
        /// </summary>
        /// <param name="tagBox">The tag box.</param>
        /// <param name="translation">The translation.</param>
        private static void SetTagPositionDelta(TagBox tagBox, Point translation)
        {

            // Set the delta value, Find valid positions onlỳ
            var desireHeight = tagBox.DesiredSize.Height + tagBox.TagArrow.DesiredSize.Height;
            // The box centre is taken from the position before this move, less 15 while close
            // buttons show.
            var tagBoxCenter = Canvas.GetLeft(tagBox) + tagBox.DesiredSize.Width / 2 - (tagBox.CloseButtonsVisible ? 15 : 0);
            double arrowLeft = Canvas.GetLeft(tagBox.TagArrow);
            double arrowTop = Canvas.GetTop(tagBox.TagArrow);
            double left = Canvas.GetLeft(tagBox);
            double top = Canvas.GetTop(tagBox);

            //先计算当前的箭头和标签位置，随后根据左右关系分别做出调整

            var currentArrowLeft = arrowLeft + translation.X;
            // Box and arrow start with the same translation and are then clamped separately.
            var currentArrowTop = arrowTop + translation.Y;
            var currentTagBoxLeft = left + translation.X;
            var currentTagBoxTop = top + translation.Y;

            //设置标签的左右边界限制
            currentTagBoxLeft = Math.Max(TagBoxBound, currentTagBoxLeft);
            // Keeps the box left within [5, 480 - 5 - width].
            var maxWidth = ImageSize - TagBoxBound - tagBox.DesiredSize.Width;
            if (currentTagBoxLeft > maxWidth)
            {
                currentTagBoxLeft = maxWidth;
            }

            //标签框顶边界限制：顶边不能离箭头的下边框过近或者大于图像框
            currentTagBoxTop = Math.Max(tagBox.TagArrow.DesiredSize.Height + TagBoxBound, currentTagBoxTop);
            currentTagBoxTop = Math.Min(currentTagBoxTop, ImageSize);

            //箭头最近的左部位置>=12和最远的右部位置<=468
            currentArrowLeft = Math.Max(TagArrowBound, currentArrowLeft);
            // For a 20-wide arrow this range is [12, 448].
            currentArrowLeft = Math.Min(currentArrowLeft, ImageSize - TagArrowBound - tagBox.TagArrow.DesiredSize.Width);

            // Keeps the arrow top within [5, 475 - arrow height].
            currentArrowTop = Math.Max(TagBoxBound, currentArrowTop);
            currentArrowTop = Math.Min(currentArrowTop, ImageSize - TagBoxBound - tagBox.TagArrow.DesiredSize.Height);



            // Example with a 40-high box and a 12-high arrow: at arrow top 440, 440 + 52 = 492
            // exceeds 480, so the arrow points down and the box top becomes 400. At arrow top 100
            // the box goes under the arrow at 112.
            if (currentArrowTop + desireHeight > ImageSize)
            {
                //标签向下
                tagBox.TagArrow.ShowDownArrow();
                currentTagBoxTop = currentArrowTop - tagBox.DesiredSize.Height;
            }
            else
            {

                tagBox.TagArrow.ShowUpArrow();
                currentTagBoxTop = currentArrowTop + tagBox.TagArrow.DesiredSize.Height;
            }

            // Uses the box's left before this move. If the box is pinned at the left margin with
            // its centre right of the arrow, the button goes right and the left stays at 5. If it
            // is pinned at the right margin with its centre left of the arrow, the box stays there
            // with the button on the left.
            if (tagBoxCenter > currentArrowLeft + tagBox.TagArrow.DesiredSize.Width / 2 && NumberUtil.IsDoubleNearlyZero(Canvas.GetLeft(tagBox) - TagBoxBound))
            {
                tagBox.ShowRightCloseButton(false);
                currentTagBoxLeft = TagBoxBound;
            }
            else if (tagBoxCenter < currentArrowLeft + tagBox.TagArrow.DesiredSize.Width / 2 && NumberUtil.IsDoubleNearlyZero(Canvas.GetLeft(tagBox) + tagBox.DesiredSize.Width - (ImageSize - TagBoxBound)))
            {
                currentTagBoxLeft = ImageSize - TagBoxBound - tagBox.DesiredSize.Width;
                tagBox.ShowLeftCloseButton(false);
            }
            else
            {
                //点击标签区域
                if (tagBox.IsLeftCloseShowing)
                    tagBox.ShowRightCloseButton(false);
            }


            // With zero translation, as from FinishEditingCurrentTag, the box is recentred over
            // the arrow instead of moved.
            if (NumberUtil.IsDoubleNearlyZero(translation.X) && NumberUtil.IsDoubleNearlyZero(translation.Y))
            {
                //未移动标签：
                //计算标签中心位置
                var arrowCenter = currentArrowLeft + tagBox.TagArrow.DesiredSize.Width / 2;
                var tagCenter = Canvas.GetLeft(tagBox) + tagBox.DesiredSize.Width / 2 - (tagBox.CloseButtonsVisible ? 15 : 0);
                // Example: an arrow at left 100 with width 20 has centre 110. A box at left 50
                // with width 200 has centre 150, so deltaX is -40 and the left becomes 10, inside
                // [5, 275].
                var deltaX = arrowCenter - tagCenter;
                currentTagBoxLeft += deltaX;
                //重新检查位置是否越界
                currentTagBoxLeft = Math.Max(TagBoxBound, currentTagBoxLeft);
                maxWidth = ImageSize - TagBoxBound - tagBox.DesiredSize.Width;
                if (currentTagBoxLeft > maxWidth)
                {
                    currentTagBoxLeft = maxWidth;
                }
            }

            // Box and arrow are written together at the end, so each call leaves them placed as
            // one unit.
            Canvas.SetLeft(tagBox, currentTagBoxLeft);
            Canvas.SetTop(tagBox, currentTagBoxTop);
            Canvas.SetLeft(tagBox.TagArrow, currentArrowLeft);
            Canvas.SetTop(tagBox.TagArrow, currentArrowTop);
        }
        #region Public Methods

        /// <summary>
        /// Finishes editing the current tag with the selected user.
        /// </summary>
        /// <param name="user">The tagged user.</param>
        public void FinishEditingCurrentTag(User user)
        {
            // Update the tag percentage position
            RemoveDupilicateTagBox(user);
            // Requires a pending tag. The response built here carries the user, and it is what
            // GetUserTagItems later returns for this tag.
            currentTagBox.UserTagItemResponse = new UserTagItemResponse() // user tag
            {

                User = user
            };
            currentTagBox.HideCloseButtons();
            // Remeasure refreshes DesiredSize for the new content; the zero-delta call then
            // re-clamps and recentres the box with that size.
            currentTagBox.Remeasure();

            SetTagPositionDelta(currentTagBox, new Point(0, 0));
            // Clearing currentTagBox turns the tag into a finished one that CleanCanvas keeps, and
            // allowTagging lets the next touch start a new tag.
            currentTagBox = null;
            allowTagging = true;
            if (OnTagEditingEnded != null)
            {
                OnTagEditingEnded(this, new EventArgs());
            }
        }

        private void RemoveDupilicateTagBox(User user)
        {
            // Removes the first existing tag with the same user Key, so the new tag replaces it.
            // The pending box has no response yet and is not matched.
            foreach (UIElement child in TaggingCanvas.Children)
            {
                var tagBox = child as TagBox;
                if (tagBox != null && tagBox.UserTagItemResponse != null && tagBox.UserTagItemResponse.User.Key == user.Key)
                {
                    TaggingCanvas.Children.Remove(tagBox.TagArrow);
                    TaggingCanvas.Children.Remove(tagBox);
                    tagCount--;
                    // Breaking right after the removal stops the foreach from continuing over the
                    // changed Children collection.
                    break;
                }
            }
        }

        /// <summary>
        /// Get the position of user tags
        /// </summary>
        /// <returns></returns>
        public List<UserTagItemResponse> GetUserTagItems()
        {
            var children = TaggingCanvas.Children;
            // Tags appear in canvas child order. A box whose response is still null, such as a
            // pending tag, is left out.
            var result = children.Select(child => child as TagBox).Where(
                tagBox => tagBox != null && tagBox.UserTagItemResponse != null).Select(tagBox => tagBox.UserTagItemResponse).ToList();
            return result;
        }

        /// <summary>
        /// set user tags
        /// </summary>
        /// <param name="currentTags">The current tags.</param>
        public void SetCurrentTags(List<UserTagItemResponse> currentTags)
        {
            // The counter restarts at zero and rises once per non-null tag; elements already on
            // the canvas are not removed here.
            tagCount = 0;
            foreach (var tag in currentTags.Where(tag => tag != null))
            {
                CreateInitialTagControl(tag);
                tagCount++;
            }
        }

        public TagBox GetCurrentTagBox()
        {
            // Null when no pending tag exists.
            return currentTagBox;
        }
        #endregion
    }

    /// <summary>
    /// Carries the point reported by OnTagEditingStarted and OnCurrentTagMoved.
    /// </summary>
    public class TagEditingEventArgs : EventArgs
    {
        public Point Target { get; set; }
    }
}
