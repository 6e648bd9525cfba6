// Stands in for the phone the app runs on: it starts the app through the Android stand-in as a tap on its
// icon does, finds what is on screen by x:Name, touches it the way the Android platform delivers touches,
// sets the phone's state (network, GPS fix, camera picture, scanned code, permission answers) and shows the
// screen as text. After each touch it waits until the app is idle. Program.cs reads the commands from stdin;
// tests call the same methods.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.OS;
using AndroidHUD;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GoogleMap = Xamarin.Forms.GoogleMaps.Map;
using MapPosition = Xamarin.Forms.GoogleMaps.Position;
using AutoSuggestBox = dotMorten.Xamarin.Forms.AutoSuggestBox;

namespace JalroVoDevice
{
    /// <summary>A touch or command the phone cannot carry out (no such element, disabled, nothing to answer...).</summary>
    public sealed class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    public static class Phone
    {
        const int MaxRows = 100;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly HashSet<PendingDialog> announced = new HashSet<PendingDialog>();
        static string hudShown;
        static int crashesSeen;
        static int requests;

        /// <summary>Counts the app's HTTP requests in flight: a request the app started and did not await still keeps it busy.</summary>
        static Phone()
        {
            System.Net.Http.HttpClient.DefaultProxy = new Network();
            System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new Observer<System.Diagnostics.DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref requests);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref requests);
                    }), (name, request, context) => true);
            }));
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
        static int askedSeen;

        /// <summary>How long a command may keep the app busy.</summary>
        public static TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>What came up by itself, oldest first: alerts, action sheets, prompts, HUD messages, crashes.</summary>
        public static ConcurrentQueue<string> Notices { get; } = new ConcurrentQueue<string>();

        /// <summary>Starts the app's MAIN/LAUNCHER activity (extras as a notification would carry them).</summary>
        public static Activity Launch(Bundle extras = null)
        {
            var activity = Launcher.Start(typeof(_jalroVo.Droid.MainActivity).Assembly, extras, IdleTimeout);
            Settle();
            return activity;
        }

        /// <summary>
        /// Waits until the app is idle (main looper empty, no async handler or HTTP request in flight) and stays so
        /// for a moment, so work the app hands to a pool thread and posts back is waited for too; meanwhile notes the
        /// dialogs, HUD messages and crashes that come up.
        /// </summary>
        public static void Settle()
        {
            var end = DateTime.UtcNow + IdleTimeout;
            DateTime? quiet = null;
            while (true)
            {
                Poll();
                if (Looper.MainLooper.IsIdle && ThreadPool.PendingWorkItemCount == 0 && Volatile.Read(ref requests) == 0)
                {
                    quiet ??= DateTime.UtcNow;
                    if (DateTime.UtcNow - quiet >= TimeSpan.FromMilliseconds(50))
                        break;
                    Thread.Sleep(5);
                }
                else
                {
                    quiet = null;
                    if (DateTime.UtcNow > end)
                    {
                        Notices.Enqueue($"! still busy after {IdleTimeout.TotalSeconds:0} s");
                        break;
                    }
                    Looper.MainLooper.WaitIdle(TimeSpan.FromMilliseconds(5));
                }
            }
            Poll();
        }

        static void Poll()
        {
            var dialogs = HeadlessPlatform.PendingDialogs;
            foreach (var dialog in dialogs)
                if (announced.Add(dialog))
                    Notices.Enqueue(Describe(dialog));
            announced.IntersectWith(dialogs);

            var hud = AndHUD.Shared;
            var now = hud.IsVisible ? Describe(hud) : null;
            if (now != hudShown && now != null)
                Notices.Enqueue(now);
            hudShown = now;

            lock (Xamarin.Essentials.DeviceState.Asked)
                for (; askedSeen < Xamarin.Essentials.DeviceState.Asked.Count; askedSeen++)
                    Notices.Enqueue("asked: " + Xamarin.Essentials.DeviceState.Asked[askedSeen]);

            var crashes = Looper.MainLooper.Crashes.ToArray();
            for (; crashesSeen < crashes.Length; crashesSeen++)
                Notices.Enqueue("! crash: " + crashes[crashesSeen].GetType().Name + ": " + crashes[crashesSeen].Message);
        }

        /// <summary>Runs a touch on the main looper (while no dialog covers the screen), then waits until idle.</summary>
        static void Touch(Action action)
        {
            OnLooper(() =>
            {
                var dialog = HeadlessPlatform.PendingDialogs.FirstOrDefault();
                if (dialog != null)
                    throw new PhoneException($"{Kind(dialog)} \"{dialog.Title}\" is open: answer it first");
                action();
            });
            Settle();
        }

        static T OnLooper<T>(Func<T> func)
        {
            T result = default;
            try { HeadlessPlatform.Run(() => result = func()); }
            catch (AggregateException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return result;
        }

        static void OnLooper(Action action) => OnLooper<object>(() => { action(); return null; });

        // ---- finding elements ----

        /// <summary>The top popup if any, else the page on top.</summary>
        static Page Surface()
        {
            if (Launcher.Resumed == null)
                throw new PhoneException("the app is closed");
            return (Page)PopupNavigation.Instance.PopupStack.LastOrDefault()
                ?? HeadlessPlatform.TopPage
                ?? throw new PhoneException("the app shows no page");
        }

        /// <summary>
        /// The element with this x:Name on the top popup or page: first the page's own names, then any name inside its
        /// controls in tree order. "Control.Inner" looks for Inner inside Control. Call it on the main looper.
        /// </summary>
        public static Element Find(string name)
        {
            Element found = Surface();
            foreach (var part in name.Split('.'))
            {
                var scope = found;
                found = (scope is Page ? scope.FindByName(part) as Element : null)
                    ?? Tree(scope).Skip(1).FirstOrDefault(e => e.StyleId == part)
                    ?? Tree(scope).Skip(1).FirstOrDefault(e => string.IsNullOrEmpty(e.StyleId) && IsValueControl(e) && ShownText(e) == part)
                    ?? throw new PhoneException("no element named " + name);
            }
            return found;
        }

        /// <summary>Find, from any thread.</summary>
        public static Element Get(string name) => OnLooper(() => Find(name));

        static IEnumerable<Element> Tree(Element root)
        {
            yield return root;
            if (root is ListView)
                yield break;
            foreach (var child in ((IElementController)root).LogicalChildren.ToArray())
                foreach (var e in Tree(child))
                    yield return e;
        }

        /// <summary>Why a touch cannot reach the view (hidden or disabled, itself or a parent), or null.</summary>
        static string Blocked(Element element)
        {
            for (var e = element; e != null && !(e is Xamarin.Forms.Application); e = e.Parent)
                if (e is VisualElement v)
                {
                    if (!v.IsVisible)
                        return "is not visible";
                    if (!v.IsEnabled)
                        return "is disabled";
                }
            return null;
        }

        static T Reach<T>(string name) where T : class
        {
            var element = Find(name);
            var view = element as T ?? Tree(element).Skip(1).OfType<T>().FirstOrDefault(v => Blocked((Element)(object)v) == null)
                ?? throw new PhoneException($"{name} is a {element.GetType().Name}, not a {typeof(T).Name}");
            var why = Blocked((Element)(object)view);
            if (why != null)
                throw new PhoneException(name + " " + why);
            return view;
        }

        // ---- touches ----

        static bool Tappable(View view) =>
            view is Button || view is ImageButton || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>
        /// A tap: a Button or ImageButton clicks, any other view fires its tap recognizers (command, then Tapped).
        /// A view without any gets the tap on its topmost child that takes one, as the touch lands there.
        /// </summary>
        public static void Tap(string name) => Touch(() => TapOn(name, Reach<View>(name)));

        static void TapOn(string name, View view)
        {
            var target = Tappable(view) ? view
                : Tree(view).Skip(1).OfType<View>().LastOrDefault(v => Tappable(v) && Blocked(v) == null)
                ?? throw new PhoneException(name + " does not respond to taps");
            if (target is IButtonController button)
            {
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
                return;
            }
            foreach (var tap in target.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList())
                tap.SendTapped(target);
        }

        /// <summary>
        /// Types text into an Entry, Editor, SearchBar or suggest box (a control with one inside types there), or sets a DatePicker
        /// (yyyy-MM-dd); a control whose date picker is hidden is tapped, and the date is set in the date dialog it opens.
        /// </summary>
        public static void Type(string name, string text) => Touch(() =>
        {
            var view = Reach<View>(name);
            var input = IsInput(view) ? view : Tree(view).Skip(1).OfType<View>().FirstOrDefault(v => IsInput(v) && Blocked(v) == null);
            if (input == null && Tree(view).OfType<DatePicker>().FirstOrDefault() is DatePicker hidden)
            {
                var date = ParseDate(text);
                bool opened = false;
                EventHandler<VisualElement.FocusRequestArgs> dialog = (s, e) => opened |= e.Focus;
                hidden.FocusChangeRequested += dialog;
                try { TapOn(name, view); }
                finally { hidden.FocusChangeRequested -= dialog; }
                if (!opened)
                    throw new PhoneException(name + " opened no date dialog");
                hidden.Date = date;   // the dialog's OK
                return;
            }
            if (input == null)
                throw new PhoneException(name + " takes no text");
            switch (input)
            {
                case InputView entry when entry.IsReadOnly:
                    throw new PhoneException(name + " is read-only");
                case Entry entry: entry.Text = text; break;
                case Editor editor: editor.Text = text; break;
                case SearchBar search: search.Text = text; break;
                case AutoSuggestBox box: box.SendTextTyped(text); break;
                case DatePicker picker: picker.Date = ParseDate(text); break;
            }
        });

        static DateTime ParseDate(string text) => DateTime.TryParseExact(text, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var date)
            ? date : throw new PhoneException("a date is typed as yyyy-MM-dd");

        static bool IsInput(View view) => view is Entry || view is Editor || view is SearchBar || view is AutoSuggestBox || view is DatePicker;

        /// <summary>
        /// Chooses option n: of a Picker, of a suggest box's suggestions, or else, for the app's drop-downs, taps the
        /// control (its ViewTap) and picks row n in the list it opens.
        /// </summary>
        public static void Pick(string name, int n)
        {
            var dropDown = OnLooper(() =>
            {
                var element = Find(name);
                var picker = element as Picker ?? Tree(element).OfType<Picker>().FirstOrDefault();
                var box = element as AutoSuggestBox ?? Tree(element).OfType<AutoSuggestBox>().FirstOrDefault();
                return picker == null && box == null;
            });
            if (!dropDown)
            {
                Touch(() =>
                {
                    var element = Find(name);
                    if ((element as Picker ?? Tree(element).OfType<Picker>().FirstOrDefault()) != null)
                    {
                        var picker = Reach<Picker>(name);
                        var count = picker.ItemsSource?.Count ?? picker.Items.Count;
                        picker.SelectedIndex = InRange(name, n, count);
                    }
                    else
                    {
                        var box = Reach<AutoSuggestBox>(name);
                        var items = box.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                        box.SendSuggestionChosen(items[InRange(name, n, items.Count)]);
                    }
                });
                return;
            }
            // a drop-down opens its list from its ViewTap (beside it may sit another icon, e.g. a calculator's)
            var (before, opener) = OnLooper(() => (PopupNavigation.Instance.PopupStack.LastOrDefault(),
                Tree(Reach<View>(name)).Skip(1).Any(e => e.StyleId == "ViewTap") ? name + ".ViewTap" : name));
            Tap(opener);
            Touch(() =>
            {
                var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
                if (popup == null || popup == before)
                    throw new PhoneException(name + " opened no list");
                var list = Tree(popup).OfType<ListView>().FirstOrDefault(l => Blocked(l) == null);
                var count = list?.ItemsSource?.Cast<object>().Count() ?? 0;
                if (n < 0 || n >= count)
                {
                    // nothing chosen: the list is closed again with the back key
                    Launcher.Back();
                    throw new PhoneException(list == null ? name + " opened no list" : $"{name} has {count} options (0..{count - 1})");
                }
                TapRow(list, name, n);
            });
        }

        /// <summary>Taps row n of a ListView: it is selected (ItemSelected) and ItemTapped is raised, as the platform does.</summary>
        public static void Row(string name, int n) => Touch(() => TapRow(Reach<ListView>(name), name, n));

        static void TapRow(ListView list, string name, int n)
        {
            var count = list.ItemsSource?.Cast<object>().Count() ?? 0;
            list.NotifyRowTapped(InRange(name, n, count), null);
        }

        /// <summary>Taps the button drawn in row n of a list (a row's delete icon, say), as the touch lands on it.</summary>
        public static void RowTap(string name, int n) => Touch(() =>
        {
            var list = Reach<ListView>(name);
            var cell = list.TemplatedItems[InRange(name, n, list.ItemsSource?.Cast<object>().Count() ?? 0)] as ViewCell;
            var button = (cell?.View == null ? null : Tree(cell.View).OfType<View>().LastOrDefault(v => (v is Button || v is ImageButton) && Blocked(v) == null))
                as IButtonController ?? throw new PhoneException($"row {n} of {name} has no button");
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
        });

        static int InRange(string name, int n, int count)
        {
            if (n < 0 || n >= count)
                throw new PhoneException($"{name} has {count} options (0..{count - 1})");
            return n;
        }

        /// <summary>Toggles a CheckBox or Switch (a control with one inside toggles that one; else the control is tapped).</summary>
        public static void Check(string name)
        {
            var tap = OnLooper(() =>
            {
                var element = Find(name);
                return !Tree(element).Any(e => e is Xamarin.Forms.CheckBox || e is Switch);
            });
            if (tap)
            {
                Tap(name);
                return;
            }
            Touch(() =>
            {
                var element = Find(name);
                var toggle = Tree(element).FirstOrDefault(e => (e is Xamarin.Forms.CheckBox || e is Switch) && Blocked(e) == null)
                    ?? throw new PhoneException(name + " " + Blocked(element));
                if (toggle is Xamarin.Forms.CheckBox box)
                    box.IsChecked = !box.IsChecked;
                else if (toggle is Switch sw)
                    sw.IsToggled = !sw.IsToggled;
            });
        }

        /// <summary>Answers the oldest open dialog: an alert's or sheet's button text, or a prompt's text (its Cancel text cancels it).</summary>
        public static void Answer(string text)
        {
            var dialog = HeadlessPlatform.PendingDialogs.FirstOrDefault() ?? throw new PhoneException("no alert, action sheet or prompt is open");
            if (dialog.Kind == DialogKind.Prompt && text == dialog.Cancel)
                dialog.Dismiss();
            else
            {
                try { dialog.Answer(text); }
                catch (ArgumentException e) { throw new PhoneException(e.Message); }
            }
            Settle();
        }

        /// <summary>The back key: a dialog is cancelled, else the activity gets it (top popup, modal page, navigation, leaving the app).</summary>
        public static void Back()
        {
            var dialog = HeadlessPlatform.PendingDialogs.FirstOrDefault();
            if (dialog != null)
                dialog.Dismiss();
            else
                Launcher.Back();
            Settle();
        }

        // ---- map touches ----

        static GoogleMap MapOf(string name) => Reach<GoogleMap>(name);

        static Xamarin.Forms.GoogleMaps.Pin PinOf(string name, int n)
        {
            var map = MapOf(name);
            return map.Pins[InRange(name, n, map.Pins.Count)];
        }

        public static void PinClick(string name, int n) => Touch(() => MapOf(name).SendPinClicked(PinOf(name, n)));

        public static void MapClick(string name, double latitude, double longitude) =>
            Touch(() => MapOf(name).SendMapClicked(new MapPosition(latitude, longitude)));

        public static void Drag(string name, int n, double latitude, double longitude) => Touch(() =>
        {
            var pin = PinOf(name, n);
            if (!pin.IsDraggable)
                throw new PhoneException($"pin {n} of {name} cannot be dragged");
            MapOf(name).SendPinDragEnd(pin, new MapPosition(latitude, longitude));
        });

        public static void Camera(string name, double latitude, double longitude, double zoom) =>
            Touch(() => MapOf(name).SendCameraMovedByUser(new MapPosition(latitude, longitude), zoom));

        // ---- the phone's state ----

        public static void Online(bool on)
        {
            Android.App.DeviceState.Online = on;
            Settle();
        }

        /// <summary>The network the app's HTTP goes through: while the phone is offline no request gets out.</summary>
        sealed class Network : System.Net.IWebProxy
        {
            public System.Net.ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) => new Uri("http://127.0.0.1:9/");
            public bool IsBypassed(Uri host) => Xamarin.Essentials.DeviceState.Online;
        }

        /// <summary>Whether the phone has a mail app for the app's mails to open in.</summary>
        public static void Mail(bool on) => Xamarin.Essentials.DeviceState.MailApp = on;

        public static void Gps(double latitude, double longitude, double accuracy)
        {
            Xamarin.Essentials.DeviceState.Location = new Xamarin.Essentials.Location(latitude, longitude) { Accuracy = accuracy };
            BetterGeolocator.DeviceState.SetLocation(latitude, longitude, accuracy);
            Settle();
        }

        /// <summary>The picture the camera shoots and the gallery offers; null: the user cancels.</summary>
        public static void Photo(string file)
        {
            if (file != null && !File.Exists(file))
                throw new PhoneException("no file " + file);
            Plugin.Media.DeviceState.PictureFile = file == null ? null : Path.GetFullPath(file);
        }

        /// <summary>The text of the code in front of the camera; null: the user cancels the scan.</summary>
        public static void Scan(string text) => ZXing.Mobile.DeviceState.ScanText = text;

        public static void Grant(bool on) => Xamarin.Essentials.DeviceState.PermissionsGranted = on;

        // ---- the screen as text ----

        /// <summary>The page on top, the popups over it, open dialogs and the HUD, as text.</summary>
        public static string Show() => OnLooper(() =>
        {
            var text = new StringBuilder();
            if (Launcher.Resumed == null)
                return "(the app is closed)\n";
            var page = HeadlessPlatform.TopPage;
            if (page == null)
                text.Append("(no page)\n");
            else
                ShowPage(text, "page", page);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                ShowPage(text, "popup", popup);
            foreach (var dialog in HeadlessPlatform.PendingDialogs)
                text.Append(Describe(dialog)).Append('\n');
            if (AndHUD.Shared.IsVisible)
                text.Append(Describe(AndHUD.Shared)).Append('\n');
            return text.ToString();
        });

        static void ShowPage(StringBuilder text, string what, Page page)
        {
            var type = page.GetType().FullName;
            foreach (var prefix in new[] { "_jalroVo.Pagina.", "_jalroVo." })
                if (type.StartsWith(prefix))
                {
                    type = type.Substring(prefix.Length);
                    break;
                }
            text.Append(what).Append(' ').Append(type);
            if (!string.IsNullOrEmpty(page.Title))
                text.Append(" \"").Append(page.Title).Append('"');
            text.Append('\n');
            ShowChildren(text, page, 1);
        }

        static void ShowChildren(StringBuilder text, Element parent, int depth)
        {
            foreach (var child in ((IElementController)parent).LogicalChildren.ToArray())
            {
                if (child is VisualElement v && !v.IsVisible)
                    continue;
                bool named = !string.IsNullOrEmpty(child.StyleId);
                if (child is ListView list)
                    ShowList(text, list, depth);
                else if (child is GoogleMap map)
                    ShowMap(text, map, depth);
                else if (IsValueControl(child))
                {
                    if (named || !string.IsNullOrEmpty(ShownText(child)))
                        Line(text, child, ControlValue(child), depth);
                }
                else
                {
                    // An unnamed label made in code (a statistics grid's cells) is shown by its text.
                    if (named || child is Label label && !string.IsNullOrEmpty(LabelText(label)))
                        Line(text, child, Value(child), depth);
                    ShowChildren(text, child, named ? depth + 1 : depth);
                }
            }
        }

        static void Line(StringBuilder text, Element element, string value, int depth)
        {
            text.Append(' ', 2 * depth).Append(Name(element)).Append(" (").Append(element.GetType().Name).Append(')');
            if (!string.IsNullOrEmpty(value))
                text.Append(": ").Append(value);
            if (element is VisualElement v)
            {
                if (!v.IsEnabled)
                    text.Append(" [disabled]");
                if (v.TranslationX != 0 || v.TranslationY != 0)
                    text.Append(" [moved by ").Append(v.TranslationX.ToString("0", Inv)).Append(',').Append(v.TranslationY.ToString("0", Inv)).Append(']');
            }
            text.Append('\n');
        }

        // An unnamed control made in code (a calculator's keys) is shown as "-" and reached by its text.
        static string ShownText(Element element) => element.GetType().GetProperty("Text")?.GetValue(element) as string;

        static string Name(Element element) => string.IsNullOrEmpty(element.StyleId) ? "-" : element.StyleId;

        static string Quote(string s) => s == null ? "\"\"" : "\"" + s.Replace("\n", "\\n") + "\"";

        static string LabelText(Label label) => label.FormattedText != null ? label.FormattedText.ToString() : label.Text;

        static string Value(Element element)
        {
            switch (element)
            {
                case Label label:
                    return Quote(LabelText(label));
                case Entry entry:
                    var typed = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                    return string.IsNullOrEmpty(typed) && !string.IsNullOrEmpty(entry.Placeholder)
                        ? $"\"\" (placeholder {Quote(entry.Placeholder)})" : Quote(typed);
                case Editor editor:
                    return Quote(editor.Text);
                case SearchBar search:
                    return Quote(search.Text);
                case Button button:
                    return Quote(button.Text);
                case Picker picker:
                    var options = picker.ItemsSource != null
                        ? picker.ItemsSource.Cast<object>().Select(o => picker.ItemDisplayBinding == null ? o?.ToString() : Display(picker, o)).ToList()
                        : picker.Items.ToList();
                    var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < options.Count ? Quote(options[picker.SelectedIndex]) : "(none)";
                    return chosen + " of " + string.Join(", ", options.Select((o, i) => $"[{i}] {o}"));
                case DatePicker date:
                    return date.Date.ToString("yyyy-MM-dd", Inv);
                case Xamarin.Forms.CheckBox box:
                    return box.IsChecked ? "[x]" : "[ ]";
                case Switch sw:
                    return sw.IsToggled ? "on" : "off";
                case AutoSuggestBox suggest:
                    var suggestions = suggest.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    return Quote(suggest.Text) + (suggestions.Count == 0 ? "" : " suggestions " + string.Join(", ", suggestions.Select((o, i) => $"[{i}] {o}")));
                case Image image:
                    return image.Source is FileImageSource file ? file.File : null;
                default:
                    return null;
            }
        }

        static string Display(Picker picker, object item)
        {
            var probe = new Label { BindingContext = item };
            probe.SetBinding(Label.TextProperty, picker.ItemDisplayBinding);
            return probe.Text;
        }

        // The app's own controls that stand for one value (the *WithLabel fields, drop-downs, check boxes,
        // coloured buttons, menu items): shown as one line, their inner parts not listed.
        static readonly string[] ValueProperties = { "Title", "Text", "SelectedItem", "Data", "IsChecked" };

        static bool IsValueControl(Element element) =>
            element.GetType().Assembly != typeof(Element).Assembly && element is View
            && ValueProperties.Any(p => element.GetType().GetProperty(p) != null);

        static string ControlValue(Element element)
        {
            object Get(string property) => element.GetType().GetProperty(property)?.GetValue(element);
            var parts = new List<string>();
            if (Get("IsChecked") is bool isChecked)
                parts.Add(isChecked ? "[x]" : "[ ]");
            if (Get("Title") is string title && title.Length > 0)
                parts.Add(Quote(title) + " =");
            if (element.GetType().GetProperty("SelectedItem") != null)
                parts.Add(Get("SelectedItem") is object item ? Quote(item.ToString()) : "(none)");
            else if (element.GetType().GetProperty("Data") != null)
                parts.Add(Get("Data") is DateTime day ? day.ToString("yyyy-MM-dd", Inv) : "(none)");
            else
            {
                var value = Get("Text") as string;
                if (string.IsNullOrEmpty(value) && Get("FormattedText") is FormattedString formatted)
                    value = formatted.ToString();
                if (value == null && element.GetType().GetProperty("Text") == null)
                    value = string.Join(" ", Tree(element).OfType<Label>().Where(l => Blocked(l) == null).Select(LabelText).Where(t => !string.IsNullOrEmpty(t)));
                parts.Add(Quote(value));
            }
            return string.Join(" ", parts);
        }

        static void ShowList(StringBuilder text, ListView list, int depth)
        {
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            text.Append(' ', 2 * depth).Append(Name(list)).Append(" (").Append(list.GetType().Name).Append("): ")
                .Append(items.Count).Append(items.Count == 1 ? " row" : " rows");
            if (!list.IsEnabled)
                text.Append(" [disabled]");
            text.Append('\n');
            for (int i = 0; i < items.Count && i < MaxRows; i++)
                text.Append(' ', 2 * depth + 2).Append('[').Append(i).Append("] ").Append(CellText(list, i, items[i]))
                    .Append(list.SelectedItem != null && Equals(list.SelectedItem, items[i]) ? " (selected)" : "").Append('\n');
            if (items.Count > MaxRows)
                text.Append(' ', 2 * depth + 2).Append("... ").Append(items.Count - MaxRows).Append(" more\n");
        }

        /// <summary>The row as its cell shows it: the texts of the cell the list's template makes for the item.</summary>
        static string CellText(ListView list, int index, object item)
        {
            var cell = list.TemplatedItems[index];
            IEnumerable<string> texts;
            if (cell is TextCell textCell)
                texts = new[] { textCell.Text, textCell.Detail };
            else if (cell is ViewCell viewCell && viewCell.View != null)
                texts = Tree(viewCell.View).Where(e => Blocked(e) == null).Select(e =>
                    e is Label l ? LabelText(l) : e is Entry en ? en.Text : e is Xamarin.Forms.CheckBox c ? (c.IsChecked ? "[x]" : "[ ]") : null);
            else
                texts = new[] { item?.ToString() };
            var shown = texts.Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
            return shown.Count > 0 ? string.Join(" | ", shown) : item?.ToString();
        }

        static void ShowMap(StringBuilder text, GoogleMap map, int depth)
        {
            text.Append(' ', 2 * depth).Append(Name(map)).Append(" (").Append(map.GetType().Name).Append("): camera ")
                .Append(map.CameraPosition?.ToString() ?? "-").Append(", ").Append(map.Pins.Count).Append(" pins, ")
                .Append(map.Polygons.Count).Append(" polygons\n");
            for (int i = 0; i < map.Pins.Count; i++)
            {
                var pin = map.Pins[i];
                text.Append(' ', 2 * depth + 2).Append("pin [").Append(i).Append("] ").Append(Quote(pin.Label)).Append(' ')
                    .Append(pin.Position.Latitude.ToString("0.######", Inv)).Append(", ").Append(pin.Position.Longitude.ToString("0.######", Inv))
                    .Append(pin.IsDraggable ? " (draggable)" : "").Append('\n');
            }
        }

        static string Kind(PendingDialog dialog) =>
            dialog.Kind == DialogKind.Alert ? "alert" : dialog.Kind == DialogKind.ActionSheet ? "action sheet" : "prompt";

        static string Describe(PendingDialog dialog)
        {
            var text = new StringBuilder(Kind(dialog)).Append(' ').Append(Quote(dialog.Title));
            if (!string.IsNullOrEmpty(dialog.Message))
                text.Append(": ").Append(Quote(dialog.Message));
            var buttons = dialog.Buttons.Concat(new[] { dialog.Destruction, dialog.Accept, dialog.Cancel }).Where(b => b != null);
            foreach (var button in buttons)
                text.Append(" [").Append(button).Append(']');
            return text.ToString();
        }

        static string Describe(AndHUD hud) =>
            "hud " + hud.Kind.ToString().ToLowerInvariant() + (string.IsNullOrEmpty(hud.Status) ? "" : ": " + Quote(hud.Status));

        // ---- one command line ----

        /// <summary>
        /// Carries out one command line (the commands of the README) and returns what the phone prints for it:
        /// the notices that came up, then for `show` the screen. A command it cannot carry out gives one line starting "?".
        /// </summary>
        public static string Execute(string line)
        {
            var output = new StringBuilder();
            try
            {
                var shown = Do(line.Trim());
                Drain(output);
                output.Append(shown);
            }
            catch (PhoneException e)
            {
                Drain(output);
                output.Append("? ").Append(e.Message).Append('\n');
            }
            return output.ToString();
        }

        static void Drain(StringBuilder output)
        {
            while (Notices.TryDequeue(out var notice))
                output.Append(notice).Append('\n');
        }

        static string Do(string line)
        {
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return "";
            var command = words[0];
            var rest = words.Length > 1 ? words[1].Trim() : "";
            string[] Args(int count)
            {
                var args = rest.Split(' ', count, StringSplitOptions.RemoveEmptyEntries);
                if (args.Length != count)
                    throw new PhoneException($"{command} takes {count} argument{(count == 1 ? "" : "s")}");
                return args;
            }
            int Int(string s) => int.TryParse(s, NumberStyles.Integer, Inv, out var n) ? n : throw new PhoneException("not a number: " + s);
            double Num(string s) => double.TryParse(s, NumberStyles.Float, Inv, out var n) ? n : throw new PhoneException("not a number: " + s);
            bool OnOff(string s) => s == "on" ? true : s == "off" ? false : throw new PhoneException(command + " takes on or off");

            string[] a;
            switch (command)
            {
                case "show": Settle(); return Show();
                case "tap": Tap(Args(1)[0]); break;
                case "type":
                    var typed = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    if (typed.Length == 0)
                        throw new PhoneException("type takes a name and a text");
                    Type(typed[0], typed.Length > 1 ? typed[1] : "");
                    break;
                case "pick": a = Args(2); Pick(a[0], Int(a[1])); break;
                case "row": a = Args(2); Row(a[0], Int(a[1])); break;
                case "rowtap": a = Args(2); RowTap(a[0], Int(a[1])); break;
                case "check": Check(Args(1)[0]); break;
                case "answer": Answer(rest); break;
                case "back": Back(); break;
                case "pin": a = Args(2); PinClick(a[0], Int(a[1])); break;
                case "mapclick": a = Args(3); MapClick(a[0], Num(a[1]), Num(a[2])); break;
                case "drag": a = Args(4); Drag(a[0], Int(a[1]), Num(a[2]), Num(a[3])); break;
                case "camera": a = Args(4); Camera(a[0], Num(a[1]), Num(a[2]), Num(a[3])); break;
                case "online": Online(OnOff(Args(1)[0])); break;
                case "gps": a = Args(3); Gps(Num(a[0]), Num(a[1]), Num(a[2])); break;
                case "photo": Photo(rest.Length == 0 ? null : rest); break;
                case "scan": Scan(rest.Length == 0 ? null : rest); break;
                case "grant": Grant(OnOff(Args(1)[0])); break;
                case "launch": Launch(); break;
                case "mail": Mail(OnOff(Args(1)[0])); break;
                default: throw new PhoneException("unknown command " + command);
            }
            return "";
        }
    }
}
