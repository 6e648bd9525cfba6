/*
 * Shows the result of a photo analysis (a percentage and a result text) and lets the user attach
 * the photo to a survey. The constructor fills labels and wires the button handlers. The page
 * state feeds BtnRileva_Click, which either adds the photo to the survey already in progress or
 * builds a new survey. The new survey then moves through whichever location-selection page is
 * still needed.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EsitoPositivo : ContentPage
    {
        string ImagePath;
        Organo Organo;
        TipoRilievo TipoRilievoRilevato;
        _jalroVo.Rilievo RilievoInCorso;
        EsitoFotoIA Esito;
        /// <summary>
        /// Starts true so OnSizeAllocated sizes the image only on the first layout pass.
        /// </summary>
        bool FirstSize = true;
        public EsitoPositivo(string imagePath, Organo organo, EsitoFotoIA esito, _jalroVo.Rilievo rilievoInCorso)
        {
            InitializeComponent();

            ToolbarMid.Text = Properties.Testo.esito;
            BtnScheda.Text = Properties.Testo.scheda;
            BtnChiudi.Text = Properties.Testo.chiudi.ToUpper();

            ImagePath = imagePath;
            Organo = organo;
            RilievoInCorso = rilievoInCorso;
            Esito = esito;
            ImgFoto.Source = ImagePath;

            LblValore.Text = "{0:0}%".FormatWith(esito.Valore);
            LblRisultato.Text = esito.Risultato;
            BtnScheda.Click += BtnScheda_Click;
            BtnRileva.Click += BtnRileva_Click;
            BtnChiudi.Click += BtnChiudi_Click;
            // The label follows the same null test on RilievoInCorso that picks the branch in
            // BtnRileva_Click.
            BtnRileva.Text = RilievoInCorso != null ? Properties.Testo.aggiungi_a_rilievo : Properties.Testo.rileva;
            ToolbarMid.Click += ToolbarMid_Click;
        }

        async Task ToolbarMid_Click(object arg1, EventArgs arg2)
        {
            await Navigation.PopAsync();
        }

        async Task BtnScheda_Click(object sender, EventArgs e)
        {
            await Utils.ShowMessage(Navigation, "Coming soon...");
        }

        async Task BtnChiudi_Click(object sender, EventArgs e)
        {
            // Closing needs confirmation. Cancelling keeps this page, and confirming pops to the
            // root without saving the photo anywhere.
            var res = await DisplayAlert("", Properties.Testo.messaggio_risultato_non_abbinato_vigneto, Properties.Testo.SI, Properties.Testo.annulla);
            if (!res)
                return;
            await Navigation.PopToRootAsync();
        }

        async Task BtnRileva_Click(object sender, EventArgs e)
        {
            try
            {
                // With a survey in progress, the photo is added to it and Utils.PopUntil is given
                // the survey page types to navigate back through.
                if (RilievoInCorso != null)
                {
                    RilievoInCorso.AddDocumento(ImagePath);
                    await Utils.PopUntil(Navigation, typeof(Rilievo.Dati), typeof(Rilievo.Documenti), typeof(Rilievo.Note), typeof(Rilievo.SelezionaCategoria), typeof(Rilievo.SelezionaTipoRilievo));
                }
                else
                {
                    // Otherwise a new survey is built from the type id in the result. If no type
                    // is found, the code throws and the catch reports the error.
                    TipoRilievo tipoRilievo = null;
                    using (var db = App.DBConnect())
                    {
                        tipoRilievo = db.Find<TipoRilievo>(Esito.IdTipoRilievo);
                    }
                    if (tipoRilievo == null)
                        throw new Exception("No type available");

                    var r = new _jalroVo.Rilievo();
                    r.TipoRilievo = tipoRilievo;
                    r.IdTipoRilievo = tipoRilievo.Id;
                    r.Organo = Organo;
                    r.IdOrgano = Organo.Id;
                    r.InizioRilievo = DateTime.Now;
                    r.AddDocumento(ImagePath);


                    // The first unset level of App.Luogo, checked as Ente, then Vigna, then
                    // Vigneto, picks the next page. For example, with Ente set and Vigna null,
                    // SelezionaVigna opens. Rilievo.Dati opens only when all three are set.
                    if (App.Luogo.Ente == null)
                    {
                        var p = new Rilievo.SelezionaEnte(r);
                        await Navigation.PushAsync(p);
                    }
                    else if (App.Luogo.Vigna == null)
                    {
                        var p = new Rilievo.SelezionaVigna(App.Luogo.Ente, r);
                        await Navigation.PushAsync(p);
                    }
                    else if (App.Luogo.Vigneto == null)
                    {
                        var p = new Rilievo.SelezionaVigneto(App.Luogo.Vigna, r);
                        await Navigation.PushAsync(p);
                    }
                    else
                    {
                        var p = new Rilievo.Dati(r, App.Luogo);
                        await Navigation.PushAsync(p);
                    }
                }
            }
            catch (Exception err)
            {
                // Any failure, including a missing type, is shown as a message and the user stays
                // on this page.
                await Utils.ShowMessage(Navigation, err.Message);
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (FirstSize)
            {
                // Width is only known after layout, so the height is copied from it to make the
                // image square. It is done once, so later resizes keep the first height.
                ImgFoto.HeightRequest = ImgFoto.Width;
                FirstSize = false;
            }
        }
    }
}
