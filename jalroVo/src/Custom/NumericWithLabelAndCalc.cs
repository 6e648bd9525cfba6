/*
 * Adds a calculator image in a new auto-width column beside the field. A tap awaits CalcClicked,
 * and CalcVisible shows or hides the image.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace _jalroVo.Custom
{
	/// <summary>
	/// A NumericWithLabel with the calculator icon beside the field, as in DropDownWithLabelAndCalc.
	/// </summary>
	public class NumericWithLabelAndCalc : NumericWithLabel
	{
		readonly Image Calculator = new Image
		{
			Source = "icon_calc.png",
			WidthRequest = 50,
			HeightRequest = 50,
			Aspect = Aspect.AspectFit,
			Margin = new Thickness(10, 0, 0, 0),
		};

		public event Func<object, EventArgs, Task> CalcClicked;

		public NumericWithLabelAndCalc()
		{
			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			Children.Add(Calculator, 1, 1);
			Calculator.OnTap(Calculator_OnTap);
		}

		async Task Calculator_OnTap()
		{
			// As with ColoredButton's Click, only the last handler's task is awaited; with no
			// handler, a tap does nothing.
			if (CalcClicked != null)
				await CalcClicked(this, EventArgs.Empty);
		}

		public bool CalcVisible { get => Calculator.IsVisible; set => Calculator.IsVisible = value; }
	}
}
