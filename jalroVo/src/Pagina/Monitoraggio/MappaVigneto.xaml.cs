/*
 * Shows one vineyard on a Google map with a pin for each monitoring observation that passes the
 * current filters, plus two overlay panels: vineyard statistics and the statistics and images of a
 * tapped observation. The constructor fills labels, wires the filter controls and centres the
 * camera on the vineyard; the first OnAppearing asks for location permission and then calls
 * RicaricaDati. RicaricaDati fetches observations from WebApi using the FiltriMonitoraggio object
 * and redraws polygons and pins. Each filter handler writes one or more fields of that object and
 * calls RicaricaDati again. The statistics button and the back button close the open panel before
 * doing anything else.
 */
using _jalroVo.Lista;
using _jalroVo.Popup;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static _jalroVo.WebApi;

namespace _jalroVo.Pagina.Monitoraggio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MappaVigneto : ContentPage
    {

        /// <summary>
        /// Option lists for the single-choice popups, built once in the constructor and reused on
        /// every tap.
        /// </summary>
        Righe<FiltroDataItem> FiltroData;
        Righe<Organo> FiltroOrgano;
        Righe<Vitigno> FiltroVitigno;
        FiltriMonitoraggio FiltriMonitoraggio;

        bool FirstSize = true;
        /// <summary>
        /// Guards the one-time permission request and data load in OnAppearing.
        /// </summary>
        bool FirstAppearing = true;

        VignetoMap VignetoMap;
        DataGrid StatisticheVigneto;

        /// <summary>
        /// Views shown and hidden together by MostraNascondiFiltri.
        /// </summary>
        List<View> PulsantiFiltri = new List<View>();
        /// <summary>
        /// Grids built for the most recently tapped pin, kept so Map_PinClicked can detach them
        /// from their containers before showing another observation.
        /// </summary>
        Grid GridStatisticheRilievo;
        Grid GridImmagini;

        /// <summary>
        /// Flipped by each MostraNascondiFiltri call and then applied to the filter views, the
        /// divider line and the arrow icon.
        /// </summary>
        bool FiltriVisualizzati = true;

        Ente Ente;

        public MappaVigneto (VignetoMap vignetoMap, DataGrid statisticheVigneto)
        {
			InitializeComponent ();

            VignetoMap = vignetoMap;
            StatisticheVigneto = statisticheVigneto;

            ToolbarMid.Text = VignetoMap.Nome;
            BtnObsWithNotes.Text = Properties.Testo.obs_with_notes;
            BtnObsWithPhotos.Text = Properties.Testo.obs_with_photos;
            LblTestoFiltri.Text = Properties.Testo.filters;
            LblStatistiche.Text = Properties.Testo.statistiche;
            LblStatisticheRilievo.Text = Properties.Testo.statistiche;
            LblImmagini.Text = Properties.Testo.immagini;

            // Read before the checkboxes are initialised so they start from the current filter
            // values.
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
            // Initial states are set before CheckedChanged is subscribed, so that setting them
            // does not start a reload.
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
            // Starting camera is the vineyard coordinate at zoom 16; RicaricaDati replaces it with
            // the bounds of the pins when any are loaded.
            Map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(vignetoMap.Latitudine, vignetoMap.Longitudine), 16);

            FiltroData = Common.GetRigheFiltroData();
            FiltroOrgano = Common.GetRigheFiltroOrgani();
            FiltroVitigno = Common.GetRigheFiltroVitigni(true);
        }


        private async Task ToolbarMid_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async Task MostraNascondiFiltri()
        {
            FiltriVisualizzati = !FiltriVisualizzati;

            foreach (View view in PulsantiFiltri)
                view.IsVisible = FiltriVisualizzati;
            ViewLineaFiltri.IsVisible = FiltriVisualizzati;
            BtnFrecciaFiltri.Source = FiltriVisualizzati ? "down_yellow.png" : "up_yellow.png";
        }

        private async Task BtnStatistiche_Tap()
        {
            // Acts as a toggle with priority: it closes the observation panel first, then the
            // vineyard panel, and only when both are hidden does it open vineyard statistics.
            if (ViewStatisticheRilievo.IsVisible)
            {
                await NascondiStatisticheRilievo();
                return;
            }
            if (ViewStatistiche.IsVisible)
            {
                await NascondiStatistiche();
                return;
            }
            BtnStatistiche.Source = "maps.png";
            if (StatisticheVigneto == null)
                return;

            // The vineyard grid is filled only on the first open; later opens reuse the same
            // children.
            if (GridStatistiche.Children.Count == 0)
                Utils.PopolaGriglia(GridStatistiche, StatisticheVigneto);
            ViewStatistiche.IsVisible = true;
            await ViewStatistiche.FadeTo(1, 250);
        }

        private async void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            // Pins get their observation in Tag in RicaricaDati; a pin without one is ignored.
            MonitoraggioRilievo monitoraggio_rilievo = e.Pin.Tag as MonitoraggioRilievo;
            if (monitoraggio_rilievo == null)
                return;
            // A tap while the panel is hidden opens it for this pin; a tap while it is visible
            // only hides it, whichever pin was tapped.
            if (!ViewStatisticheRilievo.IsVisible)
            {
                BtnStatistiche.Source = "maps.png";

                // Detaches the previous observation's grids so they are not shown for the new pin;
                // if Statistiche is null the panel stays empty.
                if (GridStatisticheRilievo != null && ViewGrigliaStatistiche.Content == GridStatisticheRilievo)
                    ViewGrigliaStatistiche.Content = null;
                if (GridImmagini != null && ViewGrigliaImmagini.Content == GridImmagini)
                    ViewGrigliaImmagini.Content = null;
                ViewStatisticheRilievo.IsVisible = true;

                await ViewStatisticheRilievo.FadeTo(1, 250);
                if (monitoraggio_rilievo.Statistiche == null)
                    return;

                // New grids are built on each open rather than reused, and Immagine_Click is
                // passed as the tap callback for the images.
                GridStatisticheRilievo = Utils.GetViewGriglia();
                Utils.PopolaGriglia(GridStatisticheRilievo, monitoraggio_rilievo.Statistiche);
                ViewGrigliaStatistiche.Content = GridStatisticheRilievo;

                GridImmagini = Utils.GetViewGrigliaImmagini();
                Utils.PopolaGrigliaImmagini(GridImmagini, monitoraggio_rilievo.Immagini, Immagine_Click);
                ViewGrigliaImmagini.Content = GridImmagini;
            }
            else
            {
                await NascondiStatisticheRilievo();
            }
        }

        private async Task Immagine_Click(object obj)
        {
            Immagine immagine = obj as Immagine;
            if (immagine == null)
                return;

            Popup.BoxImmagine bi = new Popup.BoxImmagine(immagine);
            await Navigation.PushPopupAsync(bi);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs only once, so coming back from the filter selection pages does not reload;
            // their handlers reload themselves. The permission step is awaited before the data
            // load.
            if (FirstAppearing)
            {
                await RicercaPosizioneIniziale();
                await RicaricaDati();
                FirstAppearing = false;
            }
        }

        private async Task RicercaPosizioneIniziale()
        {
            try
            {
                // Permission is requested only when it is not already granted; when granted the
                // map shows the user's location. Exceptions are swallowed, so the map works
                // without location.
                var result = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (result != PermissionStatus.Granted)
                    result = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                if (result == PermissionStatus.Granted)
                {
                    Map.MyLocationEnabled = true;
                    return;
                }
            }
            catch (Exception) { }
        }

        private async Task RicaricaDati()
        {
            try
            {
                CrossHud.Current.Show(Properties.Testo.loading_);

                // A null response shows an error for 2 seconds and leaves the existing pins and
                // polygons as they were.
                MonitoraggioRilievi monitoraggio_rilievi = await WebApi.GetMonitoraggioMappaRilieviVigneto(VignetoMap.Id, FiltriMonitoraggio);
                if (monitoraggio_rilievi == null)
                {
                    CrossHud.Current.ShowError(Properties.Testo.Errore_ErroreComunicazioneServer, 2);
                    return;
                }

                // Cleared before redrawing so repeated reloads do not stack pins or polygons.
                Map.Pins.Clear();
                Map.Polygons.Clear();

                if (VignetoMap.Poligono != null)
                    foreach (Polygon polygon in VignetoMap.Poligono.ToPoligoniMaps(VignetoMap))
                        Map.Polygons.Add(polygon);

                foreach (MonitoraggioRilievo mr in monitoraggio_rilievi.Rilievi)
                {
                    // Each pin is built in its own try, so a failure on one observation skips only
                    // that observation; with a debugger attached it breaks there.
                    try
                    {
                        var pin = new Xamarin.Forms.GoogleMaps.Pin
                        {
                            Label = mr.IdRilievo.ToString("dd/MM/yyyy HH:mm:ss"),
                            Position = new Position((double)mr.Latitudine, (double)mr.Longitudine),
                            Icon = GetIconaPin(mr.Pin),
                            Tag = mr
                        };
                        Map.Pins.Add(pin);
                    }
                    catch (Exception)
                    {
                        if (System.Diagnostics.Debugger.IsAttached)
                            System.Diagnostics.Debugger.Break();
                    }
                }

                // With pins, the camera fits all their positions with padding; with none, it keeps
                // its current position.
                if (Map.Pins.Count > 0)
                {
                    Bounds bounds = Xamarin.Forms.GoogleMaps.Bounds.FromPositions(Map.Pins.Select(x => x.Position));
                    Map.InitialCameraUpdate = CameraUpdateFactory.NewBounds(bounds, Const.MAP_PADDING_BOUNDS);
                    await Map.MoveCamera(CameraUpdateFactory.NewBounds(bounds, Const.MAP_PADDING_BOUNDS));
                }

                CrossHud.Current.Dismiss();
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message, 2);
                return;
            }
        }

        private async Task NascondiStatistiche()
        {
            // The fade is awaited before hiding so the animation is visible; the statistics icon
            // is restored afterwards.
            await ViewStatistiche.FadeTo(0, 250);
            ViewStatistiche.IsVisible = false;
            BtnStatistiche.Source = "statistiche_alt.png";
        }

        private async Task NascondiStatisticheRilievo()
        {
            await ViewStatisticheRilievo.FadeTo(0, 250);
            ViewStatisticheRilievo.IsVisible = false;
            BtnStatistiche.Source = "statistiche_alt.png";
        }

        protected override bool OnBackButtonPressed()
        {
            // Back closes an open panel and returns true to consume the press. The hide calls are
            // not awaited because this override is synchronous, so their fade completes after the
            // return.
            if (ViewStatistiche.IsVisible)
            {
                NascondiStatistiche();
                return true;
            }
            if (ViewStatisticheRilievo.IsVisible)
            {
                NascondiStatisticheRilievo();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        private BitmapDescriptor GetIconaPin(string icona)
        {
            // On Android the screen density is appended to the icon name, so "green" with density
            // "hdpi" becomes "green_hdpi.png"; on other platforms it is "green.png".
            if (Device.RuntimePlatform == "Android")
                icona += "_" + DependencyService.Get<Dependency.IPlatform>().GetDensity();
            icona += ".png";
            return BitmapDescriptorFactory.FromBundle(icona);
        }

        private async Task BtnFiltroOrgano_OnTap()
        {
            // Preselects the row matching the current organ filter, or none when no organ filter
            // is set.
            Riga<Organo> value = FiltriMonitoraggio.IdOrgano.HasValue ? FiltroOrgano.FirstOrDefault(x => x.Model?.Id == FiltriMonitoraggio.IdOrgano) : null;
            Popup.ListaSelezioneSingola popup = new Popup.ListaSelezioneSingola(Properties.Testo.seleziona_organo, FiltroOrgano, value);
            await Navigation.PushPopupAsync(popup);
            // The handler is attached after the popup has been pushed.
            popup.ItemSelected += PopupFiltroOrgano_ItemSelected;
        }
        private async Task PopupFiltroOrgano_ItemSelected(object sender, RigaSelezionataEventArgs e)
        {
            Organo organo = (e.SelectedItem as Riga<Organo>)?.Model;
            // A row with Id 0 clears the filter: Id 0 gives null, Id 5 gives 5.
            FiltriMonitoraggio.IdOrgano = organo.Id == 0 ? null : (int?)organo.Id;
            await RicaricaDati();
        }

        private async Task BtnFiltroVitigno_OnTap()
        {
            // Same pattern as the organ filter, over the vine variety list.
            Riga<Vitigno> value = FiltriMonitoraggio.IdVitigno.HasValue ? FiltroVitigno.FirstOrDefault(x => x.Model?.Id == FiltriMonitoraggio.IdVitigno) : null;
            Popup.ListaSelezioneSingola popup = new Popup.ListaSelezioneSingola(Properties.Testo.seleziona_vitigno, FiltroVitigno, value);
            await Navigation.PushPopupAsync(popup);
            popup.ItemSelected += PopupFiltroVitigno_ItemSelected;
        }
        private async Task PopupFiltroVitigno_ItemSelected(object sender, RigaSelezionataEventArgs e)
        {
            Vitigno vitigno = (e.SelectedItem as Riga<Vitigno>)?.Model;
            // Id 0 clears the variety filter, as with organs.
            FiltriMonitoraggio.IdVitigno = vitigno.Id == 0 ? null : (int?)vitigno.Id;
            await RicaricaDati();
        }

        private async Task BtnFiltroTipiRilievo_OnTap()
        {
            // The selection page raises one of two events; each handler pops back to this page
            // before reloading.
            SelezionaCategoria pagina = new SelezionaCategoria();
            await Navigation.PushAsync(pagina);
            pagina.TipoRilievoSelezionato += Pagina_TipoRilievoSelezionato;
            pagina.CategoriaRilievoSelezionata += Pagina_CategoriaRilievoSelezionata;
        }
        private async void Pagina_CategoriaRilievoSelezionata(object sender, CategoriaRilievo e)
        {
            await Utils.PopUntil(Navigation, typeof(MappaVigneto));
            // Category and observation type are exclusive: choosing a category clears the type,
            // and choosing a type clears the category.
            FiltriMonitoraggio.IdCategoriaRilievo = e?.Id;
            FiltriMonitoraggio.IdTipoRilievo = null;
            await RicaricaDati();
        }
        private async void Pagina_TipoRilievoSelezionato(object sender, TipoRilievo e)
        {
            await Utils.PopUntil(Navigation, typeof(MappaVigneto));
            FiltriMonitoraggio.IdCategoriaRilievo = null;
            FiltriMonitoraggio.IdTipoRilievo = e.Id;
            await RicaricaDati();
        }

        private async Task BtnFiltroEnteGruppo_OnTap()
        {
            SelezionaEnte pagina = new SelezionaEnte();
            await Navigation.PushAsync(pagina);
            pagina.EnteGruppoSelezionato += Pagina_EnteGruppoSelezionato;
        }

        private async void Pagina_EnteGruppoSelezionato(object sender, ItemEnteGruppo e)
        {
            // Group and entity are both written from the chosen item, and either may be null.
            await Utils.PopUntil(Navigation, typeof(MappaVigneto));
            FiltriMonitoraggio.IdGruppo = e.Gruppo?.Id;
            FiltriMonitoraggio.IdEnte = e.Ente?.Id;
            await RicaricaDati();

        }

        private async void BtnObsWithPhotos_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Each checkbox change writes its flag and reloads at once.
            FiltriMonitoraggio.RilieviConFoto = e.Value;
            await RicaricaDati();
        }

        private async void BtnObsWithNotes_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            FiltriMonitoraggio.RilieviConNote = e.Value;
            await RicaricaDati();
        }

        private async Task BtnFiltroData_OnTap()
        {
            // The current period is matched on both Giorni and Anno; with no match, nothing is
            // preselected.
            Riga<FiltroDataItem> value = FiltroData.FirstOrDefault(x => (x.Model.Giorni == FiltriMonitoraggio.Giorni && x.Model.Anno == FiltriMonitoraggio.Anno));
            Popup.ListaSelezioneSingola popup = new Popup.ListaSelezioneSingola(Properties.Testo.seleziona_periodo, FiltroData, value);
            await Navigation.PushPopupAsync(popup);
            popup.ItemSelected += PopupFiltroData_ItemSelected;
        }

        private async Task PopupFiltroData_ItemSelected(object sender, RigaSelezionataEventArgs e)
        {
            FiltroDataItem fd = (e.SelectedItem as Riga<FiltroDataItem>)?.Model;
            // Both fields are copied from the chosen row, so a period replaces the previous days
            // and year together.
            FiltriMonitoraggio.Giorni = fd.Giorni;
            FiltriMonitoraggio.Anno = fd.Anno;

            await RicaricaDati();
        }
    }
}
