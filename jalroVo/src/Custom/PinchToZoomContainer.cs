/*
 * Pinch zoom for its content: a gesture start records the current scale and moves the anchor to
 * the pinch origin. Each running update then multiplies the scale, clamped between 1 and 4.
 */
using System;
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    /// <summary>
    /// Zooms its content with a pinch, around the pinch origin, between 1x and 4x.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        double ScalaCorrente = 1;

        public PinchToZoomContainer()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;
            if (e.Status == GestureStatus.Started)
            {
                ScalaCorrente = Content.Scale;
                Content.AnchorX = e.ScaleOrigin.X;
                Content.AnchorY = e.ScaleOrigin.Y;
            }
            else if (e.Status == GestureStatus.Running)
            {
                // e.Scale is the change since the last update, hence the product: 3 × 1.5 = 4.5 is
                // clamped to 4.
                ScalaCorrente = Math.Max(1, Math.Min(4, ScalaCorrente * e.Scale));
                Content.Scale = ScalaCorrente;
            }
        }
    }
}
