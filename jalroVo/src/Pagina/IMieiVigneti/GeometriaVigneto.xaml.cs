/*
 * Lets the user draw or edit a vineyard's boundary on a Google map by dropping pins at a crosshair
 * fixed on the camera centre. When the camera stops close enough to a vertex of another polygon,
 * the crosshair snaps onto that vertex. The constructor loads the vineyard's stored vertices as
 * draggable pins and the nearby vineyards' polygons. Every later pin change goes through
 * RigeneraPoligono, which rebuilds the edited polygon from the pins in list order and sets which
 * buttons are enabled. Saving turns the pin positions into the vineyard's Poligono, sends it
 * through WebApi and stores the returned record in the local database. Geometry with more than one
 * polygon is shown but cannot be edited.
 */
using _jalroVo.Custom;
using _jalroVo.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace _jalroVo.Pagina.IMieiVigneti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeometriaVigneto : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// The vineyard being edited. Its reference is also used as the Tag on its own pins and
        /// polygons, which keeps them apart from the neighbours' polygons on the same map.
        /// </summary>
        private Vigneto Vigneto;

        /// <summary>
        /// Snap radius, compared with the value from Utils.DistanceToFast. A vertex closer than
        /// this to the camera target captures the crosshair.
        /// </summary>
        private const double DISTANZA_SNAP = 2.5;
        /// <summary>
        /// Pin currently marked yellow as the last vertex. BtnRimuoviPin removes this one, and
        /// RigeneraPoligono keeps it equal to the last entry of Map.Pins.
        /// </summary>
        private Pin UltimoPin;
        /// <summary>
        /// Set in CaricaPinsPoligono when the stored geometry holds more than one polygon.
        /// RigeneraPoligono then redraws from the stored data and turns off all editing.
        /// </summary>
        private bool IsMultipoligono;
        /// <summary>
        /// Position where the next pin will go: either the live camera target or a snapped vertex.
        /// </summary>
        public Position Puntatore;

        private bool FirstAppearing = true;
        /// <summary>
        /// Cleared while a snap moves the camera, so Map_CameraMoving does not overwrite Puntatore
        /// with intermediate targets. A later idle at distance 0 sets it back.
        /// </summary>
        private bool AggiornaPosizionePuntatore = true;
        /// <summary>
        /// Set only when there are no pins, no vineyard coordinates and no cached Location.
        /// RicercaPosizioneIniziale then centres the camera on the position it fetches.
        /// </summary>
        private bool SpostaCameraSuPosizioneAttuale;

        /// <summary>
        /// Static, so a position fetched by one instance of the page centres the camera of later
        /// instances before their own lookup finishes.
        /// </summary>
        public static Location Location;

        public GeometriaVigneto(Vigneto vigneto)
        {
            InitializeComponent();

            this.Vigneto = vigneto;

            Map.UiSettings.ZoomControlsEnabled = false;
            Map.GestisciPin = false;
            Map.Vigneti_FillColor = Color.Transparent;
            Map.Vigneti_StrokeColor = Color.GreenYellow;
            Map.SubVigneti_FillColor = Color.Transparent;
            Map.SubVigneti_StrokeColor = Color.MediumVioletRed;

            Map.MapClicked += Map_MapClicked;
            Map.PinDragEnd += Map_PinDragEnd;
            Map.PoligoniChanged += Map_PoligoniChanged;
            Map.CameraMoveStarted += Map_CameraMoveStarted;
            Map.CameraMoving += Map_CameraMoving;
            Map.CameraIdled += Map_CameraIdled;

            BtnAggiungiPin.Click += BtnAggiungiPin_Click;
            BtnRimuoviPin.Click += BtnRimuoviPin_Click;
            BtnCancellaGeometria.Click += BtnCancellaGeometria_Click;
            BtnSalvaGeometria.Click += BtnSalvaGeometria_Click;
            ToolbarMid.Click += ToolbarMid_Clicked;


            // Order matters here. CaricaPinsPoligono sets IsMultipoligono and adds the stored
            // polygons, and RigeneraPoligono, which runs after it, removes and redraws them.
            CaricaPinsPoligono();
            CaricaPoligoniVignetiVicini();
            RigeneraPoligono();
        }

        private void Map_CameraMoving(object sender, CameraMovingEventArgs e)
        {
            if (AggiornaPosizionePuntatore)
            {
                Puntatore = Map.CameraPosition.Target;
            }
        }

        /// <summary>
        /// Any camera movement shows the free crosshair (X) and hides the snapped marker (O) until
        /// Map_CameraIdled decides again.
        /// </summary>
        private void Map_CameraMoveStarted(object sender, CameraMoveStartedEventArgs e)
        {
            Forma_X.IsVisible = true;
            Forma_O.IsVisible = false;
        }

        /// <summary>
        /// Gathers the vertices of every polygon whose Tag is not this vineyard and picks the one
        /// nearest to the camera target. For example, if the nearest vertex is at distance 1.2,
        /// that is below 2.5, so the O marker shows and the camera moves onto it. The idle that
        /// follows finds distance 0 there and re-enables pointer tracking.
        /// </summary>
        private async void Map_CameraIdled(object sender, CameraIdledEventArgs e)
        {
            var tutti_i_vertici = Map.Polygons
                .Where(x => x.Tag != this.Vigneto)
                .SelectMany(x => x.Positions)
                .Select(x => new { Position = x, Distance = Utils.DistanceToFast(x, Map.CameraPosition.Target) })
                .ToList();

            // With no other polygons the list is empty and FirstOrDefault gives null, so the else
            // branch keeps the crosshair free.
            var vertice_piu_vicino = tutti_i_vertici.OrderBy(x => x.Distance).FirstOrDefault();

            if (vertice_piu_vicino != null && vertice_piu_vicino.Distance < DISTANZA_SNAP)
            {
                Forma_X.IsVisible = false;
                Forma_O.IsVisible = true;

                // At distance 0 the camera already sits on the vertex. Moving it again would only
                // fire another idle.
                if (vertice_piu_vicino.Distance > 0)
                {
                    AggiornaPosizionePuntatore = false;
                    await Map.MoveCamera(CameraUpdateFactory.NewPosition(vertice_piu_vicino.Position));
                }
                else
                {
                    AggiornaPosizionePuntatore = true;
                }

                Puntatore = vertice_piu_vicino.Position;
            }
            else
            {
                Forma_X.IsVisible = true;
                Forma_O.IsVisible = false;

                Puntatore = Map.CameraPosition.Target;
            }
        }

        private void Map_PoligoniChanged(object sender, EventArgs e)
        {
            RigeneraPoligono();
        }

        /// <summary>
        /// Reads the other vineyards from the local database. Only those with a polygon and both
        /// coordinates are kept, and this vineyard is excluded. They are passed to the map as
        /// VignetoMap items.
        /// </summary>
        private void CaricaPoligoniVignetiVicini()
        {
            using (var cn = App.DBConnect())
            {
                var lista_vicini = cn.Table<Vigneto>()
                    .Where(x =>
                        x.Id != this.Vigneto.Id &&
                        x.Poligono != null &&
                        x.Latitudine != null &&
                        x.Longitudine != null)
                    .Select(x => new VignetoMap()
                    {
                        Id = x.Id,
                        Latitudine = (double)x.Latitudine,
                        Longitudine = (double)x.Longitudine,
                        Nome = x.Nome,
                        Poligono = x.Poligono
                    }).ToList();

                Map.RicaricaVigneti(lista_vicini);
            }
        }

        /// <summary>
        /// Turns the stored geometry into red draggable pins plus polygons. It then picks the first
        /// camera view in this order: bounds of all pins, the vineyard's coordinates, the cached
        /// Location, or a deferred move after the device lookup.
        /// </summary>
        private void CaricaPinsPoligono()
        {
            Map.Pins.Clear();

            if (this.Vigneto.Poligono != null)
            {
                var lista_poligoni = this.Vigneto.Poligono.ToPoligoniMaps(this.Vigneto);

                foreach (var poligono in lista_poligoni)
                {
                    foreach (var vertice in poligono.Positions)
                    {
                        var temp = new Pin()
                        {
                            Label = (Map.Pins.Count + 1).ToString(),
                            Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red),
                            Position = vertice,
                            IsDraggable = true,
                            Tag = this.Vigneto
                        };

                        Map.Pins.Add(temp);
                    }

                    Map.Polygons.Add(poligono);
                }

                if (lista_poligoni.Count > 1)
                {
                    IsMultipoligono = true;
                }
            }

            if (Map.Pins.Count > 0)
            {
                var bounds = Xamarin.Forms.GoogleMaps.Bounds.FromPositions(Map.Pins.Select(x => x.Position));
                Map.InitialCameraUpdate = CameraUpdateFactory.NewBounds(bounds, Const.MAP_PADDING_BOUNDS);
            }
            else
            {
                if (this.Vigneto.Latitudine != null && this.Vigneto.Longitudine != null)
                {
                    var pos = new Position(this.Vigneto.Latitudine.Value, this.Vigneto.Longitudine.Value);
                    Map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(pos, Const.ZOOM_VIGNETI_VICINI);
                }
                else if (Location != null)
                {
                    var pos = new Position(Location.Latitude, Location.Longitude);
                    Map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(pos, Const.ZOOM_VIGNETI_VICINI);
                }
                else
                {
                    SpostaCameraSuPosizioneAttuale = true;
                }
            }

            if (IsMultipoligono)
            {
                // The alert is not awaited, so the page finishes loading while it is shown.
                DisplayAlert("Multipoligono", "Ci sono più poligoni nella geometria. Impossibile modificare.", Testo.OK);
            }
        }

        /// <summary>
        /// Pins in list order become the polygon ring. Any exception, including a null reply, shows
        /// a HUD error and leaves the page open. Only a successful save pops back.
        /// </summary>
        private async Task BtnSalvaGeometria_Click(object arg1, EventArgs arg2)
        {
            if (!await DisplayAlert("Salva Geometria", "Sei sicuro di voler salvare la geometria?", "Conferma", "Annulla"))
            {
                return;
            }

            try
            {
                // The new geometry is assigned before the request. If the request fails, the
                // in-memory vineyard still holds it.
                this.Vigneto.Poligono = Map.Pins.Select(x => x.Position).ToList().ToPoligonoJson();

                CrossHud.Current.Show(Testo.salvataggio_in_corso);

                // A null reply from the server is turned into an exception, so it ends up in the
                // catch below.
                var risp = await WebApi.SalvaGeometriaVigneto(this.Vigneto) ?? throw new Exception(Testo.errore_salvataggio_risincronizza_anagrafiche);

                using (var cn = App.DBConnect())
                {
                    // The record returned by the server replaces the local copy, rather than the
                    // locally edited object.
                    cn.InsertOrReplace(risp);
                }

                CrossHud.Current.ShowSuccess();
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                CrossHud.Current.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// A vineyard with Id 0 skips the server call entirely. In every confirmed case, pins are
        /// cleared afterwards, even if the server call failed.
        /// </summary>
        private async Task BtnCancellaGeometria_Click(object arg1, EventArgs arg2)
        {
            if (!await DisplayAlert("Cancella Geometria", "Sei sicuro di voler cancellare la geometria?", "Conferma", "Annulla"))
            {
                return;
            }

            if (this.Vigneto.Id != 0)
            {
                try
                {
                    this.Vigneto.Poligono = null;

                    CrossHud.Current.Show(Testo.salvataggio_in_corso);
                    var risp = await WebApi.SalvaGeometriaVigneto(this.Vigneto) ?? throw new Exception(Testo.errore_salvataggio_risincronizza_anagrafiche);

                    using (var cn = App.DBConnect())
                    {
                        cn.InsertOrReplace(risp);
                    }

                    CrossHud.Current.ShowSuccess();
                }
                catch (Exception ex)
                {
                    CrossHud.Current.ShowError(ex.Message);
                }
            }

            Map.Pins.Clear();
            // With no pins, RigeneraPoligono removes the polygon and disables the save and delete
            // buttons.
            RigeneraPoligono();
        }

        /// <summary>
        /// Removes only the highlighted last pin. RigeneraPoligono then highlights the new last
        /// pin, or clears UltimoPin when none are left.
        /// </summary>
        private async Task BtnRimuoviPin_Click(object arg1, EventArgs arg2)
        {
            if (UltimoPin == null)
            {
                return;
            }

            Map.Pins.Remove(UltimoPin);
            RigeneraPoligono();
        }

        private async Task BtnAggiungiPin_Click(object arg1, EventArgs arg2)
        {
            // Refuses a second pin at exactly the same spot, for example when the button is
            // pressed twice without moving the camera.
            if (Map.Pins.Any(x => Utils.DistanceToFast(x.Position, Puntatore) == 0))
            {
                return;
            }

            // Appended at the end, so it becomes the last vertex of the ring. Its label is the
            // count plus one, and existing labels are not renumbered after removals.
            var temp_pin = new Pin()
            {
                Position = Puntatore,
                IsDraggable = true,
                Label = (Map.Pins.Count + 1).ToString(),
                Icon = BitmapDescriptorFactory.DefaultMarker(Color.Yellow)
            };

            Map.Pins.Add(temp_pin);
            RigeneraPoligono();
        }

        /// <summary>
        /// Dragging changes pin positions, so the polygon is rebuilt to follow them.
        /// </summary>
        private void Map_PinDragEnd(object sender, PinDragEventArgs e)
        {
            RigeneraPoligono();
        }

        private void Map_MapClicked(object sender, MapClickedEventArgs e)
        {

        }

        /// <summary>
        /// Central redraw, used after every pin or polygon change. It first removes all polygons
        /// tagged with this vineyard, so redrawing never leaves duplicates.
        /// </summary>
        private void RigeneraPoligono()
        {
            foreach (var item in Map.Polygons.Where(x => x.Tag == this.Vigneto).ToList())
            {
                Map.Polygons.Remove(item);
            }

            // In multi-polygon mode, pin edits are discarded. Pins are rebuilt from the stored
            // geometry without IsDraggable, and all four buttons are disabled.
            if (IsMultipoligono)
            {
                Map.Pins.Clear();
                foreach (var pol in this.Vigneto.Poligono.ToPoligoniMaps(this.Vigneto))
                {
                    foreach (var vertice in pol.Positions)
                    {
                        var temp = new Pin()
                        {
                            Label = (Map.Pins.Count + 1).ToString(),
                            Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red),
                            Position = vertice,
                            Tag = this.Vigneto
                        };

                        Map.Pins.Add(temp);
                    }

                    Map.Polygons.Add(pol);
                }

                BtnAggiungiPin.IsEnabled = false;
                BtnRimuoviPin.IsEnabled = false;
                BtnCancellaGeometria.IsEnabled = false;
                BtnSalvaGeometria.IsEnabled = false;

                return;
            }

            // At least three pins are needed for an area. With one or two pins only the markers
            // show, and no polygon is drawn.
            if (Map.Pins.Count >= 3)
            {
                var temp_pol = new Polygon()
                {
                    FillColor = Color.FromHex("#66FFFFFF"),
                    StrokeColor = Color.Yellow,
                    Tag = this.Vigneto
                };

                foreach (var pin in Map.Pins)
                {
                    temp_pol.Positions.Add(pin.Position);
                }

                Map.Polygons.Add(temp_pol);
            }

            // Moves the yellow highlight from the previous last pin to the current one. UltimoPin
            // becomes null when the list is empty.
            var ultimo_pin = Map.Pins.LastOrDefault();

            if(ultimo_pin != UltimoPin)
            {
                if(UltimoPin != null)
                {
                    UltimoPin.Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red);
                }

                if(ultimo_pin != null)
                {
                    ultimo_pin.Icon = BitmapDescriptorFactory.DefaultMarker(Color.Yellow);
                }

                UltimoPin = ultimo_pin;
            }

            // Add is always enabled here. Remove needs a last pin. Delete and save need at least
            // three pins.
            BtnAggiungiPin.IsEnabled = true;
            BtnRimuoviPin.IsEnabled = UltimoPin != null;
            BtnCancellaGeometria.IsEnabled = Map.Pins.Count >= 3;
            BtnSalvaGeometria.IsEnabled = Map.Pins.Count >= 3;

            // Enabled buttons get the grey style and disabled ones the orange style.
            BtnAggiungiPin.ColorType = BtnAggiungiPin.IsEnabled ? Gradient.ColorTypeEnum.Grigio : Gradient.ColorTypeEnum.Arancio;
            BtnRimuoviPin.ColorType = BtnRimuoviPin.IsEnabled ? Gradient.ColorTypeEnum.Grigio : Gradient.ColorTypeEnum.Arancio;
            BtnCancellaGeometria.ColorType = BtnCancellaGeometria.IsEnabled ? Gradient.ColorTypeEnum.Grigio : Gradient.ColorTypeEnum.Arancio;
            BtnSalvaGeometria.ColorType = BtnSalvaGeometria.IsEnabled ? Gradient.ColorTypeEnum.Grigio : Gradient.ColorTypeEnum.Arancio;
        }

        /// <summary>
        /// Runs as a fire-and-forget async void. Any failure, such as denied permission or a failed
        /// lookup, is swallowed, and the camera stays where it is.
        /// </summary>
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

                    // Medium accuracy with a five-second timeout.
                    var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(5));

                    Location = await Geolocation.GetLocationAsync(request);

                    if (SpostaCameraSuPosizioneAttuale)
                    {
                        var pos = new Position(Location.Latitude, Location.Longitude);
                        await Map.MoveCamera(CameraUpdateFactory.NewPositionZoom(pos, Const.ZOOM_VIGNETI_VICINI));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Goes back without saving any pin changes.
        /// </summary>
        private Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
        {
            return Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The location lookup runs only on the first appearance, so coming back from another
            // page does not ask again.
            if (FirstAppearing)
            {
                RicercaPosizioneIniziale();
                FirstAppearing = false;
            }
        }
    }
}
