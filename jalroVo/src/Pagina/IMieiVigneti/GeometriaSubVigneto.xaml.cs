/*
 * Lets the user draw and edit a sub-vineyard's outline on a Google map, with pins as the polygon's
 * vertices in insertion order. The camera centre works as a crosshair (Puntatore); when the camera
 * stops, it snaps onto the nearest vertex of any other polygon on the map that is closer than
 * DISTANZA_SNAP. Every pin change goes through RigeneraPoligono, which rebuilds the page's own
 * polygon and the button states. Saving sends the pin positions as polygon JSON to the web API and
 * stores the returned record in SQLite. A stored geometry holding more than one polygon is shown
 * read-only, with all editing disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using Polygon = Xamarin.Forms.GoogleMaps.Polygon;
using SQLite;
using Xamarin.Essentials;

namespace _jalroVo.Pagina.IMieiVigneti
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeometriaSubVigneto : ContentPage
    {
        //limite di distanza al di sotto del quale lo snapping entra in azione
        private const double DISTANZA_SNAP = 2.5d;

        /// <summary>
        /// Sub-vineyard being edited; it also serves as the Tag that marks its own polygons and
        /// tells them apart from the neighbouring ones.
        /// </summary>
        private SubVigneto SubVigneto;
        /// <summary>
        /// Pin currently drawn yellow as the last vertex, and the only one the remove button
        /// deletes.
        /// </summary>
        private Pin UltimoPin;
        private bool IsMultipoligono;
        /// <summary>
        /// Keeps the location lookup to the first OnAppearing, because the event fires again when
        /// the page comes back into view.
        /// </summary>
        private bool FirstAppearing = true;
        /// <summary>
        /// Turned off while the camera is moved onto a snapped vertex, so CameraMoving does not
        /// overwrite Puntatore with intermediate targets.
        /// </summary>
        private bool AggiornaPosizionePuntatore = true;
        /// <summary>
        /// Crosshair position where a new pin is placed; either the camera target or the snapped
        /// vertex.
        /// </summary>
        public Position Puntatore;

        /// <summary>
        /// Static, so a position found by one instance can centre the camera of a later instance
        /// before GPS answers.
        /// </summary>
        public static Location Location;
        /// <summary>
        /// Set when there is nothing to frame at start-up, so the GPS fix moves the camera once it
        /// arrives.
        /// </summary>
        private bool SpostaCameraSuPosizioneAttuale;

        public GeometriaSubVigneto(SubVigneto subVigneto)
        {
            // Other vineyards are stroked with transparent fill, so the edited polygon, with its
            // white translucent fill, stands out from them.
            InitializeComponent();
            this.SubVigneto = subVigneto;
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
            // Order matters: the pins must exist before RigeneraPoligono rebuilds the edited
            // polygon from them, and the neighbour polygons must be on the map before the first
            // snap test.
            CaricaPinsPoligono();
            CaricaPoligoniVignetiESubvignetiVicini();
            RigeneraPoligono();
            Puntatore = Map.CameraPosition.Target;
        }

        private void Map_CameraMoving(object sender, CameraMovingEventArgs e)
        {
            if (AggiornaPosizionePuntatore)
                Puntatore = Map.CameraPosition.Target;
        }

        /// <summary>
        /// Any movement starts in free crosshair mode; CameraIdled decides whether to switch to the
        /// snapped marker.
        /// </summary>
        private void Map_CameraMoveStarted(object sender, CameraMoveStartedEventArgs e)
        {
            Forma_X.IsVisible = true;
            Forma_O.IsVisible = false;
        }

        private void Map_PoligoniChanged(object sender, EventArgs e)
        {
            RigeneraPoligono();
        }

        /// <summary>
        /// Loads every vineyard and every other sub-vineyard that has a polygon and coordinates,
        /// without filtering by distance. The edited one is excluded so its stored shape is not
        /// drawn twice next to the shape rebuilt from its pins.
        /// </summary>
        private void CaricaPoligoniVignetiESubvignetiVicini()
        {
            using (SQLiteConnection con = App.DBConnect())
            {
                List<VignetoMap> vicini = con.Table<Vigneto>()
                    .Where(x => x.Poligono != null && x.Latitudine != null && x.Longitudine != null)
                    .Select(x => new VignetoMap
                    {
                        Id = x.Id,
                        Latitudine = x.Latitudine.Value,
                        Longitudine = x.Longitudine.Value,
                        Nome = x.Nome,
                        Poligono = x.Poligono
                    }).ToList();
                List<SubVignetoMap> subvicini = con.Table<SubVigneto>()
                    .Where(x => x.Id != SubVigneto.Id && x.Poligono != null && x.Latitudine != null && x.Longitudine != null)
                    .Select(x => new SubVignetoMap
                    {
                        Id = x.Id,
                        IdVigneto = x.IdVigneto,
                        Latitudine = x.Latitudine.Value,
                        Longitudine = x.Longitudine.Value,
                        Nome = x.Nome,
                        Poligono = x.Poligono
                    }).ToList();
                Map.RicaricaVigneti(vicini, subvicini);
            }
        }

        /// <summary>
        /// Snap logic, traced: if the crosshair is 1.2 and 4.0 from two foreign vertices, 1.2 is
        /// below 2.5, so the camera is moved onto that vertex. The second idle that follows then
        /// finds a distance of 0 and turns pointer tracking back on. Polygons tagged with this
        /// sub-vineyard are skipped, so the user never snaps to the outline being drawn.
        /// </summary>
        private async void Map_CameraIdled(object sender, CameraIdledEventArgs e)
        {
            var punti_polig = (from x in Map.Polygons where x.Tag != this.SubVigneto from y in x.Positions select y).ToList();
            var vertici_distanza = (from x in punti_polig select new { Position = x, Distance = Utils.DistanceToFast(x, Puntatore) }).ToList();
            var vertice_piu_vicino = (from x in vertici_distanza orderby x.Distance select x)?.FirstOrDefault();
            if (vertice_piu_vicino != null && vertice_piu_vicino.Distance < DISTANZA_SNAP)
            {
                Forma_X.IsVisible = false;
                Forma_O.IsVisible = true;
                if (vertice_piu_vicino.Distance > 0)
                {
                    AggiornaPosizionePuntatore = false;
                    await Map.MoveCamera(CameraUpdateFactory.NewPosition(vertice_piu_vicino.Position));
                }
                else
                    AggiornaPosizionePuntatore = true;
                // Puntatore is set to the exact vertex rather than the camera target, so an added
                // pin shares coordinates with the neighbour's vertex.
                Puntatore = vertice_piu_vicino.Position;
            }
            else
            {
                Forma_X.IsVisible = true;
                Forma_O.IsVisible = false;
                // Outside the snap range the free camera target is used, including when no foreign
                // polygon exists.
                Puntatore = Map.CameraPosition.Target;
            }
        }

        /// <summary>
        /// Turns the stored geometry into draggable red pins, numbered in vertex order, and picks
        /// the initial camera. It fits all pins with padding, else uses the parent vineyard's
        /// coordinates, else the static last GPS fix, else defers to RicercaPosizioneIniziale.
        /// </summary>
        private void CaricaPinsPoligono()
        {
            Map.Pins.Clear();
            if (this.SubVigneto.Poligono != null)
            {
                var poligoni = this.SubVigneto.Poligono.ToPoligoniMaps(this.SubVigneto);
                foreach (var poligono in poligoni)
                {
                    foreach (Position pos in poligono.Positions)
                    {
                        Pin pin = new Pin
                        {
                            Label = (Map.Pins.Count + 1).ToString(),
                            Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red),
                            Position = pos,
                            IsDraggable = true
                        };
                        Map.Pins.Add(pin);
                    }
                    Map.Polygons.Add(poligono);
                }
                //se contiene più di un poligono non possiamo permettere modifiche
                if (poligoni.Count > 1)
                    IsMultipoligono = true;
            }
            if (Map.Pins.Count > 0)
            {
                Bounds visible_region = Xamarin.Forms.GoogleMaps.Bounds.FromPositions(Map.Pins.Select(x => x.Position));
                Map.InitialCameraUpdate = CameraUpdateFactory.NewBounds(visible_region, Const.MAP_PADDING_BOUNDS);
            }
            else
            {
                if (this.SubVigneto.Vigneto.Latitudine != null && this.SubVigneto.Vigneto.Longitudine != null)
                    Map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(this.SubVigneto.Vigneto.Latitudine.Value, this.SubVigneto.Vigneto.Longitudine.Value), Const.ZOOM_VIGNETI_VICINI);
                else if (Location != null)
                    Map.InitialCameraUpdate = CameraUpdateFactory.NewPositionZoom(new Position(Location.Latitude, Location.Longitude), Const.ZOOM_VIGNETI_VICINI);
                else
                    SpostaCameraSuPosizioneAttuale = true;
            }

            // The alert is not awaited, so construction continues while the message is shown.
            if (IsMultipoligono)
                DisplayAlert("Multipoligono", "Ci sono più poligoni nella geometria. Impossibile modificare.", Properties.Testo.OK);
        }

        /// <summary>
        /// Pins are serialised in map order, which is the vertex order of the saved polygon. The
        /// server's returned copy, not the local object, is written to SQLite. On any failure the
        /// HUD shows the error and the page stays open with its pins.
        /// </summary>
        private async Task BtnSalvaGeometria_Click(object arg1, EventArgs arg2)
        {
            if (Map.Polygons.Count == 0) return;
            if (await DisplayAlert("Salva Geometria", "Sei sicuro di voler salvare la geometria?", "Conferma", "Annulla") == false) return;
            try
            {
                this.SubVigneto.Poligono = (from x in Map.Pins select x.Position).ToList().ToPoligonoJson();

                CrossHud.Current.Show(Properties.Testo.salvataggio_in_corso);
                // A null reply from the API is turned into an exception, so it takes the same
                // error path as a network failure.
                SubVigneto s = await WebApi.SalvaGeometriaSubVigneto(this.SubVigneto) ?? throw new Exception(Properties.Testo.errore_salvataggio_risincronizza_anagrafiche);

                using (SQLiteConnection con = App.DBConnect())
                {
                    con.InsertOrReplace(s);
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
        /// The server is only updated when the sub-vineyard has a non-zero Id. The pins are cleared
        /// afterwards in every case, even when the server call failed.
        /// </summary>
        private async Task BtnCancellaGeometria_Click(object arg1, EventArgs arg2)
        {
            if (Map.Polygons.Count == 0) return;
            if (await DisplayAlert("Cancella Geometria", "Sei sicuro di voler cancellare la geometria?", "Conferma", "Annulla") == false) return;

            if (this.SubVigneto.Id != 0)
            {
                try
                {
                    this.SubVigneto.Poligono = null;

                    CrossHud.Current.Show(Properties.Testo.salvataggio_in_corso);
                    SubVigneto s = await WebApi.SalvaGeometriaSubVigneto(this.SubVigneto) ?? throw new Exception(Properties.Testo.errore_salvataggio_risincronizza_anagrafiche);

                    using (SQLiteConnection con = App.DBConnect())
                    {
                        con.InsertOrReplace(s);
                    }
                    CrossHud.Current.ShowSuccess();
                }
                catch (Exception ex)
                {
                    CrossHud.Current.ShowError(ex.Message);
                }
            }

            Map.Pins.Clear();
            RigeneraPoligono();
        }

        /// <summary>
        /// Removes only the last pin, so vertices are undone in reverse order of insertion.
        /// </summary>
        private async Task BtnRimuoviPin_Click(object arg1, EventArgs arg2)
        {
            if (UltimoPin == null) return;
            Map.Pins.Remove(UltimoPin);
            RigeneraPoligono();
        }

        private async Task BtnAggiungiPin_Click(object arg1, EventArgs arg2)
        {
            // Rejects a second pin at exactly the crosshair position, which would otherwise add a
            // zero-length edge.
            if ((from x in Map.Pins where (Utils.DistanceToFast(x.Position, Puntatore) == 0) select x).Any()) return;

            // Appended at the end, so the new vertex closes the polygon between the previous last
            // pin and the first pin.
            Pin pin = new Pin
            {
                Position = Puntatore,
                IsDraggable = true,
                Label = (Map.Pins.Count + 1).ToString(),
                Icon = BitmapDescriptorFactory.DefaultMarker(Color.Yellow)
            };
            Map.Pins.Add(pin);
            RigeneraPoligono();
        }

        private void Map_PinDragEnd(object sender, PinDragEventArgs e)
        {
            RigeneraPoligono();
        }

        private void Map_MapClicked(object sender, MapClickedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the edited polygon from scratch on every change rather than patching it. ToList
        /// copies the matches first, because the collection is modified while the loop runs.
        /// </summary>
        private void RigeneraPoligono()
        {
            foreach (var poligono in Map.Polygons.Where(x => x.Tag == this.SubVigneto).ToList())
                Map.Polygons.Remove(poligono);

            // In read-only mode the pins are recreated from the stored geometry, without setting
            // IsDraggable, so any change made on the map is discarded.
            if (IsMultipoligono)
            {
                Map.Pins.Clear();
                var poligoni = this.SubVigneto.Poligono.ToPoligoniMaps(this.SubVigneto);
                foreach (var poligono in poligoni)
                {
                    foreach (Position pos in poligono.Positions)
                        Map.Pins.Add(new Pin
                        {
                            Label = (Map.Pins.Count + 1).ToString(),
                            Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red),
                            Position = pos,
                            Tag = this.SubVigneto
                        });
                    Map.Polygons.Add(poligono);
                }

                //disabilito funzionalty perchè può contenere più di un poligono
                BtnAggiungiPin.IsEnabled = BtnRimuoviPin.IsEnabled = BtnCancellaGeometria.IsEnabled = BtnSalvaGeometria.IsEnabled = false;
                return;
            }

            //il poligono disegnato sulla mappa può essere creato solo se ci sono 3 pins
            if (Map.Pins.Count >= 3)
            {
                // Built only from three pins upward, because fewer points give no area. With two
                // pins the map shows only the markers.
                Polygon poly = new Polygon
                {
                    FillColor = Color.FromHex("#66FFFFFF"),
                    StrokeColor = Color.Yellow,
                    Tag = this.SubVigneto
                };
                foreach (Pin pin in Map.Pins)
                    poly.Positions.Add(pin.Position);
                Map.Polygons.Add(poly);
            }

            // Moves the yellow highlight to the new last pin and makes the old last pin red again,
            // so only the removable pin is yellow.
            Pin ultimoPin = Map.Pins.LastOrDefault();
            if (ultimoPin != UltimoPin)
            {
                if (UltimoPin != null)
                    UltimoPin.Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red);
                if (ultimoPin != null)
                    ultimoPin.Icon = BitmapDescriptorFactory.DefaultMarker(Color.Yellow);
                UltimoPin = ultimoPin;
            }

            BtnAggiungiPin.IsEnabled = true;
            // Remove needs just one pin, while cancel and save need a drawable polygon of at least
            // three.
            BtnRimuoviPin.IsEnabled = (UltimoPin != null);
            BtnCancellaGeometria.IsEnabled = (Map.Pins.Count >= 3);
            BtnSalvaGeometria.IsEnabled = (Map.Pins.Count >= 3);
            // Enabled buttons are drawn grey and disabled ones red.
            BtnAggiungiPin.ColorType = BtnAggiungiPin.IsEnabled ? Custom.Gradient.ColorTypeEnum.Grigio : Custom.Gradient.ColorTypeEnum.Rosso;
            BtnRimuoviPin.ColorType = BtnRimuoviPin.IsEnabled ? Custom.Gradient.ColorTypeEnum.Grigio : Custom.Gradient.ColorTypeEnum.Rosso;
            BtnCancellaGeometria.ColorType = BtnCancellaGeometria.IsEnabled ? Custom.Gradient.ColorTypeEnum.Grigio : Custom.Gradient.ColorTypeEnum.Rosso;
            BtnSalvaGeometria.ColorType = BtnSalvaGeometria.IsEnabled ? Custom.Gradient.ColorTypeEnum.Grigio : Custom.Gradient.ColorTypeEnum.Rosso;
        }

        /// <summary>
        /// Asks for location permission if needed, then reads a medium-accuracy fix with a
        /// five-second timeout. Exceptions are swallowed, so a denied permission or a timeout
        /// leaves the camera where the constructor put it.
        /// </summary>
        private async void RicercaPosizioneIniziale()
        {
            try
            {
                //verifico se posso accedere alla posizione GPS
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                if (status == PermissionStatus.Granted)
                {
                    Map.MyLocationEnabled = true;
                    Map.UiSettings.MyLocationButtonEnabled = true;

                    var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(5));
                    Location = await Geolocation.GetLocationAsync(request);
                    // Only moves the camera when the constructor had no pins, vineyard coordinates
                    // or earlier fix to start from.
                    if (SpostaCameraSuPosizioneAttuale)
                        await Map.MoveCamera(CameraUpdateFactory.NewPositionZoom(new Position(Location.Latitude, Location.Longitude), Const.ZOOM_VIGNETI_VICINI));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Leaves the page without saving; pin changes not yet saved are dropped.
        /// </summary>
        private Task ToolbarMid_Clicked(object arg1, EventArgs arg2)
        {
            return Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (FirstAppearing)
            {
                // Not awaited: the page appears at once and the camera moves later, when the fix
                // arrives.
                RicercaPosizioneIniziale();
                this.FirstAppearing = false;
            }
        }
    }
}
