// The stand-in phone: what Android's platform and screen do for meltaza, and no more. No
// Xamarin.Forms platform for this machine is served, so this sets Xamarin.Forms going without a
// native one (platform services, a main-thread queue, device info, system resources), creates
// App and sends it start, sleep and resume, does for the pages shown what a phone's renderers do
// (platform enabled, Appearing and Disappearing, alerts and action sheets answered by the user),
// and shows the page as text after each typed command. The tests drive App through this class.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SegmentedControl.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class Phone
    {
        /// <summary>How long the queue must stay empty before the screen is drawn.</summary>
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(250);

        /// <summary>How long to wait for the app's async handlers that await no dialog.</summary>
        static readonly TimeSpan Busy = TimeSpan.FromSeconds(20);

        int running;

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly List<object> dialogs = new List<object>();
        readonly List<(string Text, string Name, Action Tap)> tappable = new List<(string, string, Action)>();
        readonly StringBuilder screen = new StringBuilder();
        List<Page> shown = new List<Page>();
        Thread mainThread;
        meltaza.App app;

        public Phone()
        {
            Device.PlatformServices = new Platform(this);
            Device.Info = new Info();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => dialogs.Add(args));
        }

        /// <summary>What the user sees now.</summary>
        public Page Shown => shown.LastOrDefault();

        /// <summary>Starts the app as the platform does, and returns the screen.</summary>
        public string Start() => Run(() => app = new meltaza.App()) + Run(() => app.SendStart());

        /// <summary>Runs one typed command, and returns what the screen showed meanwhile and after.</summary>
        public string Do(string command) => Run(() => Command(command.Trim()));

        string Run(Action action)
        {
            var saved = SynchronizationContext.Current;
            var savedOut = Console.Out;
            screen.Clear();
            var writer = new StringWriter(screen);
            Console.SetOut(writer);
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
            try
            {
                Invoke(action);
                Pump();
                Draw();
            }
            finally
            {
                Console.SetOut(savedOut);
                SynchronizationContext.SetSynchronizationContext(saved);
            }
            return screen.ToString();
        }

        void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("app error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
            }
        }

        /// <summary>
        /// Posted work, including await continuations and timer ticks, runs only inside Pump while
        /// the start or a typed command is being handled, so between commands nothing on the main
        /// thread moves, unlike an Android main looper, which keeps running.
        /// </summary>
        internal void Post(Action action) => queue.Add(action);

        /// <summary>Runs what was posted to the main thread until the app is idle.</summary>
        void Pump()
        {
            while (true)
            {
                FollowPages();
                // An async handler still running (a sign-in, say) posts its continuation later; one
                // that awaits an open dialog waits for the user instead.
                var wait = Volatile.Read(ref running) > 0 && dialogs.Count == 0 ? Busy : Quiet;
                if (!queue.TryTake(out var action, wait))
                {
                    return;
                }
                Invoke(action);
            }
        }

        /// <summary>What the renderers do when the page shown changes.</summary>
        void FollowPages()
        {
            var now = new List<Page>();
            for (Page page = app?.MainPage; page != null;)
            {
                now.Add(page);
                ((IVisualElementController)page).IsPlatformEnabled = true;
                page = page is NavigationPage navigation ? navigation.CurrentPage : page is TabbedPage tabs ? tabs.CurrentPage : null;
            }
            int same = 0;
            while (same < now.Count && same < shown.Count && now[same] == shown[same])
            {
                same++;
            }
            var old = shown;
            shown = now;
            if (same < old.Count)
            {
                old[same].SendDisappearing();
            }
            if (same < now.Count)
            {
                now[same].SendAppearing();
            }
        }

        void Command(string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : "";
            string first = words.Length > 1 ? words[1] : null;
            string rest = words.Length > 2 ? words[2] : null;
            int Number(string word) => int.Parse(word);
            if (dialogs.Count > 0 && verb != "show" && verb != "answer")
            {
                Console.WriteLine("a dialog is open: answer it first");
                return;
            }
            switch (verb)
            {
                case "show":
                    break;
                case "type":
                    var field = Find(first);
                    if (field is Entry entry) entry.Text = rest ?? "";
                    else if (field is EntryCell cell) cell.Text = rest ?? "";
                    else if (field is SearchBar bar) bar.Text = rest ?? "";
                    else Console.WriteLine("no field " + first);
                    break;
                case "tap":
                    // "tap TEXT-OR-NAME [N]": a last word that is a number picks the Nth match, counted from 1.
                    bool counted = int.TryParse(rest, out var nth);
                    string target = counted || rest == null ? first : first + " " + rest;
                    nth = counted ? nth : 1;
                    var matches = tappable.Where(t => t.Text == target || t.Name == first).ToList();
                    if (nth >= 1 && matches.Count >= nth) matches[nth - 1].Tap();
                    else Console.WriteLine("nothing to tap: " + line.Substring(4));
                    break;
                case "check":
                    if (Find(first) is RadioButton radio) radio.IsChecked = true;
                    else Console.WriteLine("no radio button " + first);
                    break;
                case "pick":
                    if (Find(first) is Picker picker) picker.SelectedIndex = Number(rest);
                    else Console.WriteLine("no picker " + first);
                    break;
                case "select":
                    var list = Visible<ListView>().FirstOrDefault();
                    if (list != null) list.SelectedItem = Items(list)[Number(first)];
                    else Console.WriteLine("no list");
                    break;
                case "search":
                    if (Visible<SearchBar>().FirstOrDefault() is SearchBar searchBar) ((ISearchBarController)searchBar).OnSearchButtonPressed();
                    else Console.WriteLine("no search bar");
                    break;
                case "segment":
                    if (Visible<SegmentedControl.FormsPlugin.Abstractions.SegmentedControl>().FirstOrDefault() is var segments && segments != null) segments.SelectedSegment = Number(first);
                    else Console.WriteLine("no segments");
                    break;
                case "tab":
                    if (shown.OfType<TabbedPage>().LastOrDefault() is TabbedPage tabbed) tabbed.CurrentPage = tabbed.Children[Number(first)];
                    else Console.WriteLine("no tabs");
                    break;
                case "answer":
                    Answer(line.Substring(6).Trim());
                    break;
                case "back":
                    // When no page handles the back button, nothing further happens here, where
                    // Android would then close the app's activity.
                    app.MainPage.SendBackButtonPressed();
                    break;
                case "sleep":
                    app.SendSleep();
                    break;
                case "resume":
                    app.SendResume();
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
        }

        void Answer(string choice)
        {
            switch (dialogs.FirstOrDefault())
            {
                case AlertArguments alert when choice == alert.Accept || choice == alert.Cancel:
                    dialogs.RemoveAt(0);
                    alert.SetResult(choice == alert.Accept);
                    break;
                case ActionSheetArguments sheet when sheet.Buttons.Contains(choice) || choice == sheet.Cancel || choice == sheet.Destruction:
                    dialogs.RemoveAt(0);
                    sheet.SetResult(choice);
                    break;
                case null:
                    Console.WriteLine("nothing to answer");
                    break;
                default:
                    Console.WriteLine("not a choice: " + choice);
                    break;
            }
        }

        Element Find(string name) => name == null ? null : Shown?.FindByName(name) as Element;

        IEnumerable<T> Visible<T>() where T : Element => Shown == null ? Enumerable.Empty<T>() : Tree(Shown).OfType<T>();

        static IEnumerable<Element> Tree(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren.SelectMany(Tree))
            {
                yield return child;
            }
        }

        static List<object> Items(ListView list) => list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        // The screen.

        Dictionary<object, string> names;
        int depth;

        void Line(string text) => screen.Append(new string(' ', 2 * depth)).AppendLine(text);

        string Named(Element element) => names.TryGetValue(element, out var name) ? " " + name : "";

        void Draw()
        {
            tappable.Clear();
            var page = Shown;
            if (page == null)
            {
                return;
            }
            names = new Dictionary<object, string>();
            foreach (var field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.GetValue(page) is Element element && !names.ContainsKey(element))
                {
                    names[element] = field.Name;
                }
            }
            depth = 0;
            screen.AppendLine("== " + string.Join(" > ", shown.Select(p => p.Title).Where(t => !string.IsNullOrEmpty(t))) + " (" + page.GetType().Name + ")");
            foreach (var item in shown.SelectMany(p => p.ToolbarItems))
            {
                Line("[toolbar] " + item.Text);
                tappable.Add((item.Text, null, () => ((IMenuItemController)item).Activate()));
            }
            if (shown.OfType<TabbedPage>().LastOrDefault() is TabbedPage tabs)
            {
                Line("tabs: " + string.Join(" | ", tabs.Children.Select((t, i) => (t == tabs.CurrentPage ? "*" : "") + i + " " + t.Title)));
            }
            if (page is ContentPage content && content.Content != null)
            {
                Draw(content.Content);
            }
            foreach (var dialog in dialogs.Take(1))
            {
                if (dialog is AlertArguments alert)
                {
                    Line("ALERT " + alert.Title + ": " + alert.Message + (alert.Accept != null ? " [" + alert.Accept + "]" : "") + (alert.Cancel != null ? " [" + alert.Cancel + "]" : ""));
                }
                else if (dialog is ActionSheetArguments sheet)
                {
                    Line("SHEET " + sheet.Title + ": " + string.Join(" ", sheet.Buttons.Select(b => "[" + b + "]")) +
                        (sheet.Destruction != null ? " [" + sheet.Destruction + "]" : "") + (sheet.Cancel != null ? " [" + sheet.Cancel + "]" : ""));
                }
            }
        }

        void Draw(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case Label label:
                    Line("label" + Named(label) + ": " + label.Text);
                    return;
                case Entry entry:
                    Line("entry" + Named(entry) + ": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text));
                    return;
                case SearchBar bar:
                    Line("search bar" + Named(bar) + ": " + bar.Text);
                    return;
                case Button button:
                    Line("[button" + Named(button) + "] " + button.Text);
                    tappable.Add((button.Text, Named(button).Trim(), button.SendClicked));
                    return;
                case ImageButton imageButton:
                    Line("[image button" + Named(imageButton) + "] " + Source(imageButton.Source));
                    tappable.Add((Source(imageButton.Source), Named(imageButton).Trim(), imageButton.SendClicked));
                    return;
                case RadioButton radio:
                    Line((radio.IsChecked ? "(x) " : "( ) ") + radio.Content + Named(radio));
                    return;
                case Picker picker:
                    Line("picker" + Named(picker) + ": " + string.Join(" | ", picker.Items) + "; picked: " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : picker.Title));
                    return;
                case Image image:
                    Line("image" + Named(image) + ": " + Source(image.Source));
                    return;
                case WebView web:
                    Line("web page: " + (web.Source as UrlWebViewSource)?.Url);
                    return;
                case ActivityIndicator busy:
                    Line(busy.IsRunning ? "(busy)" : "(idle)");
                    return;
                case SegmentedControl.FormsPlugin.Abstractions.SegmentedControl segments:
                    Line("segments: " + string.Join(" | ", segments.Children.Select((o, i) => (i == segments.SelectedSegment ? "*" : "") + i + " " + o.Text)));
                    return;
                case ListView list:
                    var items = Items(list);
                    for (int i = 0; i < items.Count; i++)
                    {
                        var cell = (Cell)list.ItemTemplate.CreateContent();
                        cell.Parent = list;
                        cell.BindingContext = items[i];
                        Line("row " + i + ":");
                        depth++;
                        Draw(cell);
                        depth--;
                    }
                    return;
                case TableView table:
                    foreach (var section in table.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                        {
                            Line("-- " + section.Title);
                        }
                        foreach (var cell in section)
                        {
                            Draw(cell);
                        }
                    }
                    return;
                case ViewCell viewCell:
                    if (!(viewCell.Parent is ListView))
                    {
                        var text = Tree(viewCell.View).OfType<Label>().Select(l => l.Text).FirstOrDefault(t => !string.IsNullOrEmpty(t));
                        tappable.Add((text, null, () => Tap(viewCell)));
                    }
                    Draw(viewCell.View);
                    return;
                case EntryCell entryCell:
                    Line("entry cell" + Named(entryCell) + " " + entryCell.Label + ": " + entryCell.Text);
                    return;
                case TextCell textCell:
                    Line("cell: " + textCell.Text);
                    tappable.Add((textCell.Text, null, () => Tap(textCell)));
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Draw(child);
            }
        }

        /// <summary>What a table view does when a cell is tapped.</summary>
        static void Tap(Cell cell) => typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cell, null);

        static string Source(ImageSource source) => (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.ToString() ?? "";

        class MainThreadContext : SynchronizationContext
        {
            readonly Phone phone;

            public MainThreadContext(Phone phone) { this.phone = phone; }

            public override void Post(SendOrPostCallback d, object state) => phone.Post(() => d(state));

            /// <summary>
            /// Send runs the callback at once on the calling thread, even off the main thread,
            /// where Android's main-thread context hands it to the main looper and waits for it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref phone.running);

            public override void OperationCompleted() => Interlocked.Decrement(ref phone.running);
        }

        class Platform : IPlatformServices
        {
            readonly Phone phone;

            public Platform(Phone phone) { this.phone = phone; }

            public bool IsInvokeRequired => Thread.CurrentThread != phone.mainThread;

            /// <summary>
            /// The theme is always Light, where an Android phone reports its system dark or light
            /// setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => phone.Post(action);

            public Ticker CreateTicker() => new NoTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
                size == NamedSize.Micro ? 10 : size == NamedSize.Small ? 12 : size == NamedSize.Large ? 18 : 14;

            /// <summary>
            /// Every view measures 100 by 20 whatever its content and constraints, where an Android
            /// renderer measures its native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            /// <summary>
            /// No request is made: every URI yields an empty stream, where the platform downloads
            /// it.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());

            /// <summary>
            /// Isolated storage is not offered here and the call throws, where Android returns the
            /// app's own store.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            /// <summary>
            /// The URI is only printed and nothing opens it, where Android hands it to another app.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);

            public void QuitApplication() => Console.WriteLine("app quit");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => phone.Post(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }), null, interval, interval);
            }
        }

        /// <summary>
        /// Enabling and disabling do nothing, so this ticker never fires and Xamarin.Forms
        /// animations get no frames, where Android drives the ticker from the display.
        /// </summary>
        class NoTicker : Ticker
        {
            protected override void DisableTimer() { }

            protected override void EnableTimer() { }
        }

        class Info : DeviceInfo
        {
            /// <summary>
            /// The screen is fixed at 1080 by 2340 pixels, which is 360 by 780 at scale 3, where a
            /// phone reports its own.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 2340);

            public override Size ScaledScreenSize => new Size(360, 780);

            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// The dictionary is empty, so styles bound through Device.Styles, such as BodyStyle,
            /// stay unset, where Android supplies them.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
