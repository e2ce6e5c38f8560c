using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using Ralrazo.NewCore;
using System.Collections.Specialized;

namespace Ralrazo.Controls
{
    /// <summary>
    /// Represents a <see cref="ItemsControl"/> responsible for displaying a collection of Comments for a FeedItem, with the ability to make parts of the comments selectable, and open those selections.
    /// </summary>
    public class FeedItemCommentsPresenter : ItemsControl
    {
        #region Constants

        private const string PARTTextContent = "PART_TextContent";

        private const string ViewAllTag = "ViewAll";
        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty OwnerUserNameProperty =
            DependencyProperty.Register("OwnerUserName", typeof(string), typeof(FeedItemCommentsPresenter), new PropertyMetadata(null));

        public static readonly DependencyProperty OwnerCommentProperty =
            DependencyProperty.Register("OwnerComment", typeof(string), typeof(FeedItemCommentsPresenter), new PropertyMetadata(OwnerComment_Changed));

        public static readonly DependencyProperty ShowViewAllCommentsLinkProperty =
            DependencyProperty.Register("ShowViewAllCommentsLink", typeof(bool), typeof(FeedItemCommentsPresenter), new PropertyMetadata(false, ShowViewAllCommentsLink_Changed));

        public static readonly DependencyProperty UsernameTextBrushProperty =
            DependencyProperty.Register("UsernameTextBrush", typeof(Brush), typeof(FeedItemPresenter), new PropertyMetadata(null));

        public static readonly DependencyProperty InlineValueProperty =
            DependencyProperty.RegisterAttached("InlineValue", typeof(string), typeof(FeedItemCommentsPresenter), new PropertyMetadata(null));

        public static readonly DependencyProperty CommentCountTextProperty =
            DependencyProperty.Register("CommentCountText", typeof(string), typeof(FeedItemCommentsPresenter), new PropertyMetadata(CommentCountText_Changed));

        /// <summary>
        /// The value is used as a String.Format pattern. A brace that is not a valid placeholder
        /// makes the formatting throw when the link is built.
        /// </summary>
        public static readonly DependencyProperty ViewAllLinkTextProperty =
            DependencyProperty.Register("ViewAllLinkText", typeof(string), typeof(FeedItemCommentsPresenter), new PropertyMetadata(@"view all {0} comments"));

        public static readonly DependencyProperty ViewAllLinkTemplateProperty =
            DependencyProperty.RegisterAttached("ViewAllLinkTemplate", typeof(DataTemplate), typeof(FeedItemCommentsPresenter), new PropertyMetadata(null));

        #endregion

        #region Member: Variables

        private RichTextBox textContent;

        private Paragraph ownerCommentParagraph;

        private Paragraph viewAllCommentsParagraph;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedItemCommentsPresenter"/> class.
        /// </summary>
        public FeedItemCommentsPresenter()
        {
            this.DefaultStyleKey = typeof(FeedItemCommentsPresenter);
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Represents a callback method for the DisplayUserSelected event.
        /// </summary>
        /// <param name="sender">The origin of the event.</param>
        /// <param name="e">The event data.</param>
        public delegate void DisplayUserSelectedEventHandler(object sender, DisplayUserSelectedEventArgs e);

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a valid username caption item is selected.
        /// </summary>
        public event DisplayUserSelectedEventHandler DisplayUserSelected;

        /// <summary>
        /// Occurs when a valid hashtag caption item is selected.
        /// </summary>
        public event EventHandler HashtagSelected;

        /// <summary>
        /// Occurs when the view all comments link item is selected.
        /// </summary>
        public event EventHandler ViewAllCommentsSelected;

        #endregion

        #region Accessors

        /// <summary>
        /// Gets or sets the template that should be used to display the text for view all comments.
        /// </summary>
        public DataTemplate ViewAllLinkTemplate
        {
            get { return (DataTemplate)GetValue(ViewAllLinkTemplateProperty); }
            set { SetValue(ViewAllLinkTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view all comments link should be displayed.
        /// </summary>
        [Description("Gets or sets a value indicating whether the view all comments link should be displayed.")]
        [Category("Appearance")]
        public bool ShowViewAllCommentsLink
        {
            get { return (bool)GetValue(ShowViewAllCommentsLinkProperty); }
            set { SetValue(ShowViewAllCommentsLinkProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value representing the text that should appear representing the view all comments link.
        /// This will format given a string parameter CommentCountText which is the text for CommentCountText property.
        /// </summary>
        [Description("Gets or sets a value representing the text that should appear representing the view all comments link.")]
        [Category("Appearance")]
        public string ViewAllLinkText
        {
            get { return (string)GetValue(ViewAllLinkTextProperty); }
            set { SetValue(ViewAllLinkTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value representing the number of total comments for the item.
        /// </summary>
        [Description("Gets or sets a value representing the number of total comments for the item.")]
        [Category("Data")]
        public string CommentCountText
        {
            get { return (string)GetValue(CommentCountTextProperty); }
            set { SetValue(CommentCountTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value representing the FeedItem owner username.
        /// </summary>
        [Category("Data")]
        [Description("Gets or sets a value representing the FeedItem owner username.")]
        public string OwnerUserName
        {
            get { return (string)GetValue(OwnerUserNameProperty); }
            set { SetValue(OwnerUserNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the FeedItem owner's comment.
        /// </summary>
        [Description("Gets or sets the FeedItem owner's comment.")]
        [Category("Data")]
        public string OwnerComment
        {
            get { return (string)GetValue(OwnerCommentProperty); }
            set { SetValue(OwnerCommentProperty, value); }
        }
        #endregion

        #region ItemsControl Overrides (OnApplyTemplate, GetContainerForItemOverride, OnItemsChanged)

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or
        /// internal processes (such as a rebuilding layout pass) call
        /// System.Windows.Controls.Control.ApplyTemplate(System.Windows.ResourceDictionary).
        /// In simplest terms, this means the method is called just before a UI element
        /// displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The template part must be a RichTextBox, or this cast throws. If the part is
            // missing, textContent stays null and all content generation is skipped.
            textContent =
                (RichTextBox)GetTemplateChild(PARTTextContent);

            base.OnApplyTemplate();

            // Content is built only after the template part exists. Items or properties set
            // earlier are picked up here.
            InitialiseControlComponents();
        }

        /// <summary>
        /// Returns the System.Windows.Documents.Paragraph element that is used to display
        /// the given item.
        /// </summary>
        /// <returns>The <see cref="System.Windows.Documents.Paragraph" /> element used to display
        /// the given item.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each item is shown as a Paragraph block in the RichTextBox, not as a separate visual
            // container.
            return new Paragraph();
        }

        /// <summary>
        /// Called when the collection used to generate the content of the List control has
        /// changed.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Before the template is applied there is no RichTextBox to fill, so item changes are
            // ignored until OnApplyTemplate builds everything.
            if (textContent != null)
            {
                textContent.Blocks.Clear();

                GenerateCommentsContent();
            }

            base.OnItemsChanged(e);
        }
        #endregion

        #region DependencyProperties: Callbacks (OwnerComment_Changed, ShowViewAllCommentsLink_Changed, CommentCountText_Changed)

        /// <summary>
        /// The three property callbacks below only rebuild the owner caption and link paragraphs.
        /// Item paragraphs are left untouched.
        /// </summary>
        private static void OwnerComment_Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            FeedItemCommentsPresenter fIPPresenter =
                dependencyObject as FeedItemCommentsPresenter;

            if (fIPPresenter != null)
            {
                fIPPresenter.GenerateOwnerComment();
            }
        }

        private static void ShowViewAllCommentsLink_Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            FeedItemCommentsPresenter fIPPresenter =
                dependencyObject as FeedItemCommentsPresenter;

            if (fIPPresenter != null)
            {
                fIPPresenter.GenerateOwnerComment();
            }
        }

        private static void CommentCountText_Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            FeedItemCommentsPresenter fIPPresenter =
                dependencyObject as FeedItemCommentsPresenter;

            if (fIPPresenter != null)
            {
                fIPPresenter.GenerateOwnerComment();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Iterates through all child Inlines of the given paragraph and sets the DataContext and event handlers.
        /// </summary>
        private static void PrepareCommentInlines(Paragraph commentParagraph, object context, EventHandler actionableItemSelected)
        {
            foreach (Inline inline in commentParagraph.Inlines)
            {
                // A child that is not a FrameworkElement makes this cast yield null, and setting
                // DataContext then throws.
                if (inline is InlineUIContainer)
                {
                    ((inline as InlineUIContainer).Child as FrameworkElement).DataContext = context;
                }
                else if (inline is ActionableTextSpan)
                {
                    (inline as ActionableTextSpan).DataContext = context;
                    (inline as ActionableTextSpan).ActionableTextSpanItemSelected += actionableItemSelected;
                }
                else if (inline is Run || inline is Span)
                {
                    // The InlineValue attached property holds the name of a property on the
                    // context. The run or span text is replaced with that property's value.
                    object attachedPropertyValue = inline.GetValue(FeedItemCommentsPresenter.InlineValueProperty);
                    if (attachedPropertyValue != null)
                    {
                        FeedItemCommentsPresenter.TrySetInlineTextValue(inline, attachedPropertyValue.ToString(), context);
                    }
                }
            }
        }

        /// <summary>
        /// Attempts to get a <see cref="PropertyInfo"/> value for the given context, and sets the value of the given inline to the property info value. Supported values for
        /// inline text vaues are <see cref="Run"/> and <see cref="Span"/>. 
        /// </summary>
        /// <param name="inline">The inline whose text is set.</param>
        /// <param name="propertyName">The name of the context property to read.</param>
        /// <param name="context">The object the property value is read from.</param>
        private static void TrySetInlineTextValue(Inline inline, string propertyName, object context)
        {
            // The property is looked up by name on the runtime type of the context. If no property
            // has that name, the inline keeps its existing text.
            PropertyInfo contextProperty = context.GetType().GetProperty(propertyName);
            if (contextProperty != null)
            {
                // The cast to string throws if the named property is of any other type. A null
                // property value leaves the run empty.
                string propertyValue = (string)contextProperty.GetValue(context);

                if (inline is Run)
                {
                    (inline as Run).Text = propertyValue;
                }
                else if (inline is Span)
                {
                    Span inlineSpan = inline as Span;

                    // Existing child inlines are cleared so that the span holds exactly one run
                    // with the property value, even when the template reuses it.
                    if (inlineSpan.Inlines.Count != 0)
                    {
                        inlineSpan.Inlines.Clear();
                    }

                    inlineSpan.Inlines.Add(new Run() { Text = propertyValue });
                }
            }
        }

        /// <summary>
        /// Generates the comments content and registers the tap handler of the text content.
        /// </summary>
        private void InitialiseControlComponents()
        {
            if (textContent != null)
            {
                GenerateCommentsContent();

                // This handler is added on every template application. If the same RichTextBox is
                // kept across re-templating, taps would raise events more than once.
                textContent.Tap += new EventHandler<System.Windows.Input.GestureEventArgs>(TextContent_Tap);
            }
        }

        /// <summary>
        /// Returns the content representing the given item from the item template.
        /// </summary>
        /// <param name="context">The data item that is to be used as the context for the template content.</param>
        /// <returns>Returns a Paragraph representing a given dataitem.</returns>
        private Paragraph GetParagraphItemTemplate(object context)
        {
            Paragraph newTextItemParagraph =
                GetContainerForItemOverride() as Paragraph;

            // ItemTemplate must be set. LoadContent is called on it without a null check, so a
            // missing template throws for every item and for the owner caption.
            DependencyObject templateObject =
                this.ItemTemplate.LoadContent();

            if (templateObject is FrameworkElement)
            {
                (templateObject as FrameworkElement).DataContext = context;

                InlineUIContainer textItemContainer =
                    new InlineUIContainer()
                    {
                        Child = templateObject as UIElement
                    };

                newTextItemParagraph.Inlines.Add(textItemContainer);
            }
            else if (templateObject is Paragraph)
            {
                // When the template's root is a Paragraph, that paragraph replaces the empty
                // container created above and is used directly as the block.
                newTextItemParagraph = templateObject as Paragraph;

                PrepareCommentInlines(newTextItemParagraph, context, ActionableTextSpan_ItemSelected);
            }
            else
            {
                InlineUIContainer textItemContainer =
                    new InlineUIContainer();

                // Any other template root is shown as its ToString text inside a ContentPresenter.
                ContentPresenter contentPresenter =
                    new ContentPresenter() { Content = templateObject.ToString() };

                textItemContainer.Child = contentPresenter;

                newTextItemParagraph.Inlines.Add(textItemContainer);
            }

            return newTextItemParagraph;
        }

        /// <summary>
        /// Rebuilds the text content with a paragraph for each item, followed by the owner comment and view all comments link.
        /// </summary>
        private void GenerateCommentsContent()
        {
            // Clearing first lets GenerateOwnerComment's Contains checks find nothing, so it
            // inserts fresh paragraphs above the newly added items.
            textContent.Blocks.Clear();

            foreach (var item in this.Items)
            {
                Paragraph textItemParagraph =
                    GetParagraphItemTemplate(item);

                textContent.Blocks.Add(textItemParagraph);
            }

            GenerateOwnerComment();
        }

        /// <summary>
        /// Generates the insert at the top of the text content for the FeedItem owner as well as the control to view all comments
        /// for the given FeedItem.
        /// </summary>
        private void GenerateOwnerComment()
        {
            if (textContent == null)
            {
                return;
            }

            // Both generated paragraphs are removed before they are rebuilt, so repeated property
            // changes replace them instead of stacking copies at the top. The Contains check
            // covers the case where GenerateCommentsContent has already cleared the blocks.
            if (viewAllCommentsParagraph != null && textContent.Blocks.Contains(viewAllCommentsParagraph))
            {
                textContent.Blocks.Remove(viewAllCommentsParagraph);
            }

            if (ownerCommentParagraph != null && textContent.Blocks.Contains(ownerCommentParagraph))
            {
                textContent.Blocks.Remove(ownerCommentParagraph);
            }

            // The owner paragraph is only built when both the caption and the user name are
            // non-empty. If either is null or empty, the paragraph is dropped and the field is
            // reset to null.
            if (!string.IsNullOrEmpty(OwnerComment) && !string.IsNullOrEmpty(OwnerUserName))
            {
                ownerCommentParagraph = PrepareParagraphForOwnerComment();
            }
            else
            {
                ownerCommentParagraph = null;
            }

            if (ShowViewAllCommentsLink)
            {
                viewAllCommentsParagraph = PrepareParagraphForViewAllComments();
            }
            else
            {
                viewAllCommentsParagraph = null;
            }

            if (viewAllCommentsParagraph != null)
            {
                // Inserting the view-all link at index 0 before the owner comment, which is also
                // inserted at index 0, puts the owner comment first, the link second and the item
                // paragraphs after them. Reversing these two inserts would put the link above the
                // caption.
                textContent.Blocks.Insert(0, viewAllCommentsParagraph);
            }

            if (ownerCommentParagraph != null)
            {
                textContent.Blocks.Insert(0, ownerCommentParagraph);
            }
        }

        /// <summary>
        /// Appends the FeedItem's owner username and comment as the given item context, and returns as a <see cref="Paragraph"/> in the same 
        /// manner as GetParagraphItemTemplate.
        /// </summary>
        private Paragraph PrepareParagraphForOwnerComment()
        {
            // The owner caption goes through the same item template as the comments, with a
            // KeyValuePair<string, string> of user name and caption as its context. The template
            // therefore has to bind against Key and Value for both the owner caption and the
            // items.
            KeyValuePair<string, string> kvpComment =
                new KeyValuePair<string, string>(OwnerUserName, OwnerComment);

            Paragraph ownerComment =
                GetParagraphItemTemplate(kvpComment);

            return ownerComment;
        }

        /// <summary>
        /// Generates the paragraph layout for initiating the view all comments tap interaction.
        /// </summary>
        private Paragraph PrepareParagraphForViewAllComments()
        {
            Paragraph viewAllCommentsParagraph =
                GetContainerForItemOverride() as Paragraph;

            DependencyObject templateObject;

            if (ViewAllLinkTemplate != null)
            {
                templateObject = ViewAllLinkTemplate.LoadContent();
            }
            else
            {
                templateObject = new Paragraph();

                InlineUIContainer viewAllCommentsContainer =
                    new InlineUIContainer();

                TextBlock viewAllCommentsText = new TextBlock();

                // The default text is a composite format string in which {0} receives
                // CommentCountText. For example, "view all {0} comments" with "12" gives "view all
                // 12 comments". A null count formats as empty.
                viewAllCommentsText.Text = String.Format(ViewAllLinkText, CommentCountText);
                viewAllCommentsText.IsHitTestVisible = true;
                // TextContent_Tap recognises the link by this Tag value. Only the default link
                // gets it, so a custom ViewAllLinkTemplate must set Tag to "ViewAll" on a
                // TextBlock to raise ViewAllCommentsSelected.
                viewAllCommentsText.Tag = ViewAllTag;

                viewAllCommentsContainer.Child = viewAllCommentsText;

                (templateObject as Paragraph).Inlines.Add(viewAllCommentsContainer);
            }

            if (templateObject is FrameworkElement)
            {
                (templateObject as FrameworkElement).DataContext = String.Format(ViewAllLinkText, CommentCountText);

                InlineUIContainer viewAllCommentContainer =
                    new InlineUIContainer()
                    {
                        Child = templateObject as UIElement
                    };

                (viewAllCommentContainer.Child as FrameworkElement).IsHitTestVisible = true;
                viewAllCommentsParagraph.Inlines.Add(viewAllCommentContainer);
            }
            else if (templateObject is Paragraph)
            {
                // A Paragraph root, which includes the default link, replaces the empty container.
                // Only its InlineUIContainer children get the formatted text as DataContext.
                viewAllCommentsParagraph = templateObject as Paragraph;

                foreach (Inline inline in viewAllCommentsParagraph.Inlines)
                {
                    if (inline is InlineUIContainer)
                    {
                        ((inline as InlineUIContainer).Child as FrameworkElement).DataContext = String.Format(ViewAllLinkText, CommentCountText);
                        ((inline as InlineUIContainer).Child as FrameworkElement).IsHitTestVisible = true;
                    }
                }
            }
            else
            {
                InlineUIContainer viewAllComments =
                    new InlineUIContainer();

                ContentPresenter contentPresenter =
                    new ContentPresenter() { Content = templateObject.ToString() };

                viewAllComments.Child = contentPresenter;
                (viewAllComments.Child as FrameworkElement).IsHitTestVisible = true;

                viewAllCommentsParagraph.Inlines.Add(viewAllComments);
            }

            return viewAllCommentsParagraph;
        }

        /// <summary>
        /// Handles the tap event for the textcontent control.
        /// </summary>
        private void TextContent_Tap(object sender, GestureEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Only taps whose original source is a TextBlock are handled. Taps on other elements
            // raise no event.
            if (e.OriginalSource is TextBlock)
            {
                TextBlock source =
                    e.OriginalSource as TextBlock;

                if (source.Tag != null && source.Tag.ToString() == ViewAllTag)
                {
                    if (ViewAllCommentsSelected != null)
                    {
                        ViewAllCommentsSelected(this, EventArgs.Empty);
                    }
                }
                else if (source.DataContext is KeyValuePair<string, object>)
                {
                    KeyValuePair<string, object> kvp =
                        (KeyValuePair<string, object>)source.DataContext;

                    if (DisplayUserSelected != null)
                    {
                        if (kvp.Value is Caption)
                        {
                            DisplayUserSelected(this, new DisplayUserSelectedEventArgs((kvp.Value as Caption).User, string.Empty));
                        }
                    }
                }
                else if (source.DataContext is KeyValuePair<string, string>)
                {
                    // The owner caption's context: the owner's user name and the caption.
                    if (DisplayUserSelected != null)
                    {
                        DisplayUserSelected(this, new DisplayUserSelectedEventArgs(null, ((KeyValuePair<string, string>)source.DataContext).Key));
                    }
                }
                else
                {
                    // Any other tapped TextBlock raises DisplayUserSelected with no user and an
                    // empty name.
                    if (DisplayUserSelected != null)
                    {
                        DisplayUserSelected(this, new DisplayUserSelectedEventArgs(null, string.Empty));
                    }
                }
            }
        }

        /// <summary>
        /// Passes the event through to the event listener if there is one.
        /// </summary>
        private void ActionableTextSpan_ItemSelected(object sender, EventArgs e)
        {
            // The sender is expected to be the selected text itself. A sender of any other type
            // makes this cast throw.
            string senderString =
                (string)sender;

            //'@username'   
            if (senderString.StartsWith("@"))
            {
                string username =
                    senderString.Substring(1);

                //If we have a mention event registered, trigger it
                if (DisplayUserSelected != null)
                {
                    DisplayUserSelected(this, new DisplayUserSelectedEventArgs(null, username));
                }
            }
            //'#hashtag' 
            else if (senderString.StartsWith("#"))
            {
                string hashtag =
                    senderString.Substring(1);

                if (HashtagSelected != null)
                {
                    HashtagSelected(hashtag, EventArgs.Empty);
                }
            }
        }
        #endregion
    }
}
