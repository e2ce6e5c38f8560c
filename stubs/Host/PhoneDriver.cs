// The phone's part of a run: starts the server stand-in (unless RALRAZO_API names one), starts the app
// as the phone does, and gives it a text screen and a finger. The Host's command loop and the tests
// both drive the app through this class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Ralrazo.Server;

namespace Ralrazo.Host
{
    public sealed class PhoneDriver : IDisposable
    {
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        private readonly object messageLock = new object();
        private readonly List<string> messages = new List<string>();
        private readonly List<string> errors = new List<string>();
        private PendingMessage pending;
        private int quietPoolThreads;
        private ApiServer server;

        private static int requestsInFlight;
        private static long lastAnswer;
        private static IDisposable httpWatch;

        private PhoneDriver()
        {
        }

        /// <summary>
        /// Gets or sets the answer every message box gets at once; null leaves a box open until
        /// <see cref="Answer"/> is called (the Host's ok / cancel).
        /// </summary>
        public MessageBoxResult? AutoAnswer { get; set; }

        /// <summary>Gets the texts of every message box shown so far, oldest first.</summary>
        public IList<string> Messages
        {
            get
            {
                lock (this.messageLock)
                {
                    return this.messages.ToArray();
                }
            }
        }

        /// <summary>Gets the exceptions the app did not handle.</summary>
        public IList<string> Errors
        {
            get
            {
                lock (this.messageLock)
                {
                    return this.errors.ToArray();
                }
            }
        }

        public ApiServer Server
        {
            get { return this.server; }
        }

        private static Dispatcher UI
        {
            get { return Deployment.Current.Dispatcher; }
        }

        /// <summary>
        /// Waits (10 s at most) until the work an app left running, such as its tile agent's downloads
        /// and their writes, is over: no request in flight, no pool work queued, the last answer 300 ms old.
        /// </summary>
        public static void WaitForLeftWork()
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            for (int quietRounds = 0; quietRounds < 2 && DateTime.UtcNow < end; Thread.Sleep(100))
            {
                bool quiet = Volatile.Read(ref requestsInFlight) == 0 && ThreadPool.PendingWorkItemCount == 0
                    && Stopwatch.GetElapsedTime(Interlocked.Read(ref lastAnswer)) > Quiet;
                quietRounds = quiet ? quietRounds + 1 : 0;
            }
        }

        /// <summary>
        /// Removes this phone's store: a fresh phone.
        /// </summary>
        public static void WipeStore()
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    store.Remove();
                }
            }
            finally
            {
                // A fresh phone's store has the start tiles' folder at once (also when a write kept
                // the removal from ending and the caller tries again).
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    store.CreateDirectory("Shared/ShellContent");
                }
            }

            IsolatedStorageSettings.Reset();
            Microsoft.Phone.Scheduler.ScheduledActionService.Reset();
        }

        /// <summary>
        /// Starts the server stand-in in-process (unless RALRAZO_API is set) and the app.
        /// </summary>
        public static PhoneDriver Start(MessageBoxResult? autoAnswer = null)
        {
            // Pool threads busy before the app starts (a test runner's own) are not the app's work.
            PhoneDriver driver = new PhoneDriver { AutoAnswer = autoAnswer, quietPoolThreads = BusyPoolThreads() };
            WatchHttp();
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RALRAZO_API")))
            {
                driver.server = ApiServer.Start();
                Environment.SetEnvironmentVariable("RALRAZO_API", driver.server.BaseUrl);
            }

            // The phone's HTTP stack (outside hosts lead to the server stand-in), and where the crash
            // reports go.
            PhoneNetwork.Register(Environment.GetEnvironmentVariable("RALRAZO_API"));
            CrashReporting.CrashSender.ServerUri = new Uri(Environment.GetEnvironmentVariable("RALRAZO_API").TrimEnd('/') + "/crash_reports/");

            // The folder of the start tiles' images, which the phone's store always has.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory("Shared/ShellContent");
            }

            // The app reads its manifest from its own folder, as on the phone.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            MessageBox.Ask = driver.Ask;
            // An OK answer becomes the left button and any other answer the right button, so a
            // custom box here never gives None, which the Windows Phone Toolkit's CustomMessageBox
            // returns when the box is dismissed without a button, as by the back key.
            CustomMessageBox.Ask = box => driver.Ask(box.Message, box.Caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK
                ? CustomMessageBoxResult.LeftButton
                : CustomMessageBoxResult.RightButton;

            UI.Invoke(() =>
            {
                new App();
                Application.Current.UnhandledException += (sender, e) =>
                {
                    lock (driver.messageLock)
                    {
                        driver.errors.Add(e.ExceptionObject.ToString());
                    }
                };
                PhoneApplicationService.Current.RaiseLaunching();
            });
            driver.Wait();
            return driver;
        }

        /// <summary>
        /// Lets pending network and UI work finish: until the app is idle (or waits for an answer).
        /// </summary>
        public void Wait(double seconds = 30)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            int idleRounds = 0;
            while (DateTime.UtcNow < end && idleRounds < 2)
            {
                if (this.PendingMessage != null)
                {
                    return;
                }

                // An answer's body is read and handled on pool threads after its headers arrive.
                bool idle = UI.WaitForIdle(Quiet, TimeSpan.FromSeconds(1)) && Volatile.Read(ref requestsInFlight) == 0
                    && Stopwatch.GetElapsedTime(Interlocked.Read(ref lastAnswer)) > Quiet && BusyPoolThreads() <= this.quietPoolThreads;
                idleRounds = idle ? idleRounds + 1 : 0;
            }
        }

        /// <summary>Gets the text of the message box waiting for an answer, or null.</summary>
        public string PendingMessage
        {
            get
            {
                PendingMessage box = this.pending;
                return box == null ? null : box.Text;
            }
        }

        /// <summary>Answers the message box that waits.</summary>
        public void Answer(MessageBoxResult result)
        {
            PendingMessage box = this.pending;
            if (box == null)
            {
                throw new InvalidOperationException("no message box is open");
            }

            this.pending = null;
            box.Result = result;
            box.Answered.Set();
            this.Wait();
        }

        public PhoneApplicationFrame Frame
        {
            get { return this.OnUI(() => Application.Current.RootVisual as PhoneApplicationFrame ?? Ralrazo.App.RootFrame); }
        }

        /// <summary>Gets the page shown now.</summary>
        public PhoneApplicationPage Page
        {
            get { return this.OnUI(() => this.Frame.Content as PhoneApplicationPage); }
        }

        /// <summary>
        /// Taps the named element, item i of a named list, or the element named CHILD inside either;
        /// a CHILD that names nothing is the text of an element, link or run in it (a link is clicked).
        /// A tap on a disabled control, or inside one, is refused.
        /// </summary>
        public void Tap(string name, int? index = null, string child = null)
        {
            this.Do(() =>
            {
                object target = this.FindTarget(name, index, child);
                if (target is Hyperlink)
                {
                    ((Hyperlink)target).PerformClick();
                }
                else if (!((UIElement)target).PerformTap())
                {
                    throw new InvalidOperationException((index == null ? name : name + "[" + index + "]") + (child == null ? string.Empty : " " + child) + " is disabled");
                }
            });
        }

        public void DoubleTap(string name, int? index = null, string child = null)
        {
            this.Do(() => ((UIElement)this.FindTarget(name, index, child)).PerformDoubleTap());
        }

        public void Type(string name, string text)
        {
            this.Do(() =>
            {
                FrameworkElement element = this.Find(name);
                if (!(element is TextBox) && !(element is PasswordBox))
                {
                    // A text control of the app's own: its visible text or password box.
                    element = FindInput(element) ?? element;
                }

                if (element is PasswordBox)
                {
                    ((PasswordBox)element).Password = text;
                }
                else
                {
                    ((TextBox)element).Text = text;
                }
            });
        }

        public void Check(string name, bool isChecked)
        {
            this.Do(() => ((ToggleButton)this.Find(name)).IsChecked = isChecked);
        }

        public void Select(string name, int index)
        {
            this.Do(() => ((Selector)this.Find(name)).SelectedIndex = index);
        }

        public void AppBar(string text)
        {
            this.Do(() =>
            {
                IApplicationBar bar = this.Page.ApplicationBar;
                ApplicationBarMenuItem item = bar == null ? null : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>())
                    .FirstOrDefault(i => string.Equals(i.Text, text, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                {
                    throw new InvalidOperationException("no app bar item " + text);
                }

                item.PerformClick();
            });
        }

        public void Browse(string name, string url)
        {
            this.Do(() => ((WebBrowser)this.Find(name)).Navigate(new Uri(url, UriKind.RelativeOrAbsolute)));
        }

        /// <summary>The phone opens the app with this URI (a deep link, a share from Photos).</summary>
        public void Open(string uri)
        {
            string target = uri.StartsWith("/", StringComparison.Ordinal) ? uri : "/Protocol?encodedLaunchUri=" + Uri.EscapeDataString(uri);
            this.Do(() => this.Frame.NavigateFromOutside(new Uri(target, UriKind.Relative)));
        }

        /// <summary>The hardware back key; false when the app closed.</summary>
        public bool Back()
        {
            bool open = true;
            this.Do(() => open = this.Frame.PressBack());
            return open;
        }

        /// <summary>The app is closed by the user.</summary>
        public void Close()
        {
            if (this.pending != null)
            {
                this.Answer(MessageBoxResult.Cancel);
            }

            UI.Invoke(() => PhoneApplicationService.Current.RaiseClosing());
        }

        /// <summary>Gets the screen as text.</summary>
        public string Screen()
        {
            return this.OnUI(() =>
            {
                StringBuilder text = new StringBuilder();
                PhoneApplicationPage page = this.Frame.Content as PhoneApplicationPage;
                text.AppendLine("== " + (page == null ? "(no page)" : page.GetType().Name));
                if (page != null)
                {
                    Describe(page, text, "  ");
                    IApplicationBar bar = page.ApplicationBar;
                    if (bar != null && (bar.Buttons.Count > 0 || bar.MenuItems.Count > 0))
                    {
                        text.AppendLine("  app bar: " + string.Join(" | ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(ItemText))
                            + (bar.MenuItems.Count > 0 ? "  menu: " + string.Join(" | ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(ItemText)) : string.Empty));
                    }
                }

                if (this.pending != null)
                {
                    text.AppendLine("  message box: \"" + this.pending.Text + "\" (ok / cancel)");
                }

                foreach (object task in LaunchedTasks.All)
                {
                    text.AppendLine("  launched: " + task);
                }

                if (Windows.Phone.System.UserProfile.LockScreen.GetImageUri() != null)
                {
                    text.AppendLine("  lock screen: " + Windows.Phone.System.UserProfile.LockScreen.GetImageUri());
                }

                CycleTileData tile = ShellTile.ActiveTiles.First().Data as CycleTileData;
                if (tile != null && tile.CycleImages != null && tile.CycleImages.Any())
                {
                    text.AppendLine("  tile: " + tile.Title + ", cycling " + string.Join(" ", tile.CycleImages));
                }

                return text.ToString();
            });
        }

        public void Dispose()
        {
            MessageBox.Ask = null;
            CustomMessageBox.Ask = null;
            if (this.server != null)
            {
                this.server.Dispose();
                Environment.SetEnvironmentVariable("RALRAZO_API", null);
            }
        }

        /// <summary>
        /// Counts the app's HTTP requests in flight (they run off the UI thread), from the events
        /// .NET's HTTP stack reports.
        /// </summary>
        private static void WatchHttp()
        {
            if (httpWatch != null)
            {
                return;
            }

            httpWatch = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                        {
                            Interlocked.Increment(ref requestsInFlight);
                        }
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                        {
                            Interlocked.Decrement(ref requestsInFlight);
                            Interlocked.Exchange(ref lastAnswer, Stopwatch.GetTimestamp());
                        }
                    }));
                }
            }));
        }

        private static int BusyPoolThreads()
        {
            int available, availableIo, max, maxIo;
            ThreadPool.GetAvailableThreads(out available, out availableIo);
            ThreadPool.GetMaxThreads(out max, out maxIo);
            return max - available;
        }

        private static string ItemText(ApplicationBarMenuItem item)
        {
            return "[" + item.Text + "]" + (item.IsEnabled ? string.Empty : " (disabled)");
        }

        private static void Describe(DependencyObject node, StringBuilder text, string indent)
        {
            int count = VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(node, i);
                UIElement element = child as UIElement;
                if (element != null && element.Visibility != Visibility.Visible)
                {
                    continue;
                }

                FrameworkElement named = child as FrameworkElement;
                if (named != null && !string.IsNullOrEmpty(named.Name) && !(child is Panel && State(child) == null))
                {
                    text.AppendLine(indent + named.Name + " [" + child.GetType().Name + "]" + State(child)
                        + (child is Control && !((Control)child).IsEnabled ? " (disabled)" : string.Empty));
                }

                var map = child as Microsoft.Phone.Maps.Controls.Map;
                if (map != null)
                {
                    // Each pin, where it stands.
                    Microsoft.Phone.Maps.Controls.MapOverlay[] pins = map.Layers.SelectMany(layer => layer).ToArray();
                    for (int n = 0; n < pins.Length; n++)
                    {
                        text.AppendLine(indent + string.Format(CultureInfo.InvariantCulture, "  [{0}] {1:0.####},{2:0.####}", n, pins[n].GeoCoordinate.Latitude, pins[n].GeoCoordinate.Longitude));
                    }
                }

                ItemsControl list = child as ItemsControl;
                if (list != null && list.Template == null && !(child is Selector && child is Pivot))
                {
                    if (child is LongListSelector)
                    {
                        // The list's header (its first child) shows above its items.
                        Describe(VisualTreeHelper.GetChild(child, 0), text, indent + "  ");
                    }

                    for (int n = 0; n < list.Items.Count; n++)
                    {
                        DependencyObject container = list.ItemContainerGenerator.ContainerFromIndex(n);
                        text.AppendLine(indent + "  [" + n + "] " + (container == null ? Convert.ToString(list.Items[n]) : string.Join(" ", Texts(container))));
                    }

                    continue;
                }

                Describe(child, text, indent);
            }
        }

        private static string State(DependencyObject element)
        {
            if (element is TextBlock)
            {
                return ": " + ((TextBlock)element).Text;
            }

            if (element is TextBox)
            {
                return ": \"" + ((TextBox)element).Text + "\"";
            }

            if (element is PasswordBox)
            {
                return ": " + new string('*', (((PasswordBox)element).Password ?? string.Empty).Length);
            }

            if (element is ToggleButton)
            {
                return (((ToggleButton)element).IsChecked == true ? " (checked)" : " (unchecked)") + ContentText((ContentControl)element);
            }

            var listBox = element as ListBox;
            if (listBox != null && listBox.SelectionMode == SelectionMode.Multiple)
            {
                return " (selected " + string.Join(",", listBox.SelectedItems.Cast<object>().Select(item => listBox.Items.IndexOf(item))) + ")";
            }

            if (element is Selector)
            {
                return " (selected " + ((Selector)element).SelectedIndex + ")";
            }

            if (element is ContentControl)
            {
                return ContentText((ContentControl)element);
            }

            if (element is RichTextBox)
            {
                string rich = RichText((RichTextBox)element);
                return rich.Length == 0 ? null : ": " + rich;
            }

            var map = element as Microsoft.Phone.Maps.Controls.Map;
            if (map != null)
            {
                // Where the map looks, and how many overlays (pins, clusters) its layers hold.
                return string.Format(CultureInfo.InvariantCulture, ": center {0:0.####},{1:0.####} zoom {2} overlays {3}",
                    map.Center == null ? 0 : map.Center.Latitude, map.Center == null ? 0 : map.Center.Longitude, map.ZoomLevel, map.Layers.Sum(layer => layer.Count));
            }

            if (element is WebBrowser)
            {
                // The page's text, with each form field shown as [name=value].
                string page = ((WebBrowser)element).SaveToString() ?? string.Empty;
                page = Regex.Replace(page, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                page = Regex.Replace(page, "<input[^>]*name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\"[^>]*>", " [$1=$2] ");
                page = Regex.Replace(Regex.Replace(page, "<[^>]*>", " "), "\\s+", " ").Trim();
                return page.Length == 0 ? null : ": " + System.Net.WebUtility.HtmlDecode(page);
            }

            return null;
        }

        private static string ContentText(ContentControl control)
        {
            return control.Content is string ? ": " + control.Content : string.Empty;
        }

        private static IEnumerable<string> Texts(DependencyObject node)
        {
            if (node is UIElement && ((UIElement)node).Visibility != Visibility.Visible)
            {
                yield break;
            }

            string own = node is RichTextBox ? RichText((RichTextBox)node) : OwnText(node);
            if (!string.IsNullOrEmpty(own))
            {
                yield return own;
            }

            if (node is RichTextBox)
            {
                // Its children are the elements in its text, read with it.
                yield break;
            }

            int count = VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < count; i++)
            {
                foreach (string inner in Texts(VisualTreeHelper.GetChild(node, i)))
                {
                    yield return inner;
                }
            }
        }

        private static string OwnText(DependencyObject node)
        {
            return node is TextBlock ? ((TextBlock)node).Text : node is ContentControl && ((ContentControl)node).Content is string ? (string)((ContentControl)node).Content : null;
        }

        /// <summary>The text of a rich text box: a paragraph's runs, links and elements in order, paragraphs joined by " | ".</summary>
        private static string RichText(RichTextBox box)
        {
            return string.Join(" | ", box.Blocks.OfType<Paragraph>().Select(p => Plain(InlineText(p.Inlines))).Where(p => p.Length > 0));
        }

        private static string InlineText(IEnumerable<Inline> inlines)
        {
            StringBuilder text = new StringBuilder();
            foreach (Inline inline in inlines)
            {
                if (inline is Run)
                {
                    text.Append(((Run)inline).Text);
                }
                else if (inline is Span)
                {
                    text.Append(InlineText(((Span)inline).Inlines));
                }
                else if (inline is LineBreak)
                {
                    text.Append(' ');
                }
                else if (inline is InlineUIContainer && ((InlineUIContainer)inline).Child != null)
                {
                    text.Append(string.Join(" ", Texts(((InlineUIContainer)inline).Child)));
                }
            }

            return text.ToString();
        }

        private static string Plain(string text)
        {
            return Regex.Replace(text ?? string.Empty, "\\s+", " ").Trim();
        }

        /// <summary>
        /// The first visible element, hyperlink or run inside node whose text is the given one (a
        /// trailing separator comma aside); for a run, the rich text box it is in.
        /// </summary>
        private static object FindByText(DependencyObject node, string text)
        {
            if (node is UIElement && ((UIElement)node).Visibility != Visibility.Visible)
            {
                return null;
            }

            if (SameText(OwnText(node), text))
            {
                return node;
            }

            RichTextBox box = node as RichTextBox;
            if (box != null)
            {
                return box.Blocks.OfType<Paragraph>().Select(p => FindByText(p.Inlines, box, text)).FirstOrDefault(found => found != null);
            }

            int count = VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < count; i++)
            {
                object found = FindByText(VisualTreeHelper.GetChild(node, i), text);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static object FindByText(IEnumerable<Inline> inlines, RichTextBox box, string text)
        {
            foreach (Inline inline in inlines)
            {
                object found = null;
                if (inline is Hyperlink && SameText(InlineText(((Hyperlink)inline).Inlines), text))
                {
                    found = inline;
                }
                else if (inline is Run && SameText(((Run)inline).Text, text))
                {
                    found = box;
                }
                else if (inline is Span)
                {
                    found = FindByText(((Span)inline).Inlines, box, text);
                }
                else if (inline is InlineUIContainer && ((InlineUIContainer)inline).Child != null)
                {
                    found = FindByText(((InlineUIContainer)inline).Child, text);
                }

                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static bool SameText(string shown, string text)
        {
            return shown != null && Plain(shown).TrimEnd(',') == text;
        }

        private MessageBoxResult Ask(string text, string caption, MessageBoxButton buttons)
        {
            lock (this.messageLock)
            {
                this.messages.Add(text);
            }

            if (this.AutoAnswer.HasValue)
            {
                return buttons == MessageBoxButton.OK ? MessageBoxResult.OK : this.AutoAnswer.Value;
            }

            PendingMessage box = new PendingMessage { Text = string.IsNullOrEmpty(caption) ? text : caption + ": " + text };
            this.pending = box;
            box.Answered.Wait();
            return buttons == MessageBoxButton.OK ? MessageBoxResult.OK : box.Result;
        }

        /// <summary>
        /// Runs on the UI thread; while that thread waits for a message box answer, on this one.
        /// </summary>
        private T OnUI<T>(Func<T> function)
        {
            return this.pending != null ? function() : UI.Invoke(function);
        }

        private void Do(Action action)
        {
            if (this.pending != null)
            {
                // The phone takes no other input while a message box waits.
                throw new InvalidOperationException("a message box is open: answer it (ok / cancel)");
            }

            // Queued, not waited for: the action may open a message box that waits for an answer.
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            {
                UI.BeginInvoke(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                while (!done.Wait(50) && this.pending == null)
                {
                }
            }

            this.Wait();
            if (failure != null)
            {
                throw failure;
            }
        }

        private FrameworkElement Find(string name)
        {
            // An element on the screen goes before one of the same name that is hidden (another tab's).
            DependencyObject page = this.Frame.Content as DependencyObject;
            FrameworkElement found = Find(page, name, true) ?? Find(page, name, false);
            if (found == null)
            {
                throw new InvalidOperationException("nothing named " + name + " on the screen");
            }

            return found;
        }

        private static FrameworkElement Find(DependencyObject node, string name, bool shownOnly)
        {
            if (node == null || (shownOnly && node is UIElement && ((UIElement)node).Visibility != Visibility.Visible))
            {
                return null;
            }

            FrameworkElement element = node as FrameworkElement;
            if (element != null && element.Name == name)
            {
                return element;
            }

            int count = VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement found = Find(VisualTreeHelper.GetChild(node, i), name, shownOnly);
                if (found != null)
                {
                    return found;
                }
            }

            // A long press opens an element's context menu: its items can be tapped too.
            return node is UIElement ? Find(ContextMenuService.GetContextMenu(node), name, shownOnly) : null;
        }

        private static FrameworkElement FindInput(DependencyObject node)
        {
            int count = VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(node, i);
                if (child is UIElement && ((UIElement)child).Visibility != Visibility.Visible)
                {
                    continue;
                }

                if (child is TextBox || child is PasswordBox)
                {
                    return (FrameworkElement)child;
                }

                FrameworkElement found = FindInput(child);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private object FindTarget(string name, int? index, string child)
        {
            FrameworkElement element = this.Find(name);
            DependencyObject container = element;
            var map = element as Microsoft.Phone.Maps.Controls.Map;
            if (index != null && map != null)
            {
                // A map's item i is its pin i, as the screen lists them.
                container = map.Layers.SelectMany(layer => layer).Select(pin => pin.Content as DependencyObject).ElementAtOrDefault(index.Value);
                if (container == null)
                {
                    throw new InvalidOperationException(name + " has no pin " + index);
                }
            }
            else if (index != null)
            {
                ItemsControl list = (ItemsControl)element;
                container = list.ItemContainerGenerator.ContainerFromIndex(index.Value);
                if (container == null)
                {
                    throw new InvalidOperationException(name + " has no item " + index);
                }
            }

            if (child == null)
            {
                return container;
            }

            object target = (object)Find(container, child, false) ?? FindByText(container, child);
            if (target == null)
            {
                throw new InvalidOperationException((index == null ? name : "item " + index + " of " + name) + " has nothing named or reading " + child);
            }

            return target;
        }
    }

    internal sealed class Observer<T> : IObserver<T>
    {
        private readonly Action<T> onNext;

        public Observer(Action<T> onNext)
        {
            this.onNext = onNext;
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }

        public void OnNext(T value)
        {
            this.onNext(value);
        }
    }

    internal sealed class PendingMessage
    {
        public PendingMessage()
        {
            this.Answered = new ManualResetEventSlim(false);
        }

        public string Text { get; set; }

        public ManualResetEventSlim Answered { get; private set; }

        public MessageBoxResult Result { get; set; }
    }
}
