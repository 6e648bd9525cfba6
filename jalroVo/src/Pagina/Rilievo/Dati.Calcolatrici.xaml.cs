/*
 * Partial code of the Dati page that keeps calculated fields in step with the Rilievo model and
 * handles navigation around it. Estimates are written into text fields only while those fields are
 * visible. Write-only properties let other code push values into single controls or pickers. Each
 * time the page appears it copies the Luogo values into Rilievo and recalculates production. The
 * first time it also runs the organ-count calculation for some survey types and may show a
 * tutorial popup. Going back asks for confirmation, then clears App.RilievoInCorso before popping
 * the page.
 */
using _jalroVo.Lista;
using _jalroVo.Popup;
using _jalroVo.Properties;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.Rilievo {
	public partial class Dati : ContentPage {

		/// <summary>
		/// Does nothing while the per-ceppo field is hidden. Otherwise it stores the per-ceppo
		/// result in Rilievo and shows it with up to two decimals ("0.##", so 3.456 shows as "3.46"
		/// and 3.0 as "3"). The per-Ha and per-vigneto values are shown rounded to whole numbers. A
		/// null result sets the field text to null.
		/// </summary>
		private void RicalcolaProduzioniStimate() {
			if (TxtProduzioneStimataPerCeppo.IsVisible) {
				Rilievo.ProduzioneStimataPerCeppo = Rilievo.ProduzioneStimataPerCeppoCalcolata();
				TxtProduzioneStimataPerCeppo.Text = Rilievo.ProduzioneStimataPerCeppoCalcolata()?.ToString("0.##");
				TxtProduzioneStimataPerHa.Text = Rilievo.ProduzioneStimataPerHaCalcolata()?.ToString("0");
				TxtProduzioneStimataPerVigneto.Text = Rilievo.ProduzioneStimataPerVignetoCalcolata()?.ToString("0");
			}
		}

		/// <summary>
		/// A hidden field is left unchanged, and a null result clears the shown text.
		/// </summary>
		private void RicalcolaGrappoliStimati() {
			if (TxtGrappoliStimati.IsVisible) {
				TxtGrappoliStimati.Text = Rilievo.GrappoliStimati()?.ToString("0.##");
			}
		}

		private void VisibilitaCampiInerbito(bool visibili) {
			foreach (var v in CampiInerbito)
				v.IsVisible = visibili;
		}

		private void VisibilitaCampiLavorato(bool visibili) {
			foreach (var v in CampiLavorato)
				v.IsVisible = visibili;
		}

		/// <summary>
		/// Setter-only properties that write straight into their controls. The three percentage and
		/// average setters below drop the value when their field is hidden.
		/// </summary>
		public string NumOrganiControllatiText {
			set {
				TxtNrOrganiControllati.Text = value;
			}
		}

		public string PercDiffusioneText {
			set {
				if (TxtDiffusionePerc.IsVisible == true) {
					TxtDiffusionePerc.Text = value;
				}
			}
		}

		public string PercIntensitaText {
			set {
				if (TxtIntensitaPerc.IsVisible == true) {
					TxtIntensitaPerc.Text = value;
				}
			}
		}

		public string MediaFormeMobiliText {
			set {
				if (TxtMediaFormeMobiliONidi.IsVisible == true) {
					TxtMediaFormeMobiliONidi.Text = value;
				}
			}
		}

		public string NumGemmeViteText {
			set {
				TxtNrGemmeVite.Text = value;
			}
		}

		public string NumGermogliViteText {
			set {
				TxtNrGermogliVite.Text = value;
			}
		}

		public string NumGrappoliViteText {
			set {
				TxtNrGrappoliVite.Text = value;
			}
		}

		public string PotenzialeIdricoPerViteText {
			set {
				TxtPotenzialeIdricoMpaPerVite.Text = value;
			}
		}

		public string LunghezzaGermogliMediaPerViteText {
			set {
				TxtLunghezzaGermogliMediaPerVite.Text = value;
			}
		}

		public string PesoMedioDiPotaturaPerViteText {
			set {
				TxtPesoMedioDiPotaturaPerVite.Text = value;
			}
		}

		public string PercGrappoliEspostiPerViteText {
			set {
				TxtPercGrappoliEspostiPerVite.Text = value;
			}
		}

		public string SFEPerViteText {
			set {
				TxtSFEPerVite.Text = value;
			}
		}

		public string PercFallanzeText {
			set {
				TxtPercFallanze.Text = value;
			}
		}

		public string NumVitiMancantiText {
			set {
				TxtNumVitiMancanti.Text = value;
			}
		}

		public string NumVitiInProduzioneText {
			set {
				TxtNumVitiInProduzione.Text = value;
			}
		}

		public string NumVitiInAllevamentoText {
			set {
				TxtNumVitiInAllevamento.Text = value;
			}
		}

		/// <summary>
		/// Null clears the picker. Any other value selects the first ListaBBCH item whose Model.Id
		/// matches, and FirstOrDefault gives null when none matches, which also clears the
		/// selection.
		/// </summary>
		public int? BBCHValue {
			set {
				if(value == null) {

					DDlBBCH.SelectedItem = null;

				}
				else {
					DDlBBCH.SelectedItem = ListaBBCH.FirstOrDefault(x => x.Model.Id == value);
				}
			}
		}

		/// <summary>
		/// Follows the same rule as BBCHValue, using ListaMorfologiaGrappolo.
		/// </summary>
		public int? MorfologiaGrappoloValue {
			set {
				if (value == null) {

					DDlMorfologiaGrappolo.SelectedItem = null;

				}
				else {
					DDlMorfologiaGrappolo.SelectedItem = ListaMorfologiaGrappolo.FirstOrDefault(x => x.Model.Id == value);
				}
			}
		}

		/// <summary>
		/// Passes the same Rilievo instance to the capture page, not a copy of its values.
		/// </summary>
		private async Task BtnFoto_Click(object sender, EventArgs e) {
			var p = new IA.CatturaFoto(Rilievo);
			await Navigation.PushAsync(p);
		}

		/// <summary>
		/// Returning true stops the default back navigation. GotoBack is not awaited, so the page
		/// is popped only after the user confirms.
		/// </summary>
		protected override bool OnBackButtonPressed() {
			GotoBack();
			return true;
		}

		private async Task GotoBack() {
			// If the user chooses annulla, nothing is cleared and the page stays open.
			if (await DisplayAlert(Testo.conferma, Testo.dialog_torna_indietro_rilievo, Testo.SI, Testo.annulla)) {
				// cancello il rilievo i corso perchè è stato annullato
				App.RilievoInCorso = null;

				Common.CancellaRilievoInCorso();

				await Navigation.PopAsync();
			}

		}

		protected override void OnAppearing() {
			base.OnAppearing();

			ToolbarTop.RicaricaDati();

			// Runs on every appearance and before the recalculation, so Rilievo holds Luogo's
			// current values whenever the page returns to view.
			Rilievo.Vigna = Luogo.Vigna;
			Rilievo.Vigneto = Luogo.Vigneto;
			Rilievo.Vitigno = Luogo.Vitigno;
			Rilievo.Ente = Luogo.Ente;

			RicalcolaProduzioniStimate();

			if (FirstAppearing) {
				// Per i rilievi Carpocapsa, è necessario calcolare il csl dopo che i dati sono stati caricati
				if (
					TipoRilievo.Id == (int)TipoRilievo.Enum.GEMME_VITE ||
					TipoRilievo.Id == (int)TipoRilievo.Enum.GERMOGLI_VITE ||
					TipoRilievo.Id == (int)TipoRilievo.Enum.GRAPPOLI_VITE ||
					TipoRilievo.Id == (int)TipoRilievo.Enum.FALLANZE
				) {
					// Calls the click handler directly, as if the user had pressed the calc
					// button, but only when the field is visible.
					if (TxtNrOrganiControllati.IsVisible) {
						TxtNrOrganiControllati_CalcClicked(this, EventArgs.Empty);
					}
				}


				// Each case shows its tutorial only while its preference flag is false. Ticking
				// the popup checkbox stores e.Value under that flag. PushPopupAsync is not
				// awaited, so OnAppearing goes on while the popup is open.
				switch (TipoRilievo.Id) {
					case (int)TipoRilievo.Enum.SUPERFICIE_FOGLIARIA_ESPOSTA:
						if (Preferences.Get(Pref.NASCONDI_TUTORIAL_SUPERFICIE_FOGLIARE_ESPOSTA, false) == false) {

							var p_sfe = new Popup.Message(null, Testo.tutorial_superficie_fogliare_esposta, Testo.non_mostrare_piu);
							p_sfe.OnCheckedChange += (o, e) => {
								Preferences.Set(Pref.NASCONDI_TUTORIAL_SUPERFICIE_FOGLIARE_ESPOSTA, e.Value);
							};

							Navigation.PushPopupAsync(p_sfe);
						}
						break;

					case (int)TipoRilievo.Enum.GRAPPOLI_ESPOSTI_AL_SOLE:
						if (Preferences.Get(Pref.NASCONDI_TUTORIAL_GRAPPOLI_ESPOSTI_AL_SOLE, false) == false) {

							var p_ges = new Popup.Message(null, Testo.tutorial_grappoli_esposti_al_sole, Testo.non_mostrare_piu);
							p_ges.OnCheckedChange += (o, e) => {
								Preferences.Set(Pref.NASCONDI_TUTORIAL_GRAPPOLI_ESPOSTI_AL_SOLE, e.Value);
							};

							Navigation.PushPopupAsync(p_ges);
						}
						break;

					case (int)TipoRilievo.Enum.MATURAZIONE_UVE:
						if (Preferences.Get(Pref.NASCONDI_TUTORIAL_MATURAZIONE_UVE, false) == false) {

							var p_mu = new Popup.Message(null, Testo.tutorial_maturazione_uve, Testo.non_mostrare_piu);
							p_mu.OnCheckedChange += (o, e) => {
								Preferences.Set(Pref.NASCONDI_TUTORIAL_MATURAZIONE_UVE, e.Value);
							};

							Navigation.PushPopupAsync(p_mu);
						}
						break;
					case (int)TipoRilievo.Enum.FASI_FENOLOGICHE_BBCH:
						if (Preferences.Get(Pref.NASCONDI_TUTORIAL_FASI_FENOLOGICHE, false) == false) {

							var p_ff = new Popup.Message(null, Testo.tutorial_fasi_fenologiche, Testo.non_mostrare_piu);
							p_ff.OnCheckedChange += (o, e) => {
								Preferences.Set(Pref.NASCONDI_TUTORIAL_FASI_FENOLOGICHE, e.Value);
							};

							Navigation.PushPopupAsync(p_ff);
						}
						break;
				}

				// Cleared after both first-appearance steps, so later appearances only refresh the
				// Luogo values and the production estimates.
				FirstAppearing = false; // tolgo la flag
			}
		}
	}
}
