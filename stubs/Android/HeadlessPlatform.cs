// Stands in for what Xamarin.Forms.Platform.Android does around the shared app when there is no screen:
// the platform services on the main looper (Forms.Init), the platform that shows the pages (IsPlatformEnabled,
// renderers, Appearing/Disappearing, layout to the screen size) and the popup manager that shows
// DisplayAlert / DisplayActionSheet / DisplayPromptAsync, whose dialogs wait here until the device answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public enum DialogKind { Alert, ActionSheet, Prompt }

    /// <summary>An alert, action sheet or prompt the app shows and awaits.</summary>
    public sealed class PendingDialog
    {
        readonly Action<object> setResult;

        internal PendingDialog(DialogKind kind, Page page, string title, string message, string accept, string cancel,
            string destruction, IEnumerable<string> buttons, string placeholder, string initialValue, Action<object> setResult)
        {
            Kind = kind;
            Page = page;
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = (buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
            Placeholder = placeholder;
            InitialValue = initialValue;
            this.setResult = setResult;
        }

        public DialogKind Kind { get; }
        public Page Page { get; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IReadOnlyList<string> Buttons { get; }
        public string Placeholder { get; }
        public string InitialValue { get; }

        /// <summary>
        /// Alert: the Accept or Cancel text (true / false). Action sheet: one of its buttons, Cancel or Destruction.
        /// Prompt: the text typed, confirmed with Accept. The answer reaches the app on the main looper.
        /// </summary>
        public void Answer(string text)
        {
            switch (Kind)
            {
                case DialogKind.Alert:
                    if (text != null && text == Accept)
                        Close(true);
                    else if (text != null && text == Cancel)
                        Close(false);
                    else
                        throw new ArgumentException("The alert offers only: " + string.Join(", ", new[] { Accept, Cancel }.Where(b => b != null)));
                    break;
                case DialogKind.ActionSheet:
                    if (text == null || !(Buttons.Contains(text) || text == Cancel || text == Destruction))
                        throw new ArgumentException("The action sheet offers only: " + string.Join(", ", Buttons.Concat(new[] { Destruction, Cancel }).Where(b => b != null)));
                    Close(text);
                    break;
                default:
                    Close(text ?? "");
                    break;
            }
        }

        /// <summary>Closes it as the Cancel button (an alert gives false, a sheet its Cancel text, a prompt null).</summary>
        public void Dismiss()
        {
            if (Kind == DialogKind.Alert)
                Close(false);
            else if (Kind == DialogKind.ActionSheet)
                Close(Cancel);
            else
                Close(null);
        }

        void Close(object result) => Looper.MainLooper.Post(() =>
        {
            if (HeadlessPlatform.RemoveDialog(this))
                setResult(result);
        });
    }

    /// <summary>The headless Forms platform, and what a driver (the device, tests) reads and does through it.</summary>
    public static class HeadlessPlatform
    {
        static readonly object subscriber = new object();
        static readonly List<PendingDialog> dialogs = new List<PendingDialog>();
        static readonly HashSet<Page> hooked = new HashSet<Page>();
        static List<Page> shown = new List<Page>();
        static bool visible, refreshQueued, subscribed;

        /// <summary>The activity the app was loaded into (the renderers' context).</summary>
        public static Context Context { get; private set; }

        /// <summary>The Forms application loaded by LoadApplication.</summary>
        public static Xamarin.Forms.Application Application { get; private set; }

        /// <summary>The page on top: the last modal page, else the main page, followed down through navigation/carousel pages.</summary>
        public static Page TopPage => Chain().LastOrDefault();

        /// <summary>The dialogs the app waits on, oldest first.</summary>
        public static IReadOnlyList<PendingDialog> PendingDialogs { get { lock (dialogs) return dialogs.ToArray(); } }

        /// <summary>The screen in Forms units (pixels / density).</summary>
        public static Size ScreenSize
        {
            get
            {
                double density = DeviceState.DensityDpi / 160.0;
                return new Size(DeviceState.WidthPixels / density, DeviceState.HeightPixels / density);
            }
        }

        /// <summary>Runs the action on the main looper and waits for it.</summary>
        public static void Run(Action action) => Looper.MainLooper.Run(action);

        /// <summary>Waits until the looper is empty and no async handler is running (or the app waits on a dialog).</summary>
        public static bool WaitIdle(TimeSpan timeout) => Looper.MainLooper.WaitIdle(timeout);

        public static bool RunAndWaitIdle(Action action, TimeSpan timeout) => Looper.MainLooper.RunAndWaitIdle(action, timeout);

        internal static void Init(Context context)
        {
            Context = context;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.SetFlags(Array.Empty<string>());
            DependencyService.Register<ISystemResourcesProvider, HeadlessResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

            if (subscribed)
                return;
            subscribed = true;
            Looper.MainLooper.WaitingForUser = () => { lock (dialogs) return dialogs.Count > 0; };
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
                AddDialog(new PendingDialog(DialogKind.Alert, page, a.Title, a.Message, a.Accept, a.Cancel, null, null, null, null,
                    r => a.SetResult((bool)r))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
                AddDialog(new PendingDialog(DialogKind.ActionSheet, page, a.Title, null, null, a.Cancel, a.Destruction, a.Buttons, null, null,
                    r => a.SetResult((string)r))));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, a) =>
                AddDialog(new PendingDialog(DialogKind.Prompt, page, a.Title, a.Message, a.Accept, a.Cancel, null, null, a.Placeholder, a.InitialValue,
                    r => a.SetResult((string)r))));
        }

        static void AddDialog(PendingDialog dialog)
        {
            lock (dialogs) dialogs.Add(dialog);
        }

        internal static bool RemoveDialog(PendingDialog dialog)
        {
            lock (dialogs) return dialogs.Remove(dialog);
        }

        internal static void Load(Activity activity, Xamarin.Forms.Application app)
        {
            Context = activity;
            Application = app;
            visible = false;
            shown = new List<Page>();
            hooked.Clear();
            lock (dialogs) dialogs.Clear();
            Xamarin.Forms.Application.SetCurrentApplication(app);

            app.DescendantAdded += (s, e) =>
            {
                if (app != Application)
                    return;
                Attach(e.Element);
                if (e.Element is Page)
                    QueueRefresh();
            };
            app.ModalPushing += (s, e) => { if (app == Application) Attach(e.Modal); };
            app.ModalPushed += (s, e) => { if (app == Application) QueueRefresh(); };
            app.ModalPopped += (s, e) => { if (app == Application) QueueRefresh(); };
            app.PropertyChanged += (s, e) =>
            {
                if (app != Application || e.PropertyName != nameof(Xamarin.Forms.Application.MainPage))
                    return;
                // Android's platform starts a new navigation model for a new main page: the modal pages go with the old one.
                while (app.MainPage != null && app.MainPage.Navigation.ModalStack.Count > 0)
                    app.MainPage.Navigation.PopModalAsync(false);
                if (app.MainPage != null)
                    Attach(app.MainPage);
                QueueRefresh();
            };
            if (app.MainPage != null)
                Attach(app.MainPage);
        }

        /// <summary>The activity is on screen: the pages on top appear.</summary>
        internal static void Show(Activity activity)
        {
            if (activity != Context)
                return;
            visible = true;
            QueueRefresh();
        }

        internal static bool SendBackButtonPressed(Activity activity)
        {
            var app = Application;
            if (activity != Context || app?.MainPage == null)
                return false;
            var modals = app.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return app.MainPage.SendBackButtonPressed();
        }

        /// <summary>What the Android platform does to an element it shows: enable it and give it its renderer.</summary>
        static void Attach(Element element)
        {
            foreach (var e in new[] { element }.Concat(element.Descendants()))
            {
                if (e is VisualElement visualElement)
                {
                    visualElement.IsPlatformEnabled = true;
                    Platform.CreateRenderer(visualElement, Context);
                }
                if (e is IPageContainer<Page> && e is Page container && hooked.Add(container))
                    container.PropertyChanged += (s, a) => { if (a.PropertyName == "CurrentPage") QueueRefresh(); };
            }
        }

        static List<Page> Chain()
        {
            var chain = new List<Page>();
            var app = Application;
            if (app?.MainPage == null)
                return chain;
            var modals = app.MainPage.Navigation.ModalStack;
            var page = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }
            return chain;
        }

        /// <summary>Page changes are shown on a later turn of the looper, as the renderers attach them on Android.</summary>
        static void QueueRefresh()
        {
            if (refreshQueued)
                return;
            refreshQueued = true;
            Looper.MainLooper.Post(Refresh);
        }

        static void Refresh()
        {
            refreshQueued = false;
            var chain = visible ? Chain() : new List<Page>();
            var old = shown;
            shown = chain;
            foreach (var page in Enumerable.Reverse(old))
                if (!chain.Contains(page))
                    page.SendDisappearing();
            foreach (var page in chain)
                if (!old.Contains(page))
                    page.SendAppearing();
            if (chain.Count > 0)
            {
                var size = ScreenSize;
                // The root page is laid out over the whole screen, with no room kept for a status
                // bar as on a device.
                chain[0].Layout(new Rectangle(0, 0, size.Width, size.Height));
                chain[0].ForceLayout();
            }
        }
    }

    sealed class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// Always light here, where Android reads the night mode of the current configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>
        /// Gives the SHA-256 hex of the text, so the result differs from Android's GetMD5Hash,
        /// which computes an MD5 hash.
        /// </summary>
        public string GetMD5Hash(string input) => GetHash(input);

        /// <summary>Android's default text sizes.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    if (typeof(Button).IsAssignableFrom(targetElementType))
                        return 14;
                    if (typeof(Label).IsAssignableFrom(targetElementType))
                        return 12;
                    if (typeof(Editor).IsAssignableFrom(targetElementType) || typeof(Entry).IsAssignableFrom(targetElementType))
                        return 18;
                    return 14;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 14;
                case NamedSize.Large: return 18;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 14;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new HeadlessStorage(IsolatedStorageFile.GetUserStoreForApplication());

        /// <summary>
        /// Only records the URI in DeviceState.OpenedUris; Android starts a view activity for it.
        /// </summary>
        public void OpenUriAction(Uri uri) => DeviceState.OpenedUris.Enqueue(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
        }

        /// <summary>A native view's size: text views by their text and font size, others a touch target.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14;
            switch (view)
            {
                case Label label: text = label.Text ?? label.FormattedText?.ToString(); fontSize = label.FontSize; break;
                case Button button: text = button.Text; fontSize = button.FontSize; break;
                case Entry entry: text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text; fontSize = entry.FontSize; break;
                case Editor editor: text = editor.Text; fontSize = editor.FontSize; break;
            }
            if (text == null)
                return new SizeRequest(new Size(Math.Min(48, widthConstraint), Math.Min(48, heightConstraint)));
            // Estimates 0.55 font sizes of width per character and 1.4 font sizes of height per
            // line instead of measuring a native view: "Hello" at size 14 in a width of 20 gives a
            // 38.5-wide line, so 2 lines and a request of 20 by 39.2.
            double lineWidth = text.Length * fontSize * 0.55;
            double width = Math.Min(lineWidth, widthConstraint);
            int lines = width > 0 ? Math.Max(1, (int)Math.Ceiling(lineWidth / width)) : 1;
            return new SizeRequest(new Size(width, lines * fontSize * 1.4));
        }
    }

    sealed class HeadlessStorage : IIsolatedStorageFile
    {
        readonly IsolatedStorageFile store;

        public HeadlessStorage(IsolatedStorageFile store) { this.store = store; }

        public Task CreateDirectoryAsync(string path) { store.CreateDirectory(path); return Task.CompletedTask; }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(store.DirectoryExists(path));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(store.FileExists(path));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(store.GetLastWriteTime(path));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(store.OpenFile(path, mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(store.OpenFile(path, mode, access, share));
    }

    /// <summary>Animation frames: a 16 ms tick posted to the main looper while animations run (the app is busy meanwhile).</summary>
    sealed class HeadlessTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            if (timer != null)
                return;
            Looper.MainLooper.OperationStarted();
            // Ticks from a 16 ms timer, where Xamarin.Forms on Android drives animation frames
            // from a ValueAnimator tied to the display's frames.
            timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            if (timer == null)
                return;
            timer.Dispose();
            timer = null;
            Looper.MainLooper.OperationCompleted();
        }
    }

    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        static double Density => DeviceState.DensityDpi / 160.0;

        public override Size PixelScreenSize => new Size(DeviceState.WidthPixels, DeviceState.HeightPixels);

        public override Size ScaledScreenSize => new Size(DeviceState.WidthPixels / Density, DeviceState.HeightPixels / Density);

        public override double ScalingFactor => Density;
    }

    sealed class HeadlessResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary
        {
            { Device.Styles.BodyStyleKey, new Style(typeof(Label)) },
            { Device.Styles.TitleStyleKey, Device.Styles.TitleStyle },
            { Device.Styles.SubtitleStyleKey, Device.Styles.SubtitleStyle },
            { Device.Styles.CaptionStyleKey, Device.Styles.CaptionStyle },
            { Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemTextStyle },
            { Device.Styles.ListItemDetailTextStyleKey, Device.Styles.ListItemDetailTextStyle },
        };
    }
}
