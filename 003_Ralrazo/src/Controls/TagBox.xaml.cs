/*
 * Shows a username tag with an arrow placed on a canvas over a photo, and has remove buttons on
 * its left and right sides. Its position comes from the arrow's canvas coordinates and is turned
 * into 0–1 values by dividing by 480. Reading UserTagItemResponse writes that position into the
 * stored response. Remeasure lays the arrow and the box out within a 480 by 480 area so their
 * DesiredSize values are current.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.Controls
{
	public partial class TagBox
    {
        private bool isFlipped;
        private TagArrow tagArrow;
        private UserTagItemResponse userTagItemResponse;

        /// <summary>
        /// Each read overwrites the stored Position with the current normalized point, rounded to 7
        /// decimals. It returns null if nothing was ever assigned.
        /// </summary>
        public UserTagItemResponse UserTagItemResponse
        {
            get
            {
                var point = this.NormalizedPosition;
                if (this.userTagItemResponse != null)
                {
                    this.userTagItemResponse.Position = new[] { Math.Round(point.X, 7), Math.Round(point.Y, 7) };
                }
                return this.userTagItemResponse;
            }
            set
            {
                // Builds a new response and a new position array, so later changes to the passed
                // object do not reach this tag. The value must be non-null with a User, and any
                // Position needs at least two entries.
                var selectedItem = new UserTagItemResponse() { User = value.User };
                if(value.Position != null)
                {
                    selectedItem.Position = new double[]{ value.Position[0], value.Position[1] };
                }
                this.userTagItemResponse = selectedItem;
                this.UsernameTextBlack.Text = this.userTagItemResponse.User.Username;
            }
        }

        /// <summary>
        /// Return Normalized Coordinates, 0.0 to 1.0
        /// </summary>
        public Point NormalizedPosition
        {
            get
            {
                var point = this.AbsolutePosition;
                // For an arrow point at (240, 120), this gives (0.5, 0.25).
                return new Point((point.X / 480), (point.Y / 480));
            }
        }

        /// <summary>
        /// This will return the X,Y, of the center of the tag and bottom of arrow.
        /// </summary>
        public Point AbsolutePosition
        {
            get
            {
                // The arrow's left edge plus half its width. With left 100 and width 30, x is 115.
                // DesiredSize stays zero until the arrow is measured, which Remeasure does.
                double x = Canvas.GetLeft(this.TagArrow) + (this.TagArrow.DesiredSize.Width / 2);
                double y = Canvas.GetTop(this.TagArrow);

                //take account for the direction of the arrow
                if(this.IsFlipped)
                {
                    // When flipped, the bottom of the arrow is the tagged point, not its top.
                    y = y + this.TagArrow.DesiredSize.Height;
                }

                return new Point(x, y);
            }
        }

        public bool IsFlipped
        {
            get { return this.isFlipped; }
            set { this.isFlipped = value; }
        }

        public TagArrow TagArrow
        {
            get { return this.tagArrow; }
            set { this.tagArrow = value; }
        }

        public bool IsLeftCloseShowing
        {
            get
            {
                return this.RemoveTagButtonLeft.Visibility == Visibility.Visible;
            }
        }

		public TagBox()
		{
			InitializeComponent();
            // Each remove button carries this box in its Tag, so a click handler can find which
            // tag to remove.
            this.RemoveTagButtonLeft.Tag = this;
            this.RemoveTagButtonRight.Tag = this;
        }

        public void ShowLeftCloseButton(bool force = false)
        {
            // Without force, this only moves an already visible button to the other side and never
            // reveals hidden ones.
            if(this.CloseButtonsVisible || force)
            {
                this.RemoveTagButtonLeft.Visibility = Visibility.Visible;
                this.RemoveTagButtonRight.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowRightCloseButton(bool force = false)
        {
            if (this.CloseButtonsVisible || force)
            {
                this.RemoveTagButtonLeft.Visibility = Visibility.Collapsed;
                this.RemoveTagButtonRight.Visibility = Visibility.Visible;
            }
        }

        public bool CloseButtonsHaveFocus()
        {
            return this.RemoveTagButtonLeft.IsMouseOver || this.RemoveTagButtonRight.IsMouseOver;
        }

        public void Remeasure()
        {
            // Measuring with unbounded space yields each element's natural DesiredSize before it
            // is arranged.
            this.TagArrow.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            this.TagArrow.Arrange(new Rect(0, 0, 480, 480));
            this.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            this.Arrange(new Rect(0, 0, 480, 480));
        }

        public void HideCloseButtons()
        {
            this.RemoveTagButtonLeft.Visibility = Visibility.Collapsed;
            this.RemoveTagButtonRight.Visibility = Visibility.Collapsed;
        }

        public bool CloseButtonsVisible
        {
            get
            {
                return this.RemoveTagButtonLeft.Visibility == Visibility.Visible || this.RemoveTagButtonRight.Visibility == Visibility.Visible;
            }
        }
    }
}
