/*
 * Renders a text string as WPF inlines in which words carrying @ or # segments become clickable
 * hyperlinks and everything else stays plain text. The text comes from a Binding stored in Text
 * and resolved through BindingBroker against DataContext, or else from Text or CommentText
 * directly. Changes to CommentText, DataContext or the match pattern rebuild the inlines.
 * GenerateInlines strips certain UTF-16 byte pairs, splits the text on spaces, and cuts each
 * marked word into segments by testing one character at a time against the pattern. It then
 * optionally prepends a poster-name link and sets font size 20 on each top-level inline. Clicks
 * raise ActionableTextSpanItemSelected and route the text to UserSelectedCommand or
 * HashtagSelectedCommand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using Ralrazo.NewCore;


namespace Ralrazo.Controls
{
    /// <summary>
    /// Span subclass whose Inlines collection belongs to GenerateInlines: every rebuild clears it,
    /// so inlines added from outside are lost on the next rebuild.
    /// </summary>
    public class ActionableTextSpan : Span
    {
        /// <summary>
        /// The broker created here is replaced by a fresh one on every SetContextBinding call, so
        /// it only exists until the first binding is resolved.
        /// </summary>
        public ActionableTextSpan()
        {
            bindingBroker = new BindingBroker();
        }

        #region Events

        public event EventHandler ActionableTextSpanItemSelected;

        #endregion

        #region Commands

        /// <summary>
        /// Gets or sets the hash tag selected command.
        /// </summary>
        /// <value>
        /// The hash tag selected command.
        /// </value>
        public ICommand HashtagSelectedCommand
        {
            get { return (ICommand)GetValue(HashtagSelectedCommandProperty); }
            set { SetValue(HashtagSelectedCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the user selected command.
        /// </summary>
        /// <value>
        /// The user selected command.
        /// </value>
        public ICommand UserSelectedCommand
        {
            get { return (ICommand)GetValue(UserSelectedCommandProperty); }
            set { SetValue(UserSelectedCommandProperty, value); }
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="ActionableTextMatchPattern"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActionableTextMatchPatternProperty =
            DependencyProperty.Register(
                "ActionableTextMatchPattern",
                typeof(string),
                typeof(ActionableTextSpan),
                new PropertyMetadata("[\\w]", ActionableTextMatchPattern_Changed));

        /// <summary>
        /// Identifies the <see cref="ActionableTextForeground"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActionableTextForegroundProperty =
            DependencyProperty.Register(
                "ActionableTextForeground",
                typeof(Brush),
                typeof(ActionableTextSpan),
                new PropertyMetadata((Application.Current.Resources["RalrazoBlueSolidColorBrush"] as SolidColorBrush), null));

        /// <summary>
        /// Identifies the <see cref="SelectedActionableTextForeground"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedActionableTextForegroundProperty =
            DependencyProperty.Register(
                "SelectedActionableTextForeground",
                typeof(Brush),
                typeof(ActionableTextSpan),
                new PropertyMetadata((Application.Current.Resources["SelectedName"] as SolidColorBrush), null));

        /// <summary>
        /// Identifies the DataContext dependency property.
        /// </summary>
        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register(
                "DataContext",
                typeof(object),
                typeof(ActionableTextSpan),
                new PropertyMetadata(string.Empty, DataContext_Changed));

        /// <summary>
        /// Identifies the CommentText dependency property.
        /// </summary>
        public static readonly DependencyProperty CommentTextProperty =
            DependencyProperty.Register(
                "CommentText",
                typeof(object),
                typeof(ActionableTextSpan),
                new PropertyMetadata(string.Empty, Text_Changed));


        /// <summary>
        /// Identifies the UserSelectedCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty UserSelectedCommandProperty =
            DependencyProperty.Register(
                "UserSelectedCommand",
                typeof(ICommand),
                typeof(ActionableTextSpan),
                new PropertyMetadata((PropertyChangedCallback)null));


        /// <summary>
        /// Identifies the HashtagSelectedCommand dependency property.
        /// </summary>
        public static readonly DependencyProperty HashtagSelectedCommandProperty =
            DependencyProperty.Register(
                "HashtagSelectedCommand",
                typeof(ICommand),
                typeof(ActionableTextSpan),
                new PropertyMetadata((PropertyChangedCallback)null));


        /// <summary>
        /// Identifies the PostersUsername dependency property.
        /// </summary>
        public static readonly DependencyProperty PostersUsernameDependencyProperty =
            DependencyProperty.Register(
                "PostersUsername",
                typeof(string),
                typeof(ActionableTextSpan),
                new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Identifies the IsJoined dependency property.
        /// </summary>
        public static readonly DependencyProperty IsJoinedProperty =
            DependencyProperty.Register(
                "IsJoined",
                typeof(bool),
                typeof(ActionableTextSpan),
                new PropertyMetadata((PropertyChangedCallback)null));

        #endregion

        #region Public Strings

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public object Text { get; set; }

        #endregion

        #region Dependency Property Strings

        /// <summary>
        /// Gets or sets the actionable text match pattern.
        /// </summary>
        /// <value>
        /// The actionable text match pattern.
        /// </value>
        public string ActionableTextMatchPattern
        {
            // Defaults to "[\w]". GenerateInlines tests it against single-character strings, so it
            // must describe which one character may continue an @ or # segment; an empty pattern
            // turns off link detection entirely.
            get { return (string)GetValue(ActionableTextMatchPatternProperty); }
            set { SetValue(ActionableTextMatchPatternProperty, value); }
        }

        /// <summary>
        /// Gets or sets the actionable text foreground.
        /// </summary>
        /// <value>
        /// The actionable text foreground.
        /// </value>
        public Brush ActionableTextForeground
        {
            // The default brush is read from the application resource "RalrazoBlueSolidColorBrush"
            // when the type's static fields initialize, so Application.Current must exist by then;
            // the as-cast yields null if that resource is not a SolidColorBrush.
            get { return (Brush)GetValue(ActionableTextForegroundProperty); }
            set { SetValue(ActionableTextForegroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the selected actionable text foreground.
        /// </summary>
        /// <value>
        /// The selected actionable text foreground.
        /// </value>
        public Brush SelectedActionableTextForeground
        {
            // Same default rule, using the "SelectedName" resource; it is applied as
            // MouseOverForeground on each link.
            get { return (Brush)GetValue(SelectedActionableTextForegroundProperty); }
            set { SetValue(SelectedActionableTextForegroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DataContext.
        /// </summary>
        /// <value>
        /// The DataContext.
        /// </value>
        public object DataContext
        {
            // Registered on this type with an empty-string default; a change re-runs SetText, and
            // SetContextBinding uses this value as the Source of a Binding that has none.
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CommentText.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public object CommentText
        {
            // Only read when Text is null and not a Binding; each change re-runs SetText through
            // Text_Changed.
            get { return GetValue(CommentTextProperty); }
            set { SetValue(CommentTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the PostersUsername.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string PostersUsername
        {
            // When non-empty, GenerateInlines puts it first as a semibold link followed by a
            // space; its registration has no callback, so a change shows only at the next rebuild.
            get { return (string)GetValue(PostersUsernameDependencyProperty); }
            set { SetValue(PostersUsernameDependencyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsJoined.
        /// </summary>
        /// <value>
        /// The IsJoined flag.
        /// </value>
        public bool IsJoined
        {
            // When true, @ links lose their leading @ and turn semibold, and their clicks reach
            // the IsJoined branch of InvokeItemSelected; like PostersUsername it has no change
            // callback.
            get { return (bool)GetValue(IsJoinedProperty); }
            set { SetValue(IsJoinedProperty, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the text.
        /// </summary>
        public void SetText()
        {
            // Text is a plain CLR property, so a Binding object stored in it is resolved by hand
            // here rather than by WPF.
            if (this.Text is Binding)
            {
                this.SetContextBinding();
            }
            else
            {
                // Text takes priority over CommentText; if both are null, innerText keeps whatever
                // it held from the previous call.
                if (Text != null)
                {
                    innerText = Text.ToString();
                }
                else if (CommentText != null)
                {
                    innerText = CommentText.ToString();
                }
            }

            // Runs on every path, so each call redraws from the current innerText.
            GenerateInlines();

        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Callback for CommentText; Text has no callback, so assigning Text alone shows nothing
        /// until SetText runs or another property changes.
        /// </summary>
        private static void Text_Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var actionableTextSpan = dependencyObject as ActionableTextSpan;
            if (actionableTextSpan != null)
            {
                actionableTextSpan.SetText();
            }
        }

        /// <summary>
        /// A new pattern re-tokenizes the existing innerText without re-reading Text or
        /// CommentText.
        /// </summary>
        private static void ActionableTextMatchPattern_Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var actionableTextSpan = dependencyObject as ActionableTextSpan;
            if (actionableTextSpan != null)
            {
                actionableTextSpan.GenerateInlines();
            }
        }

        private static void DataContext_Changed(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var actionableTextSpan = dependencyObject as ActionableTextSpan;
            if (actionableTextSpan != null)
            {
                actionableTextSpan.SetText();
            }
        }

        #endregion

        #region Private Strings

        /// <summary>
        /// Last resolved text; RemoveInvalidUnicode rewrites it in place on each rebuild, so later
        /// rebuilds filter already-filtered text.
        /// </summary>
        private string innerText;
        private BindingBroker bindingBroker;

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the context binding.
        /// </summary>
        private void SetContextBinding()
        {
            // A fresh broker on each call, so only the current binding is evaluated.
            this.bindingBroker = new BindingBroker();
            var b = Text as Binding;
            
            if(b == null)
            {
                return;
            }

            // An explicit Source on the Binding is kept; otherwise this span's DataContext becomes
            // its source, which modifies the Binding object itself.
            if(b.Source == null)
            {
                b.Source = DataContext;
            }

            // The broker's Value is read immediately after the binding is set, so innerText is a
            // snapshot taken at this call, not a live update.
            this.bindingBroker.SetBinding(b);

            var caption = bindingBroker.Value as Caption;

            // A Caption value contributes its Text property, any other non-null value its
            // ToString(), and null gives an empty string.
            if (caption != null)
            {
                this.innerText = this.bindingBroker.Value != null ? caption.Text : string.Empty;
            }
            else
            {
                this.innerText = this.bindingBroker.Value != null ? this.bindingBroker.Value.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Compares two consecutive bytes written as uppercase hex without leading zeros, so a
        /// single-digit byte appears as one character ("F", "E"); the four pairs are matched
        /// literally.
        /// </summary>
        private static bool CheckInvalid(string s1, string s2)
        {
            return
                   (s1 == "F" && s2 == "FE")
                || (s1 == "48" && s2 == "E")
                || (s1 == "12" && s2 == "E4")
                || (s1 == "1E" && s2 == "E4");
        }

        private void RemoveInvalidUnicode()
        {
            if (string.IsNullOrEmpty(this.innerText))
            {
                return;
            }

            // Works on the UTF-16 little-endian bytes of the text, two per code unit, rather than
            // on chars.
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(this.innerText);
            // Holds the hex of the byte just read; it starts empty, so the first byte can never
            // complete a pair.
            string previousChar = string.Empty;
            List<byte> buffer = new List<byte>();
            foreach (byte bite in bytes)
            {
                // On a match, the previous byte (already buffered) is removed and the current byte
                // is not added, so both bytes of the pair disappear.
                if (CheckInvalid(previousChar, bite.ToString("X")))
                {
                    buffer.RemoveAt(buffer.Count - 1);
                }
                else
                {
                    buffer.Add(bite);
                }

                // Updated even when the byte was dropped, so a dropped byte can still start the
                // next pair.
                previousChar = bite.ToString("X");
            }

            this.innerText = System.Text.Encoding.Unicode.GetString(buffer.ToArray(), 0, buffer.Count);
        }

        /// <summary>
        /// Generates the inlines.
        /// </summary>
        private void GenerateInlines()
        {
            // Cleared first, so when innerText or the pattern is empty, only the poster link (if
            // any) ends up in the span.
            Inlines.Clear();

            // Filtering here means every rebuild path, including a pattern change, works on the
            // cleaned text.
            RemoveInvalidUnicode();

            List<Inline> inlines = new List<Inline>();

            if (!string.IsNullOrEmpty(innerText) &&
                !string.IsNullOrEmpty(ActionableTextMatchPattern))
            {
                // Detect unactionable words and actionable user and hashtags
                var strings = innerText.Split(new string[] { " " }, StringSplitOptions.None);
                // Accumulates consecutive plain words and their spaces until a marked word forces
                // it to be flushed.
                Run normalRun = new Run();
                // The split keeps empty entries, so repeated spaces survive as empty words that
                // contribute only their separating space.
                for (int x = 0; x < strings.Length; x++)
                {
                    string s = strings[x];

                    // A word qualifies if it contains @ or # anywhere and has more than one
                    // character; a lone "@" stays plain.
                    if ((s.Contains("#") || s.Contains("@")) && s.Length > 1)
                    {
                        // Pending plain text is emitted first, so the word's segments follow it in
                        // order.
                        if (!string.IsNullOrEmpty(normalRun.Text))
                        {
                            inlines.Add(normalRun);
                            normalRun = new Run();
                        }

                        // Example with pattern "[\w]": for "hi@bob!", "hi" builds up, '@' saves it
                        // and starts "@bob", and '!' fails the pattern while a marker segment is
                        // open, so "@bob" is closed and "!" begins a plain segment, giving "hi",
                        // "@bob", "!".
                        char[] characters = s.ToCharArray();
                        List<string> localStrings = new List<string>();
                        string buffer = string.Empty;
                        bool hasAt = false;
                        foreach (var c in characters)
                        {
                            // Each marker starts a new segment, so "@a#b" yields "@a" and "#b"; a
                            // non-empty buffer is saved before being replaced.
                            if (c == '@' || c == '#')
                            {
                                if (buffer != string.Empty)
                                {
                                    localStrings.Add(buffer);
                                }

                                buffer = c.ToString(CultureInfo.InvariantCulture);

                                hasAt = true;
                            }
                            else if (Regex.IsMatch(c.ToString(CultureInfo.InvariantCulture), ActionableTextMatchPattern))
                            {
                                buffer += c;
                            }
                            else
                            {
                                // Only the first non-matching character after a marker closes the
                                // segment; later non-matching characters extend the same buffer
                                // because hasAt is then false.
                                if (hasAt)
                                {
                                    localStrings.Add(buffer);
                                    buffer = string.Empty;
                                }

                                buffer += c;

                                hasAt = false;
                            }
                        }

                        // The final buffer is never empty here, since the last character is always
                        // appended or becomes the buffer, which keeps str[0] below in range.
                        localStrings.Add(buffer);

                        foreach (var str in localStrings)
                        {
                            // A segment becomes a link only if it starts with a marker and has
                            // more after it; a bare "@" or "#" is treated as plain text.
                            if ((str[0] == '@' || str[0] == '#') && str.Length > 1)
                            {
                                Hyperlink actionableTextLink = new Hyperlink();
                                // Each link gets its own handler; links from a previous rebuild
                                // are dropped with the cleared Inlines.
                                actionableTextLink.Click += ActionableWord_Click;
                                actionableTextLink.TextDecorations = null;
                                actionableTextLink.MouseOverForeground = SelectedActionableTextForeground;
                                actionableTextLink.Foreground = ActionableTextForeground;
                                actionableTextLink.MouseOverTextDecorations = null;
                                // The link's first inline carries the segment text, which the
                                // click handlers read back as Inlines[0].
                                actionableTextLink.Inlines.Add(new Run { Text = str });
                                inlines.Add(actionableTextLink);
                            }
                            else
                            {
                                // A plain segment inside a marked word becomes its own Run at
                                // once, and the fresh normalRun then collects the space after the
                                // word.
                                normalRun.Text += str;
                                inlines.Add(normalRun);
                                normalRun = new Run();
                            }
                        }
                    }
                    else
                    {
                        // Unmarked words just extend the current plain run.
                        normalRun.Text += s;
                    }

                    if (x < strings.Length - 1)
                    {
                        normalRun.Text += " ";
                    }
                    else
                    {
                        normalRun.Text += " ";
                    }
                }

                // add the remaining normal text after the last actionable word
                if (!string.IsNullOrEmpty(normalRun.Text))
                {
                    normalRun.FontSize = 20;
                    inlines.Add(normalRun);
                }
            }

            // Filter out any Actionable objects we detect are invalid (text not starting with @ or #)
            var invalidInlines = new List<int>();
            // A Hyperlink whose text does not start with @ or # is swapped for a plain Run with
            // the same text; indices are collected first and the list length never changes, so
            // they stay valid.
            for (int x = 0; x < inlines.Count; x++)
            {
                if (!(inlines[x] is Hyperlink))
                {
                    continue;
                }

                var hlink = inlines[x] as Hyperlink;
                if (!(hlink.Inlines[0] is Run))
                {
                    continue;
                }

                var r = hlink.Inlines[0] as Run;
                if (!r.Text.StartsWith("@") && !r.Text.StartsWith("#"))
                {
                    invalidInlines.Add(x);
                }

                // The validity check above has already run for this link, so stripping the @ does
                // not mark it invalid; the link now shows, for example, "bob", which
                // InvokeItemSelected routes through its IsJoined branch.
                if (IsJoined && r.Text.StartsWith("@"))
                {
                    r.FontWeight = FontWeights.SemiBold;
                    r.Text = r.Text.Remove(0, 1);
                }
            }

            foreach (var i in invalidInlines)
            {
                var hlink = inlines[i] as Hyperlink;
                if (hlink != null)
                {
                    var r = hlink.Inlines[0] as Run;
                    if (r != null)
                    {
                        var text = r.Text;
                        inlines[i] = new Run { Text = text };
                    }
                }
            }

            // If this ActionableTextSpan has a PostersUsername set, prepend it, and make it bold and actionable
            if (!string.IsNullOrEmpty(PostersUsername))
            {
                // Inserted after the filtering pass, so the poster link is never checked for a
                // leading marker and always stays a link.
                Hyperlink postersUsernameLink = new Hyperlink();
                postersUsernameLink.Click += PostersUsername_Click;
                postersUsernameLink.FontWeight = FontWeights.SemiBold;
                postersUsernameLink.FontSize = 20;
                postersUsernameLink.TextDecorations = null;
                postersUsernameLink.MouseOverForeground = SelectedActionableTextForeground;
                postersUsernameLink.Foreground = ActionableTextForeground;
                postersUsernameLink.MouseOverTextDecorations = null;
                // The trailing space separates the name from the text; PostersUsername_Click trims
                // it off again.
                postersUsernameLink.Inlines.Add(new Run { Text = PostersUsername + " " });
                inlines.Insert(0, postersUsernameLink);
            }

            // Sets size 20 on each top-level inline, poster link and hyperlinks included, as it
            // hands them to the Span.
            foreach (var inline in inlines)
            {
                inline.FontSize = 20;
                Inlines.Add(inline);
            }

        }

        private void PostersUsername_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Hyperlink))
            {
                return;
            }

            // Only the link's first inline is read, which is the single Run created in
            // GenerateInlines.
            var r = (sender as Hyperlink).Inlines[0] as Run;
            if (r == null || UserSelectedCommand == null)
            {
                return;
            }

            // Executes with the name minus its trailing space; ActionableTextSpanItemSelected is
            // not raised for this link.
            UserSelectedCommand.Execute(r.Text.Trim());
        }

        /// <summary>
        /// Activates the Event and the matching Command of an ActionableTextSpan object
        /// </summary>
        /// <param name="selectedText"></param>
        private void InvokeItemSelected(string selectedText)
        {
            if (ActionableTextSpanItemSelected != null)
            {
                // The sender is the selected string itself, so handlers must cast sender to string
                // to read it.
                ActionableTextSpanItemSelected.Invoke(selectedText, EventArgs.Empty);
            }

            // Trim removes every leading and trailing '@', so "@bob" executes with "bob"; the
            // branches are exclusive, so at most one command runs per click.
            if (selectedText.StartsWith("@") && UserSelectedCommand != null)
            {
                UserSelectedCommand.Execute(selectedText.Trim(new[] { '@' }));
            }
            else if (selectedText.StartsWith("#") && HashtagSelectedCommand != null)
            {
                HashtagSelectedCommand.Execute(selectedText.Trim(new[] { '#' }));
            }
            else if (IsJoined && UserSelectedCommand != null)
            {
                // Reached by joined-mode mention links whose @ was stripped in GenerateInlines,
                // for example "bob".
                UserSelectedCommand.Execute(selectedText);
            }
        }

        private void ActionableWord_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Hyperlink))
            {
                return;
            }

            // The link text lives in its first inline Run; anything else there is ignored.
            var r = (sender as Hyperlink).Inlines[0] as Run;
            if (r == null)
            {
                return;
            }

            // Passes the displayed text, marker included unless joined mode removed it.
            InvokeItemSelected(r.Text);
        }

        #endregion
    }
}
