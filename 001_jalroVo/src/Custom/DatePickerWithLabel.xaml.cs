using Xamarin.Forms;
namespace _jalroVo.Custom {
	
	
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class DatePickerWithLabel : global::Xamarin.Forms.Grid, IViewWithLabel {

		public static readonly global::Xamarin.Forms.BindableProperty TitleProperty =
			global::Xamarin.Forms.BindableProperty.Create("Title", typeof(string), typeof(DropDownWithLabel), "", global::Xamarin.Forms.BindingMode.TwoWay, null, null, null, null, null);

		public static readonly global::Xamarin.Forms.BindableProperty RequiredProperty =
			global::Xamarin.Forms.BindableProperty.Create("Required", typeof(bool), typeof(NumericWithLabel), (object)true, global::Xamarin.Forms.BindingMode.TwoWay, null, null, null, null, null);

		private System.Nullable<System.DateTime> _Data;

		private global::_jalroVo.Lista.IRighe _ItemsSource;
		
		public event global::System.Func<object, System.DateTime, System.Threading.Tasks.Task> DateChanged;

		public DatePickerWithLabel ()
		{
			this.InitializeComponent ();
			Label.BindingContext = this;
			Label.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Title");
			// ViewTap is declared last in row 1, so it lies over the box and receives its taps;
			// the picker itself stays hidden.
			ViewTap.OnTapOpenPicker(DatePicker);
			TxtPicker.Text = Data?.ToString("dd/MM/yyyy") ?? "-";
			DatePicker.DateSelected += DatePicker_DateSelected;
		}

		private async void DatePicker_DateSelected(object sender, global::Xamarin.Forms.DateChangedEventArgs e)
		{
			// Data is stored before listeners run, so a listener that reads Data sees the new
			// date.
			Data = e.NewDate;
			if (DateChanged != null) {
				// With several subscribers, only the task of the last one is awaited.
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

		public System.Nullable<System.DateTime> Data {
			get { return _Data; }
			set { 
				_Data = value; 
				if (value.HasValue)
				{
					// Setting the date the picker already holds raises no new DateSelected, so the
					// selection handler does not loop.
					DatePicker.Date = value.Value;
					TxtPicker.Text = DatePicker.Date.ToString("dd/MM/yyyy");
				}
				else
				{
					TxtPicker.Text = "-";
				}
			}
		}

		public _jalroVo.Lista.IRighe ItemsSource {
			get { return _ItemsSource; }
			set { _ItemsSource = value; }
		}

		public void Validate() {
			// Hidden fields pass even when required.
			if (!IsVisible) return;
			if (Required) {
				if (!Data.HasValue)
					throw new global::System.Exception(_jalroVo.Properties.Testo.inserire_un_valore.FormatWith(Title));
			}
		}
	}
}
