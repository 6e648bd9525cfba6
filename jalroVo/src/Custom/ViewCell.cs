/*
 * Adds a one-way bindable SelectedBackgroundColor to the standard cell, defaulting to
 * Color.Default; this class only stores the value and paints nothing itself.
 */
namespace _jalroVo.Custom
{
	public class ViewCell : Xamarin.Forms.ViewCell
	{
		public ViewCell()
		{
		}

		public static readonly Xamarin.Forms.BindableProperty SelectedBackgroundColorProperty = Xamarin.Forms.BindableProperty.Create(
			nameof(SelectedBackgroundColor),
			typeof(Xamarin.Forms.Color),
			typeof(ViewCell), Xamarin.Forms.Color.Default,
			Xamarin.Forms.BindingMode.OneWay);

		public Xamarin.Forms.Color SelectedBackgroundColor
		{
			get { return (Xamarin.Forms.Color)GetValue(SelectedBackgroundColorProperty); }
			set { SetValue(SelectedBackgroundColorProperty, value); }
		}

	}
}
