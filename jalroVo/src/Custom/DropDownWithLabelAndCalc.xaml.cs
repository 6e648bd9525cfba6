/*
 * Labelled drop-down control. Tapping the view opens a single-selection popup built from the
 * current Title, items and selection. The popup's choice is written back into the shown text and
 * raised through SelelectedItemChanged. A separate calculator element forwards its taps to
 * CalcClicked handlers. Validate throws when the control is visible, required and has no
 * selection.
 */
using _jalroVo.Lista;
using _jalroVo.Popup;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Custom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropDownWithLabelAndCalc : Grid, IViewWithLabel
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(DropDownWithLabelAndCalc),
            defaultValue: "");
        public static readonly BindableProperty RequiredProperty =
            BindableProperty.Create("Required", typeof(bool), typeof(NumericWithLabel), true);
        private IRiga _SelectedItem;
        private int _SelectedIndex;
        private IRighe _ItemsSource;

        public DropDownWithLabelAndCalc()
        {
            InitializeComponent();
            this.TxtDropDown.Text = Properties.Testo.ddl_seleziona;
            // The label binds to the control itself, so setting the Title bindable property
            // updates the label text.
            Label.BindingContext = this;
            this.Label.SetBinding(Xamarin.Forms.Label.TextProperty, "Title");

            this.ViewTap.OnTap(ViewTap_OnTap);
            this.Calculator.OnTap(Calculator_OnTap);
        }

        async Task Calculator_OnTap()
        {
            if (CalcClicked != null)
            {
                await CalcClicked(this, EventArgs.Empty);
            }
        }

        private async Task ViewTap_OnTap()
        {
            try
            {
                // Each tap builds a new popup and subscribes to it, passing the title, the items
                // and the current selection.
                ListaSelezioneSingola p = new ListaSelezioneSingola(this.Title, this._ItemsSource, this._SelectedItem);
                p.ItemSelected += Popup_ItemSelected;
                await Navigation.PushPopupAsync(p);
            }
            catch (Exception) { }
        }

        async Task Popup_ItemSelected(object arg1, RigaSelezionataEventArgs arg2)
        {
            // A null SelectedItem means cancel. The control returns to the placeholder text and
            // reports an index of -1.
            if (arg2.SelectedItem != null)
            {
                //aggiornamento valore dalla finestra 
                this._SelectedItem = arg2.SelectedItem;

                this.TxtDropDown.Text = arg2.SelectedItem.ToString();

                if (this.SelelectedItemChanged != null)
                    await this.SelelectedItemChanged(this, new RigaSelezionataEventArgs(arg2.SelectedItem, arg2.SelectedItemIndex));
            }
            else
            {
                //viene usato il pulsante "annulla" o selezionato annulla dalla lista

                this._SelectedItem = null;

                this.TxtDropDown.Text = Properties.Testo.ddl_seleziona;

                if (this.SelelectedItemChanged != null)
                    await this.SelelectedItemChanged(this, new RigaSelezionataEventArgs(null, -1));
            }
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool Required { get => (bool)GetValue(RequiredProperty); set => SetValue(RequiredProperty, value); }
        public IRiga SelectedItem
        {
            get => _SelectedItem;
            set
            {
                this._SelectedItem = value;
                // Null shows the placeholder and anything else shows its ToString(). Unlike a
                // popup choice, setting the selection here does not raise SelelectedItemChanged.
                this.TxtDropDown.Text = this._SelectedItem == null ? Properties.Testo.ddl_seleziona : this._SelectedItem.ToString();
            }
        }
        public IRighe ItemsSource { get => _ItemsSource; set => _ItemsSource = value; }

        public event Func<object, RigaSelezionataEventArgs, Task> SelelectedItemChanged;
        public event Func<object, EventArgs, Task> CalcClicked;

        public void Validate()
        {
            // A hidden control never fails validation, even when it is required.
            if (!this.IsVisible) return;

            if (Required)
            {
                // The message is valore_non_selezionato with the control's Title filled in.
                if (SelectedItem == null)
                    throw new Exception(Properties.Testo.valore_non_selezionato.FormatWith(Title));
            }
        }
    }
}
