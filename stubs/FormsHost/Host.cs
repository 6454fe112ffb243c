// Stand-in for the Xamarin.Forms Android platform (the host that shows pages). It gives Forms its
// platform services on one main-thread queue, finishes animations at once, lays each shown page
// and popup out at the screen size and sends Appearing/Disappearing as the pages and popups come
// and go. For tests and the example it also does what a person does on the device (press a
// remote key, tap, type, pull to refresh) and prints the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Octane.Xam.VideoPlayer;
using Refractored.XamForms.PullToRefresh;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public sealed class Host : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        static Host current;
        readonly HashSet<Element> tracked = new HashSet<Element>();
        VisualElement focused;
        Application app;

        Host(double width, double height)
        {
            Width = width;
            Height = height;
            Queue = new MainQueue();
        }

        public MainQueue Queue { get; }
        public double Width { get; }
        public double Height { get; }

        /// <summary>How long RunUntilIdle waits for the app to settle.</summary>
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Where remote keys go; the Android head hands them to App.KeyPressed.</summary>
        public Func<Keycode, bool> KeyHandler { get; set; }

        /// <summary>Addresses the app opened in the device's browser.</summary>
        public List<Uri> OpenedUris { get; } = new List<Uri>();

        /// <summary>Starts the platform on the calling thread, which becomes the main thread.</summary>
        public static Host Start(double width, double height)
        {
            var host = new Host(width, height);
            SynchronizationContext.SetSynchronizationContext(host.Queue);
            Device.PlatformServices = host;
            Device.SetIdiom(TargetIdiom.TV);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            Ticker.SetDefault(host.CreateTicker());
            PopupNavigation.Clear();
            if (current == null)
            {
                PopupNavigation.Pushed += popup => current.Show(popup);
                PopupNavigation.Removed += popup => popup.SendDisappearing();
            }
            current = host;
            return host;
        }

        /// <summary>Starts the app and shows its main page, as the activity does.</summary>
        public void Launch(Application application)
        {
            app = application;
            Run(() =>
            {
                Track(app);
                app.SendStart();
                if (app.MainPage is NavigationPage navigation)
                {
                    navigation.Pushed += (s, e) =>
                    {
                        var stack = navigation.Navigation.NavigationStack;
                        stack[stack.Count - 2].SendDisappearing();
                        Show(e.Page);
                    };
                    navigation.Popped += (s, e) =>
                    {
                        e.Page.SendDisappearing();
                        Show(navigation.CurrentPage);
                    };
                }
                Show(app.MainPage);
            });
        }

        /// <summary>The app goes to the background, as when the activity closes.</summary>
        public void Sleep()
        {
            Run(() => app.SendSleep());
        }

        /// <summary>Focus requests of every view under root are granted, one view focused at a time.</summary>
        void Track(Element root)
        {
            if (tracked.Contains(root))
                return;
            root.DescendantAdded += (s, e) => GrantFocus(e.Element);
            GrantFocus(root);
            foreach (Element element in ((IElementController)root).Descendants())
                GrantFocus(element);
        }

        void GrantFocus(Element element)
        {
            if (!tracked.Add(element) || !(element is VisualElement view))
                return;
            view.FocusChangeRequested += (s, e) =>
            {
                if (e.Focus && focused != null && focused != view)
                    ((IElementController)focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                ((IElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.Focus);
                focused = e.Focus ? view : null;
                e.Result = true;
            };
        }

        void Show(Page page)
        {
            Track(page);
            var bounds = new Rectangle(0, 0, Width, Height);
            page.Layout(bounds);
            if (page is NavigationPage navigation)
                navigation.CurrentPage.Layout(bounds);
            page.SendAppearing();
        }

        /// <summary>Runs the action on the main thread, then the queue until the app is idle.</summary>
        public void Run(Action action)
        {
            action();
            RunUntilIdle();
        }

        /// <summary>Throws when the app is still busy after IdleTimeout.</summary>
        public void RunUntilIdle()
        {
            if (!Queue.RunUntil(() => Queue.IsIdle, IdleTimeout))
                throw new TimeoutException("The app is still busy after " + IdleTimeout.TotalSeconds + " s.");
        }

        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            return Queue.RunUntil(condition, timeout);
        }

        public Page TopPage
        {
            get
            {
                Page page = app.MainPage;
                return page is NavigationPage navigation ? navigation.CurrentPage : page;
            }
        }

        // What a person does on the device.

        public bool PressKey(Keycode key)
        {
            bool handled = false;
            Run(() => handled = KeyHandler(key));
            return handled;
        }

        /// <summary>
        /// Taps the element named so (x:Name or shown text) that answers a tap, the n-th one where
        /// several do. A tap on a view without a tap of its own reaches the view around it.
        /// </summary>
        public void Tap(string name, int occurrence = 1)
        {
            Action tap = Matches(name).Select(TapOf).Where(t => t != null).Skip(occurrence - 1).FirstOrDefault();
            if (tap == null)
                throw new ArgumentException("Nothing named " + name + " on the screen answers a tap.");
            Run(tap);
        }

        static Action TapOf(Element element)
        {
            for (Element target = element; target != null; target = target.Parent)
            {
                if (target is Button button)
                    return () => button.SendClicked();
                var view = target as View;
                var taps = view == null ? new List<TapGestureRecognizer>() : view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                    return () => taps.ForEach(tap => tap.SendTapped(view));
            }
            return null;
        }

        public void Type(string name, string text)
        {
            var entry = Find(name, 1) as InputView ?? throw new ArgumentException(name + " is not a text field.");
            Run(() => entry.Text = text);
        }

        /// <summary>Pulls a pull-to-refresh layout down.</summary>
        public void Pull(string name)
        {
            var layout = Find(name, 1) as PullToRefreshLayout ?? throw new ArgumentException(name + " cannot be pulled.");
            Run(() =>
            {
                if (layout.IsPullToRefreshEnabled && layout.RefreshCommand != null)
                    layout.RefreshCommand.Execute(null);
            });
        }

        public T Find<T>(string name, int occurrence = 1) where T : Element
        {
            return (T)Find(name, occurrence);
        }

        Element Find(string name, int occurrence)
        {
            Element match = Matches(name).Skip(occurrence - 1).FirstOrDefault();
            if (match == null)
                throw new ArgumentException("Nothing named " + name + " is on the screen.");
            return match;
        }

        IEnumerable<Element> Matches(string name)
        {
            return Screens().SelectMany(Descendants).Where(e => e.StyleId == name || ShownText(e) == name).ToList();
        }

        /// <summary>The open popups, topmost first, then the page under them.</summary>
        IEnumerable<Page> Screens()
        {
            return PopupNavigation.PopupStack.Reverse().Cast<Page>().Concat(new[] { TopPage });
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                foreach (Element descendant in Descendants(child))
                    yield return descendant;
        }

        // The screen as text: each visible element with its name, text, image and focus.

        public string Screen()
        {
            var text = new StringBuilder();
            Write(text, TopPage, 0);
            foreach (PopupPage popup in PopupNavigation.PopupStack)
                Write(text, popup, 0);
            return text.ToString();
        }

        static void Write(StringBuilder text, Element element, int depth)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity == 0))
                return;
            string details = Details(element);
            // Containers show only what they carry (a frame its focus); named controls always show.
            bool shown = element is Page || details.Length > 0 || (!string.IsNullOrEmpty(element.StyleId) && !(element is Layout) && !(element is BoxView));
            if (shown)
                text.Append(' ', depth * 2).Append(element.GetType().Name)
                    .Append(string.IsNullOrEmpty(element.StyleId) ? "" : " " + element.StyleId).Append(details).AppendLine();
            foreach (Element child in ((IElementController)element).LogicalChildren)
                Write(text, child, shown ? depth + 1 : depth);
        }

        static string Details(Element element)
        {
            var details = new StringBuilder();
            string shownText = ShownText(element);
            if (element is InputView input)
                details.Append(" entry \"").Append(input is Entry entry && entry.IsPassword ? new string('*', (input.Text ?? "").Length) : input.Text).Append('"');
            else if (shownText != null)
                details.Append(" \"").Append(shownText).Append('"');
            PropertyInfo source = element.GetType().GetProperty("Source");
            object value = source == null ? null : source.GetValue(element);
            if (value is FileImageSource file && !string.IsNullOrEmpty(file.File))
                details.Append(" image ").Append(file.File);
            else if (value is UriImageSource uri)
                details.Append(" image ").Append(uri.Uri);
            else if (value is string address && address.Length > 0)
                details.Append(" source ").Append(address);
            if (element is VideoPlayer player)
                details.Append(player.IsPlaying ? " playing " : " paused ").Append(player.CurrentTime.ToString(@"hh\:mm\:ss"));
            if (element is VisualElement focusable && focusable.IsFocused)
                details.Append(" focused");
            if (element is ActivityIndicator indicator && indicator.IsRunning)
                details.Append(" busy");
            if (element is Frame frame && frame.BorderColor != Color.Default && frame.BorderColor.A > 0)
                details.Append(" <focus>");
            if (element is VisualElement visual && !visual.IsEnabled)
                details.Append(" disabled");
            return details.ToString();
        }

        static string ShownText(Element element)
        {
            if (element is Label label)
                return label.Text;
            if (element is Button button)
                return button.Text;
            return null;
        }

        // IPlatformServices

        public bool IsInvokeRequired => Thread.CurrentThread != Queue.Thread;

        public void BeginInvokeOnMainThread(Action action)
        {
            Queue.Enqueue(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Queue.AddTimer(interval, callback);
        }

        public Ticker CreateTicker()
        {
            return new InstantTicker(Queue);
        }

        /// <summary>The device's browser: the address is recorded and printed.</summary>
        public void OpenUriAction(Uri uri)
        {
            OpenedUris.Add(uri);
            Console.WriteLine("[browser] " + uri);
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 18;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(Path.GetTempPath(), "forms-host-store"));

        public string RuntimePlatform => Device.Android;

        public void QuitApplication()
        {
        }

        /// <summary>Views have no native part here: their size is what they request.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(0, 0));
        }

        /// <summary>The store UriImageSource keeps its cache in: a folder on this machine.</summary>
        sealed class FolderStore : IIsolatedStorageFile
        {
            readonly string root;

            public FolderStore(string root)
            {
                this.root = root;
                Directory.CreateDirectory(root);
            }

            string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Ends every animation at its first tick.</summary>
        sealed class InstantTicker : Ticker
        {
            readonly MainQueue queue;
            bool enabled;

            public InstantTicker(MainQueue queue)
            {
                this.queue = queue;
            }

            protected override void EnableTimer()
            {
                enabled = true;
                queue.Enqueue(Tick);
            }

            protected override void DisableTimer()
            {
                enabled = false;
            }

            void Tick()
            {
                if (!enabled)
                    return;
                SendFinish();
                if (enabled)
                    queue.Enqueue(Tick);
            }
        }
    }
}
