/*
 * Shows a captured photo and lets the user choose which organ it depicts before sending it for
 * recognition. The constructor loads the Organo rows with Id 1 and 2 from the local database and
 * ties them to the two buttons. Either button leads to an upload of the photo with that organ. The
 * result then opens EsitoPositivo or EsitoNegativo, both given the same image path and
 * RilievoInCorso.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using _jalroVo.Custom;
using _jalroVo.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IA
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelezionaOrgano : Xamarin.Forms.ContentPage
	{
		private string ImagePath;
		private Organo OrganoFoglia;
		private Organo OrganoGrappolo;
		private _jalroVo.Rilievo RilievoInCorso;

		public SelezionaOrgano(string imagePath, _jalroVo.Rilievo rilievoInCorso)
		{
			InitializeComponent();
			ToolbarMid.Text = Testo.seleziona_organo;
			LblTitolo.Text = Testo.seleziona_organo.ToUpperOnlyFirstLetter();
			BtnFoglia.Text = Testo.foglia;
			BtnGrappolo.Text = Testo.grappolo;
            ImagePath = imagePath;
			RilievoInCorso = rilievoInCorso;
			ImgImmagine.Source = ImagePath;
			App.DBConnect();
			App.DBConnect();
			var all = App.DBConnect().Table<Organo>().ToList();
			// If either row is missing, its field stays null, its button gets no text, and tapping
			// it does nothing because OrganoSelezionato returns early.
			OrganoFoglia = all.FirstOrDefault(x => x.Id == 1);
			OrganoGrappolo = all.FirstOrDefault(x => x.Id == 2);
			// Replaces the localized captions set above with the database descriptions.
			BtnFoglia.Text = OrganoFoglia?.Descrizione?.ToUpper();
			BtnGrappolo.Text = OrganoGrappolo?.Descrizione?.ToUpper();
			BtnFoglia.Click += BtnFoglia_Click;
			BtnGrappolo.Click += BtnGrappolo_Click;
			ToolbarMid.Click += ToolbarMid_Click;
		}

		private async Task ToolbarMid_Click(object arg1, EventArgs arg2)
		{
			await Navigation.PopAsync();
		}

		private async Task BtnGrappolo_Click(object sender, EventArgs e)
		{
			await OrganoSelezionato(OrganoGrappolo);
		}

		private async Task BtnFoglia_Click(object sender, EventArgs e)
		{
			await OrganoSelezionato(OrganoFoglia);
		}

		private async Task OrganoSelezionato(Organo organo)
		{
			if(organo == null)return;
			await RiconoscimentoFoto(organo);
		}

        private async Task RiconoscimentoFoto(Organo organo)
		{
			try
			{
				CrossHud.Current.Show(Testo.rilevamento_foto_ia);
				var esito = await WebApi.UploadFotoIA(ImagePath, organo);
				// A null reply is turned into an exception so the catch block shows the send-error
				// text.
				if(esito == null) throw new Exception(Testo.errore_invio_dati);
                CrossHud.Current.Dismiss();
				// A non-null IdTipoRilievo counts as a match. Without one, the negative page opens
				// with NESSUN_RISULTATO.
				if(esito.IdTipoRilievo != null)
				{
					EsitoPositivo pagina = new EsitoPositivo(ImagePath,organo,esito, RilievoInCorso);
					await Navigation.PushAsync(pagina);
				}
				else
				{
					EsitoNegativo pagina = new EsitoNegativo(ImagePath, EsitoNegativo.Problema.NESSUN_RISULTATO, RilievoInCorso);
					await Navigation.PushAsync(pagina);
				}
			}
			catch(Exception ex)
			{
				// Any failure during the upload or navigation is shown as the exception message,
				// with 2 passed to ShowError.
				CrossHud.Current.ShowError(ex.Message, 2);
			}
		}
	}
}
