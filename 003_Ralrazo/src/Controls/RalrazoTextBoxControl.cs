/*
 * Watches its own text changes to raise one event when the box goes from empty to non-empty and
 * another for the reverse, and to find an @-word being typed as the last word. Once a page has
 * handed over a container and list through UpdateAutocompleteReferences, the cached users matching
 * that word fill the list and the container shows. Tapping a user replaces the @-word with the
 * full mention. UpdateAutocompleteReferences removes the earlier list's handler first, so only the
 * current list is subscribed.
 */
namespace Ralrazo.Controls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Ralrazo.Models;
    using Ralrazo.Utilities;
    using Ralrazo.Views;

    /// <summary>
    /// The app's text box: tells when text is entered or cleared, and offers the cached users
    /// for the @-mention being typed.
    /// </summary>
    public class RalrazoTextBoxControl : TextBox
    {
        private FrameworkElement autocompleteContainer;
        private ItemsControl autocompleteList;
        /// <summary>
        /// Whether the text was non-empty at the last change; starting false, the first text typed
        /// raises HasEnteredText, and each event is raised only when the state flips.
        /// </summary>
        private bool hadText;

        public RalrazoTextBoxControl()
        {
            this.TextChanged += this.OnTextChanged;
        }

        public event EventHandler HasEnteredText;

        public event EventHandler HasClearedText;

        /// <summary>
        /// Gets a value indicating whether users are offered for an @-mention now.
        /// </summary>
        public bool AutocompleteInProgress { get; private set; }

        /// <summary>
        /// Gets the text box the user types in: this control itself.
        /// </summary>
        public TextBox TextBox
        {
            get { return this; }
        }

        public void FocusOnTextBox()
        {
            this.Focus();
        }

        /// <summary>
        /// The list and container must not be null, since both are used at once; the new container
        /// starts hidden with an empty list until an @-word is typed.
        /// </summary>
        public void UpdateAutocompleteReferences(FrameworkElement container, RalrazoPage page, ItemsControl list, bool isCaption = false)
        {
            this.RemoveAutoCompleteReferences();
            this.autocompleteContainer = container;
            this.autocompleteList = list;
            this.autocompleteList.Tap += this.AutocompleteList_Tap;
            this.ShowAutocomplete(null);
        }

        public void RemoveAutoCompleteReferences()
        {
            if (this.autocompleteList != null)
            {
                this.autocompleteList.Tap -= this.AutocompleteList_Tap;
            }

            this.autocompleteContainer = null;
            this.autocompleteList = null;
        }

        private int MentionStart()
        {
            string text = this.Text ?? string.Empty;
            int start = text.LastIndexOfAny(new[] { ' ', '\n', '\r' }) + 1;
            return start < text.Length && text[start] == '@' ? start : -1;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            bool hasText = !string.IsNullOrEmpty(this.Text);
            if (hasText != this.hadText)
            {
                this.hadText = hasText;
                EventHandler handler = hasText ? this.HasEnteredText : this.HasClearedText;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }

            // For "hi @jo" the filter gets "jo"; a lone "@" gives it an empty string. Without a
            // list no filtering is done at all.
            int start = this.MentionStart();
            this.ShowAutocomplete(start < 0 || this.autocompleteList == null
                ? null
                : AutocompleteUserCacheManager.Instance.FilterAutocompleteUsers(this.Text.Substring(start + 1)));
        }

        private void ShowAutocomplete(System.Collections.IList users)
        {
            // A null or empty result counts as no autocomplete and collapses the container.
            this.AutocompleteInProgress = users != null && users.Count > 0;
            if (this.autocompleteList != null)
            {
                this.autocompleteList.ItemsSource = this.AutocompleteInProgress ? users : null;
                this.autocompleteContainer.Visibility = this.AutocompleteInProgress ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void AutocompleteList_Tap(object sender, GestureEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            var user = element == null ? null : element.DataContext as AutocompleteUser;
            int start = this.MentionStart();
            if (user == null || start < 0)
            {
                return;
            }

            // Everything from the '@' on is replaced: "hi @jo" with user joan becomes "hi @joan ".
            // The trailing space makes MentionStart return -1 on the change this causes, so the
            // list closes.
            this.Text = this.Text.Substring(0, start) + "@" + user.Username + " ";
            this.SelectionStart = this.Text.Length;
        }
    }
}
