/*
 * Event handlers for a data-entry page. Edits and selections are written straight into the shared
 * Rilievo object. A checkbox shows or hides the sample fields. Moving forward validates with
 * DatiValidi, saves with SalvaDatiRilievo, then pushes the next page built on the same Rilievo.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo
{
    public partial class Dati : ContentPage
    {
        private void TxtNrGrappoliVite_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The count is stored before RicalcolaProduzioniStimate runs, so the recalculation
            // reads the new value.
            Rilievo.NrGrappoliPerVite = TxtNrGrappoliVite.Text.ToDecimal();
            RicalcolaProduzioniStimate();
        }

        private async Task DDlOrganoRilevato_SelelectedItemChanged(object sender, _jalroVo.Lista.RigaSelezionataEventArgs e)
        {
            // If nothing is selected, or the item is not a Riga<Organo>, Organo becomes null and
            // IdOrgano follows as null.
            Rilievo.Organo = (e.SelectedItem as _jalroVo.Lista.Riga<Organo>)?.Model;
            Rilievo.IdOrgano = Rilievo.Organo?.Id;
            // When checked, choosing an organ jumps directly to Note, using the same
            // validate-then-save order as BtnAvanti_Click.
            if (ChkAvversitaCarenzaAssente.IsChecked)
            {
                if (!DatiValidi()) return;

                SalvaDatiRilievo();

                var page = new Note(Rilievo);
                await Navigation.PushAsync(page);
            }
        }

        private async Task DDlAvversitaCarenza_SelelectedItemChanged(object sender, _jalroVo.Lista.RigaSelezionataEventArgs e)
        {
            var avv = (e.SelectedItem as _jalroVo.Lista.Riga<AvversitaCarenza>)?.Model;
            Rilievo.IdAvversitaCarenza = avv?.Id;
            Rilievo.AvversitaCarenza = avv;
        }

        private void ChkCampione_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // All four sample fields follow the checkbox value together.
            if (e.Value)
            {
                TxtCodiceCampione.IsVisible = true;
                DDlTipoCampione.IsVisible = true;
                DDlMotivoCampione.IsVisible = true;
                TxtNoteCampione.IsVisible = true;
            }
            else
            {
                TxtCodiceCampione.IsVisible = false;
                DDlTipoCampione.IsVisible = false;
                DDlMotivoCampione.IsVisible = false;
                TxtNoteCampione.IsVisible = false;
            }
        }

        private async Task BtnAvanti_Click(object sender, EventArgs e)
        {
            // Returning here leaves Rilievo unsaved and keeps the user on this page.
            if (!DatiValidi()) return;

            SalvaDatiRilievo();

            var page = new Documenti(Rilievo);
            await Navigation.PushAsync(page);
        }
    }
}
