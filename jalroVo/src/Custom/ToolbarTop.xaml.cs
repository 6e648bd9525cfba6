/*
 * Shows the current App.Luogo selection on three labels and reacts to taps on the whole layout. A
 * tap goes to the Click subscriber if there is one. Otherwise, when an Ente is selected, an action
 * sheet offers to change each selected level and opens the matching selection page modally. The
 * constructor fills the labels once, and they change only when RicaricaDati is called again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using _jalroVo.Pagina.Toolbar;

namespace _jalroVo.Custom
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class ToolbarTop : StackLayout
    {
        /// <summary>
        /// When any handler is attached, taps go only to it and the built-in action sheet never
        /// appears.
        /// </summary>
        public event Func<object, EventArgs, Task> Click;

        public ToolbarTop()
        {
            InitializeComponent();

            RicaricaDati();

            this.OnTap(View_OnTap);
        }

        async Task View_OnTap() {
            if (Click != null)
            {
                await Click(this, EventArgs.Empty);
            }
            else if (App.Luogo.Ente != null)
            {
                // Buttons are added level by level and stop at the first missing level, so index 0
                // is always Ente, 1 Vigna, 2 Vigneto and 3 SubVigneto. For example, with Ente and
                // Vigna set but no Vigneto, the sheet shows just two buttons.
                List<string> buttons = new List<string>();

                if (App.Luogo.Ente != null) {
                    buttons.Add(Properties.Testo.cambia_ente);
                    if (App.Luogo.Vigna != null) {
                        buttons.Add(Properties.Testo.cambia_vigna);
                        if (App.Luogo.Vigneto != null) {
                            buttons.Add(Properties.Testo.cambia_vigneto);

                            if (App.Luogo.SubVigneto != null)
                            {
                                buttons.Add(Properties.Testo.cambia_subvigneto);
                            }
                        }
                    }
                }

                string risultato = await App.Current.MainPage.DisplayActionSheet(Properties.Testo.seleziona_azione, Properties.Testo.annulla, null, buttons.ToArray());

                // Cancelling or dismissing the sheet yields text outside the list, so IndexOf
                // returns -1 and no page opens.
                int risultatoIndex = buttons.IndexOf(risultato);
                if (risultatoIndex == 0)
                {
                    SelezionaEnte selezionaEnte = new SelezionaEnte();
                    await Navigation.PushModalAsync(selezionaEnte);
                }
                else if (risultatoIndex == 1 && App.Luogo.Ente != null)
                {
                    // Mostro la pagina di selezione vigna
                    SelezionaVigna selezionaVigna = new SelezionaVigna(App.Luogo.Ente);
                    await Navigation.PushModalAsync(selezionaVigna);
                }
                else if (risultatoIndex == 2 && App.Luogo.Vigna != null)
                {
                    // Mostro la pagina di selezione vigneto
                    SelezionaVigneto selezionaVigneto = new SelezionaVigneto(App.Luogo.Ente, App.Luogo.Vigna);
                    await Navigation.PushModalAsync(selezionaVigneto);
                }
                else if (risultatoIndex == 3 && App.Luogo.Vigneto != null)
                {
                    // Mostro la pagina di selezione subvigneto
                    SelezionaSubVigneto selezionaSubVigneto = new SelezionaSubVigneto(App.Luogo.Ente, App.Luogo.Vigna, App.Luogo.Vigneto);
                    await Navigation.PushModalAsync(selezionaSubVigneto);
                }
            }
        }

        /// <summary>
        /// Reads the selection from App.Luogo; call it after the selection changes so the labels
        /// follow.
        /// </summary>
        public void RicaricaDati()
        {
            RicaricaDati(App.Luogo.Ente, App.Luogo.Vigna, App.Luogo.Vigneto, App.Luogo.SubVigneto);
        }

        /// <summary>
        /// Each missing level shows "-". A SubVigneto is joined to the Vigneto name through the
        /// "{0} ({1})" pattern; without one, the third line is the plain Vigneto name.
        /// </summary>
        public void RicaricaDati(Ente ente, Vigna vigna, Vigneto vigneto = null, SubVigneto subvigneto = null)
        {
            LblRiga1.Text = ente?.RagioneSociale ?? "-";
            LblRiga2.Text = vigna?.Nome ?? "-";
            if (subvigneto != null)
                LblRiga3.Text = "{0} ({1})".FormatWith(vigneto?.Nome ?? "-", subvigneto.Nome);
            else
                LblRiga3.Text = vigneto?.Nome ?? "-";
        }

    }
}
