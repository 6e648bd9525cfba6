using _jalroVo.Custom;
using _jalroVo.EntityExtra;
using _jalroVo.Popup;
using Newtonsoft.Json;
using Plugin.ExternalMaps;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace _jalroVo
{
    /// <summary>
    /// String, view, list, map-shape and navigation helpers used as extension methods across the
    /// app; every parse helper returns null instead of throwing.
    /// </summary>
    public static class Extentions
    {
        #region stringhe

        /// <summary>
        /// Converte una stringa in un numero intero. A differenza di Convert.ToIntXX() non genera eccezioni,
        /// ma restituisce null.
        /// </summary>
        public static int? ToInt(this string str)
        {
            // Parses with the current culture, so a null, empty or non-numeric string gives null
            // rather than an exception.
            if (int.TryParse(str, out int conv))
                return conv;
            else
                return null;
        }

        /// <summary>
        /// Converte una stringa in un numero con decimali. A differenza di Convert.ToDoubleXX() non genera eccezioni,
        /// ma restituisce null.
        /// Controlla inoltre se la stringa contiene la virgola, in tal caso la sostituisce con il punto
        /// </summary>
        public static double? ToDouble(this string str)
        {
            //c'è il controllo in giro per stranieri la virugla
            if (double.TryParse(str?.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double conv))
                return conv;
            else
                return null;
        }

        /// <summary>
        /// Converte una stringa in un numero con decimali. A differenza di Convert.ToFloatXX() non genera eccezioni,
        /// ma restituisce null.
        /// Controlla inoltre se la stringa contiene la virgola, in tal caso la sostituisce con il punto
        /// </summary>
        public static float? ToFloat(this string str)
        {
            //c'è il controllo in giro per stranieri la virugla
            if (float.TryParse(str?.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out float conv))
                return conv;
            else
                return null;
        }

        /// <summary>
        /// Converte una stringa in un numero di alta precisione. A differenza di Convert.ToDecimalXX() non genera eccezioni,
        /// ma restituisce null.
        /// Controlla inoltre se la stringa contiene la virgola, in tal caso la sostituisce con il punto
        /// </summary>
        public static decimal? ToDecimal(this string str)
        {
            //c'è il controllo in giro per stranieri la virugla
            if (decimal.TryParse(str?.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal conv))
                return conv;
            else
                return null;
        }

        /// <summary>
        /// Converte una stringa in una data. A differenza di Convert.ToDateTimeXX() non genera eccezioni,
        /// ma restituisce null
        /// </summary>
        public static DateTime? ToDateTime(this string str)
        {
            // Uses the device culture, so the same text can yield a different date, or null, on
            // phones set to different locales.
            if (DateTime.TryParse(str, out DateTime conv))
                return conv;
            else
                return null;
        }

        /// <summary>
        /// Converte una stringa in un orario. A differenza di Convert.ToDateTimeXX() non genera eccezioni,
        /// ma restituisce null
        /// </summary>
        public static TimeSpan? ToTime(this string str)
        {
            // Accepts exactly two-digit hours and minutes, so "08:30" parses but "8:30" or
            // "08:30:00" returns null.
            if (TimeSpan.TryParseExact(str, @"hh\:mm", CultureInfo.CurrentCulture, TimeSpanStyles.None, out TimeSpan conv))
                return conv;
            else
                return null;
        }

        /// <summary>
        /// Adding an existing key to a ResourceDictionary throws, so an existing value is kept and
        /// the new one is ignored.
        /// </summary>
        public static void AddIfNotExists(this ResourceDictionary dic, string key, object value)
        {
            if (dic.ContainsKey(key))
                return;
            dic.Add(key, value);
        }

        /// <summary>
        /// Headers.Add appends to a key that is already there instead of overwriting it, so the old
        /// value is removed first to leave a single value.
        /// </summary>
        public static void AddOrReplace(this HttpRequestHeaders headers, string key, string value)
        {
            if (headers.Contains(key))
                headers.Remove(key);

            headers.Add(key, value);
        }

        /// <summary>
        /// Converte una stringa mettendo in maiuscolo la prima lettera e minuscolo le altre
        /// es: CIAO diventa Ciao
        /// </summary>
        public static string ToUpperOnlyFirstLetter(this string str)
        {
            // Null and empty strings come back unchanged, because indexing str[0] would throw on
            // them.
            if (string.IsNullOrEmpty(str)) return str;
            if (str.Length == 1) return str.ToUpper();
            return string.Concat(char.ToUpper(str[0]), str.Substring(1).ToLower());
        }

        /// <summary>
        /// Sulla vista aggiunge un gesture recognizer
        /// provoca l'inverzione (true se false e viceversa) di un CheckBox
        /// </summary>
        public static void OnTapCheck(this View view, Custom.CheckBox checkBox)
        {
            // Each call adds another recognizer, so calling it twice on one view flips the
            // checkbox twice per tap and leaves it unchanged.
            view.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => checkBox.IsChecked = !checkBox.IsChecked)
            });
        }

        /// <summary>
        /// CommandSingleTap receives the view as well as the action; like every OnTap helper, each
        /// call adds a new recognizer.
        /// </summary>
        public static void OnTap(this View view, Func<Task> action)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new CommandSingleTap(view, action)
            });
        }

        /// <summary>
        /// The parameter is captured once here and passed to the action on each tap, as
        /// PopolaGrigliaImmagini does with each image.
        /// </summary>
        public static void OnTap(this View view, Func<object, Task> action, object parameter)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new CommandSingleTapWithParam(view, action, parameter)
            });
        }

        /// <summary>
        /// Sulla vista aggiunge un gesture recognizer.
        /// Prima Unfocus() e poi Focus() perchè se l'evento viene di fatto scatenato
        /// è perchè il Focus() era già stato dato, quindi non triggerava l'evento Focus
        /// </summary>
        public static void OnTapOpenPicker(this View view, Custom.Picker picker)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { picker.Unfocus(); picker.Focus(); }) });
        }

        /// <summary>
        /// Same Unfocus-then-Focus sequence as the Picker overload, so a DatePicker that already
        /// has focus opens again.
        /// </summary>
        public static void OnTapOpenPicker(this View view, Custom.DatePicker picker)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { picker.Unfocus(); picker.Focus(); }) });
        }

        /// <summary>
        /// Permette che soltanto uno dei CheckBox possa essere checkato
        /// Aggiunge un event handler per la proprietà IsChecked. Non è possibile usare un property trigger perchè
        /// la propagazione delle proprietà è falsata da come funziona il checkbox.
        /// </summary>
        public static void OnlyOneChecked(params Custom.CheckBox[] checkbox_list)
        {
            // Every box gets its own handler that clears all the others, so the group stays
            // mutually exclusive whichever one the user taps.
            foreach (var checkbox in checkbox_list)
            {
                checkbox.CheckedChanged += (sender, args) =>
                {
                    // Only a box becoming checked clears the others; unchecking leaves them all
                    // unchecked, so the group may end up with no box selected.
                    if (checkbox.IsChecked)
                        foreach (var item in checkbox_list)
                            if (item != checkbox && item.IsChecked)//fintantochè non vedo che c'è un checkbox che non sia quello corrente checkato
                                item.IsChecked = false;
                };
            }
        }

        /// <summary>
        /// Converte un intero tra 1 e 7 nel giorno settimanale corrispondente
        /// </summary>
        public static string DayOfTheWeek(int day)
        {
            // Moves back to this week's Sunday (DayOfWeek 0) and then forward by day: 1 gives
            // Monday and 7 gives the next Sunday, and 0 also gives Sunday.
            DateTime now = DateTime.Now;
            // The name comes from the device culture, and "dddd" is often lowercase in Italian, so
            // the first letter is capitalised.
            return now.AddDays(-(int)now.DayOfWeek + day).ToString("dddd").FirstLetterToUpper();
        }

        /// <summary>
        /// Converte la prima lettera della stringa in maiuscolo
        /// </summary>
        public static string FirstLetterToUpper(this string str)
        {
            // Unlike ToUpperOnlyFirstLetter, the remaining letters keep their case.
            if (str == null)
                return null;

            if (str.Length > 1)
                return char.ToUpper(str[0]) + str.Substring(1);

            return str.ToUpper();
        }

        /// <summary>
        /// The unit and precision depend on distance: 12.4 gives "12 Km", 3.25 gives "3.3 Km" and
        /// 0.42 gives "420 m".
        /// </summary>
        public static string DistanceToString(this double distance_in_km)
        {
            // Values between 10 and 10 inclusive still use one decimal; only values strictly above
            // 10 are rounded to whole kilometres.
            if (distance_in_km > 10)
                return $"{distance_in_km:0} Km";
            else if (distance_in_km >= 1)
                return $"{distance_in_km:0.#} Km";
            else
                return $"{distance_in_km * 1000:0} m";
        }

        /// <summary>
        /// Ritorna true se la stringa è null, vuota o composta solo da spazi
        /// </summary>
        public static bool IsEmpty(this string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }

        /// <summary>
        /// Restituisce true se la stringa contiene valori effettivi
        /// </summary>
        public static bool IsNotEmpty(this string str)
        {
            return !string.IsNullOrWhiteSpace(str);
        }

        public static bool IsInt(this string str)
        {
            // Parses with the current culture and discards the value; ToInt should be used when
            // the number is needed.
            return int.TryParse(str, out int _);
        }

        public static bool IsDecimal(this string str)
        {
            // Unlike ToDecimal, the comma is not replaced and the current culture is used, so the
            // two can disagree on "1,5".
            return decimal.TryParse(str, out decimal _);
        }

        /// <summary>
        /// max must be zero or more, since Substring throws on a negative length.
        /// </summary>
        public static string Truncate(this string str, int max)
        {
            if (str == null) return null;
            if (str.Length > max)
                return str.Substring(0, max);

            return str;
        }

        /// <summary>
        /// A malformed format string or a missing placeholder argument returns the text unformatted
        /// instead of throwing.
        /// </summary>
        public static string FormatWith(this string str, object par)
        {
            try
            {
                return string.Format(str, par);
            }
            catch (Exception)
            {
                return str;
            }
        }

        public static string FormatWith(this string str, params object[] par)
        {
            try
            {
                return string.Format(str, par);
            }
            catch (Exception)
            {
                return str;
            }
        }

        public static string GetTextOrEmptyString(this string str)
        {
            // Null, empty and whitespace-only strings are all shown as "-".
            return string.IsNullOrWhiteSpace(str) ? "-" : str;
        }

        /// <summary>
        /// Verifica che il parametro (Type String) sia un indirizzo e-mail valido
        /// 
        /// Un indirizzo e-mail è valido se:
        ///     1) Contiene soltanto un @
        ///     2) Ha almeno un punto dopo @
        ///     
        /// N.B. NON È UN CONTROLLO PERFETTO ESAUSTIVO, ma è abbastanza funzionale ed è già meglio
        /// di niente
        /// 
        /// </summary>
        public static bool IsEmailValid(this string email)
        {
            // Throws on null, because Count enumerates the string.
            if (email.Count(x => x == '@') != 1)
                return false;

            if (email.IndexOf('.', email.IndexOf('@')) == -1)
                return false;

            return true;
        }

        /// <summary>
        /// Ritorna true se il numero di telefono è valido
        /// </summary>
        public static bool IsPhoneValid(this string phone)
        {
            // Throws on null. An empty string passes, because All is true for an empty sequence.
            if (!phone.All(x => char.IsDigit(x) || x == '+'))
                return false;

            return true;
        }

        /// <summary>
        /// Ritorna true se la password è maggiore o uguale alla lunghezza minima
        /// </summary>
        public static bool IsPasswordValid(this string password)
        {
            // Throws on null. The minimum length of 6 is fixed here.
            return password.Length >= 6;
        }

        #endregion stringhe

        #region lista

        /// <summary>
        /// Il solo colore è sufficiente a indicare che un elemento è stato selezionato
        /// non c'è dunque bisogno di indicarlo anche deselezionando la lista. Toglie inoltre
        /// una serie di bug.
        /// </summary>
        public static void UnselectItemIfSelected(this Xamarin.Forms.ListView list)
        {
            // Clearing SelectedItem raises ItemSelected again with a null item; handlers on this
            // list must ignore null.
            list.ItemSelected += (o, e) => ((Xamarin.Forms.ListView)o).SelectedItem = null;
        }

        #endregion lista

        #region miscelaneous

        /// <summary>
        /// Prende le risorse di sistema dal file incorporato nel progetto, dato il nome di un file
        /// non è necessario indicare nè il path nè il root namespace
        /// </summary>
        /// <param name="filename">Es: Data.txt non serve scrivere il path nè il root namespace</param>
        public static string GetEmbeddedFile(string filename)
        {
            // Must be called directly by the assembly that holds the resource. GetCallingAssembly
            // is the caller of this method, so a call through another helper would look in the
            // wrong assembly.
            Assembly assembly = Assembly.GetCallingAssembly();
            // Takes the first resource whose name ends with filename, so two files with the same
            // name in different folders clash, and a short name can match a longer one.
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(filename));

            // If nothing matches, resourceName is null and the stream is null, so the StreamReader
            // constructor throws.
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
                return reader.ReadToEnd();
        }

        public static void CallNumber(string telephone)
        {
            try
            {
                // The number is inserted without escaping. A failed launch is swallowed and the
                // user gets no message.
                Device.OpenUri(new Uri("tel:{0}".FormatWith(telephone)));
            }
            catch (Exception)
            {
                //lette su internet che alcuni device hanno problemi a fare questa cosa
            }
        }

        /// <summary>
        /// async void: the caller cannot await completion, so every exception must be caught here
        /// or it would crash the app.
        /// </summary>
        public static async void NavigateToLocation(string name, double lat, double lon)
        {
            try
            {
                await CrossExternalMaps.Current.NavigateTo(name, lat, lon, Plugin.ExternalMaps.Abstractions.NavigationType.Default);
            }
            catch (Exception)
            {
                //ad ora non so il perchè delle sue eccezioni, sul regno unito so che ci sono numerose app che fanno google maps
                //app che non sono quella di Google, ma non ci siamo mai capitati. Il plugin lo abbiamo integrato perchè
                //permette di avviare il percorso, cosa che in Italia non è possibile fare con nessuna libreria/api free
            }
        }

        /// <summary>
        /// Aggiunge uno span a un formatted string
        /// </summary>
        public static FormattedString AddSpan(this FormattedString str, string text, TextDecorations decorations = TextDecorations.None, FontAttributes attributes = FontAttributes.None)
        {
            // Returns the same instance so several calls can be chained.
            str.Spans.Add(new Span { Text = text, TextDecorations = decorations, FontAttributes = attributes });
            return str;
        }

        public static FormattedString AddSpan(this FormattedString str, string text, Color textColor, double fontSize = -1, TextDecorations decorations = TextDecorations.None, FontAttributes attributes = FontAttributes.None)
        {
            str.Spans.Add(new Span { Text = text, TextDecorations = decorations, FontAttributes = attributes, TextColor = textColor, FontSize = fontSize });
            return str;
        }

        public static FormattedString AddSpan(this FormattedString str, Span span)
        {
            str.Spans.Add(span);
            return str;
        }

        public static List<Polygon> ToPoligoniMaps(this string json, object obj)
        {
            // Default style: white fill at alpha 0x66 (about 40%) with a yellow stroke.
            return ToPoligoniMaps(json, obj, Color.FromHex("#66FFFFFF"), Color.Yellow);
        }

        /// <summary>
        /// json must be a bare GeoJSON Polygon or MultiPolygon geometry; any other type throws. obj
        /// goes into Tag so a tap handler can find its source object.
        /// </summary>
        public static List<Polygon> ToPoligoniMaps(this string json, object obj, Color fillColor, Color strokeColor)
        {
            List<Polygon> list = new List<Polygon>();
            List<GeoJSON.Net.Geometry.Polygon> poly = new List<GeoJSON.Net.Geometry.Polygon>();

            //do not use JsonGeometry, issue with UTF BOM reading
            JsonGeometryType type = JsonConvert.DeserializeObject<JsonGeometryType>(json);

            // Reads only the "type" field first to pick the concrete GeoJSON class for
            // deserialisation.
            if (type.type == JsonGeometryType.MultiPolygon)
                poly.AddRange(JsonConvert.DeserializeObject<GeoJSON.Net.Geometry.MultiPolygon>(json).Coordinates);
            else if (type.type == JsonGeometryType.Polygon)
                poly.Add(JsonConvert.DeserializeObject<GeoJSON.Net.Geometry.Polygon>(json));
            else
                throw new Exception("Type {0} non valido".FormatWith(type.type));

            // A MultiPolygon becomes one map polygon per part, and every part shares the same Tag.
            foreach (var value in poly)
            {
                var p = new Polygon
                {
                    FillColor = fillColor,
                    StrokeColor = strokeColor,
                    Tag = obj,
                    IsClickable = true,
                };

                // Only the outer ring (index 0) is drawn; holes are dropped.
                foreach (var pos in value.Coordinates[0].Coordinates)
                {
                    //controlla che le posizioni non siano uguali tra loro (addirittura a sequenza ci sono)
                    var to_add = new Position(pos.Latitude, pos.Longitude);
                    // Removes every repeated position, including the closing point that equals the
                    // first one, so the shape is left open as map polygons expect. The check is
                    // O(n²).
                    if (!p.Positions.Contains(to_add))
                        p.Positions.Add(to_add);
                }

                list.Add(p);
            }

            return list;
        }

        /// <summary>
        /// Throws on an empty list, because poly[0] is read. The inverse of ToPoligoniMaps.
        /// </summary>
        public static string ToPoligonoJson(this List<Position> positions)
        {
            var poly = positions.Select(x => new GeoJSON.Net.Geometry.Position(x.Latitude, x.Longitude)).ToList();

            //il poligono va sempre chiuso (le estremità devono coincidere)
            poly.Add(poly[0]);

            // A single ring with no holes.
            return JsonConvert.SerializeObject(new GeoJSON.Net.Geometry.Polygon(new List<GeoJSON.Net.Geometry.LineString> { new GeoJSON.Net.Geometry.LineString(poly) }));
        }

        #endregion miscelaneous
    }
}
