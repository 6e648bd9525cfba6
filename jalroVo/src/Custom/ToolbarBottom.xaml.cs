/*
 * A bottom toolbar that shows a background strip and a left and a right tappable image, whose
 * color, icons and visibility come from bindable properties on the control itself. The constructor
 * points each child at the control as its binding context, binds it to those properties by name,
 * then routes taps to two handlers. Each handler awaits a subscribed async event if there is one;
 * otherwise it falls back to a default navigation.
 */
using System;
using _jalroVo.Pagina.Utente;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Threading.Tasks;
namespace _jalroVo.Custom
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ToolbarBottom : Grid
	{
        public Color ToolbarColor
		{
			get { return (Color)GetValue(ToolbarColorProperty); }
			set { SetValue(ToolbarColorProperty, value); }
        }
        /// <summary>
        /// The default background is Colore.GrigioScuroScuro. ViewBackground binds to this property
        /// by the string "ToolbarColor", so renaming the property breaks the binding without any
        /// compile error.
        /// </summary>
        public static readonly BindableProperty ToolbarColorProperty = BindableProperty.Create("ToolbarColor", typeof(Color), typeof(ToolbarBottom), Colore.GrigioScuroScuro, BindingMode.TwoWay);


        /// <summary>
        /// These are Func delegates returning Task so the tap handlers can await the subscriber.
        /// With several subscribers, invoking the delegate returns only the last one's Task.
        /// </summary>
        public event Func<object, EventArgs, Task> BtnLeftClick;
        public event Func<object, EventArgs, Task> BtnRightClick;

        public ToolbarBottom()
		{
			InitializeComponent();

            // The binding paths below are names of this control's properties, so they resolve only
            // because each child's binding context is the control.
            ViewBackground.BindingContext = this;
            ViewBackground.SetBinding(BackgroundColorProperty, "ToolbarColor");

            BtnLeft.BindingContext = this;
            BtnLeft.SetBinding(Image.SourceProperty, "BtnLeftSource");

            BtnLeft.BindingContext = this;
            BtnLeft.SetBinding(IsVisibleProperty, "BtnLeftVisible");

            BtnRight.BindingContext = this;
            BtnRight.SetBinding(Image.SourceProperty, "BtnRightSource");

            BtnRight.BindingContext = this;
            BtnRight.SetBinding(IsVisibleProperty, "BtnRightVisible");

            this.BtnLeft.OnTap(BtnLeft_OnTap);
            this.BtnRight.OnTap(BtnRight_OnTap);
		}

        public bool BtnLeftVisible
        {
            get { return (bool)GetValue(BtnLeftVisibleProperty); }
            set { SetValue(BtnLeftVisibleProperty, value); }
        }
        public static readonly BindableProperty BtnLeftVisibleProperty = BindableProperty.Create("BtnLeftVisible", typeof(bool), typeof(ToolbarBottom), true, BindingMode.TwoWay);

        public bool BtnRightVisible
        {
            get { return (bool)GetValue(BtnRightVisibleProperty); }
            set { SetValue(BtnRightVisibleProperty, value); }
        }
        public static readonly BindableProperty BtnRightVisibleProperty = BindableProperty.Create("BtnRightVisible", typeof(bool), typeof(ToolbarBottom), true, BindingMode.TwoWay);

        /// <summary>
        /// The default icons are image file names. A page can set another name here, and it reaches
        /// BtnLeft or BtnRight through the Image.Source binding.
        /// </summary>
        public static readonly BindableProperty BtnLeftSourceProperty = BindableProperty.Create("BtnLeftSource", typeof(string), typeof(ToolbarBottom), "home_icn.png", BindingMode.TwoWay);

        public string BtnLeftSource
        {
            get { return (string)GetValue(BtnLeftSourceProperty); }
            set { SetValue(BtnLeftSourceProperty, value); }
        }

        public static readonly BindableProperty BtnRightSourceProperty = BindableProperty.Create("BtnRightSource", typeof(string), typeof(ToolbarBottom), "share_icn.png", BindingMode.TwoWay);

        public string BtnRightSource
        {
            get { return (string)GetValue(BtnRightSourceProperty); }
            set { SetValue(BtnRightSourceProperty, value); }
        }

        private async Task BtnLeft_OnTap()
        {
            // A null event means no page subscribed. In that case a tap pops the navigation stack
            // back to its root page.
            if (this.BtnLeftClick != null)
            {
                await this.BtnLeftClick(this, EventArgs.Empty);
            }
            else
            {
                await this.Navigation.PopToRootAsync();
            }
        }

        private async Task BtnRight_OnTap()
        {
            // Without a BtnRightClick subscriber, each tap pushes a new Menu page onto the
            // control's navigation stack.
            if (this.BtnRightClick != null)
            {
                await this.BtnRightClick(this, EventArgs.Empty);
            }
            else
            {
                await this.Navigation.PushAsync(new Pagina.Utente.Menu());
            }
        }
    }
}
