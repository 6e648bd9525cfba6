// Stands in for AndHUD (namespace AndroidHUD): the one overlay over the activity, a spinner with a status
// text, or a success / error mark or a toast that hides itself after its timeout. The device reads what
// it shows (IsVisible, Kind, Status).
using System;
using System.Threading;
using Android.Content;

namespace AndroidHUD
{
    public enum MaskType
    {
        None = 1,
        Clear,
        Black,
    }

    public enum HudKind
    {
        Progress,
        Success,
        Error,
        Toast,
    }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        readonly object gate = new object();
        Timer timer;
        int shown;   // counts the calls, so a timeout hides only the overlay it belongs to

        public bool IsVisible { get; private set; }
        public HudKind Kind { get; private set; }
        public string Status { get; private set; }
        /// <summary>Percent, or -1 for the spinner.</summary>
        public int Progress { get; private set; }
        public Context Context { get; private set; }

        /// <summary>
        /// In this stub maskType, clickCallback, centered and cancelCallback are ignored and
        /// nothing is drawn, whereas AndHUD shades the screen by mask type and calls the callbacks
        /// on tap or cancel.
        /// </summary>
        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black,
            TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
            => Display(context, HudKind.Progress, status, progress, timeout);

        public void ShowSuccess(Context context, string status = null, MaskType maskType = MaskType.Black,
            TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null)
            => Display(context, HudKind.Success, status, -1, timeout);

        public void ShowError(Context context, string status = null, MaskType maskType = MaskType.Black,
            TimeSpan? timeout = null, Action clickCallback = null, Action cancelCallback = null)
            => Display(context, HudKind.Error, status, -1, timeout);

        public void ShowToast(Context context, string status, MaskType maskType = MaskType.Black,
            TimeSpan? timeout = null, bool centered = true, Action clickCallback = null, Action cancelCallback = null)
            => Display(context, HudKind.Toast, status, -1, timeout);

        public void Dismiss(Context context = null)
        {
            lock (gate)
            {
                shown++;
                Hide();
            }
        }

        void Display(Context context, HudKind kind, string status, int progress, TimeSpan? timeout)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            lock (gate)
            {
                int call = ++shown;
                timer?.Dispose();
                timer = null;
                Context = context;
                Kind = kind;
                Status = status;
                Progress = progress;
                IsVisible = true;
                if (timeout.HasValue)
                    timer = new Timer(_ => { lock (gate) if (shown == call) Hide(); }, null, timeout.Value, Timeout.InfiniteTimeSpan);
            }
        }

        void Hide()
        {
            timer?.Dispose();
            timer = null;
            IsVisible = false;
            Status = null;
        }
    }
}
