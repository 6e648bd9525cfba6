/*
 * Shows the vineyards and sub-vineyards that have coordinates as pins on a map, and opens the
 * matching detail page when one is tapped. The constructor loads both lists from the local
 * database. On the first appearance the page asks for location permission, centres on the device
 * and draws the pins. The checkbox switches between showing only vineyards and showing
 * sub-vineyards in place of their parent vineyards, and every redraw goes through
 * RicaricaVignetiSuMappa.
 */
using _jalroVo.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;

namespace _jalroVo.Pagina.IMieiVigneti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Mappa : ContentPage
    {
        bool PosizioneTrovata;
        bool FirstAppearing = true;
        List<VignetoMap> VignetiMap;
        List<SubVignetoMap> SubvignetiMap;
        List<int> IdsVignetiConSubvigneto;
        /// <summary>
        /// Static, so the last position found is shared by every later instance of the page, which
        /// then opens already centred there.
        /// </summary>
        public static Location Location;

        public Mappa()
        {
            InitializeComponent();
            ToolbarMid.Text = Testo.vigneti;
            if (Location != null)
                Map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(
                    new Position(Location.Latitude, Location.Longitude), Const.ZOOM_VIGNETI_VICINI);
            Map.VignetoClicked += Map_VignetoClicked;
            Map.SubVignetoClicked += Map_SubVignetoClicked;
            ToolbarMid.Click += ToolbarMid_Clicked;
            BtnMostraSubvigneti.CheckedChanged += BtnMostraSubvigneti_CheckedChanged;

            // CaricaVigneti has no await inside, so it runs to completion before the constructor
            // returns and the lists are filled before any redraw.
            CaricaVigneti();
        }

        private async void BtnMostraSubvigneti_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            RicaricaVignetiSuMappa();
        }

        private async void RicercaPosizioneIniziale()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

                if (status == PermissionStatus.Granted)
                {
                    Map.MyLocationEnabled = true;
                    Map.UiSettings.MyLocationButtonEnabled = true;
                    // Uses medium accuracy with a five-second timeout. Any exception in this block
                    // is swallowed, so the pins are still drawn below even without a position.
                    Location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(5)));
                    Map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(
                        new Position(Location.Latitude, Location.Longitude), Const.ZOOM_VIGNETI_VICINI);
                    await Map.MoveCamera(
                        CameraUpdateFactory.NewPositionZoom(
                        new Position(Location.Latitude, Location.Longitude), Const.ZOOM_VIGNETI_VICINI));
                }
            }
            catch (Exception) { }
            // Runs whether or not permission was granted, so the first drawing of the pins happens
            // here.
            RicaricaVignetiSuMappa();
        }

        private async void RicaricaVignetiSuMappa()
        {
            // When sub-vineyards are shown, parents that have any are hidden to avoid duplicate
            // pins; for example, if vineyard 7 has a sub-vineyard, checking the box sets its
            // VisualizzaPin to false, and unchecking sets it back to true.
            VignetiMap.Where(x => IdsVignetiConSubvigneto.Contains(x.Id)).ToList().ForEach(x => x.VisualizzaPin = BtnMostraSubvigneti.IsChecked == false);
            await Map.RicaricaVigneti(VignetiMap, BtnMostraSubvigneti.IsChecked ? SubvignetiMap : null);
        }

        private async void Map_VignetoClicked(object sender, VignetoMap vigneto)
        {
            try
            {
                // Records the selection in App.Luogo before the detail page is created; a null
                // sub-vineyard id means the whole vineyard.
                App.Luogo.SelezionaVigneto(vigneto.Id, null);
                var dv = new DatiVigneto(vigneto.Id);
                await Navigation.PushAsync(dv);
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message);
            }
        }

        private async void Map_SubVignetoClicked(object sender, SubVignetoMap subvigneto)
        {
            try
            {
                // Passes both the parent vineyard id and the sub-vineyard id.
                App.Luogo.SelezionaVigneto(subvigneto.IdVigneto, subvigneto.Id);
                var dv = new DatiSubVigneto(subvigneto.Id);
                await Navigation.PushAsync(dv);
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message);
            }
        }

        private System.Threading.Tasks.Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
        {
            return Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag keeps the location lookup to the first appearance, so returning from a
            // detail page does not move the camera again.
            if (FirstAppearing)
            {
                RicercaPosizioneIniziale();
                FirstAppearing = false;
            }
        }

        async Task CaricaVigneti()
        {
            using (var connection = App.DBConnect())
            {
                // Only rows with both coordinates are kept, which makes the double casts succeed.
                VignetiMap = connection.Table<Vigneto>().Where(x => x.Latitudine != null && x.Longitudine != null)
                 .Select(x => new VignetoMap { Id = x.Id, Latitudine = (double)x.Latitudine, Longitudine = (double)x.Longitudine, Nome = x.Nome, Poligono = x.Poligono, DataUltimoRilievo = x.DataUltimoRilievo }).ToList();
                VignetiMap.ForEach(x => x.Pin = x.GetPin());

                // All sub-vineyard pins use the same fixed icon, unlike vineyards, whose icon
                // comes from GetPin.
                SubvignetiMap = connection.Table<SubVigneto>().Where(x => x.Latitudine != null && x.Longitudine != null)
                    .Select(x => new SubVignetoMap { Id = x.Id, IdVigneto = x.IdVigneto, Latitudine = (double)x.Latitudine, Longitudine = (double)x.Longitudine, Nome = x.Nome, Poligono = x.Poligono, Pin = "pin_black" })
                    .ToList();

                // Duplicate parent ids are possible here, which is harmless because the list is
                // only used for Contains.
                IdsVignetiConSubvigneto = SubvignetiMap.Select(x => x.IdVigneto).ToList();
            }
        }
    }
}
