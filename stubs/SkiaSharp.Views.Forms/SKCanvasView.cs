// Stands in for SkiaSharp.Views.Forms' SKCanvasView: a View painted with SkiaSharp. Once laid out
// (Width and Height > 0) it paints on a real SKSurface of its size in pixels (dp x the device's
// scaling factor): InvalidateSurface, and any size change, schedule one repaint on the main thread,
// which calls OnPaintSurface (the base raises PaintSurface). The last painted picture is kept in
// Snapshot for the device to look at.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        bool _paintPending;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The picture of the last paint; null until the view has been painted.</summary>
        public SKImage Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            if (_paintPending || Width <= 0 || Height <= 0)
                return;

            _paintPending = true;
            Device.BeginInvokeOnMainThread(Paint);
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        void Paint()
        {
            _paintPending = false;

            double scale = Device.Info.ScalingFactor;
            var info = new SKImageInfo((int)Math.Round(Width * scale), (int)Math.Round(Height * scale));
            if (info.Width <= 0 || info.Height <= 0)
                return;

            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                Snapshot?.Dispose();
                Snapshot = surface.Snapshot();
            }
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
