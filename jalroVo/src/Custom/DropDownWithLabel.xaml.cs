/*
 * A labelled drop-down built on a Grid: tapping it opens a ListaSelezioneSingola popup that lists
 * ItemsSource, with the current item passed in as the selection. When the popup reports a choice,
 * the control stores it, shows its ToString() text (or the "select" prompt when the choice is
 * null), and awaits the SelelectedItemChanged subscribers. Validate throws when the control is
 * visible, Required is set and nothing is selected.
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
    public partial class DropDownWithLabel : Grid , IViewWithLabel
    {
        /// <summary>
        /// A null value means nothing is chosen; the shown text then falls back to the
        /// Properties.Testo.ddl_seleziona prompt.
        /// </summary>
        IRiga _SelectedItem = null;

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(propertyName: "Title", typeof(string), typeof(DropDownWithLabel), "");
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly BindableProperty RequiredProperty = BindableProperty.Create(propertyName: "Required", typeof(bool), typeof(NumericWithLabel), true);
        public bool Required
        {
            get { return (bool)GetValue(RequiredProperty); }
            set { SetValue(RequiredProperty, value); }
        }

        int _SelectedIndex = -1;
        public IRiga SelectedItem
        {
            get { return _SelectedItem; }
            // Setting the item in code only updates the text; SelelectedItemChanged is raised only
            // from popup choices.
            set
            {
                _SelectedItem = value;
                TxtDropDown.Text = _SelectedItem != null ? _SelectedItem.ToString() : Properties.Testo.ddl_seleziona;
            }
        }
        IRighe _ItemsSource = null;
        public IRighe ItemsSource
        {
            get { return _ItemsSource; }
            set
            {
                _ItemsSource = value;
            }
        }

        /// <summary>
        /// With several subscribers, invoking this delegate returns only the last handler's Task,
        /// so only that one is awaited.
        /// </summary>
        public event Func<object, RigaSelezionataEventArgs, Task> SelelectedItemChanged;

        public DropDownWithLabel()
        {
            InitializeComponent();
            TxtDropDown.Text = Properties.Testo.ddl_seleziona;
            // Binding the label to the control itself lets the "Title" path resolve to this
            // control's Title property.
            this.Label.BindingContext = this;
            Label.SetBinding(Xamarin.Forms.Label.TextProperty, "Title");
            ViewTap.OnTap(ViewTap_OnTap);


        }

        private async Task ViewTap_OnTap()
        {
            try
            {
                ListaSelezioneSingola popup = new ListaSelezioneSingola(Title, _ItemsSource, _SelectedItem);

                // Each tap creates a new popup instance, and this handler is attached to that
                // instance.
                popup.ItemSelected += Popup_ItemSelected;
                await Navigation.PushPopupAsync(popup, true);
            }
            catch (Exception ex)
            {

            }
        }

        private async Task Popup_ItemSelected(object arg1, RigaSelezionataEventArgs arg2)
        {
            if (arg2.SelectedItem != null)
            {
                _SelectedItem = arg2.SelectedItem;
                TxtDropDown.Text = arg2.SelectedItem.ToString();

                if (SelelectedItemChanged != null)
                {
                    // The index is passed through unchanged from the popup's event arguments.
                    await SelelectedItemChanged(this, new RigaSelezionataEventArgs(arg2.SelectedItem, arg2.SelectedItemIndex));
                }

            }
            else
            {
                _SelectedItem = null;
                TxtDropDown.Text = _jalroVo.Properties.Testo.ddl_seleziona;
                if (SelelectedItemChanged != null)
                {
                    // A null item with index -1 tells subscribers the selection was cleared.
                    await SelelectedItemChanged(this, new RigaSelezionataEventArgs(null, -1));
                }

            }

        }

        public void Validate()
        {
            // Hidden controls are skipped, so a required field that is not shown never fails
            // validation.
            if (!IsVisible)
            {
                return;
            }
            if (Required && _SelectedItem == null)
            {
                throw new Exception(Properties.Testo.valore_non_selezionato.FormatWith(Title));
            }
        }
    }
}
