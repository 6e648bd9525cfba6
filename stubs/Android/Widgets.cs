// Stands in for Android.Util (DisplayMetrics), Android.Views (View, GravityFlags), Android.Widget
// (TextView, Button) and AndroidX.AppCompat.Widget (AppCompatButton): the native views keep the values the
// renderers set on them.
using System;
using Android.App;
using Android.Content;

namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Low = 120,
        Medium = 160,
        Tv = 213,
        High = 240,
        D260 = 260,
        D280 = 280,
        D300 = 300,
        Xhigh = 320,
        D340 = 340,
        D360 = 360,
        D400 = 400,
        D420 = 420,
        Xxhigh = 480,
        D560 = 560,
        Xxxhigh = 640,
    }

    /// <summary>The screen as DeviceState describes it when read.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Android's DisplayMetrics starts with every value at zero until the display fills it in.
        /// This stub takes the density and size from DeviceState when it is constructed, so later
        /// changes to DeviceState are not seen by an instance that already exists.
        /// </summary>
        public DisplayMetricsDensity DensityDpi { get; } = (DisplayMetricsDensity)DeviceState.DensityDpi;

        public float Density => (int)DensityDpi / 160f;

        public int WidthPixels { get; } = DeviceState.WidthPixels;

        public int HeightPixels { get; } = DeviceState.HeightPixels;
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        Top = 48,
        CenterVertical = 16,
        Center = 17,
        Start = 0x800003,
        End = 0x800005,
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }

        public int MinimumWidth { get; private set; }

        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }

        public int MinWidth { get; private set; }

        public void SetMinWidth(int minPixels) => MinWidth = minPixels;

        public Android.Views.GravityFlags Gravity { get; set; } = Android.Views.GravityFlags.Top | Android.Views.GravityFlags.Start;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Gravity = Android.Views.GravityFlags.Center;
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context) : base(context) { }
    }
}
