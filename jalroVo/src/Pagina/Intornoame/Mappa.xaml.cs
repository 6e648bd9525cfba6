/*
 * Shows monitoring results on a Google map as a four-step drill-down, from nations through three
 * nested administrative levels, with filter controls and two statistics panels. RicaricaDati does
 * the central work: for the current Livello it calls WebApi with the filters and the selected
 * parent areas, places one pin per item that has coordinates, and moves the camera. Pin taps and
 * the breadcrumb buttons change LivelloAttuale and the selected areas, then call RicaricaDati;
 * filter popups and the category page write into FiltriMonitoraggio and do the same. The
 * statistics button shows a grid built from the last fetched response, while a pin tap at the
 * deepest level fetches and shows per-area statistics instead. RicaricaTitoloToolbarFiltri
 * rebuilds the title and breadcrumb buttons from this state after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static _jalroVo.Custom.Gradient;

namespace _jalroVo.Pagina.Intornoame
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Mappa : ContentPage
    {
        /// <summary>
        /// Rows offered by the period, organ and variety selection popups; built once in the
        /// constructor and also searched to find the row matching the current filter.
        /// </summary>
        _jalroVo.Lista.Righe<FiltroDataItem> FiltroData;
        _jalroVo.Lista.Righe<Organo> FiltroOrgano;
        _jalroVo.Lista.Righe<Vitigno> FiltroVitigno;

        /// <summary>
        /// Grid currently placed in StackStatistiche; RicaricaGridStatistiche true means a response
        /// newer than this grid has arrived, so the next opening of the statistics panel must
        /// rebuild it.
        /// </summary>
        Grid GridStatistiche;
        bool RicaricaGridStatistiche;

        /// <summary>
        /// Filters sent with every WebApi request; each filter handler writes here before calling
        /// RicaricaDati.
        /// </summary>
        FiltriMonitoraggio FiltriMonitoraggio;

        /// <summary>
        /// Grid and data of the per-area panel that opens when a pin is tapped at the deepest
        /// level.
        /// </summary>
        Grid GridStatisticheComuneSelezionato;
        DataGrid StatisticheComuneSelezionato;

        /// <summary>
        /// Drill-down depth; each level needs the selections of all levels above it, e.g.
        /// LIVELLI_AMMINISTRATIVI_2 reads NazioneSelezionata and LivelloAmministrativo1Selezionato
        /// to build its request and camera position.
        /// </summary>
        enum Livello { NAZIONI, LIVELLI_AMMINISTRATIVI_1, LIVELLI_AMMINISTRATIVI_2, LIVELLI_AMMINISTRATIVI_3 };
        Livello LivelloAttuale = Livello.NAZIONI;

        /// <summary>
        /// Current path through the levels; the breadcrumb handlers null every selection below the
        /// level they return to.
        /// </summary>
        Nazione NazioneSelezionata;
        AreaLivelloAmministrativo1 LivelloAmministrativo1Selezionato;
        AreaLivelloAmministrativo2 LivelloAmministrativo2Selezionato;
        AreaLivelloAmministrativo3 LivelloAmministrativo3Selezionato;

        /// <summary>
        /// Last response per level, kept so the statistics grid can be built for the current level
        /// without a new request.
        /// </summary>
        IntornoameLivelli IntornoameNazioni;
        IntornoameLivelli IntornoameLivelliAmministrativi1;
        IntornoameLivelli IntornoameLivelliAmministrativi2;
        IntornoameLivelli IntornoameLivelliAmministrativi3;
        /// <summary>
        /// Start time of the latest per-area statistics request; a response is applied only if this
        /// still equals the time its own request recorded.
        /// </summary>
        DateTime DataGetIntornoameVigneti;

        public Mappa()
        {
            InitializeComponent();
            FiltriMonitoraggio = App.FiltriMonitoraggio;

            // The controls that MostraNascondiFiltri hides and shows together.
            PulsantiFiltri.Add(BtnFiltroOrgano);
            PulsantiFiltri.Add(BtnFiltroVitigno);
            PulsantiFiltri.Add(BtnFiltroTipiRilievo);
            PulsantiFiltri.Add(BtnFiltroData);
            PulsantiFiltri.Add(BtnSoloNonTrattato);

            BtnFiltroOrgano.OnTap(BtnFiltroOrgano_OnTap);
            BtnFiltroVitigno.OnTap(BtnFiltroVitigno_OnTap);
            BtnFiltroTipiRilievo.OnTap(BtnFiltroTipiRilievo_OnTap);
            BtnFiltroData.OnTap(BtnFiltroData_OnTap);
            // IsChecked is set before the handler is attached, so loading the stored value does
            // not trigger a reload.
            BtnSoloNonTrattato.IsChecked = FiltriMonitoraggio.SoloNonTrattato;
            BtnSoloNonTrattato.CheckedChanged += BtnSoloNonTrattato_CheckedChanged;

            BtnStatistiche.OnTap(BtnStatistiche_Tap);
            ViewFrecciaFiltri.OnTap(MostraNascondiFiltri);
            LblTestoFiltri.OnTap(MostraNascondiFiltri);
            ToolbarMid.Click += ToolbarMid_Clicked;

            Map.PinClicked += Map_PinClicked;
            Map.UiSettings.ZoomControlsEnabled = false;
            // Starts at zoom 0 over the default Position; RicaricaDati moves the camera once data
            // arrives.
            Map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(), 0);

            FiltroData = Common.GetRigheFiltroData();
            FiltroOrgano = Common.GetRigheFiltroOrgani();
            FiltroVitigno = Common.GetRigheFiltroVitigni(false);

            BtnMondo.Click += BtnMondo_Click; ;
            BtnNazione.Click += BtnNazione_Click;
            BtnRegione.Click += BtnRegione_Click;
            BtnProvincia.Click += BtnProvincia_Click;

            // Fills the title before any data is loaded; all selections are still null, so the
            // three breadcrumb buttons start disabled and grey.
            RicaricaTitoloToolbarFiltri();
        }

        /// <summary>
        /// Breadcrumb step back to the nation list with every selection cleared.
        /// </summary>
        async Task BtnMondo_Click(object arg1, EventArgs arg2)
        {
            LivelloAttuale = Livello.NAZIONI;

            NazioneSelezionata = null;
            LivelloAmministrativo1Selezionato = null;
            LivelloAmministrativo2Selezionato = null;
            LivelloAmministrativo3Selezionato = null;

            // NascondiStatistiche is not awaited here, so its fade-out runs while the reload
            // starts.
            if (ViewStatistiche.IsVisible)
            {
                NascondiStatistiche();
            }
            if (ViewStatisticheComune.IsVisible)
            {
                NascondiStatisticheComune();
            }

            await RicaricaDati();
        }
        /// <summary>
        /// Keeps the selected nation and clears the three levels below it, so RicaricaDati lists
        /// that nation's first-level areas again.
        /// </summary>
        async Task BtnNazione_Click(object arg1, EventArgs arg2)
        {
            LivelloAttuale = Livello.LIVELLI_AMMINISTRATIVI_1;

            LivelloAmministrativo1Selezionato = null;
            LivelloAmministrativo2Selezionato = null;
            LivelloAmministrativo3Selezionato = null;

            if (ViewStatistiche.IsVisible)
            {
                NascondiStatistiche();
            }
            if (ViewStatisticheComune.IsVisible)
            {
                NascondiStatisticheComune();
            }

            await RicaricaDati();
        }
        /// <summary>
        /// Keeps nation and first-level area; the reload lists the second-level areas of that area.
        /// </summary>
        async Task BtnRegione_Click(object arg1, EventArgs arg2)
        {
            LivelloAttuale = Livello.LIVELLI_AMMINISTRATIVI_2;

            LivelloAmministrativo2Selezionato = null;
            LivelloAmministrativo3Selezionato = null;

            if (ViewStatistiche.IsVisible)
            {
                NascondiStatistiche();
            }
            if (ViewStatisticheComune.IsVisible)
            {
                NascondiStatisticheComune();
            }

            await RicaricaDati();
        }
        /// <summary>
        /// Keeps the path down to the second-level area and clears only the third-level selection.
        /// </summary>
        async Task BtnProvincia_Click(object arg1, EventArgs arg2)
        {
            LivelloAttuale = Livello.LIVELLI_AMMINISTRATIVI_3;

            LivelloAmministrativo3Selezionato = null;

            if (ViewStatistiche.IsVisible)
            {
                NascondiStatistiche();
            }
            if (ViewStatisticheComune.IsVisible)
            {
                NascondiStatisticheComune();
            }

            await RicaricaDati();
        }

        /// <summary>
        /// Builds the toolbar title as crumbs joined by " &gt; " and syncs the breadcrumb buttons
        /// with the current selections.
        /// </summary>
        void RicaricaTitoloToolbarFiltri()
        {
            List<string> LinguettaTitoli = new List<string>();

            // The area name leads the title only while the per-area panel is open, which is why
            // the show and hide steps of that panel call this method after changing its
            // visibility.
            if (ViewStatisticheComune.IsVisible)
            {
                LinguettaTitoli.Add(LivelloAmministrativo3Selezionato?.Nome);
            }

            // Null when no row matches both Giorni and Anno; then no period crumb is added.
            Lista.Riga<FiltroDataItem> SelezioneData = FiltroData.FirstOrDefault(x => x.Model.Giorni == FiltriMonitoraggio.Giorni && x.Model.Anno == FiltriMonitoraggio.Anno);
            if (SelezioneData != null)
            {
                LinguettaTitoli.Add(SelezioneData.Text);
            }

            using (SQLite.SQLiteConnection cn = App.DBConnect())
            {
                // Category takes precedence over survey type; the selection handlers keep at most
                // one of the two set.
                if (FiltriMonitoraggio.IdCategoriaRilievo != null)
                {
                    CategoriaRilievo Categoria = cn.Find<CategoriaRilievo>(FiltriMonitoraggio.IdCategoriaRilievo);
                    // If the id is not found, Find gives null and the ?. adds a null entry, which
                    // String.Join writes as empty text between separators.
                    LinguettaTitoli.Add(Categoria?.Descrizione);
                }
                else if (FiltriMonitoraggio.IdTipoRilievo != null)
                {
                    TipoRilievo TipoRilievo = cn.Find<TipoRilievo>(FiltriMonitoraggio.IdTipoRilievo);
                    LinguettaTitoli.Add(TipoRilievo?.Descrizione);
                }
                else
                {
                    LinguettaTitoli.Add(_jalroVo.Properties.Testo.tutti_i_tipi_rilievo);
                }

                if (FiltriMonitoraggio.IdOrgano != null)
                {
                    Organo Organo = cn.Find<Organo>(FiltriMonitoraggio.IdOrgano);
                    LinguettaTitoli.Add(Organo?.Descrizione);
                }
                else
                {
                    LinguettaTitoli.Add(_jalroVo.Properties.Testo.tutti_gli_organi);
                }

                if (FiltriMonitoraggio.IdVitigno != null)
                {
                    Vitigno Vitigno = cn.Find<Vitigno>(FiltriMonitoraggio.IdVitigno);
                    LinguettaTitoli.Add(Vitigno?.Nome);
                }
                else
                {
                    LinguettaTitoli.Add(_jalroVo.Properties.Testo.tutti_i_vitigni);
                }
            }

            // Example: no period match, IdCategoriaRilievo and IdTipoRilievo null, IdOrgano set
            // and IdVitigno null give the "all survey types" text, the organ description and the
            // "all varieties" text joined by " > ".
            this.ToolbarMid.Text = String.Join(" > ",  LinguettaTitoli);

            // Each breadcrumb button shows the selection of the level it returns to and is
            // enabled, and green rather than grey, only when that selection exists; with only a
            // nation chosen BtnNazione is active while BtnRegione and BtnProvincia stay grey.
            BtnNazione.Text = NazioneSelezionata?.Nome;
            BtnRegione.Text = LivelloAmministrativo1Selezionato?.Nome;
            BtnProvincia.Text = LivelloAmministrativo2Selezionato?.Nome;

            BtnNazione.IsEnabled = NazioneSelezionata != null;
            BtnRegione.IsEnabled = LivelloAmministrativo1Selezionato != null;
            BtnProvincia.IsEnabled = LivelloAmministrativo2Selezionato != null;

            BtnNazione.ColorType = (BtnNazione.IsEnabled == true ? ColorTypeEnum.verde : ColorTypeEnum.grigio);
            BtnRegione.ColorType = (BtnRegione.IsEnabled == true ? ColorTypeEnum.verde : ColorTypeEnum.grigio);
            BtnProvincia.ColorType = (BtnProvincia.IsEnabled == true ? ColorTypeEnum.verde : ColorTypeEnum.grigio);

        }

        async Task BtnFiltroOrgano_OnTap()
        {
            // Recupera la riga dell'organo che è selezionato
            _jalroVo.Lista.Riga<Organo> selezionati = this.FiltriMonitoraggio.IdOrgano == null ? null : this.FiltroOrgano.FirstOrDefault(x => x.Model?.Id == this.FiltriMonitoraggio.IdOrgano);

            // The current row is passed so the popup can mark it; it is null when no organ filter
            // is set.
            _jalroVo.Popup.ListaSelezioneSingola popup = new _jalroVo.Popup.ListaSelezioneSingola(_jalroVo.Properties.Testo.seleziona_organo, FiltroOrgano, selezionati);
            await Navigation.PushPopupAsync(popup);
            popup.ItemSelected += PopupFiltroOrgano_ItemSelected;
        }
        /// <summary>
        /// Writes the chosen organ into the filters and reloads the current level with it.
        /// </summary>
        async Task PopupFiltroOrgano_ItemSelected(object sender, _jalroVo.Lista.RigaSelezionataEventArgs e)
        {
            Organo Organo = (e.SelectedItem as _jalroVo.Lista.Riga<Organo>)?.Model;
            // A row whose model has Id 0 clears the filter: Id 0 becomes null, Id 7 stays 7.
            this.FiltriMonitoraggio.IdOrgano = Organo.Id == 0 ? null : (int?)Organo.Id;

            await RicaricaDati();
        }
        async Task BtnFiltroVitigno_OnTap()
        {
            // Recupera la riga del vitigno che è selezionato
            _jalroVo.Lista.Riga<Vitigno> selezionati = this.FiltriMonitoraggio.IdVitigno == null ? null : this.FiltroVitigno.FirstOrDefault(x => x.Model?.Id == this.FiltriMonitoraggio.IdVitigno);

            _jalroVo.Popup.ListaSelezioneSingola popup = new _jalroVo.Popup.ListaSelezioneSingola(_jalroVo.Properties.Testo.seleziona_vitigno, FiltroVitigno, selezionati);
            await Navigation.PushPopupAsync(popup);
            popup.ItemSelected += PopupFiltroVitigno_ItemSelected;
        }
        /// <summary>
        /// Same mapping for the variety: Id 0 clears the filter, any other id filters on it.
        /// </summary>
        async Task PopupFiltroVitigno_ItemSelected(object sender, _jalroVo.Lista.RigaSelezionataEventArgs e)
        {
            Vitigno Vitigno = (e.SelectedItem as _jalroVo.Lista.Riga<Vitigno>)?.Model;
            this.FiltriMonitoraggio.IdVitigno = Vitigno.Id == 0 ? null : (int?)Vitigno.Id;

            await RicaricaDati();
        }
        /// <summary>
        /// Opens the category and survey-type page, which reports its choice through one of two
        /// events handled below.
        /// </summary>
        async Task BtnFiltroTipiRilievo_OnTap()
        {
            Pagina.Monitoraggio.SelezionaCategoria Pagina = new Monitoraggio.SelezionaCategoria();
            await Navigation.PushAsync(Pagina);
            Pagina.TipoRilievoSelezionato += Pagina_TipoRilievoSelezionato; ;
            Pagina.CategoriaRilievoSelezionata += Pagina_CategoriaRilievoSelezionata;
        }
        /// <summary>
        /// Pops the navigation stack back to this page, then sets the category and clears the
        /// survey type; a null category leaves both cleared.
        /// </summary>
        async void Pagina_CategoriaRilievoSelezionata(object sender, CategoriaRilievo e)
        {
            await Utils.PopUntil(Navigation, typeof(Mappa));

            FiltriMonitoraggio.IdCategoriaRilievo = e?.Id;
            FiltriMonitoraggio.IdTipoRilievo = null;

            await RicaricaDati();
        }
        /// <summary>
        /// Mirror of the category handler: sets the survey type and clears the category.
        /// </summary>
        async void Pagina_TipoRilievoSelezionato(object sender, TipoRilievo e)
        {
            await Utils.PopUntil(Navigation, typeof(Mappa));

            FiltriMonitoraggio.IdCategoriaRilievo = null;
            FiltriMonitoraggio.IdTipoRilievo = e.Id;

            await RicaricaDati();
        }
        /// <summary>
        /// Each toggle of the checkbox triggers a full reload with the new value.
        /// </summary>
        async void BtnSoloNonTrattato_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            FiltriMonitoraggio.SoloNonTrattato = e.Value;

            await RicaricaDati();
        }

        async Task BtnFiltroData_OnTap()
        {
            // Recupera la riga che è selezionata
            _jalroVo.Lista.Riga<FiltroDataItem> selezionato = FiltroData.FirstOrDefault(x => x.Model.Giorni == this.FiltriMonitoraggio.Giorni && x.Model.Anno == this.FiltriMonitoraggio.Anno);

            _jalroVo.Popup.ListaSelezioneSingola popup = new _jalroVo.Popup.ListaSelezioneSingola(_jalroVo.Properties.Testo.seleziona_periodo, FiltroData, selezionato);
            await Navigation.PushPopupAsync(popup);
            popup.ItemSelected += PopupFiltroData_ItemSelected;
        }
        /// <summary>
        /// Copies both Giorni and Anno from the chosen row; RicaricaTitoloToolbarFiltri finds the
        /// period label by matching the same pair.
        /// </summary>
        async Task PopupFiltroData_ItemSelected(object sender, _jalroVo.Lista.RigaSelezionataEventArgs e)
        {
            FiltroDataItem FiltroData = (e.SelectedItem as _jalroVo.Lista.Riga<FiltroDataItem>)?.Model;
            this.FiltriMonitoraggio.Giorni = FiltroData.Giorni;
            this.FiltriMonitoraggio.Anno = FiltroData.Anno;

            await RicaricaDati();
        }

        /// <summary>
        /// The title in the middle of the toolbar works as a back button.
        /// </summary>
        async Task ToolbarMid_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }


        /// <summary>
        /// Pin taps drive the drill-down: at each of the first three levels the pin's Tag becomes
        /// the selection and the next level is loaded; at the deepest level a tap toggles the
        /// per-area statistics panel.
        /// </summary>
        async void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            if (LivelloAttuale == Livello.NAZIONI)
            {
                // Tag holds the fetched item that RicaricaDati attached when it built the pin.
                Nazione nazione = e.Pin.Tag as Nazione;

                this.NazioneSelezionata = nazione;
                this.LivelloAttuale = Livello.LIVELLI_AMMINISTRATIVI_1;

                await RicaricaDati();
            }
            else if (LivelloAttuale == Livello.LIVELLI_AMMINISTRATIVI_1)
            {
                AreaLivelloAmministrativo1 areaLivelloAmministrativo1 = e.Pin.Tag as AreaLivelloAmministrativo1;

                this.LivelloAmministrativo1Selezionato = areaLivelloAmministrativo1;
                this.LivelloAttuale = Livello.LIVELLI_AMMINISTRATIVI_2;

                await RicaricaDati();
            }

            else if (LivelloAttuale == Livello.LIVELLI_AMMINISTRATIVI_2)
            {
                AreaLivelloAmministrativo2 areaLivelloAmministrativo2 = e.Pin.Tag as AreaLivelloAmministrativo2;

                this.LivelloAmministrativo2Selezionato = areaLivelloAmministrativo2;
                this.LivelloAttuale = Livello.LIVELLI_AMMINISTRATIVI_3;

                await RicaricaDati();
            }

            else if (LivelloAttuale == Livello.LIVELLI_AMMINISTRATIVI_3)
            {
                // No level change here, since there is no deeper level of pins to load.
                AreaLivelloAmministrativo3 AreaLivelloAmministrativo3 = e.Pin.Tag as AreaLivelloAmministrativo3;

                this.LivelloAmministrativo3Selezionato = AreaLivelloAmministrativo3;

                // A tap on any pin while the panel is open closes it, though the tapped area is
                // still stored as the selection.
                if (!this.ViewStatisticheComune.IsVisible)
                {
                    // The statistics button shows the map icon while a panel is open, and
                    // NascondiStatistiche or NascondiStatisticheComune restores it.
                    BtnStatistiche.Source = "maps.png";

                    this.ToolbarMid.Text = LivelloAmministrativo3Selezionato.Nome;

                    // Drops the grid of the previously tapped area so it does not stay on screen
                    // during the new request.
                    if (GridStatisticheComuneSelezionato != null && StackStatisticheComune.Children.Contains(GridStatisticheComuneSelezionato))
                    {
                        StackStatisticheComune.Children.Remove(GridStatisticheComuneSelezionato);
                    }

                    this.LoadingStatisticheComune.IsVisible = true;
                    this.LoadingStatisticheComune.IsRunning = true;

                    // Stamps this request: if pin A is tapped at t1 and pin B at t2 before A's
                    // response arrives, the field holds t2, so A's handler sees t1 differ and
                    // returns without touching the panel.
                    DateTime dataInizio = DateTime.Now;
                    DataGetIntornoameVigneti = dataInizio;

                    // The request starts before the fade-in is awaited, so the network call and
                    // the 250 ms animation overlap.
                    Task<IntornoameLivelli> richiestaStatistiche = WebApi.GetIntornoameLivelloAmministrativo3(FiltriMonitoraggio, NazioneSelezionata.Codice, LivelloAmministrativo1Selezionato.AdministrativeAreaLevel1, LivelloAmministrativo2Selezionato.AdministrativeAreaLevel2, LivelloAmministrativo3Selezionato.AdministrativeAreaLevel3);

                    // Made visible before the title refresh so the area name becomes the first
                    // crumb.
                    this.ViewStatisticheComune.IsVisible = true;
                    RicaricaTitoloToolbarFiltri();

                    await this.ViewStatisticheComune.FadeTo(1, 250);

                    IntornoameLivelli IntornoameLivello;
                    try
                    {
                        IntornoameLivello = await richiestaStatistiche;
                    }
                    catch (Exception ex)
                    {
                        // Errors from a superseded request are dropped; only the latest request
                        // hides the spinner and shows the error for 2 seconds.
                        if (dataInizio == DataGetIntornoameVigneti)
                        {
                            this.LoadingStatisticheComune.IsVisible = false;
                            this.LoadingStatisticheComune.IsRunning = false;
                            CrossHud.Current.ShowError(ex.Message, 2);
                        }
                        return;
                    }
                    // A newer request started while this one was pending; its own handler fills
                    // the panel.
                    if (dataInizio != DataGetIntornoameVigneti)
                    {
                        return;
                    }

                    StatisticheComuneSelezionato = IntornoameLivello.Statistiche;

                    this.LoadingStatisticheComune.IsVisible = false;
                    this.LoadingStatisticheComune.IsRunning = false;

                    // When the response has no statistics the spinner is hidden and the panel
                    // stays without a grid.
                    if (StatisticheComuneSelezionato != null)
                    {
                        GridStatisticheComuneSelezionato = Utils.GetViewGriglia();
                        Utils.PopolaGriglia(GridStatisticheComuneSelezionato, StatisticheComuneSelezionato);
                        StackStatisticheComune.Children.Add(GridStatisticheComuneSelezionato);
                    }
                }
                else
                {
                    await NascondiStatisticheComune();
                }
            }
        }

        private List<View> PulsantiFiltri = new List<View>();
        /// <summary>
        /// Starts true, so the first call of MostraNascondiFiltri hides the filter controls.
        /// </summary>
        private bool FiltriVisualizzati = true;
        bool FirstSize = true;
        /// <summary>
        /// OnAppearing also runs when returning from pushed pages such as the category page; this
        /// flag limits the tutorial check and the initial load to the first appearance.
        /// </summary>
        bool FirstAppearing = true;

        /// <summary>
        /// Flips one flag and applies it to the five filter controls and the separator line; the
        /// arrow image points down while the filters are shown and up while hidden.
        /// </summary>
        async Task MostraNascondiFiltri()
        {
            FiltriVisualizzati = !FiltriVisualizzati;

            foreach (View View in PulsantiFiltri)
            {
                View.IsVisible = FiltriVisualizzati;
            }

            ViewLineaFiltri.IsVisible = FiltriVisualizzati;

            BtnFrecciaFiltri.Source = FiltriVisualizzati ? "down_yellow.png" : "up_yellow.png";
        }

        /// <summary>
        /// Works as a toggle: closes the per-area panel if open, else the general panel if open,
        /// and opens the general panel only when both are closed.
        /// </summary>
        async Task BtnStatistiche_Tap()
        {
            if (ViewStatisticheComune.IsVisible)
            {
                await NascondiStatisticheComune();
                return;
            }
            else if (ViewStatistiche.IsVisible)
            {
                await NascondiStatistiche();
                return;
            }

            BtnStatistiche.Source = "maps.png";

            // Questa roba è messa qui x velocizzare l'apertura delle statistiche
            if (RicaricaGridStatistiche)
            {
                // The grid is rebuilt only when RicaricaDati stored a new response since the last
                // build; otherwise the existing grid is shown as it is.
                if (GridStatistiche != null && StackStatistiche.Children.Contains(GridStatistiche))
                {
                    StackStatistiche.Children.Remove(GridStatistiche);
                }

                GridStatistiche = Utils.GetViewGriglia();
                // Uses the response stored for the current level, e.g. at LIVELLI_AMMINISTRATIVI_2
                // the grid shows IntornoameLivelliAmministrativi2.Statistiche.
                if (LivelloAttuale == Livello.NAZIONI)
                {
                    Utils.PopolaGriglia(GridStatistiche, IntornoameNazioni.Statistiche);
                }
                else if (LivelloAttuale == Livello.LIVELLI_AMMINISTRATIVI_1)
                {
                    Utils.PopolaGriglia(GridStatistiche, IntornoameLivelliAmministrativi1.Statistiche);
                }
                else if (LivelloAttuale == Livello.LIVELLI_AMMINISTRATIVI_2)
                {
                    Utils.PopolaGriglia(GridStatistiche, IntornoameLivelliAmministrativi2.Statistiche);
                }
                else if (LivelloAttuale == Livello.LIVELLI_AMMINISTRATIVI_3)
                {
                    Utils.PopolaGriglia(GridStatistiche, IntornoameLivelliAmministrativi3.Statistiche);
                }
                StackStatistiche.Children.Add(GridStatistiche);
                // Cleared so later openings reuse this grid until the next fetch sets the flag
                // again.
                RicaricaGridStatistiche = false;
            }

            // IsVisible is set before FadeTo so the fade-in is seen; the hide methods use the
            // reverse order, fading out before hiding.
            ViewStatistiche.IsVisible = true;
            await ViewStatistiche.FadeTo(1, 250);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Prima volta che si apre la mappa
            if (FirstAppearing)
            {
                // The tutorial is shown until the preference is set, and in that case the first
                // data load starts only when the tutorial popup closes.
                bool NascondiTutorial = Xamarin.Essentials.Preferences.Get(Pref.NASCONDI_TUTORIAL_INTORNOAME, false);
                if (!NascondiTutorial)
                {
                    _jalroVo.Popup.TutorialIntornoame tutorial = new Popup.TutorialIntornoame();
                    Navigation.PushPopupAsync(tutorial);
                    tutorial.OnClosed += async (s, e) =>
                    {
                        await RicaricaDati();
                    };
                }
                else
                {
                    RicaricaDati();
                }

                FirstAppearing = false;
            }
        }
        /// <summary>
        /// Shows the loading HUD and refreshes the title, then for the current level clears pins
        /// and polygons, fetches data with the filters and selected parents, adds a pin per item
        /// with both coordinates, dismisses the HUD and moves the camera. Errors are caught here
        /// and shown as an error message.
        /// </summary>
        async Task RicaricaDati()
        {
            try
            {
                CrossHud.Current.Show(Properties.Testo.loading_);
                RicaricaTitoloToolbarFiltri();
                // Reset before the fetch, so a failed request leaves it false, which the catch
                // below uses to drop the outdated grid.
                RicaricaGridStatistiche = false;

                if (LivelloAttuale == Livello.NAZIONI)
                {
                    Map.Pins.Clear();
                    Map.Polygons.Clear();

                    IntornoameNazioni = await WebApi.GetIntornoameNazioni(FiltriMonitoraggio);
                    RicaricaGridStatistiche = true;

                    foreach (IntornoameNazione Nazione in IntornoameNazioni.Nazioni)
                    {
                        // Items missing either coordinate get no pin but remain in the stored
                        // response and its statistics.
                        if (Nazione.Latitudine != null && Nazione.Longitudine != null)
                        {
                            // Tag keeps the item so Map_PinClicked can read the tapped selection
                            // back.
                            Pin Pin = new Pin
                            {
                                Label = Nazione.Nome,
                                Position = new Position((double)Nazione.Latitudine.Value, (double)Nazione.Longitudine.Value),
                                Icon = GetIconaPin(Nazione.Pin),
                                Tag = Nazione
                            };

                            Map.Pins.Add(Pin);
                        }
                    }

                    CrossHud.Current.Dismiss();

                    // One pin is centred at zoom 5; several are fitted into bounds with
                    // Const.MAP_PADDING_BOUNDS padding; no pins shows the world at zoom 0.
                    if (Map.Pins.Count == 1)
                    {
                        await Map.AnimateCamera(CameraUpdateFactory.NewPositionZoom(Map.Pins[0].Position, 5), null);
                    }
                    else if (Map.Pins.Count > 1)
                    {
                        Bounds Bounds = Bounds.FromPositions(Map.Pins.Select(x => x.Position));
                        await Map.AnimateCamera(CameraUpdateFactory.NewBounds(Bounds, Const.MAP_PADDING_BOUNDS), null);
                        // Waits for the bounds animation before reading CameraPosition.Zoom; if
                        // the fit came closer than zoom 5, for example 6 for two nearby nations,
                        // the camera is pulled back to 5 around the same centre.
                        await Task.Delay(500);
                        if (Map.CameraPosition.Zoom > 5)
                        {
                            await Map.AnimateCamera(CameraUpdateFactory.NewPositionZoom(Map.CameraPosition.Target, 5), null);
                        }
                    }
                    else
                    {
                        await Map.AnimateCamera(CameraUpdateFactory.NewPositionZoom(new Position(), 0), null);
                    }
                }
                else if (LivelloAttuale == Livello.LIVELLI_AMMINISTRATIVI_1)
                {
                    Map.Pins.Clear();
                    Map.Polygons.Clear();

                    IntornoameLivelliAmministrativi1 = await WebApi.GetIntornoameLivelliAmministrativi1(FiltriMonitoraggio,
                        NazioneSelezionata.Codice);
                    RicaricaGridStatistiche = true;

                    foreach (IntornoameLivello1 IntornoameLivello1 in IntornoameLivelliAmministrativi1.LivelliAmministrativi1)
                    {
                        if (IntornoameLivello1.Latitudine != null && IntornoameLivello1.Longitudine != null)
                        {
                            Pin Pin = new Pin
                            {
                                Label = IntornoameLivello1.Nome,
                                Position = new Position((double)IntornoameLivello1.Latitudine.Value, (double)IntornoameLivello1.Longitudine.Value),
                                Icon = GetIconaPin(IntornoameLivello1.Pin),
                                Tag = IntornoameLivello1
                            };

                            Map.Pins.Add(Pin);
                        }
                    }

                    CrossHud.Current.Dismiss();

                    // Centres on the selected nation at zoom 5; the next two levels use zoom 7 and
                    // 9 on their selected parent.
                    await Map.AnimateCamera(CameraUpdateFactory.NewPositionZoom(new Position((double)NazioneSelezionata.Latitudine, (double)NazioneSelezionata.Longitudine), 5), null);
                }
                else if (LivelloAttuale == Livello.LIVELLI_AMMINISTRATIVI_2)
                {
                    Map.Pins.Clear();
                    Map.Polygons.Clear();

                    IntornoameLivelliAmministrativi2 = await WebApi.GetIntornoameLivelliAmministrativi2(FiltriMonitoraggio,
                        NazioneSelezionata.Codice,
                        LivelloAmministrativo1Selezionato.AdministrativeAreaLevel1);
                    RicaricaGridStatistiche = true;

                    foreach (IntornoameLivello2 IntornoameLivello2 in IntornoameLivelliAmministrativi2.LivelliAmministrativi2)
                    {
                        if (IntornoameLivello2.Latitudine != null && IntornoameLivello2.Longitudine != null)
                        {
                            Pin Pin = new Pin
                            {
                                Label = IntornoameLivello2.Nome,
                                Position = new Position((double)IntornoameLivello2.Latitudine.Value, (double)IntornoameLivello2.Longitudine.Value),
                                Icon = GetIconaPin(IntornoameLivello2.Pin),
                                Tag = IntornoameLivello2
                            };

                            Map.Pins.Add(Pin);
                        }
                    }

                    CrossHud.Current.Dismiss();

                    await Map.AnimateCamera(CameraUpdateFactory.NewPositionZoom(new Position((double)LivelloAmministrativo1Selezionato.Latitudine, (double)LivelloAmministrativo1Selezionato.Longitudine), 7), null);
                }
                else if (LivelloAttuale == Livello.LIVELLI_AMMINISTRATIVI_3)
                {
                    Map.Pins.Clear();
                    Map.Polygons.Clear();

                    IntornoameLivelliAmministrativi3 = await WebApi.GetIntornoameLivelliAmministrativi3(FiltriMonitoraggio,
                        NazioneSelezionata.Codice,
                        LivelloAmministrativo1Selezionato.AdministrativeAreaLevel1,
                        LivelloAmministrativo2Selezionato.AdministrativeAreaLevel2);
                    RicaricaGridStatistiche = true;

                    foreach (IntornoameLivello3 IntornoameLivello3 in IntornoameLivelliAmministrativi3.LivelliAmministrativi3)
                    {
                        // Each item has its own try, so an item that fails to become a pin is
                        // skipped and the rest still appear; with a debugger attached execution
                        // breaks here.
                        try
                        {
                            if (IntornoameLivello3.Latitudine != null && IntornoameLivello3.Longitudine != null)
                            {
                                Pin Pin = new Pin
                                {
                                    Label = IntornoameLivello3.Nome,
                                    Position = new Position((double)IntornoameLivello3.Latitudine.Value, (double)IntornoameLivello3.Longitudine.Value),
                                    Icon = GetIconaPin(IntornoameLivello3.Pin),
                                    Tag = IntornoameLivello3
                                };

                                Map.Pins.Add(Pin);
                            }
                        }
                        catch (Exception)
                        {
                            if (System.Diagnostics.Debugger.IsAttached)
                            {
                                System.Diagnostics.Debugger.Break();
                            }
                        }
                    }

                    CrossHud.Current.Dismiss();

                    await Map.AnimateCamera(CameraUpdateFactory.NewPositionZoom(new Position((double)LivelloAmministrativo2Selezionato.Latitudine, (double)LivelloAmministrativo2Selezionato.Longitudine), 9), null);
                }
            }
            catch (Exception ex)
            {
                // If the failure came before a new response was stored, the flag is still false
                // and the grid built from the previous response is removed; a failure after the
                // fetch keeps it, since the flag already asks for a rebuild.
                if (!RicaricaGridStatistiche && GridStatistiche != null && StackStatistiche.Children.Contains(GridStatistiche))
                {
                    StackStatistiche.Children.Remove(GridStatistiche);
                }
                CrossHud.Current.ShowError(ex.Message, 2);
            }
        }

        /// <summary>
        /// Fades out over 250 ms, then hides the panel, restores the statistics icon and rebuilds
        /// the title.
        /// </summary>
        async Task NascondiStatistiche()
        {
            await ViewStatistiche.FadeTo(0, 250);
            ViewStatistiche.IsVisible = false;
            BtnStatistiche.Source = "statistiche_alt.png";
            RicaricaTitoloToolbarFiltri();
        }
        /// <summary>
        /// The title refresh runs after IsVisible is false, so the area name leaves the title.
        /// </summary>
        async Task NascondiStatisticheComune()
        {
            await ViewStatisticheComune.FadeTo(0, 250);
            ViewStatisticheComune.IsVisible = false;
            BtnStatistiche.Source = "statistiche_alt.png";

            RicaricaTitoloToolbarFiltri();
        }


        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
        /// <summary>
        /// Builds the bundle image name from the icon name in the data: on Android an underscore
        /// and the density from IPlatform are appended, so "x" becomes "x_" plus density plus
        /// ".png"; on other platforms it becomes "x.png".
        /// </summary>
        Xamarin.Forms.GoogleMaps.BitmapDescriptor GetIconaPin(string icona)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                icona += "_" + Xamarin.Forms.DependencyService.Get<_jalroVo.Dependency.IPlatform>().GetDensity();
            }
            icona += ".png";

            return Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromBundle(icona);
        }
    }
}
