/*
 * Label subclass that adds a LineInTheMiddle bindable boolean, false by default, which nothing in
 * this class reads.
 */
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    public class Label : Xamarin.Forms.Label
    {
        public static readonly BindableProperty LineInTheMiddleProperty =
            BindableProperty.Create("LineInTheMiddleProperty", typeof(bool), typeof(Label), false);

        public bool LineInTheMiddle { get => (bool)GetValue(LineInTheMiddleProperty); set => SetValue(LineInTheMiddleProperty, value); }
    }
}
