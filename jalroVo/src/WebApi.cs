/*
 * Wraps the app's REST backend in static async calls. Most public and internal methods turn a
 * model into a JObject with Json.NET, pass it to one of the private helpers in the "metodi http"
 * region, and convert the returned token back into a model type. Each helper creates a new
 * HttpClient on API_ADDRESS and, when asked, adds an Authorization header built from
 * App.User.TokenType and App.User.AccessToken. On a failed status, the helpers call
 * InspectApiError, which saves the server's ExceptionMessage in the shared static ULTIMO_ERRORE so
 * that callers such as Registrazione can rethrow it. Login uses its own form post to the token
 * endpoint, and the authorized calls read their token from App.User.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.IO;


namespace _jalroVo
{

    public static class WebApi
    {
        /// <summary>
        /// Base address for every helper except CallUrl, which takes its own base, and
        /// DownloadFile, which takes an absolute URL. It is a static field rather than a const, so
        /// it can be reassigned at runtime.
        /// </summary>
        public static string API_ADDRESS = "https://api.vineyard-monitor.example/";
        /// <summary>
        /// Seconds. Default for GetJsonObject and used directly by GetJsonArray, NotificaLetta and
        /// GetDatiRegistrazione.
        /// </summary>
        public const int TIMEOUT = 20;
        /// <summary>
        /// Seconds. Default timeout of PostJsonObject and UploadRilievo, passed by most posting
        /// methods, and fixed for PostJsonObjectRetArray and UploadFile.
        /// </summary>
        public const int TIMEOUT_UPLOAD = 60;

        /// <summary>
        /// Last error message sent by the server. InspectApiError writes it and only PostJsonObject
        /// clears it at start, so it is shared by all calls and a value from an earlier failed call
        /// stays until the next PostJsonObject.
        /// </summary>
        static String ULTIMO_ERRORE;
        /// <summary>
        /// Reads the error body as a JSON object and keeps its "ExceptionMessage" property; Value
        /// returns null when that property is absent. A body that is not a JSON object makes
        /// JObject.Parse throw, and that exception reaches the calling helper.
        /// </summary>
        static async Task InspectApiError(HttpResponseMessage response)
        {
            String body = await response.Content.ReadAsStringAsync();
            ULTIMO_ERRORE = JObject.Parse( body ).Value<String>("ExceptionMessage");
        }
        /// <summary>
        /// Password-grant login: posts a URL-encoded form to the "token" endpoint with a 10-second
        /// timeout. Returns the deserialized LoginResponse on 200. On any other status, it throws
        /// an exception chosen from the error field of the response body.
        /// </summary>
        public static async Task<LoginResponse> Login(string email, string password)
        {
            HttpStatusCode response_status;
            string response_body;
            try
            {
                // EscapeDataString keeps separators inside the values from breaking the form. For
                // example, the password "a&b=c" is sent as "a%26b%3Dc". A null email or password
                // is sent as an empty value.
                var content = new StringContent($"username={Uri.EscapeDataString(email ?? "")}&password={Uri.EscapeDataString(password ?? "")}&grant_type=password", Encoding.UTF8, "application/x-www-form-urlencoded");
                using (var httpClient = new HttpClient { BaseAddress = new Uri( API_ADDRESS ), Timeout = TimeSpan.FromSeconds(10) })
                {
                    using (var response = await httpClient.PostAsync("token", content))
                    {
                        // Status and body are copied out before the response is disposed, so the
                        // checks can run after the try block. Because of this, the exceptions
                        // thrown below are not caught and replaced by the generic communication
                        // error.
                        response_status = response.StatusCode;
                        response_body = await response.Content.ReadAsStringAsync();
                    }
                }


            }
            catch (Exception)
            {
                // Any transport failure, such as a timeout, DNS failure or refused connection,
                // becomes the localized communication error, and the original exception is
                // dropped.
                throw new Exception( _jalroVo.Properties.Testo.Errore_ErroreComunicazioneServer );
            }


            if (response_status != System.Net.HttpStatusCode.OK)
            {
                // A missing error field means the body was not the expected error shape, so the
                // generic message is used. The "credenziali_non_valide" code gets the localized
                // wrong-credentials text. Any other code passes the server's error_description to
                // the caller as an UnauthorizedAccessException.
                LoginErrorResponse data = JsonConvert.DeserializeObject<LoginErrorResponse>(response_body);
                if (data.error == null)
                {
                    throw new Exception( _jalroVo.Properties.Testo.Errore_ErroreComunicazioneServer );
                }
                else if (data.error == "credenziali_non_valide")
                {
                    throw new UnauthorizedAccessException( _jalroVo.Properties.Testo.utente_password_errati );
                }
                else
                {
                    throw new UnauthorizedAccessException(data.error_description);
                }
            }

            LoginResponse response_data = JsonConvert.DeserializeObject<LoginResponse>(response_body);
            return response_data;

        }
        
        /// <summary>
        /// Checks the stored token against "api/Verify" with a short 4-second timeout and returns
        /// three states. True means a 2xx status and false means any other status, such as 401.
        /// Null means no answer, or any exception, including one from App.User being null.
        /// </summary>
        public static async Task<bool?> Verify()
        {
            try
            {                
                using (var httpClient = new HttpClient { BaseAddress = new Uri(API_ADDRESS), Timeout = TimeSpan.FromSeconds(4) })
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", App.User.TokenType + " " + App.User.AccessToken);
                    using (var response = await httpClient.GetAsync("api/Verify"))
                    {
                        return response.IsSuccessStatusCode;
                    }
                }

            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Returns true when PostJsonObject gives back an object, meaning a 2xx status with an
        /// empty or JSON-object body. False covers transport errors, error statuses and unparsable
        /// bodies without telling them apart.
        /// </summary>
        internal static async Task<bool> PostProfiloUtente(User user )
        {
            var jObject = JObject.FromObject(user);
            return (await PostJsonObject("api/Utente", jObject, true, TIMEOUT_UPLOAD)) != null;
        }
        /// <summary>
        /// Same true/false rule as PostProfiloUtente; the server's reply content is discarded.
        /// </summary>
        internal static async Task<bool> PostCondividiRilieviCon (RichiestaCondivisioneRilievi request)
        {
            var jObject = JObject.FromObject(request);
            return await PostJsonObject("api/Condivisione/condividirilievicon", jObject, true, TIMEOUT_UPLOAD) != null;
        }

        /// <summary>
        /// Same true/false rule as PostProfiloUtente. An error message, if any, is left in
        /// ULTIMO_ERRORE.
        /// </summary>
        internal static async Task<bool> PostAbbinamentoAdAzienda(RichiestaAbbinamentoAdAzienda request)
        {
            var jObject = JObject.FromObject(request);
            return await PostJsonObject("api/utente/abbinaadazienda", jObject, true, TIMEOUT_UPLOAD) != null;
        }


        /// <summary>
        /// Uses the caller's timeout. Because GetJsonObject has no try/catch, network failures, 401
        /// and unparsable bodies throw here. Other error statuses give null, which the
        /// null-conditional turns into a null result.
        /// </summary>
        public static async Task<Anagrafiche> GetAnagrafiche( int timeout )
        {
            var anagrafiche =  await GetJsonObject("api/Anagrafiche/v2", true, true, false, timeout);
            return anagrafiche?.ToObject<Anagrafiche>();
        }

        /// <summary>
        /// Same true/false rule as PostProfiloUtente.
        /// </summary>
        internal static async Task<bool> PostDatiDevice(DatiDevice request)
        {
            var jObject = JObject.FromObject(request);
            return await PostJsonObject("api/utente/device", jObject, true, TIMEOUT_UPLOAD) != null;
        }
        /// <summary>
        /// Unlike the map methods below, a null reply from PostJsonObject is raised as
        /// ConnectionException instead of being returned as null.
        /// </summary>
        public static async Task<IntornoameLivelli> GetIntornoameNazioni(FiltriMonitoraggio filtriMonitoraggio)
        {
            var jObject = JObject.FromObject(filtriMonitoraggio);
            var ris = await PostJsonObject("api/Intornoame/nazioni", jObject, true, TIMEOUT_UPLOAD);
            if (ris == null)
            {
                throw new ConnectionException();
            }

            return ris.ToObject<IntornoameLivelli>();

        }
        /// <summary>
        /// The country goes in as an escaped path segment. For example, "Costa Rica" becomes
        /// "livelliAmministrativi1/Costa%20Rica", so spaces or slashes cannot split the route.
        /// </summary>
        public static async Task<IntornoameLivelli> GetIntornoameLivelliAmministrativi1(FiltriMonitoraggio filtriMonitoraggio, string country )
        {
            var jObject = JObject.FromObject(filtriMonitoraggio);
            var ris = await PostJsonObject($"api/Intornoame/livelliAmministrativi1/{Uri.EscapeDataString(country)}", jObject, true, TIMEOUT_UPLOAD);
            if (ris == null)
            {
                throw new ConnectionException();
            }

            return ris.ToObject<IntornoameLivelli>();

        }
        /// <summary>
        /// Same pattern as the level-1 query, with one more escaped segment for the first-level
        /// division.
        /// </summary>
        public static async Task<IntornoameLivelli> GetIntornoameLivelliAmministrativi2(FiltriMonitoraggio filtriMonitoraggio, string country, string livello_amministrativo_1)
        {
            var jObject = JObject.FromObject(filtriMonitoraggio);
            var ris = await PostJsonObject($"api/Intornoame/livelliAmministrativi2/{Uri.EscapeDataString(country)}/{Uri.EscapeDataString(livello_amministrativo_1)}", jObject, true, TIMEOUT_UPLOAD);
            if (ris == null)
            {
                throw new ConnectionException();
            }

            return ris.ToObject<IntornoameLivelli>();

        }
        /// <summary>
        /// Three escaped segments select the parent divisions whose level-3 children are requested.
        /// </summary>
        public static async Task<IntornoameLivelli> GetIntornoameLivelliAmministrativi3(FiltriMonitoraggio filtriMonitoraggio, string country, string livello_amministrativo_1, string livello_amministrativo_2)
        {
            var jObject = JObject.FromObject(filtriMonitoraggio);
            var ris = await PostJsonObject($"api/Intornoame/livelliAmministrativi3/{Uri.EscapeDataString(country)}/{Uri.EscapeDataString(livello_amministrativo_1)}/{Uri.EscapeDataString(livello_amministrativo_2)}", jObject, true, TIMEOUT_UPLOAD);
            if (ris == null)
            {
                throw new ConnectionException();
            }

            return ris.ToObject<IntornoameLivelli>();

        }

        /// <summary>
        /// Uses the singular "livelloAmministrativo3" route and adds a fourth segment. It asks
        /// about one specific level-3 division instead of listing the level-3 divisions under a
        /// level-2 parent.
        /// </summary>
        public static async Task<IntornoameLivelli> GetIntornoameLivelloAmministrativo3(FiltriMonitoraggio filtriMonitoraggio, string country, string livello_amministrativo_1, string livello_amministrativo_2, string livello_amministrativo_3 )
        {
            var jObject = JObject.FromObject(filtriMonitoraggio);
            var ris = await PostJsonObject($"api/Intornoame/livelloAmministrativo3/{Uri.EscapeDataString(country)}/{Uri.EscapeDataString(livello_amministrativo_1)}/{Uri.EscapeDataString(livello_amministrativo_2)}/{Uri.EscapeDataString(livello_amministrativo_3)}", jObject, true, TIMEOUT_UPLOAD);
            if (ris == null)
            {
                throw new ConnectionException();
            }

            return ris.ToObject<IntornoameLivelli>();

        }


        /// <summary>
        /// GetJsonArray gives null on any failure, which becomes ConnectionException. An empty JSON
        /// array gives an empty list.
        /// </summary>
        public static async Task<List<Notifica>> GetNotifiche()
        {
            var arrayJson = await GetJsonArray($"api/Notifiche");
            if (arrayJson == null)
            {
                throw new ConnectionException();
            }
 

            // Each element is converted on its own into a Notifica; an element that cannot be
            // converted throws out of this method.
            var notifiche = arrayJson.Select(x => { return x.ToObject<Notifica>(); }).ToList();
            return notifiche;
        }

        /// <summary>
        /// Swallows every failure and returns null, so the caller cannot tell a network error from
        /// a server error or a conversion error.
        /// </summary>
        public static async Task<MonitoraggioVigneti> GetMonitoraggioMappaVigneti(FiltriMonitoraggio filtriMonitoraggio)
        {
            try
            {
                var jObject = JObject.FromObject(filtriMonitoraggio);
                var ris = await PostJsonObject("api/Monitoraggio/MappaVigneti", jObject, true, TIMEOUT_UPLOAD);
                if (ris == null)
                {
                    return null;
                }

                return ris.ToObject<MonitoraggioVigneti>();
            }
            catch (Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// The vineyard id goes in the query string; it is an int, so no escaping is needed.
        /// </summary>
        public static async Task<MonitoraggioRilievi> GetMonitoraggioMappaRilieviVigneto(int idVigneto, FiltriMonitoraggio filtri)
        {
            try
            {
                var jObject = JObject.FromObject(filtri);
                var ris = await PostJsonObject($"api/Monitoraggio/MappaRilievi?idVigneto={idVigneto}", jObject,true, TIMEOUT_UPLOAD);
                if (ris == null)
                {
                    return null;
                }

                return ris.ToObject<MonitoraggioRilievi>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same endpoint as the vineyard map, but with idSubVigneto added to narrow the result to
        /// one sub-vineyard.
        /// </summary>
        public static async Task<MonitoraggioRilievi> GetMonitoraggioMappaRilieviSubVigneto(int idSubVigneto, int idVigneto, FiltriMonitoraggio filtri)
        {
            try
            {
                var jObject = JObject.FromObject(filtri);
                var ris = await PostJsonObject($"api/Monitoraggio/MappaRilievi?idVigneto={idVigneto}&idSubVigneto={idSubVigneto}", jObject, true, TIMEOUT_UPLOAD);
                if (ris == null)
                {
                    return null;
                }

                return ris.ToObject<MonitoraggioRilievi>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        

        /// <summary>
        /// Returns the server's statistics grid, or null on any failure, as the map methods do.
        /// </summary>
        public static async Task<DataGrid> GetStatisticheVigneto(int idVigneto, FiltriMonitoraggio filtriMonitoraggio)
        {
            try
            {
                var jObject = JObject.FromObject(filtriMonitoraggio);
                var ris = await PostJsonObject($"api/Monitoraggio/StatisticheVigneto?idVigneto={idVigneto}", jObject, true, TIMEOUT_UPLOAD);
                if (ris == null)
                {
                    return null;
                }

                return ris.ToObject<DataGrid>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses only the sub-vineyard id, unlike the sub-vineyard map call, which also sends
        /// idVigneto.
        /// </summary>
        public static async Task<DataGrid> GetStatisticheSubVigneto(int idSubVigneto, FiltriMonitoraggio filtriMonitoraggio)
        {
            try
            {
                var jObject = JObject.FromObject(filtriMonitoraggio);
                var ris = await PostJsonObject($"api/Monitoraggio/StatisticheSubVigneto?idSubVigneto={idSubVigneto}", jObject, true, TIMEOUT_UPLOAD);
                if (ris == null)
                {
                    return null;
                }

                return ris.ToObject<DataGrid>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the server's raw reply, or null on failure. For a partial upload, "Documenti" is
        /// set to a JSON null: the key is still sent, but with no document content.
        /// </summary>
        public static async Task<JObject> UploadRilievo(Rilievo rilievo, bool rilievo_parziale = false, int timeout = WebApi.TIMEOUT_UPLOAD )
        {
            var jObject = JObject.FromObject(rilievo);
            if (rilievo_parziale)
            {
                jObject["Documenti"] = null;
            }
            return await PostJsonObject("api/Rilievo", jObject, true, timeout );

        }

        /// <summary>
        /// Returns the raw reply or null, with no conversion and no exception.
        /// </summary>
        public static async Task<JObject> UploadNfc(Nfc nfc)
        {
            var jObject = JObject.FromObject(nfc);
            return await PostJsonObject("api/Nfc", jObject, true, TIMEOUT_UPLOAD);


        }

        /// <summary>
        /// Sent without an Authorization header, since no token is needed. PostJsonObject clears
        /// ULTIMO_ERRORE first, so a message found after a null reply belongs to this request. With
        /// no message, the failure was transport-level and is reported as ConnectionException.
        /// </summary>
        public static async Task Registrazione(RichiestaRegistrazione richiesta)
        {
            var jObject = JObject.FromObject(richiesta);
            var response = await PostJsonObject("api/Registrazione", jObject, false, TIMEOUT_UPLOAD);
            if (response == null)
            {
                if (ULTIMO_ERRORE != null)
                    throw new Exception(ULTIMO_ERRORE);
                throw new ConnectionException();
            }

        } 


        /// <summary>
        /// Returns the copy the server saved, deserialized from its reply, or null when the post
        /// failed. An empty 2xx body gives an empty JObject and so a default-valued Vigneto.
        /// </summary>
        public static async Task<Vigneto> SalvaVigneto(Vigneto vigneto)
        {
            var jObject = JObject.FromObject(vigneto);
            var vignetoSalvato = await PostJsonObject("api/Vigneto", jObject, true, TIMEOUT_UPLOAD);
            return vignetoSalvato?.ToObject<Vigneto>();
        } 

        /// <summary>
        /// Same contract as SalvaVigneto, but posted to the geometry endpoint.
        /// </summary>
        public static async Task<Vigneto> SalvaGeometriaVigneto(Vigneto vigneto )
        {
            var jObject = JObject.FromObject(vigneto);
            var vignetoSalvato = await PostJsonObject("api/GeometriaVigneto", jObject, true, TIMEOUT_UPLOAD);
            return vignetoSalvato?.ToObject<Vigneto>();
        }
        /// <summary>
        /// Same contract as SalvaVigneto, for a sub-vineyard.
        /// </summary>
        public static async Task<SubVigneto> SalvaSubVigneto(SubVigneto subvigneto)
        {
            var jObject = JObject.FromObject(subvigneto);
            var subvignetoSalvato = await PostJsonObject("api/SubVigneto", jObject, true, TIMEOUT_UPLOAD);
            return subvignetoSalvato?.ToObject<SubVigneto>();
        }

        /// <summary>
        /// Geometry-only counterpart of SalvaSubVigneto, with the same null-on-failure result.
        /// </summary>
        public static async Task<SubVigneto> SalvaGeometriaSubVigneto(SubVigneto subvigneto)
        {
            var jObject = JObject.FromObject(subvigneto);
            var subvignetoSalvato = await PostJsonObject("api/GeometriaSubVigneto", jObject, true, TIMEOUT_UPLOAD);
            return subvignetoSalvato?.ToObject<SubVigneto>();
        }

        /// <summary>
        /// Same contract as SalvaVigneto, for a Vigna.
        /// </summary>
        public static async Task<Vigna> SalvaVigna(Vigna vigna)
        {
            var jObject = JObject.FromObject(vigna);
            var vignaSalvata = await PostJsonObject("api/Vigna", jObject, true, TIMEOUT_UPLOAD);
            return vignaSalvata?.ToObject<Vigna>();
        }

        /// <summary>
        /// Unauthenticated. Uses the same error rule as Registrazione: the server's message if it
        /// sent one, otherwise ConnectionException.
        /// </summary>
        internal static async Task RichiestaCambioPassword( CambioPassword cambioPassword)
        {
            var jObject = JObject.FromObject(cambioPassword);
            var response =  await PostJsonObject("api/utente/richiestacambiopassword", jObject, false, TIMEOUT_UPLOAD);
            if (response == null)
            {
                if ( ULTIMO_ERRORE != null ) 
                    throw new Exception( ULTIMO_ERRORE );
                throw new ConnectionException();
            }
        }

        /// <summary>
        /// Second step after RichiestaCambioPassword, with the same unauthenticated post and the
        /// same error rule.
        /// </summary>
        internal static async Task ConfermaCambioPassword(CambioPassword cambioPassword)
        {
            var jObject = JObject.FromObject(cambioPassword);
            var response = await PostJsonObject("api/utente/confermacambiopassword", jObject, false, TIMEOUT_UPLOAD);
            if (response == null)
            {
                if (ULTIMO_ERRORE != null)
                    throw new Exception(ULTIMO_ERRORE);
                throw new ConnectionException();
            }
        }


        /// <summary>
        /// The bool is formatted by interpolation as "True" or "False". For example, id 7 with
        /// letta true requests "api/Notifiche/NotificaLetta/7?letta=True". Transport errors and 401
        /// throw from GetJsonObject; other error statuses become ConnectionException.
        /// </summary>
        public static async Task<Notifica> NotificaLetta(int id, bool letta )
        {
            var response = await GetJsonObject($"api/Notifiche/NotificaLetta/{id}?letta={letta}", true, true, false, TIMEOUT);
            if (response == null)
            {
                throw new ConnectionException();
            }

            return response.ToObject<Notifica>();

        }

        /// <summary>
        /// Sends the file at path as multipart with the organ id in the query, for example
        /// "api/IA/Foto?idOrgano=3". Returns null on any failure instead of throwing.
        /// </summary>
        public static async Task<EsitoFotoIA> UploadFotoIA (string path, Organo organo)
        {
            string url = $"idOrgano={organo.Id}";

            var jObject = await UploadFile("api/IA/Foto?" + url, path, null, true);
            if (jObject == null)
            {
                return null;
            }

            var esito = jObject.ToObject<EsitoFotoIA>();
            return esito;
        }

        /// <summary>
        /// Both ids are path segments. An empty success body still counts as success, because
        /// DeleteJsonObject returns an empty JObject for it.
        /// </summary>
        public static async Task DeleteCondivisioneCon(int idUtenteDestinatario, int idEnte)
        {            
            var response = await DeleteJsonObject($"api/Condivisione/condividirilievicon/{idUtenteDestinatario}/{idEnte}" );
            if (response == null)
            {
                throw new ConnectionException();
            }

        }


        /// <summary>
        /// Unauthenticated GET with the language code appended to the query as given. Transport
        /// errors and 401 throw; other error statuses become ConnectionException.
        /// </summary>
        public static async Task<DatiRegistrazione> GetDatiRegistrazione(string lingua)
        {
            var response = await GetJsonObject("api/DatiRegistrazione?lang=" + lingua, false, true, false, TIMEOUT);
            if (response == null)
            {
                throw new ConnectionException();
            }

            return response.ToObject<DatiRegistrazione>();
        }

        #region metodi http

        /// <summary>
        /// Main posting helper. It clears ULTIMO_ERRORE and sends minified JSON, with the token
        /// header when authorization_required is set. It returns null after storing the server
        /// message on an error status, an empty JObject for an empty 2xx body, and otherwise the
        /// parsed body. Any exception becomes null, including a timeout, a non-object body or a
        /// missing App.User.
        /// </summary>
        static async Task<JObject> PostJsonObject(string api, JObject jObject, bool authorization_required = true, int timeout = WebApi.TIMEOUT_UPLOAD)
        {
            try
            {
                // Cleared first so that, after a null result, a non-null ULTIMO_ERRORE comes from
                // this request's error status, and a null one means a transport or parse failure.
                ULTIMO_ERRORE = null;

                using (var httpClient = new HttpClient { BaseAddress = new Uri(API_ADDRESS), Timeout = TimeSpan.FromSeconds(timeout) })
                {
                    if (authorization_required)
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", App.User.TokenType + " " + App.User.AccessToken);
                    }
                    var jsonAsMinified = jObject.ToString(Formatting.None);
                    using (var content = new StringContent(jsonAsMinified, Encoding.Default, "application/json"))
                    {
                        using (var response = await httpClient.PostAsync(api, content))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                await InspectApiError(response);
                                return null;
                            }
                            var body = await response.Content.ReadAsStringAsync();
                            // An empty success body becomes an empty object, so callers that only
                            // test for non-null treat it as success.
                            if (body == "")
                            {
                                return new JObject();
                            }

                            return JObject.Parse(body); ;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Array-returning variant of PostJsonObject with the timeout fixed at TIMEOUT_UPLOAD. It
        /// does not clear ULTIMO_ERRORE, and an empty success body gives an empty JArray.
        /// </summary>
        static async Task<JArray> PostJsonObjectRetArray(string api, JObject jObject, bool authorization_required = true )
        {
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = new Uri(API_ADDRESS), Timeout = TimeSpan.FromSeconds(TIMEOUT_UPLOAD) })
                {
                    if (authorization_required)
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", App.User.TokenType + " " + App.User.AccessToken);
                    }
                    var jsonAsMinified = jObject.ToString(Formatting.None);
                    using (var content = new StringContent(jsonAsMinified, Encoding.Default, "application/json"))
                    {
                        using (var response = await httpClient.PostAsync(api, content))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                await InspectApiError(response);
                                return null;
                            }
                            var body = await response.Content.ReadAsStringAsync();
                            if (body == "")
                            {
                                return new JArray();
                            }
                            return JArray.Parse(body); ;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// PUT counterpart with a fixed 60-second timeout. It has no empty-body check, so an empty
        /// 2xx body makes JObject.Parse throw, and the catch turns that into null.
        /// </summary>
        static async Task<JObject> PutJsonObject(string api, JObject jObject, bool authorization_required = true)
        {
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = new Uri(API_ADDRESS), Timeout = TimeSpan.FromSeconds(60) })
                {

                    if (authorization_required)
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", App.User.TokenType + " " + App.User.AccessToken);
                    }
                    var jsonAsMinified = jObject.ToString(Formatting.None);
                    using (var content = new StringContent(jsonAsMinified, Encoding.Default, "application/json"))
                    {
                        using (var response = await httpClient.PutAsync(api, content))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                await InspectApiError(response);
                                return null;
                            }
                            return JObject.Parse(await response.Content.ReadAsStringAsync());

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Unlike the other helpers, it has no try/catch, so timeouts, HttpRequestException, parse
        /// errors and the 401 case all reach the caller. With check_status_code false, the body of
        /// an error response is parsed as if it were a success.
        /// </summary>
        static async Task<JObject> GetJsonObject(string api, bool authorization_required = true, bool check_status_code = true, bool on_error_return_empty = false, int timeout = WebApi.TIMEOUT )
        {

            {
                using (var httpClient = new HttpClient { BaseAddress = new Uri(API_ADDRESS), Timeout = TimeSpan.FromSeconds(timeout) })
                {
                    if (authorization_required)
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", App.User.TokenType + " " + App.User.AccessToken);
                    }
                    using (var response = await httpClient.GetAsync(api))
                    {
                        if (check_status_code && !response.IsSuccessStatusCode)
                        {
                            // 401 is checked before the body is read and surfaces as an exception,
                            // not as null, so callers can tell an expired token from other server
                            // errors.
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                throw new UnauthorizedAccessException("Errore di autenticazione");
                            }
                            // If the error body is not a JSON object, InspectApiError throws here
                            // and the on_error_return_empty choice below is never reached.
                            await InspectApiError(response);


                            // When set, callers receive an empty object instead of null for error
                            // statuses other than 401.
                            if (on_error_return_empty)
                            {
                                return new JObject();

                            }
                            return null;
                        }
                        var stringa = await response.Content.ReadAsStringAsync();
                        var risultato = JObject.Parse(stringa);
                        return risultato;

                    }
                }
            }
        }

        /// <summary>
        /// Always sends the token and uses the TIMEOUT duration. It returns null on an error status
        /// and on any exception, such as a body that is not a JSON array.
        /// </summary>
        static async Task<JArray> GetJsonArray(string api )
        {
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = new Uri(API_ADDRESS), Timeout = TimeSpan.FromSeconds(TIMEOUT) })
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", App.User.TokenType + " " + App.User.AccessToken);
                    using (var response = await httpClient.GetAsync(api))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            await InspectApiError(response);
                            return null;
                        }
                        var stringa = await response.Content.ReadAsStringAsync();
                        var risultato = JArray.Parse(stringa);
                        return risultato;

                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Authorized DELETE with a 20-second timeout. An empty success body gives an empty
        /// JObject, and any failure gives null.
        /// </summary>
        static async Task<JObject> DeleteJsonObject(string api)
        {
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = new Uri(API_ADDRESS), Timeout = TimeSpan.FromSeconds(20) })
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", App.User.TokenType + " " + App.User.AccessToken);
                    using (var response = await httpClient.DeleteAsync(api))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            await InspectApiError(response);
                            return null;
                        }
                        var body = await response.Content.ReadAsStringAsync();
                        if (body == "")
                        {
                            return new JObject();
                        }

                        return JObject.Parse(body);
                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches raw text from any base address. It returns null on failure, or the error body
        /// itself when check_status_code is false.
        /// </summary>
        static async Task<string> CallUrl(string base_address, string url, bool authorization_required = true, bool check_status_code = true)
        {
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = new Uri(base_address), Timeout = TimeSpan.FromSeconds(20) })
                {
                    if (authorization_required)
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", App.User.TokenType + " " + App.User.AccessToken);                        
                    }

                    using (var response = await httpClient.GetAsync(url))
                    {
                        if (check_status_code && !response.IsSuccessStatusCode)
                        {
                            await InspectApiError(response);
                            return null;
                        }
                        return await response.Content.ReadAsStringAsync();

                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the string as-is. StringContent without a media type defaults to text/plain in
        /// UTF-8. Error handling mirrors GetJsonObject's flags, but every exception is caught and
        /// becomes null.
        /// </summary>
        static async Task<JObject> PostString(string api, string str, bool authorization_required = true, bool check_status_code = true, bool on_error_return_empty = false)
        {
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = new Uri(API_ADDRESS), Timeout = TimeSpan.FromSeconds(20) })
                {
                    if (authorization_required)
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", App.User.TokenType + " " + App.User.AccessToken);
                    }


                    // No content type is given here, so the server receives text/plain instead of
                    // JSON.
                    var content = new StringContent(str);


                    using (var response = await httpClient.PostAsync(api, content))
                    {
                        if (check_status_code && !response.IsSuccessStatusCode)
                        {
                            await InspectApiError(response);

                            if (on_error_return_empty)
                            {
                                return new JObject();

                            }

                            return null;
                        }
                        return JObject.Parse(await response.Content.ReadAsStringAsync());

                    }
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Multipart upload of one file plus optional string fields, with the TIMEOUT_UPLOAD
        /// timeout. A missing file makes FileStream throw, and the catch returns null.
        /// </summary>
        static async Task<JObject> UploadFile(string api, string filePath, Dictionary<string, string> extraValues, bool authorization_required = true)
        {
            try
            {
                using (var httpClient = new HttpClient { BaseAddress = new Uri(API_ADDRESS), Timeout = TimeSpan.FromSeconds(TIMEOUT_UPLOAD) })
                {
                    if (authorization_required)
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", App.User.TokenType + " " + App.User.AccessToken);
                    }

                    using (var form = new MultipartFormDataContent())
                    {

                        // The part name is the file name without its extension, and the file name
                        // is the full name. For example, "/data/foglia.jpg" is sent as part
                        // "foglia" with file name "foglia.jpg".
                        form.Add(new StreamContent(
                          new FileStream(filePath, FileMode.Open)),
                          Path.GetFileNameWithoutExtension(filePath),
                          Path.GetFileName(filePath));
                        if (extraValues != null)
                        {
                            foreach (var keyValuePair in extraValues)
                            {
                                // Each extra pair becomes its own form field, named by the key.
                                form.Add(new StringContent(keyValuePair.Value), keyValuePair.Key);
                            }
                        }
                        using (var response = await httpClient.PostAsync(api, form))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                await InspectApiError(response);
                                return null;
                            }
                            return JObject.Parse(await response.Content.ReadAsStringAsync());
                        }

                    }
                }
            }
            catch (Exception ex)
            {

                return null;
            }

        }

        /// <summary>
        /// Takes an absolute URL, with no base address and no token, and uses HttpClient's default
        /// timeout. GetByteArrayAsync throws on an error status, so a failed status and a network
        /// failure both give null.
        /// </summary>
        public static async Task<byte[]> DownloadFile(string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    var pdf = await httpClient.GetByteArrayAsync(url);
                    return pdf;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        #endregion


    }
}
