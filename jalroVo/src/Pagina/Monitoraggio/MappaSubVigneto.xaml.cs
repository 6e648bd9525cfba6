/*
 * Shows a map of one sub-vineyard with its outline polygons and one pin per survey returned by the
 * web API, filtered by the app-wide monitoring filters. Each filter button opens a popup or a
 * selection page. Its handler writes the chosen value into the shared FiltriMonitoraggio object
 * and calls RicaricaDati, which redraws the pins and polygons and fits the camera to the pins. The
 * statistics button toggles an overlay with the sub-vineyard statistics, and tapping a pin toggles
 * a second overlay with that survey's statistics and images. On first appearance the page requests
 * location permission before the first load, and the back button closes an open overlay before
 * leaving the page.
 */
using _jalroVo.Popup;
using _jalroVo.Lista;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;

namespace _jalroVo.Pagina.Monitoraggio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MappaSubVigneto : ContentPage
    {
        /// <summary>
        /// Rows for the period, organ and grape-variety popups. They are built once in the
        /// constructor and reused each time a popup opens.
        /// </summary>
        private Lista.Righe<FiltroDataItem> FiltroData;
        private Lista.Righe<Organo> FiltroOrgano;
        private Lista.Righe<Vitigno> FiltroVitigno;

        /// <summary>
        /// Taken from App.FiltriMonitoraggio, so filter changes made here are kept in that shared
        /// object, and RicaricaDati sends them to the web API.
        /// </summary>
        private FiltriMonitoraggio FiltriMonitoraggio;
        private SubVignetoMap SubVignetoMap;
        /// <summary>
        /// Statistics passed in by the caller. When this is null, the statistics button only
        /// switches its icon and shows nothing.
        /// </summary>
        DataGrid StatisticheSubVigneto;
        /// <summary>
        /// Grids built for the last tapped pin. They are kept so the pin overlay can detach them
        /// before the next pin's grids are attached.
        /// </summary>
        Grid GridStatisticheRilievo;
        Grid GridImmagini;
        Ente Ente;

        bool FirstSize = true;

        /// <summary>
        /// Makes OnAppearing run the permission request and the first load only once, not every
        /// time the page returns to the top of the stack.
        /// </summary>
        bool FirstAppearing = true;

        /// <summary>
        /// Views shown and hidden together by MostraNascondiFiltri. FiltriVisualizzati starts true,
        /// so the first toggle hides them.
        /// </summary>
        readonly List<View> PulsantiFiltri = new List<View>();
        bool FiltriVisualizzati = true;

        public MappaSubVigneto(SubVignetoMap subvignetoMap, DataGrid statisticheSubVigneto)
        {
            InitializeComponent();

            SubVignetoMap = subvignetoMap;
            StatisticheSubVigneto = statisticheSubVigneto;

            ToolbarMid.Text = SubVignetoMap.Nome;

            BtnObsWithNotes.Text = Properties.Testo.obs_with_notes;
            BtnObsWithPhotos.Text = Properties.Testo.obs_with_photos;
            LblTestoFiltri.Text = Properties.Testo.filters;
            LblStatistiche.Text = Properties.Testo.statistiche;
            LblStatisticheRilievo.Text = Properties.Testo.statistiche;
            LblImmagini.Text = Properties.Testo.immagini;

            FiltriMonitoraggio = App.FiltriMonitoraggio;

            PulsantiFiltri.Add(BtnFiltroOrgano);
            PulsantiFiltri.Add(BtnFiltroVitigno);
            PulsantiFiltri.Add(BtnFiltroTipiRilievo);
            PulsantiFiltri.Add(BtnFiltroEnteGruppo);
            PulsantiFiltri.Add(BtnFiltroData);
            PulsantiFiltri.Add(BtnObsWithNotes);
            PulsantiFiltri.Add(BtnObsWithPhotos);

            BtnFiltroOrgano.OnTap(BtnFiltroOrgano_OnTap);
            BtnFiltroVitigno.OnTap(BtnFiltroVitigno_OnTap);
            BtnFiltroTipiRilievo.OnTap(BtnFiltroTipiRilievo_OnTap);
            BtnFiltroEnteGruppo.OnTap(BtnFiltroEnteGruppo_OnTap);
            BtnFiltroData.OnTap(BtnFiltroData_OnTap);

            // The checkboxes are set from the shared filters before their CheckedChanged handlers
            // are attached, so this initial state does not trigger a reload.
            BtnObsWithNotes.IsChecked = FiltriMonitoraggio.RilieviConNote;
            BtnObsWithPhotos.IsChecked = FiltriMonitoraggio.RilieviConFoto;

            BtnObsWithNotes.CheckedChanged += BtnObsWithNotes_CheckedChanged;
            BtnObsWithPhotos.CheckedChanged += BtnObsWithPhotos_CheckedChanged;

            BtnStatistiche.OnTap(BtnStatistiche_Tap);

            ViewFrecciaFiltri.OnTap(MostraNascondiFiltri);
            LblTestoFiltri.OnTap(MostraNascondiFiltri);

            ToolbarMid.Click += ToolbarMid_Clicked;

            Map.PinClicked += Map_PinClicked;

            Map.UiSettings.ZoomControlsEnabled = false;

            // Centres the camera on the sub-vineyard coordinates at zoom 16. RicaricaDati replaces
            // this with a fit to the pins once any are loaded.
            Map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(subvignetoMap.Latitudine, subvignetoMap.Longitudine), 16);

            FiltroData = Common.GetRigheFiltroData();
            FiltroOrgano = Common.GetRigheFiltroOrgani();
            FiltroVitigno = Common.GetRigheFiltroVitigni(true);
        }

        private async Task ToolbarMid_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Flips the shared visibility flag for all filter buttons and the separator line. The
        /// arrow shows down_yellow.png while the filters are visible and up_yellow.png while they
        /// are hidden.
        /// </summary>
        private async Task MostraNascondiFiltri()
        {
            FiltriVisualizzati = !FiltriVisualizzati;

            foreach (var v in PulsantiFiltri)
                v.IsVisible = FiltriVisualizzati;
            ViewLineaFiltri.IsVisible = FiltriVisualizzati;
            BtnFrecciaFiltri.Source = FiltriVisualizzati ? "down_yellow.png" : "up_yellow.png";
        }

       

        /// <summary>
        /// Works as a three-way toggle: an open survey overlay is closed first, otherwise an open
        /// sub-vineyard overlay is closed, otherwise the sub-vineyard overlay is opened. The grid
        /// is filled only when it has no children, so it is built on the first opening and reused
        /// afterwards.
        /// </summary>
        async Task BtnStatistiche_Tap()
        {
            if (ViewStatisticheRilievo.IsVisible)
                await NascondiStatisticheRilievo();
            else if (ViewStatistiche.IsVisible)
                await NascondiStatistiche();
            else
            {
                // The hide methods set this icon back to statistiche_alt.png.
                BtnStatistiche.Source = "maps.png";
                if (StatisticheSubVigneto == null)
                    return;

                if (GridStatistiche.Children.Count == 0)
                    Utils.PopolaGriglia(GridStatistiche, StatisticheSubVigneto);

                ViewStatistiche.IsVisible = true;
                await ViewStatistiche.FadeTo(1.0);
            }
        }

        /// <summary>
        /// Pins without a MonitoraggioRilievo tag are ignored. While the survey overlay is closed,
        /// a tap opens it for that pin; while it is open, any pin tap closes it and does not switch
        /// to the other survey.
        /// </summary>
        private async void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            var monitoraggio_rilievo = e.Pin.Tag as MonitoraggioRilievo;
            if (monitoraggio_rilievo == null)
                return;

            if (!ViewStatisticheRilievo.IsVisible)
            {
                BtnStatistiche.Source = "maps.png";
                // The previous pin's grids are removed before the fade-in. If the new survey has
                // no statistics, the overlay stays visible but empty.
                if (GridStatisticheRilievo != null && ViewGrigliaStatistiche.Content == GridStatisticheRilievo)
                    ViewGrigliaStatistiche.Content = null;
                if (GridImmagini != null && ViewGrigliaImmagini.Content == GridImmagini)
                    ViewGrigliaImmagini.Content = null;

                ViewStatisticheRilievo.IsVisible = true;
                await ViewStatisticheRilievo.FadeTo(1.0);

                if (monitoraggio_rilievo.Statistiche == null)
                    return;

                GridStatisticheRilievo = Utils.GetViewGriglia();
                Utils.PopolaGriglia(GridStatisticheRilievo, monitoraggio_rilievo.Statistiche);
                ViewGrigliaStatistiche.Content = GridStatisticheRilievo;

                GridImmagini = Utils.GetViewGrigliaImmagini();
                // Immagine_Click is passed as the callback that runs when one of the images is
                // tapped.
                Utils.PopolaGrigliaImmagini(GridImmagini, monitoraggio_rilievo.Immagini, Immagine_Click);
                ViewGrigliaImmagini.Content = GridImmagini;
            }
            else
                await NascondiStatisticheRilievo();
        }

        /// <summary>
        /// Opens the image detail popup. An argument that is not an Immagine is ignored.
        /// </summary>
        private async Task Immagine_Click(object obj)
        {
            // si apre il popup di dettaglio immagine
            Immagine immagine = obj as Immagine;
            if (immagine == null)
                return;

            BoxImmagine popup = new BoxImmagine(immagine);
            await Navigation.PushPopupAsync(popup);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if(FirstAppearing)
            {
                // The permission request is awaited before the first data load.
                await RicercaPosizioneIniziale();
                await RicaricaDati();

                FirstAppearing = false;
            }
            
        }

        /// <summary>
        /// Asks for location permission only when it is not already granted, and turns on the
        /// my-location layer only when the final status is Granted. Exceptions from the permission
        /// calls are swallowed, so the data load in OnAppearing still runs.
        /// </summary>
        private async Task RicercaPosizioneIniziale()
        {
            try
            {
                var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                    status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>();

                if (status == PermissionStatus.Granted)
                    Map.MyLocationEnabled = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows the loading HUD and fetches this sub-vineyard's surveys with the current filters.
        /// A null result shows a server communication error and leaves the existing pins and
        /// polygons in place, because they are cleared only after a successful fetch.
        /// </summary>
        private async Task RicaricaDati()
        {
            try
            {
                CrossHud.Current.Show(Properties.Testo.loading_);

                var rilievi_mappa = await WebApi.GetMonitoraggioMappaRilieviSubVigneto(SubVignetoMap.Id, SubVignetoMap.IdVigneto, FiltriMonitoraggio);

                if (rilievi_mappa == null)
                {
                    CrossHud.Current.ShowError(Properties.Testo.Errore_ErroreComunicazioneServer, 2);
                    return;
                }

                Map.Pins.Clear();
                Map.Polygons.Clear();

                if (SubVignetoMap.Poligono != null)
                {
                    var poligoni = SubVignetoMap.Poligono.ToPoligoniMaps(SubVignetoMap);

                    foreach (var p in poligoni)
                        Map.Polygons.Add(p);
                }

                foreach (var rilievo in rilievi_mappa.Rilievi)
                {
                    // An exception while building one pin skips only that survey; when a debugger
                    // is attached, execution breaks here.
                    try
                    {
                        var pin = new Pin()
                        {
                            Label = rilievo.IdRilievo.ToString("dd/MM/yyyy HH:mm:ss"),
                            Position = new Position((double)rilievo.Latitudine, (double)rilievo.Longitudine),
                            Icon = GetIconaPin(rilievo.Pin),
                            Tag = rilievo
                        };

                        Map.Pins.Add(pin);
                    }
                    catch (Exception)
                    {
                        if (System.Diagnostics.Debugger.IsAttached)
                            System.Diagnostics.Debugger.Break();
                    }
                }

                // With no pins, the camera stays where it was. Otherwise both the initial camera
                // update and the live camera are set to the bounds enclosing every pin, using the
                // shared padding constant.
                if (Map.Pins.Count > 0)
                {
                    var bounds = Xamarin.Forms.GoogleMaps.Bounds.FromPositions(Map.Pins.Select(x => x.Position));
                    Map.InitialCameraUpdate = CameraUpdateFactory.NewBounds(bounds, Const.MAP_PADDING_BOUNDS);
                    await Map.MoveCamera(CameraUpdateFactory.NewBounds(bounds, Const.MAP_PADDING_BOUNDS));
                }
                CrossHud.Current.Dismiss();
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message, 2);
            }
        }

        /// <summary>
        /// The view fades out before it is hidden so the animation can be seen, and then the
        /// statistics icon is restored.
        /// </summary>
        private async Task NascondiStatistiche()
        {
            await ViewStatistiche.FadeTo(0.0);
            ViewStatistiche.IsVisible = false;
            BtnStatistiche.Source = "statistiche_alt.png";
        }

        private async Task NascondiStatisticheRilievo()
        {
            await ViewStatisticheRilievo.FadeTo(0.0);
            ViewStatisticheRilievo.IsVisible = false;
            BtnStatistiche.Source = "statistiche_alt.png";
        }

        /// <summary>
        /// Back closes the sub-vineyard overlay first, then the survey overlay, and returns true to
        /// consume the press. Only when neither overlay is open does the page handle back normally.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (ViewStatistiche.IsVisible)
            {
                NascondiStatistiche();
                return true;
            }
            else if (ViewStatisticheRilievo.IsVisible)
            {
                NascondiStatisticheRilievo();
                return true;
            }
            else
                return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Builds the bundle file name for a pin icon. On Android, "_" and the density reported by
        /// the platform service are appended, so icon n with density d becomes "n_d.png"; on other
        /// platforms it becomes "n.png".
        /// </summary>
        private BitmapDescriptor GetIconaPin(string icona)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                var platform = DependencyService.Get<Dependency.IPlatform>();
                icona = icona + "_" + platform.GetDensity();
            }
            icona = icona + ".png";

            var bitmap = BitmapDescriptorFactory.FromBundle(icona);
            return bitmap;
        }

        /// <summary>
        /// Preselects the row whose model Id equals the current organ filter, or no row when no
        /// organ filter is set. The selection handler is attached after the popup has been pushed.
        /// </summary>
        async Task BtnFiltroOrgano_OnTap()
        {
            var organo_preselezionato = FiltriMonitoraggio.IdOrgano.HasValue ? FiltroOrgano.FirstOrDefault(x => x.Model?.Id == FiltriMonitoraggio.IdOrgano) : null;

            var popup = new ListaSelezioneSingola(Properties.Testo.seleziona_organo, FiltroOrgano, organo_preselezionato);
            await Navigation.PushPopupAsync(popup);
            popup.ItemSelected += PopupFiltroOrgano_ItemSelected;
        }

        private async Task PopupFiltroOrgano_ItemSelected(object sender, RigaSelezionataEventArgs e)
        {
            var organo = ((e.SelectedItem as Lista.Riga<Organo>)?.Model);
            // An Id of 0 clears the organ filter, and any other Id filters on that organ.
            FiltriMonitoraggio.IdOrgano = organo.Id == 0 ? (int?)null : organo.Id;
            await RicaricaDati();
        }

        async Task BtnFiltroVitigno_OnTap()
        {
            // Same preselection rule as for organs, applied to the grape-variety filter.
            var vitigno_preselezionato = FiltriMonitoraggio.IdVitigno.HasValue ? FiltroVitigno.FirstOrDefault(x => x.Model?.Id == FiltriMonitoraggio.IdVitigno) : null;

            var popup = new ListaSelezioneSingola(Properties.Testo.seleziona_vitigno, FiltroVitigno, vitigno_preselezionato);
            await Navigation.PushPopupAsync(popup);
            popup.ItemSelected += PopupFiltroVitigno_ItemSelected;
        }

        private async Task PopupFiltroVitigno_ItemSelected(object sender, RigaSelezionataEventArgs e)
        {
            var vitigno = ((e.SelectedItem as Lista.Riga<Vitigno>)?.Model);
            // An Id of 0 clears the variety filter, and any other Id filters on that variety.
            FiltriMonitoraggio.IdVitigno = vitigno.Id == 0 ? (int?)null : vitigno.Id;
            await RicaricaDati();
        }

        /// <summary>
        /// Opens the category/type selection page. Each of the two events brings control back to
        /// this page and reloads the data.
        /// </summary>
        async Task BtnFiltroTipiRilievo_OnTap()
        {
            var pagina = new SelezionaCategoria();
            await Navigation.PushAsync(pagina);
            pagina.TipoRilievoSelezionato += Pagina_TipoRilievoSelezionato;
            pagina.CategoriaRilievoSelezionata += Pagina_CategoriaRilievoSelezionata;
        }

        private async void Pagina_CategoriaRilievoSelezionata(object sender, CategoriaRilievo e)
        {
            // The stack is unwound until this page is on top, removing the selection pages
            // before the reload.
            await Utils.PopUntil(Navigation, typeof(MappaSubVigneto));

            // Category and type filters are exclusive, so choosing a category clears the type
            // filter.
            FiltriMonitoraggio.IdCategoriaRilievo = e?.Id;
            FiltriMonitoraggio.IdTipoRilievo = null;
            await RicaricaDati();
        }

        private async void Pagina_TipoRilievoSelezionato(object sender, TipoRilievo e)
        {
            await Utils.PopUntil(Navigation, typeof(MappaSubVigneto));

            // Choosing a specific type clears the category filter, the reverse of the category
            // handler.
            FiltriMonitoraggio.IdCategoriaRilievo = null;
            FiltriMonitoraggio.IdTipoRilievo = e.Id;
            await RicaricaDati();

        }
        async Task BtnFiltroEnteGruppo_OnTap()
        {
            var pagina = new SelezionaEnte();
            await Navigation.PushAsync(pagina);
            pagina.EnteGruppoSelezionato += Pagina_EnteGruppoSelezionato;
        }

        private async void Pagina_EnteGruppoSelezionato(object sender, ItemEnteGruppo e)
        {
            await Utils.PopUntil(Navigation, typeof(MappaSubVigneto));

            // Group and entity are both overwritten from the selection; a part that is missing
            // from the selection clears that filter.
            FiltriMonitoraggio.IdGruppo = e.Gruppo?.Id;
            FiltriMonitoraggio.IdEnte = e.Ente?.Id;
            await RicaricaDati();
        }

        /// <summary>
        /// Stores the checkbox value in the shared filter and reloads; the notes checkbox below
        /// follows the same pattern.
        /// </summary>
        private async void BtnObsWithPhotos_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            FiltriMonitoraggio.RilieviConFoto = e.Value;
            await RicaricaDati();
        }
        private async void BtnObsWithNotes_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            FiltriMonitoraggio.RilieviConNote = e.Value;
            await RicaricaDati();
        }

        async Task BtnFiltroData_OnTap()
        {
            // Preselects the row whose Giorni and Anno both match the current filter values.
            var data_preselezionata = FiltroData.FirstOrDefault(x => x.Model.Giorni == FiltriMonitoraggio.Giorni && x.Model.Anno == FiltriMonitoraggio.Anno);

            var popup = new ListaSelezioneSingola(Properties.Testo.seleziona_periodo, FiltroData, data_preselezionata);
            await Navigation.PushPopupAsync(popup);
            popup.ItemSelected += PopupFiltroData_ItemSelected;
        }

        private async Task PopupFiltroData_ItemSelected(object sender, RigaSelezionataEventArgs e)
        {
            var data = ((e.SelectedItem as Lista.Riga<FiltroDataItem>)?.Model);
            // Giorni and Anno are always overwritten together from the chosen period row.
            FiltriMonitoraggio.Giorni = data.Giorni;
            FiltriMonitoraggio.Anno = data.Anno;
            await RicaricaDati();
        }

    }
}
