/*
 * Shows vineyards and their sub-vineyards on a Google Maps control as pins and polygons, and
 * raises events when one of them is tapped. RicaricaVigneti stores the two lists and builds the
 * map objects. After that, every camera idle compares the position and zoom with those of the last
 * camera-triggered load and, past set thresholds, rebuilds the objects on a background task. Each
 * rebuild keeps at most 300 vineyards, the nearest to the camera target, and spaces them out by a
 * zoom-based minimum distance when zoomed out. It keeps only sub-vineyards whose parent was kept,
 * then swaps Pins and Polygons on the main thread. A busy flag, set on camera idle and cleared
 * when a rebuild ends, stops camera moves from starting overlapping reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _jalroVo.Dependency;
using Xamarin.Forms;

namespace _jalroVo.Custom
{
    public class Map : Xamarin.Forms.GoogleMaps.Map
    {
        /// <summary>
        /// ARGB hex: the leading 66 is the alpha, so vineyard polygons are filled with a
        /// semi-transparent white.
        /// </summary>
        public Color Vigneti_FillColor = Color.FromHex("#66FFFFFF");
        public Color Vigneti_StrokeColor = Color.Yellow;

        public Color SubVigneti_FillColor = Color.FromHex("#66B00B69");
        public Color SubVigneti_StrokeColor = Color.Red;


        public event EventHandler<VignetoMap> VignetoClicked;

        public event EventHandler<SubVignetoMap> SubVignetoClicked;

        public event EventHandler PoligoniChanged;

        /// <summary>
        /// Compared with Utils.DistanceToFast results, so it is in whatever unit that method
        /// returns.
        /// </summary>
        const int DISTANZA_MINIMA_SPOSTAMENTO = 3000;
        const int MAX_VIGNETI_IN_MAPPA = 300;

        /// <summary>
        /// Stays null until RicaricaVigneti is called; camera idle events do nothing until then.
        /// </summary>
        private List<VignetoMap> VignetiMappa;

        private List<SubVignetoMap> SubVignetiMappa;

        /// <summary>
        /// Zoom of the last camera-triggered reload, truncated to int; starts at 0.
        /// </summary>
        private int ZoomVignetiMappa;

        /// <summary>
        /// True after a rebuild that took the nearest items unfiltered, false after one that spaced
        /// them out; camera idle uses it to decide whether zooming in needs a reload.
        /// </summary>
        private bool VignetiViciniCaricati;
        private bool CaricamentoPinInCorso;

        /// <summary>
        /// RicaricaVigneti does not set this, so the first camera idle measures from the default
        /// position.
        /// </summary>
        private Xamarin.Forms.GoogleMaps.Position UltimaPosizione;

        /// <summary>
        /// Keyed by the base icon name, before any density suffix or extension is added.
        /// </summary>
        private Dictionary<string, Xamarin.Forms.GoogleMaps.BitmapDescriptor> PinIcons = new Dictionary<string, Xamarin.Forms.GoogleMaps.BitmapDescriptor>();

        /// <summary>
        /// When false, rebuilds leave the existing Pins untouched, but polygons are still built and
        /// replaced.
        /// </summary>
        public bool GestisciPin = true; //Se falso ritorna solo i poligoni 
        public Map()
        {
            UiSettings.ZoomControlsEnabled = false;

            CameraIdled += Map_CameraIdled;
            PinClicked += Map_PinClicked;
        }
        /// <summary>
        /// The pin's Tag holds the model item it was built from; whichever cast succeeds decides
        /// which event is raised.
        /// </summary>
        private void Map_PinClicked(object sender, Xamarin.Forms.GoogleMaps.PinClickedEventArgs e)
        {
            VignetoMap vigneto = e.Pin.Tag as VignetoMap;

            SubVignetoMap sub_vigneto = e.Pin.Tag as SubVignetoMap;

            if (vigneto != null)
            {
                VignetoClicked?.Invoke(this, vigneto);
            }

            if (sub_vigneto != null)
            {
                SubVignetoClicked?.Invoke(this, sub_vigneto);
            }

        }
        private void Map_CameraIdled(object sender, Xamarin.Forms.GoogleMaps.CameraIdledEventArgs e)
        {

            if (VignetiMappa == null) return;

            var distanza_spostamento = Utils.DistanceToFast(UltimaPosizione.Latitude, UltimaPosizione.Longitude, e.Position.Target.Latitude, e.Position.Target.Longitude);
            // Example: last load at zoom 12, camera now at 13.5, so the difference is 1.5 and
            // passes the check below.
            var distanza_zoom = Math.Abs(ZoomVignetiMappa - e.Position.Zoom);

            // A large move always reloads. A zoom-only change reloads when the new zoom is below
            // Const.ZOOM_VIGNETI_VICINI or the last rebuild was spaced out, so zooming in further
            // over a nearby set that is already fully loaded does nothing.
            if (distanza_spostamento > DISTANZA_MINIMA_SPOSTAMENTO || distanza_zoom > 1)
            {
                //Se mi sposto di più di 3 poi ricarico i pins, oppre se faccio uno zoom in o out maggiore di 1 (per evitare troppe ricariche)
                if (distanza_spostamento > DISTANZA_MINIMA_SPOSTAMENTO || e.Position.Zoom < Const.ZOOM_VIGNETI_VICINI || !VignetiViciniCaricati)
                {
                    // Returns before saving position and zoom, so a later idle still sees the full
                    // change and can retry.
                    if (CaricamentoPinInCorso) return;

                    CaricamentoPinInCorso = true;

                    ZoomVignetiMappa = (int)e.Position.Zoom;
                    UltimaPosizione = e.Position.Target;

                    // Fire-and-forget; the busy flag is cleared only in the finally block inside
                    // the main-thread part of RicaricaPinsMappa.
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        RicaricaPinsMappa();
                    });

                }
            }
        }

        /// <summary>
        /// Public entry point: replaces both lists (null sub-vineyards become an empty list) and
        /// awaits a full rebuild without checking the busy flag.
        /// </summary>
        public async System.Threading.Tasks.Task RicaricaVigneti(List<VignetoMap> vigneti, List<SubVignetoMap> subvigneti = null)
        {
            VignetiMappa = vigneti;

            SubVignetiMappa = subvigneti ?? new List<SubVignetoMap>();

            await RicaricaPinsMappa();
        }

        private async System.Threading.Tasks.Task RicaricaPinsMappa()
        {
            List<VignetoMap> elementi;

            // Spacing applies only when there are more than 300 vineyards and the camera is zoomed
            // out below Const.ZOOM_VIGNETI_VICINI.
            if (VignetiMappa.Count > MAX_VIGNETI_IN_MAPPA && CameraPosition.Zoom < Const.ZOOM_VIGNETI_VICINI)
            {
                //Filtro i vigneti, in questo caso faccio decidere a loro quali mostrare in caso siano troppi
                elementi = VignetiMappa.OrderBy(x => x.Pin == null).ThenBy(x => Utils.DistanceToFast(x.Latitudine, x.Longitudine, CameraPosition.Target.Latitude, CameraPosition.Target.Longitude)).ToList();

                // Example: camera zoom 5.7 truncates to 5, giving a minimum spacing of 4000.
                int distanza_min_tra_vigneti = GetDistanzaMinPerLivelloZoom((int)CameraPosition.Zoom);                

                List<VignetoMap> nuovi_vigneti = new List<VignetoMap>();
                // Greedy pass in sorted order: an item is skipped if it is closer than the spacing
                // to one already kept, or once 300 are kept. Each check scans every kept item.
                foreach (var vigneto in elementi)
                {
                        if (nuovi_vigneti.Count == MAX_VIGNETI_IN_MAPPA || nuovi_vigneti.Any(x => Utils.DistanceToFast(x.Latitudine, x.Longitudine, vigneto.Latitudine, vigneto.Longitudine) < distanza_min_tra_vigneti))                    
                        continue;

                    nuovi_vigneti.Add(vigneto);
                }
                elementi = nuovi_vigneti.ToList();

                VignetiViciniCaricati = false;
            }
            else
            {
                // Without spacing, the 300 first items in the same order are kept.
                elementi = VignetiMappa.OrderBy(x => x.Pin == null).ThenBy(x => Utils.DistanceToFast(x.Latitudine, x.Longitudine, CameraPosition.Target.Latitude, CameraPosition.Target.Longitude)).Take(MAX_VIGNETI_IN_MAPPA).ToList();

                VignetiViciniCaricati = true;
            }

            List<Xamarin.Forms.GoogleMaps.Pin> pins = new List<Xamarin.Forms.GoogleMaps.Pin>();

            List<Xamarin.Forms.GoogleMaps.Polygon> polygons = new List<Xamarin.Forms.GoogleMaps.Polygon>();

            //Catch per evitare crash su android in caso di pin non valido, per ios però seg fault....
            foreach (VignetoMap vigneto in elementi)
            {
                try
                {
                    // A pin needs GestisciPin, an icon name and VisualizzaPin; the polygon below
                    // is added independently of these.
                    if (GestisciPin && vigneto.Pin != null && vigneto.VisualizzaPin)
                    {
                        Xamarin.Forms.GoogleMaps.Pin marker = new Xamarin.Forms.GoogleMaps.Pin()
                        {
                            Label = vigneto.Nome,
                            Position = new Xamarin.Forms.GoogleMaps.Position(vigneto.Latitudine, vigneto.Longitudine),
                            Icon = GetIconaPin(vigneto.Pin),
                            Tag = vigneto
                        };

                        pins.Add(marker);

                    }


                    if (vigneto.Poligono != null)
                    {
                        // ToPoligoniMaps returns a collection, so one vineyard can add several
                        // polygons.
                        polygons.AddRange(vigneto.Poligono.ToPoligoniMaps(vigneto, Vigneti_FillColor, Vigneti_StrokeColor));
                    }
                }
                catch (Exception)
                {

                }
            }

            // Only sub-vineyards whose IdVigneto matches a vineyard kept above are drawn, so the
            // 300 limit bounds them as well.
            var ids_vigneti = elementi.Select(x => x.Id).ToList();

            //Aggiungo anche i subvigneti
            foreach (var subvigneto in SubVignetiMappa.Where(x => ids_vigneti.Contains(x.IdVigneto)).ToList())
            {
                try
                {
                    if (GestisciPin && subvigneto.Pin != null && subvigneto.VisualizzaPin)
                    {
                        Xamarin.Forms.GoogleMaps.Pin marker = new Xamarin.Forms.GoogleMaps.Pin()
                        {
                            Label = subvigneto.Nome,
                            Position = new Xamarin.Forms.GoogleMaps.Position(subvigneto.Latitudine, subvigneto.Longitudine),
                            Icon = GetIconaPin(subvigneto.Pin),
                            Tag = subvigneto
                        };

                        pins.Add(marker);

                    }

                    if (subvigneto.Poligono != null)
                    {
                        polygons.AddRange(subvigneto.Poligono.ToPoligoniMaps(subvigneto, SubVigneti_FillColor, SubVigneti_StrokeColor));
                    }
                }
                catch (Exception)
                {

                }
            }
            // Pins and Polygons belong to the map view and are changed on the UI thread; awaiting
            // this makes RicaricaVigneti finish only after the swap.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    if (GestisciPin)
                    {
                        // Clearing Tag on old pins removes their references to the model items
                        // before they are discarded.
                        foreach (var pin in Pins)
                        {
                            pin.Tag = null;
                        }

                        Pins.Clear();
                        foreach (var item in pins)
                        {
                            Pins.Add(item);
                        }
                    }


                    // Handlers are detached before clearing so discarded polygons no longer raise
                    // click events.
                    foreach (var polygon in Polygons)
                    {
                        polygon.Tag = null;
                        polygon.Clicked -= Polygon_Clicked;
                    }

                    Polygons.Clear();

                    //Per le performance mostro i poligoni solo sopra un certo zoom
                    if (CameraPosition.Zoom > 10)
                    {
                        // At zoom 10 or below, polygons are built but none are shown, and
                        // PoligoniChanged is still raised.
                        foreach (var item in polygons)
                        {
                            Polygons.Add(item);

                            item.Clicked += Polygon_Clicked;
                        }
                    }

                    PoligoniChanged?.Invoke(this, EventArgs.Empty);
                }
                catch
                {
                }
                finally
                {
                    // In finally, so camera reloads are re-enabled even if updating the map
                    // throws.
                    CaricamentoPinInCorso = false;
                }

            });
        }

        /// <summary>
        /// Mirrors Map_PinClicked, using the Tag set on polygons.
        /// </summary>
        private void Polygon_Clicked(object sender, EventArgs e)
        {
            VignetoMap vigneto = (sender as Xamarin.Forms.GoogleMaps.Polygon)?.Tag as VignetoMap;

            SubVignetoMap sub_vigneto = (sender as Xamarin.Forms.GoogleMaps.Polygon)?.Tag as SubVignetoMap;

            if (vigneto != null)
            {
                VignetoClicked?.Invoke(this, vigneto);
            }

            if (sub_vigneto != null)
            {
                SubVignetoClicked?.Invoke(this, sub_vigneto);
            }
        }

        /// <summary>
        /// Minimum spacing between kept vineyards by truncated zoom: wide when zoomed out,
        /// narrowing as zoom grows; 12 and above, and any negative value, fall to the default 200.
        /// </summary>
        private int GetDistanzaMinPerLivelloZoom(int zoom)
        {
            switch (zoom)
            {
                case 0:
                    {
                        return 50000;
                    }
                case 1:
                    {
                        return 30000;
                    }
                case 2:
                    {
                        return 10000;
                    }
                case 3:
                    {
                        return 6000;
                    }
                case 4:
                    {
                        return 5000;
                    }
                case 5:
                    {
                        return 4000;
                    }
                case 6:
                    {
                        return 3000;
                    }
                case 7:
                    {
                        return 3000;
                    }
                case 8:
                    {
                        return 3000;
                    }
                case 9:
                    {
                        return 3000;
                    }
                case 10:
                    {
                        return 800;
                    }
                case 11:
                    {
                        return 400;
                    }
                default:
                    {
                        return 200;
                    }

            }
        }

        private Xamarin.Forms.GoogleMaps.BitmapDescriptor GetIconaPin(string icona)
        {

            // A null icon name falls back to pin_white, which is then cached like any other name.
            if(icona == null)
            {
                icona = "pin_white";
            }

            if (!PinIcons.ContainsKey(icona))
            {
                string icona_usare = icona;
                // On Android the file name gets a density suffix from IPlatform.GetDensity:
                // pin_white becomes pin_white_ plus the density plus .png, while other platforms
                // use pin_white.png.
                if (Device.RuntimePlatform == "Android")
                {
                    icona_usare = icona + "_" + DependencyService.Get<IPlatform>().GetDensity();
                }
                icona_usare = icona_usare + ".png";
                Xamarin.Forms.GoogleMaps.BitmapDescriptor pin_icon = Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromBundle(icona_usare);
                // Cached under the name passed in, so the platform lookup and FromBundle run once
                // per name.
                PinIcons.Add(icona, pin_icon);
            }

            return PinIcons[icona];
        }
    }
}
