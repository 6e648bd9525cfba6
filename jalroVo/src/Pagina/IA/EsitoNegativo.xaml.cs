/*
 * Shows a result page for a failed image analysis, with the photo and a reason chosen by the
 * Problema value passed in. Its buttons either open a new capture for the same survey, go back one
 * page, or return to the root page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IA {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class EsitoNegativo : ContentPage
    {
        String ImagePath;

        /// <summary>
        /// Selects the reason text in the constructor; any value outside these two leaves the label
        /// empty.
        /// </summary>
        public enum Problema { CONNESSIONE_ASSENTE, NESSUN_RISULTATO}; 

        /// <summary>
        /// Lets OnSizeAllocated size the image only on its first call.
        /// </summary>
        Boolean FirstSize = true;
        _jalroVo.Rilievo RilievoInCorso;
        public EsitoNegativo (String imagePath, Problema problema, _jalroVo.Rilievo rilievoInCorso)
		{
			InitializeComponent ();
            BtnNuovaFoto.Text = Properties.Testo.fai_altra_foto;
            BtnChiudi.Text = Properties.Testo.chiudi.ToUpper();

            ToolbarMid.Text = Properties.Testo.esito;

            ImagePath = imagePath;
            RilievoInCorso = rilievoInCorso; 
            ImgFoto.Source = ImagePath;

            if (problema == Problema.CONNESSIONE_ASSENTE)
            {
                LblMotivo.Text = Properties.Testo.errore_IA_connessione;
            }
            else if(problema == Problema.NESSUN_RISULTATO)
            {
                LblMotivo.Text = Properties.Testo.errore_IA_nessun_risultato;
            }
            else{
                LblMotivo.Text = "";
            }

            //Pulsanti
            BtnNuovaFoto.Click += BtnNuovaFoto_Click;
            BtnChiudi.Click += BtnChiudi_Click;
            ToolbarMid.Click += ToolbarMid_Click;
		}
        async private System.Threading.Tasks.Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            // Pops only this page, unlike BtnChiudi, which clears the whole stack.
            await Navigation.PopAsync();
        }

        async System.Threading.Tasks.Task BtnNuovaFoto_Click(object sender, EventArgs e)
        {
            // The new capture page gets the same survey object, so work continues on it.
            CatturaFoto cf = new CatturaFoto(RilievoInCorso);
            await Navigation.PushAsync(cf);
        }

        async System.Threading.Tasks.Task BtnChiudi_Click(object sender, EventArgs e)
        {                
            //Torna alla home                    
            await Navigation.PopToRootAsync();
        }     

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (FirstSize)
            {
                // Makes the photo square using its width at the first allocation; later
                // allocations, such as rotation, leave the height unchanged.
                ImgFoto.HeightRequest = ImgFoto.Width;
                FirstSize = false;
            }
        }
    }
}
