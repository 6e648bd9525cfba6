using _jalroVo.Dependency;
using _jalroVo.Properties;
using _jalroVo.Popup;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace _jalroVo
{
    /// <summary>
    /// Popup, distance, unit conversion, byte serialisation, navigation and grid-building helpers.
    /// </summary>
    public static class Utils
    {
        #region popup

        public static async Task ShowMessage(this INavigation navigation, string message)
        {
            // A Message popup built with only the text and null for its other two arguments.
            Message pop = new Message(null, message, null);
            await navigation.PushPopupAsync(pop);
        }

        #endregion popup

        #region geolocalizazione

        /// <summary>
        /// Calcola la distanza tra due coordinate GPS
        /// </summary>
        public static double DistanceTo(this Position p1, Position p2)
        {
            // Delegates to the platform implementation of IGeolocation, which must be registered
            // with DependencyService or Get returns null.
            return DependencyService.Get<IGeolocation>().Distance(p1.Latitude, p1.Longitude, p2.Latitude, p2.Longitude);
        }

        /// <summary>
        /// Calcola la distanza tra due coordinate GPS
        /// </summary>
        public static double DistanceTo(double lat1, double lon1, double lat2, double lon2)
        {
            return DependencyService.Get<IGeolocation>().Distance(lat1, lon1, lat2, lon2);
        }

        /// <summary>
        /// An in-process alternative to DistanceTo that does not go through DependencyService. The
        /// result is in metres.
        /// </summary>
        public static double DistanceToFast(this Position p1, Position p2)
        {
            return DistanceToFast(p1.Latitude, p1.Longitude, p2.Latitude, p2.Longitude);
        }

        /// <summary>
        /// Calcola la distanza tra due coordinate GPS. Calcolo approssimato, il margine di errore tendenzialmente è molto basso, minore dell'1%
        /// Minore di 0.0001% se i due punti sono entro i 30 km, si inizia a notare la differenza se la distanza analizzata è maggiore
        /// La funzione è veloce, molto più della distanza Haversine, si parla di una velocità doppia poichè la distanza viene calcolata meno volte
        /// e nel for sono definite solo operazioni semplici
        /// </summary>
        /// <param name="lat1">Latitudine del punto 1</param>
        /// <param name="lon1">Longitudine del punto 1</param>
        /// <param name="lat2">Latitudine del punto 2</param>
        /// <param name="lon2">Longitudine del punto 2</param>
        public static double DistanceToFast(double lat1, double lon1, double lat2, double lon2)
        {
            // stolen from: http://stackoverflow.com/questions/6366408/calculating-distance-between-two-latitude-and-longitude-geocoordinates
            // intially it was used Haversine "Great Circle distance" but it is slower

            if (lat1 == lat2 && lon1 == lon2)
                return 0;
            else
            {
                // Spherical law of cosines.
                double theta = lon1 - lon2;
                // Rounding can push the cosine slightly above 1 for very close points, so it is
                // clamped to the valid Acos range. Identical points are caught above, but
                // near-identical ones are not.
                double dist = Math.Sin(Math.PI * lat1 / 180.0) * Math.Sin(Math.PI * lat2 / 180.0) + Math.Cos(Math.PI * lat1 / 180.0) * Math.Cos(Math.PI * lat2 / 180.0) * Math.Cos(Math.PI * theta / 180.0);
                dist = Math.Acos(Math.Min(1.0, Math.Max(-1.0, dist)));
                // Converts the central angle to degrees. 60 nautical miles per degree times 1.1515
                // gives statute miles, and 1609.344 turns miles into metres.
                dist = dist * 180.0 / Math.PI;
                dist = dist * 60 * 1.1515;
                return dist * 1609.344;//in metri
            }
        }

        #endregion geolocalizazione

        #region generale

        /// <summary>
        /// SistemaMetrico null or 1 means metric and the value comes back unchanged. Any other
        /// value scales by the unit factor and rounds to 2 decimals.
        /// </summary>
        public static decimal? Convert(this decimal? value, UnitaDiMisuraBase um_base)
        {
            //il valore di default è il sistema metrico//per non toccare nulla
            if (value == null || App.User.SistemaMetrico == null || App.User.SistemaMetrico == 1)
                return value;

            // Any non-metric SistemaMetrico uses the same factor from Common.GetUnitaDiMisura.
            UnitaDiMisura um = Common.GetUnitaDiMisura(um_base);
            return Math.Round(value.Value * um.ValoreDiConversione, 2);
        }

        public static decimal? ConvertBack(this decimal? value, UnitaDiMisuraBase um_base)
        {
            //il valore di default è il sistema metrico//per non toccare nulla
            if (value == null || App.User.SistemaMetrico == null || App.User.SistemaMetrico == 1)
                return value;

            UnitaDiMisura um = Common.GetUnitaDiMisura(um_base);
            // The inverse of Convert. Because both round to 2 decimals, a round trip can differ
            // from the input by up to 0.01.
            return Math.Round(value.Value / um.ValoreDiConversione, 2);
        }

        public static int? Convert(this int? value, UnitaDiMisuraBase um_base)
        {
            var res = Convert((decimal?)value, um_base);

            if (res == null)
                return null;

            // The cast truncates toward zero, so 2.99 becomes 2 rather than 3.
            return (int)res.Value;
        }

        public static int? ConvertBack(this int? value, UnitaDiMisuraBase um_base)
        {
            var res = ConvertBack((decimal?)value, um_base);

            if (res == null)
                return null;

            // Also truncates, so Convert followed by ConvertBack on an int can lose 1.
            return (int)res.Value;
        }

        public static string UnitaDiMisuraDesc(this UnitaDiMisuraBase um_base)
        {
            return Common.GetUnitaDiMisura(um_base).Descrizione;
        }

        #endregion generale

        #region bluetooth

        //fonte https://codereview.stackexchange.com/questions/49618/bytearray-to-and-from-numeric-types-or-structs-or-anything-and-general-helper-m

        public static byte[] ToBytes(this string data, int length)
        {
            // Left-pads with spaces to length; a longer string is not cut, so the array can exceed
            // length. Non-ASCII characters become '?'.
            return Encoding.ASCII.GetBytes(data.PadLeft(length));
        }

        public static byte[] ToBytes(this char data)
        {
            // Keeps only the low byte, so characters above 255 lose their high bits.
            return new byte[] { ((byte)data) };
        }

        public static byte[] ToBytes(this DateTime data)
        {
            // Writes 8 bytes of Ticks. DateTime.Kind is not stored, so the reader always gets
            // Unspecified.
            return BitConverter.GetBytes(data.Ticks);
        }

        public static byte[] ToBytes(this double data)
        {
            // BitConverter uses the device's byte order, little-endian on common phone CPUs. The
            // other side must use the same order.
            return BitConverter.GetBytes(data);
        }

        public static byte[] ToBytes(this int data)
        {
            return BitConverter.GetBytes(data);
        }

        public static byte[] ToBytes(this bool data)
        {
            return BitConverter.GetBytes(data);
        }

        public static byte[] ToBytes(this float data)
        {
            return BitConverter.GetBytes(data);
        }

        /// <summary>
        /// Converte un buffer di bytes in una stringa
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <param name="offset">Posizione di partenza</param>
        /// <param name="length">Numero di byte da considerare</param>
        public static string ToString(this byte[] bytes, int offset, int length)
        {
            // Trim removes the padding that ToBytes(string, length) added on the left.
            return Encoding.ASCII.GetString(bytes, offset, length).Trim();
        }

        public static DateTime ToDateTime(this byte[] bytes, int offset)
        {
            return new DateTime(BitConverter.ToInt64(bytes, offset));
        }

        public static int ToInt(this byte[] bytes, int offset)
        {
            return BitConverter.ToInt32(bytes, offset);
        }

        public static bool ToBool(this byte[] bytes, int offset)
        {
            return BitConverter.ToBoolean(bytes, offset);
        }

        public static char ToChar(this byte[] bytes, int offset)
        {
            // Reads a single byte, the counterpart of ToBytes(char).
            return (char)bytes[offset];
        }

        public static double ToDouble(this byte[] bytes, int offset)
        {
            return BitConverter.ToDouble(bytes, offset);
        }

        public static float ToFloat(this byte[] bytes, int offset)
        {
            return BitConverter.ToSingle(bytes, offset);
        }

        /// <summary>
        /// Converte un buffer di bytes in una stringa in esadecimale (per debug)
        /// </summary>
        public static string ToHexString(this byte[] bytes)
        {
            // Output looks like "0A-FF-01".
            return BitConverter.ToString(bytes);
        }

        #endregion bluetooth

        #region mqtt
        /// <summary>
        /// Escaped characters become runs such as "-2F", so two different topics can map to the
        /// same string.
        /// </summary>
        public static string EscapeTopic(string topic)
        {
            //potrei mapparli in altri, ma gli esseri umani sono troppo maldestri e faranno casini. Li muto in un carattere che non si può usare in un topic
            return Uri.EscapeDataString(topic).Replace("%", "-");
        }
        #endregion

        /// <summary>
        /// Padre-vigna-vigneto
        /// </summary>
        public static string TitoloMarkerVigneto(Vigneto vigneto)
        {
            // Throws if Vigna or Ente is null. The output is three lines: company, vineyard, plot.
            return $"{vigneto.Vigna.Ente.RagioneSociale}\n{vigneto.Vigna.Nome}\n{vigneto.Nome}";
        }

        /// <summary>
        /// Pops the specified page navigation until coming to the DestinationPage
        /// Lists the covered pages in the middle of the navigation,
        /// at the end of the process removes from the stack
        /// </summary>
        /// <param name="Navigation">Stack Navigation</param>
        /// <param name="DestinationPage">The destination page passed as typeof example typeof (tuapagina) </param>
        /// <returns></returns>
        public static async Task PopUntil(this INavigation Navigation, params Type[] DestinationPage)
        {
            // If the loop never runs, the counter stays 0 and the method only pops the current
            // page.
            int first_page_to_remove_index = 0;
            int pages_to_remove_counter = 0;
            // The loop stops before index 0, so the root page is never removed even when no
            // destination type is found.
            for (int i = Navigation.NavigationStack.Count - 2; i > 0; i--)//parte da Count-2 perchè l'ultima pagina è quella corrente (corrisponde a this)
            {
                // Stops at the nearest page from the top whose type matches any of the given
                // types.
                if (Array.Exists(DestinationPage, x => x == Navigation.NavigationStack[i].GetType()))//quando trovo la pagina su cui tornare mi fermo
                    break;

                // Walking downward leaves this as the lowest intermediate page; the pages to
                // remove sit contiguously from here up to Count-2.
                first_page_to_remove_index = i;//indice della pagina intermedia
                pages_to_remove_counter++;//numero di pagine intermedie
            }

            // Each removal shifts the later pages down into the same index, so removing the same
            // position repeatedly clears the whole block.
            for (int i = 0; i < pages_to_remove_counter; i++)
                Navigation.RemovePage(Navigation.NavigationStack[first_page_to_remove_index]);//ho salvato l'indice della prima pagina in mezzo a quella corrente (Lista) e quella di destinazione

            // Pops the current page last so that the single animation lands on the destination.
            await Navigation.PopAsync();
        }

        #region griglia valutazione vigneti

        public static Grid GetViewGriglia()
        {
            // The yellow background shows through the 1-pixel padding and spacing and draws the
            // cell borders.
            Grid grid = new Grid()
            {
                Margin = new Thickness(20, 10, 20, 20),
                Padding = 1,
                RowSpacing = 1,
                ColumnSpacing = 1,
                BackgroundColor = Colore.Giallo
            };

            return grid;
        }

        /// <summary>
        /// Per definire il visual bisognava usare solo dataobject(group, label, data), e poi in base a quel valore dare valore ai controlli/layout
        /// sarebbe in stile MVVM ma non ho voglia di lavorare con group e poi sopratutto non potrei togliere la tabella dell'fsc di colore dalla meta
        /// in poi, perciò meglio così, griglia datagrid con valori, ex. creiamo tanti datagrid quante celle abbiamo, e nella listview andremo dunque a
        /// creare + o - DataCell che andranno a comoparire. questo accade solo nel caso di una valutazione del vigneto.
        /// Visto che il numero di colonne non può variare, va definita prima e solo quello che è il numero di righe potrà accrescere
        /// </summary>
        public static void PopolaGriglia(this Grid griglia, DataGrid dati)
        {
            // Column definitions must be set by the caller beforehand; only rows are added here.
            int riga = 0;
            foreach (var riga_dati in dati.Rows)
            {
                int colonna = 0;
                foreach (var colonna_dati in riga_dati)
                {
                    griglia.Children.Add(new ContentView
                    {
                        BackgroundColor = colonna_dati.BgColor != null ? Color.FromHex(colonna_dati.BgColor) : Colore.GrigioScuroScuro,//innanzitutto leggo il background, poi se c'è imposto il "FontColor" e lo stile del testo
                        Content = new Label
                        {
                            Text = colonna_dati.Text,
                            TextColor = colonna_dati.TextColor != null ? Color.FromHex(colonna_dati.TextColor) : Colore.Bianco,
                            FontSize = colonna_dati.FontSize ?? 14,
                            HorizontalTextAlignment = colonna_dati.Align
                        }
                    }, colonna, riga);
                    colonna++;
                }
                // One auto-height row is added for each data row.
                griglia.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                riga++;
            }
        }
        #endregion

        #region immagini/griglia

        /// <summary>
        /// Creo una griglia che conterrà le immagini. Per ogni immagine creo un content view che ha OnTap
        /// </summary>
        public static Grid GetViewGrigliaImmagini()
        {
            // No spacing, so the images sit edge to edge.
            Grid grid = new Grid()
            {
                Margin = new Thickness(20, 10, 20, 20),
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            return grid;
        }

        public static decimal Pow(decimal x, decimal y)
        {
            // Goes through double, so precision is lost, and results outside the decimal range
            // throw OverflowException.
            return (decimal)Math.Pow((double)x, (double)y);
        }

        public static decimal Sqrt(decimal x)
        {
            return (decimal)Math.Sqrt((double)x);
        }
        #endregion

        public static string AddUM(this string str, UnitaDiMisuraBase um)
        {
            // For example, "Area" becomes "Area (description)", using the Descrizione of the unit.
            return "{0} ({1})".FormatWith(str, um.UnitaDiMisuraDesc());
        }

        /// <summary>
        /// Dato una serie di ImageSource, le aggiunge alla griglia per essere visualizzate.
        /// </summary>
        public static void PopolaGrigliaImmagini(this Grid griglia, List<Immagine> immagini, Func<object, Task> OnClick)
        {
            int riga = 0, colonna = 0;
            // The first row exists only when there are images; every later row is added after each
            // third image.
            if (immagini.Count > 0)
                griglia.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            foreach (var immagine in immagini)
            {
                // The thumbnail is downloaded synchronously inside the stream factory whenever the
                // image loads. A network error surfaces there, not here.
                var view_immagine = new ContentView
                {
                    Content = new Image { Source = ImageSource.FromStream(() => new MemoryStream(new WebClient().DownloadData(immagine.UrlThumbnail))), HeightRequest = 80, Aspect = Aspect.AspectFit }//anche AspectFill era troppo perchè mi rimpiccioliva l'immagine troppo
                };

                // The tap passes the Immagine, not the view, to OnClick.
                view_immagine.OnTap(OnClick, immagine);
                griglia.Children.Add(view_immagine, colonna, riga);
                colonna++;

                // Three images per row. When the count is an exact multiple of 3, an empty
                // trailing auto-height row is added.
                if (colonna % 3 == 0)
                {
                    griglia.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    riga++;
                    colonna = 0;
                }
            }
        }

        /// <summary>
        /// Throws ArgumentNullException if cerca is null; only a null str is handled.
        /// </summary>
        public static bool ContainsIgnoreCase(this string str, string cerca)
        {
            if (str == null)
                return false;
            return !(str.IndexOf(cerca, 0, StringComparison.OrdinalIgnoreCase) == -1);
        }
    }
}
