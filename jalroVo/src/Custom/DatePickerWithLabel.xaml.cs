/*
 * A Xamarin.Forms grid control that shows a title label and a date text, and opens a date picker
 * when tapped. The chosen date is kept in a nullable field, shown as dd/MM/yyyy or "-", and passed
 * to the async DateChanged handlers. Validate throws when the control is visible and required but
 * has no date.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace _jalroVo.Custom {
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DatePickerWithLabel : Grid, IViewWithLabel {

		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create("Title", typeof(string), typeof(DropDownWithLabel), "", BindingMode.TwoWay);

		public static readonly BindableProperty RequiredProperty =
			BindableProperty.Create("Required", typeof(bool), typeof(NumericWithLabel), true, BindingMode.TwoWay);

		private DateTime? _Data;

		private _jalroVo.Lista.IRighe _ItemsSource;
		
		public event Func<object, DateTime, System.Threading.Tasks.Task> DateChanged;

		public DatePickerWithLabel ()
		{
			this.InitializeComponent ();
			// Binding to the control itself makes the label text follow the Title property.
			Label.BindingContext = this;
			Label.SetBinding(Xamarin.Forms.Label.TextProperty, "Title");
			ViewTap.OnTapOpenPicker(DatePicker);
			// Data is still null at this point, so the text starts as "-".
			TxtPicker.Text = Data?.ToString("dd/MM/yyyy") ?? "-";
			DatePicker.DateSelected += DatePicker_DateSelected;
		}

		private async void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
		{
			// Going through the Data setter, not the field, keeps the picker and the shown text in
			// step.
			Data = e.NewDate;
			if (DateChanged != null) {
				await DateChanged(this, e.NewDate);
			}
		}

		public string Title {
			get { return (string)GetValue (TitleProperty); }
			set { SetValue (TitleProperty, value); }
		}

		public bool Required {
			get { return (bool)GetValue (RequiredProperty); }
			set { SetValue (RequiredProperty, value); }
		}

		public DateTime? Data {
			get { return _Data; }
			set { 
				_Data = value; 
				if (value.HasValue)
				{
					DatePicker.Date = value.Value;
					TxtPicker.Text = DatePicker.Date.ToString("dd/MM/yyyy");
				}
				else
				{
					// A null date shows "-" but leaves the picker on its previous date.
					TxtPicker.Text = "-";
				}
			}
		}

		public _jalroVo.Lista.IRighe ItemsSource {
			get { return _ItemsSource; }
			set { _ItemsSource = value; }
		}

		public void Validate() {
			// Hidden controls pass validation whatever Required says.
			if (!IsVisible) return;
			if (Required) {
				if (!Data.HasValue)
					throw new Exception(_jalroVo.Properties.Testo.inserire_un_valore.FormatWith(Title));
			}
		}
	}
}
