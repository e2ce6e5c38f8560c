/*
 * Shows the comments of one feed item and lets the user post new ones. OnPageNavigated takes the
 * FeedItem directly or from a dictionary with "item" and "src" keys, creates a CommentsViewModel,
 * subscribes to CommentLoadCompleted and starts a refresh; OnNavigatedFrom removes that
 * subscription again. The progress bar stays up until each comment has raised a layout update, and
 * then the list scrolls to the bottom and may focus the text box. Focusing the text box shifts the
 * whole root visual upward. While text is present, the application bar is swapped for a single
 * Post button and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.ComponentModel;
using Ralrazo.Controls;
using Ralrazo.ViewModels;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Localization;
using Ralrazo.Utilities;
using Hammock;
using Ralrazo.NewCore;
using System.Collections;
using Ralrazo.Models;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;

namespace Ralrazo.Views
{
    public partial class CommentsPage : RalrazoPage
    {
        #region Member variables
        /// <summary>
        /// Set when the page was opened with src "button"; cleared once the text box has actually
        /// been focused.
        /// </summary>
        private bool focusOnTextBox;
        /// <summary>
        /// Raised by the public ScrollToBottom and consumed by CommentsList_OnLayoutUpdated after
        /// two layout passes.
        /// </summary>
        private bool postScroll;
        /// <summary>
        /// Set when loading finishes with no comments while a focus request is pending;
        /// CommentTextBox_OnLoaded consumes it.
        /// </summary>
        private bool focusOnceLoaded;
        /// <summary>
        /// Snapshot of the buttons taken before UpdateAppBar replaces them. While it is null,
        /// RestoreAppBar rebuilds the default buttons instead.
        /// </summary>
        private IList<ApplicationBarIconButton> applicationBarButtons;
        /// <summary>
        /// The application's root visual, whose render transform is moved when the text box gains
        /// or loses focus.
        /// </summary>
        private UIElement rootFrame;
        /// <summary>
        /// Counts layout updates of comment items. Int32.MaxValue marks loading as finished, so the
        /// count can no longer match the item count.
        /// </summary>
        private int heightChangedCount;
        #endregion

        public CommentsPage() : base(true)
        {
            this.InitializeComponent();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            // When there is no page to go back to, Back goes to the home page instead of leaving.
            if (!NavigationService.CanGoBack)
            {
                e.Cancel = true;
                GoToHome();
            }
        }

        #region Event Handlers

  

        private void OnCommentLoadCompleted(object sender, EventArgs eventArgs)
        {
            var viewModel = this.ViewModel as CommentsViewModel;

            if (viewModel == null)
            {
                return;
            }

            // With no comments, no item layout updates will arrive to hide the progress bar, so it
            // is hidden here. The sentinel value keeps Comment_OnLayoutUpdated from firing its
            // completion step later.
            if (viewModel.Comments.Count == 0)
            {
                heightChangedCount = Int32.MaxValue;

                ProgressBar.Visibility = Visibility.Collapsed;
                ProgressBar.IsIndeterminate = false;
                CommentsList.Opacity = 1.0;
                // The text box may not exist yet, so focusing is deferred to
                // CommentTextBox_OnLoaded.
                if (focusOnTextBox)
                {
                    focusOnceLoaded = true;
                }
            }
            else
            {
                viewModel.CommentToDelete = null;
            }

        }

        private void CommentTextBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs the focus at most once per pending request, and only for the custom text box
            // control.
            if (!focusOnceLoaded || !(sender is RalrazoTextBoxControl))
            {
                return;
            }
            focusOnceLoaded = false;
            (sender as RalrazoTextBoxControl).FocusOnTextBox();
            focusOnTextBox = false;
        }

        public override void ReceivedMessageToDisplay(string message, MessageType type)
        {
            // Any message shown on this page also makes the view model drop its reported comment.
            base.ReceivedMessageToDisplay(message, type);

            var viewModel = this.ViewModel as CommentsViewModel;

            if (viewModel == null)
            {
                return;
            }
            viewModel.RemoveReportedComment();

        }

        #endregion

        #region Page Lifecycle
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Moving focus to the page takes it off the text box, whose LostFocus handler resets
            // the root transform before the page is left.
            this.Focus();

            if (CommentTextBox != null)
            {
                // Autocomplete references are detached here and attached again in OnPageNavigated
                // each time the page is shown.
                CommentTextBox.RemoveAutoCompleteReferences();
            }

            base.OnNavigatingFrom(e);
        }

        protected override void OnPageNavigated(NavigationEventArgs e, object param)
        {
            CommentTextBox.UpdateAutocompleteReferences(AutoCompleteContainer, this, AutocompleteItemsControl);

            this.rootFrame = Application.Current.RootVisual;

            // On a Refresh or Back navigation, any pending comment deletion is cleared on the
            // existing view model.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Refresh
                || e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                if (this.ViewModel != null)
                {
                    ((CommentsViewModel) this.ViewModel).CommentToDelete = null;
                }
            }

            if (this.ViewModel == null)
            {

                FeedItem item;

                if (param is Dictionary<string, object>)
                {
                    Dictionary<string, object> data = param as Dictionary<string, object>;
                    item = data.ContainsKey("item") ? data["item"] as FeedItem : null;
                    string source = data.ContainsKey("src") ? data["src"] as string : null;
                    // Only the exact source "button" requests focus on the text box; a null or any
                    // other value does not.
                    this.focusOnTextBox = source != null && source.Equals("button");

                    // An item with no comments is focused at once. Because the flag is then
                    // cleared, OnCommentLoadCompleted will not defer a second focus.
                    if (this.focusOnTextBox && item != null && item.Comments.Count == 0)
                    {
                        this.CommentTextBox.FocusOnTextBox();
                        this.focusOnTextBox = false;
                    }
                }
                else
                {
                    item = param as FeedItem;
                }

                // A parameter that is neither a FeedItem nor a dictionary holding one is logged,
                // and the user is sent home.
                if (item == null)
                {
                    Logger.Debug("Parameter was not a FeedItem when navigating to comments page", "OnPageNavigated");
                    GoToHome();
                    return;
                }
                this.ViewModel = new CommentsViewModel(App.ApiModel, item);
                (this.ViewModel as CommentsViewModel).CommentLoadCompleted += OnCommentLoadCompleted;
                (this.ViewModel as CommentsViewModel).Refresh(false);
            }
            else
            {
                ((CommentsViewModel)this.ViewModel).CommentLoadCompleted += OnCommentLoadCompleted;

            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            var viewModel = this.ViewModel as CommentsViewModel;

            if (viewModel != null)
            {
                viewModel.CommentLoadCompleted -= OnCommentLoadCompleted;
            }
        }

        private void PostComment()
        {
            // Text is trimmed before posting, so "  hi " is posted as "hi". Whitespace-only input
            // just empties the box and posts nothing.
            var text = this.CommentTextBox.Text.Trim();

            if (String.IsNullOrWhiteSpace(text))
            {
                this.CommentTextBox.Text = string.Empty;
                return;
            }

            var viewModel = this.ViewModel as CommentsViewModel;

            if (viewModel == null)
            {
                return;
            }

            viewModel.PostCommentCommand.Execute(text);
            this.CommentTextBox.Text = string.Empty;

            // Taking focus away closes input on the text box, which resets the root transform
            // through OnLostFocus, and then the normal buttons return.
            this.Focus();

            RestoreAppBar();
        }

        private void CommentTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as RalrazoTextBoxControl;

            if (textBox == null)
            {
                return;
            }

            this.SetRootFrameTransform(0);
        }

        private void CommentTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as RalrazoTextBoxControl;

            if (textBox == null)
            {
                return;
            }

            // The root visual moves up 409 units. When autocomplete is running and the clipboard
            // holds text, it moves a further 71 units, for -480 in total.
            var yTranslate = -409;

            if (textBox.AutocompleteInProgress && Clipboard.ContainsText())
            {
                yTranslate -= 71;
            }

            this.SetRootFrameTransform(yTranslate);
        }

        private void SetRootFrameTransform(int translateY)
        {
            if (this.rootFrame != null)
            {
                // A new transform replaces any existing one on the root visual; a value of 0 puts
                // it back in place.
                this.rootFrame.RenderTransform = new CompositeTransform { TranslateY = translateY };
            }
        }
        #endregion

        #region Application Bar Stuff
        protected override void CreateApplicationBarItems()
        {
            base.CreateApplicationBarItems();
            // Keeps the application bar fully opaque on this page, whatever the base class sets.
            this.ApplicationBar.Opacity = 1.0;
        }

        private void UpdateAppBar()
        {
            // The current buttons are saved first so RestoreAppBar can put them back once the text
            // is posted or cleared.
            this.SaveApplicationBarButtons();
            this.ApplicationBar.Buttons.Clear();

            var checkButton = CreateApplicationBarIconButton(
                StringLibrary.AppBar_Post,
                MultiResImageChooserUri.CheckUri);

            checkButton.Click += saveButton_Click;
            this.ApplicationBar.Buttons.Add(checkButton);
        }

        private void SaveApplicationBarButtons()
        {
            this.applicationBarButtons = new List<ApplicationBarIconButton>();

            foreach (ApplicationBarIconButton button in this.ApplicationBar.Buttons)
            {
                this.applicationBarButtons.Add(button);
            }
        }

        private void RestoreAppBar()
        {
            this.ApplicationBar.Buttons.Clear();

            if (this.applicationBarButtons != null)
            {
                foreach (var applicationBarButton in this.applicationBarButtons)
                {
                    this.ApplicationBar.Buttons.Add(applicationBarButton);
                }
            }
            else
            {
                // If no snapshot was ever taken, the default buttons are rebuilt instead.
                this.CreateApplicationBarItems();
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            this.PostComment();
        }

        protected override void RefreshPage()
        {
            var viewModel = this.ViewModel as CommentsViewModel;
            if (viewModel != null)
            {
                viewModel.Refresh(true);
            }
        }
        #endregion

        #region Private Helpers
        private void CommentTextBox_OnHasClearedText(object sender, EventArgs e)
        {
            this.RestoreAppBar();
        }

        private void CommentTextBox_OnHasEnteredText(object sender, EventArgs e)
        {
            this.UpdateAppBar();
        }

        private void CommentTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter, or platform key code 10, only moves focus off the text box; it does not post.
            if (e.Key == Key.Enter || e.PlatformKeyCode == 10)
            {
                this.Focus(); // To steal focus from the CommentTextBox
            }
        }

        private void Comment_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void ScrollToBottom(bool shouldFocus)
        {
            // The list scrolls only when it is taller than 387 units. Opacity is set to 1 in every
            // case, so the list becomes visible either way.
            if (ShouldScroll())
            {
                this.CommentsList.ScrollTo(this.CommentsList.ListFooter);
            }
            this.CommentsList.Opacity = 1.0;

            if (shouldFocus && this.CommentTextBox != null)
            {
                this.CommentTextBox.FocusOnTextBox();
                this.focusOnTextBox = false;
            }
        }

        private bool ShouldScroll()
        {
            return this.CommentsList.ActualHeight > 387;
        }

        private void CommentsList_OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (e.ManipulationContainer is TextBlock || e.ManipulationContainer is ScrollViewer)
            {
                return;
            }

            this.Focus();
        }

        public override void ScrollToBottom()
        {
            // The scroll is only flagged here; CommentsList_OnLayoutUpdated performs it after
            // later layout passes.
            this.postScroll = true;
        }

        private int counter = 0;

        private void CommentsList_OnLayoutUpdated(object sender, EventArgs e)
        {
            if (postScroll)
            {
                // The scroll is queued on the second layout update after the flag is set: the
                // first pass sets counter to 1, the second sets it to 2, which queues the scroll
                // and resets both values.
                counter++;
                if (counter > 1)
                {
                    CurrentDispatcher.BeginInvoke(() => ScrollToBottom(false));
                    postScroll = false;
                    counter = 0;
                }
            }
        }

        private void Comment_OnLayoutUpdated(object sender, EventArgs e)
        {
            this.heightChangedCount++;

            // Each comment item counts its own layout update. With 5 items, the fifth update
            // matches ItemsSource.Count and ends loading.
            if (this.heightChangedCount != ((ICollection)this.CommentsList.ItemsSource).Count)
            {
                return;
            }

            this.heightChangedCount = Int32.MaxValue;
            this.ProgressBar.Visibility = Visibility.Collapsed;
            this.ProgressBar.IsIndeterminate = false;

            // The scroll is queued on the dispatcher, and it focuses the text box only if a focus
            // request is still pending.
            RalrazoPage.CurrentDispatcher.BeginInvoke(() => this.ScrollToBottom(this.focusOnTextBox));
        }

        private void ContextMenu_Unloaded(object sender, RoutedEventArgs e)
        {
            ContextMenu item = sender as ContextMenu;

            if (sender == null)
            {
                return;
            }

            if (item != null)
            {
                // Clears the menu's DataContext when the menu unloads.
                item.ClearValue(ContextMenu.DataContextProperty);
            }
        }

        private void RetryPost(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var image = sender as Button;

            if (image == null)
            {
                return;
            }

            // The button's Tag holds the retry command, which is run with a null parameter.
            var command = image.Tag as System.Windows.Input.ICommand;

            if (command != null)
            {
                command.Execute(null);
            }
        }
        #endregion
    }
}
