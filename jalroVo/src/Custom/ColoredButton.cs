/*
 * Two tappable Grids, each drawn as a Gradient background with a label or an image on top. A tap
 * goes through OnTap to a handler that awaits the Click event. Text, colour type and text margin
 * pass straight to the inner views.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    /// <summary>
    /// A button drawn as a Gradient with its text on top; Click is awaited, one tap at a time.
    /// </summary>
    public class ColoredButton : Grid
    {
        readonly Gradient Sfondo = new Gradient();
        readonly Xamarin.Forms.Label Testo = new Xamarin.Forms.Label
        {
            TextColor = Color.White,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(10, 5),
        };

        /// <summary>
        /// With several handlers attached, all of them run but only the task of the last one is
        /// awaited.
        /// </summary>
        public event Func<object, EventArgs, Task> Click;

        public ColoredButton()
        {
            Children.Add(Sfondo);
            Children.Add(Testo);
            this.OnTap(ColoredButton_OnTap);
        }

        async Task ColoredButton_OnTap()
        {
            // With no handler attached, a tap does nothing.
            if (Click != null)
                await Click(this, EventArgs.Empty);
        }

        public string Text { get => Testo.Text; set => Testo.Text = value; }
        public FormattedString FormattedText { get => Testo.FormattedText; set => Testo.FormattedText = value; }
        public Gradient.ColorTypeEnum ColorType { get => Sfondo.ColorType; set => Sfondo.ColorType = value; }
        public Thickness MarginText { get => Testo.Margin; set => Testo.Margin = value; }
    }

    /// <summary>
    /// A ColoredButton that shows an image instead of text.
    /// </summary>
    public class ColoredButtonIcon : Grid
    {
        readonly Image Icona = new Image { Aspect = Aspect.AspectFit, Margin = new Thickness(5) };

        public event Func<object, EventArgs, Task> Click;

        public ColoredButtonIcon()
        {
            // No reference to this Gradient is kept, so the icon button has no ColorType to set.
            Children.Add(new Gradient());
            Children.Add(Icona);
            this.OnTap(ColoredButtonIcon_OnTap);
        }

        async Task ColoredButtonIcon_OnTap()
        {
            if (Click != null)
                await Click(this, EventArgs.Empty);
        }

        public ImageSource Source { get => Icona.Source; set => Icona.Source = value; }
    }
}
