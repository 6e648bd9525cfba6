// STAND-IN for the jalroVo app's backend server (development and tests only): this is NOT the real
// server. In-memory data of one run, seeded from seed.json; every answer is computed from it.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace JalroVoServerStandIn;

/// <summary>JSON helpers: exact PascalCase output, tolerant reads.</summary>
static class H
{
    static readonly JsonSerializerOptions Out = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public static IResult J(JsonNode n, int status = 200) =>
        Results.Content(n.ToJsonString(Out), "application/json; charset=utf-8", null, status);
    public static IResult E(int status, string msg) =>
        J(new JsonObject { ["Message"] = "An error has occurred.", ["ExceptionMessage"] = msg }, status);

    public static async Task<JsonObject> Body(HttpRequest r)
    {
        try { return JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject; }
        catch (JsonException) { return null; }
    }
    public static string Token(HttpRequest r)
    {
        var a = r.Headers.Authorization.ToString().Trim();
        return a.Length == 0 ? null : a[(a.LastIndexOf(' ') + 1)..];
    }
    static JsonNode N(JsonNode o, string k)
    {
        if (o is not JsonObject j) return null;
        if (j.TryGetPropertyValue(k, out var v)) return v;
        return j.FirstOrDefault(p => string.Equals(p.Key, k, StringComparison.OrdinalIgnoreCase)).Value;
    }
    public static string S(JsonNode o, string k)
    {
        var v = N(o, k) as JsonValue;
        if (v == null) return null;
        return v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString();
    }
    public static decimal? M(JsonNode o, string k) =>
        decimal.TryParse(S(o, k), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
    public static int? I(JsonNode o, string k) => M(o, k) is decimal d ? (int)d : null;
    public static double? D(JsonNode o, string k) => M(o, k) is decimal d ? (double)d : null;
    public static bool B(JsonNode o, string k) => S(o, k) is string s && (s == "true" || s == "True");
    public static bool Eq(string a, string b) => !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    public static string Now() => Fmt(DateTime.Now);
    public static string Fmt(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
    public static void RemoveWhere(JsonArray a, Func<JsonNode, bool> p)
    {
        for (int i = a.Count - 1; i >= 0; i--) if (p(a[i])) a.RemoveAt(i);
    }
    /// <summary>The wall-clock part of an ISO date, with any offset dropped: the app sends both forms.</summary>
    public static string WallClock(string s)
    {
        var m = Regex.Match(s ?? "", @"^\d{4}-\d\d-\d\dT\d\d:\d\d(:\d\d(\.\d+)?)?");
        return m.Success ? m.Value : null;
    }
    public static DateTime? Date(string s) =>
        WallClock(s) is string w && DateTime.TryParse(w, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    public static JsonObject Cell(string text, int align = 0, string bg = null) =>
        new() { ["Text"] = text ?? "", ["Align"] = align, ["TextColor"] = null, ["BgColor"] = bg, ["FontSize"] = null };
    public static string Pct(IEnumerable<decimal> v) => v.Any() ? v.Average().ToString("0.0", CultureInfo.InvariantCulture) : "-";
    /// <summary>The bands of the app's VignetoMap.GetPin, on the latest survey date.</summary>
    public static string Pin(DateTime? last)
    {
        if (last == null) return "pin_black";
        var days = (DateTime.Now - last.Value).TotalDays;
        return days <= 3 ? "pin_noicn_green_1" : days <= 7 ? "pin_noicn_green_2" : days <= 14 ? "pin_noicn_green_3"
            : days <= 28 ? "pin_noicn_green_4" : days <= 60 ? "pin_noicn_green_5" : last.Value.Year == DateTime.Now.Year ? "pin_yellow" : "pin_white";
    }
}

/// <summary>A stored survey: the uploaded JSON (photos split off), its server id and upsert key.</summary>
class Ril
{
    public int Sid, IdUtente;
    public string Key;
    public DateTime Data;
    public JsonObject J;
    public SortedDictionary<int, string> Docs = new();
    public int? I(string k) => H.I(J, k);
}

class Store
{
    readonly JsonObject db;
    public readonly Dictionary<string, int> Tokens = new();
    public readonly Dictionary<int, (string Password, string Code, DateTime Expires)> Resets = new();
    public readonly Dictionary<string, (byte[] Data, string Type)> Files = new();
    public readonly Dictionary<string, JsonObject> Devices = new(), Nfc = new();
    public readonly List<JsonObject> Outbox = new();
    readonly List<Ril> rilievi = new();
    static readonly string[] Lingue = { "IT", "EN", "RO", "ES", "FR", "RU", "SL" };
    const int NonTrattato = 4; // Conduzione "Non trattato", the reading of FiltriMonitoraggio.SoloNonTrattato

    // The 62 list keys of the app's Anagrafiche class: every one is always sent.
    static readonly string[] ListKeys = ("AvversitaCarenza BBCH DistribuzioneVigneto DistribuzioneVite Ente BiodiversitaMicrobiomaSuolo ColoreSuolo " +
        "CoperturaVegetaleSuolo FertilitaComplessivaSuolo PietrositaSuolo ProfonditaSuolo RistagnoIdricoSuolo SpecieIndicatriciSuolo StrutturaSuolo " +
        "TessituraSuolo SpeciePresenti TipoGestioneSuolo MotivoLavorazione OrigineInerbimento UltimaOperazioneEseguita DiversitaDiSpecie " +
        "ZollositaPercentuale EfficaciaDellaLavorazione MaturitaTecnologicaDellaBacca MaturitaAromaticaDellaPolpa MaturitaDellaBuccia " +
        "MaturitaDeiVinaccioli FaseDiSviluppo ValutazioneStatoIdrico Sensore TipoOrganismoUtile MorfologiaGrappolo OperazioneEseguita TipoFeromone " +
        "EtaEpocaGenerazione MotivoCampione Organo Sporulazione StatoVegetativo TipoCampione TipoRilievo CategoriaRilievo Trappola Vigna Vigneto " +
        "SubVigneto Vitigno ClasseFunghi Conduzione UnitaDiMisura Area SistemaMetrico Link Condivisione Denominazione Clone Portainnesto " +
        "FormaAllevamento Giacitura Irrigazione Gruppo MalDellEsca").Split(' ');

    public Store(JsonObject seed)
    {
        db = seed;
        foreach (var t in new[] { "Utenti", "UtenteEnte", "Ente", "Gruppo", "Componente", "Vigna", "Vigneto", "SubVigneto", "Trappola", "Condivisione", "Notifica", "Luoghi" })
            if (db[t] is not JsonArray) db[t] = new JsonArray();
        if (db["Anagrafiche"] is not JsonObject) db["Anagrafiche"] = new JsonObject();
        if (db["Files"] is JsonObject files)
            foreach (var f in files) Files[f.Key] = (System.Text.Encoding.UTF8.GetBytes(H.S(files, f.Key) ?? ""), f.Key.EndsWith(".html") ? "text/html" : "text/plain");
        // Seed events go through the normal upload code, dated relative to the start.
        if (db["Rilievi"] is JsonArray seedRil)
            foreach (var e in seedRil)
            {
                var r = e["Rilievo"].DeepClone().AsObject();
                var when = H.Fmt(DateTime.Now.AddDays(-(H.D(e, "GiorniFa") ?? 0)));
                r["InizioRilievo"] = when; r["FineRilievo"] = when;
                var (_, err) = UpsertRilievo(H.I(e, "IdUtente") ?? 1, r);
                if (err != null) Console.WriteLine("[stand-in] seed survey refused");
            }
    }

    public JsonArray T(string t) => db[t].AsArray();
    JsonArray A(string list) => db["Anagrafiche"][list] as JsonArray ?? new JsonArray();
    public JsonObject Find(string t, int id) => T(t).FirstOrDefault(x => H.I(x, "Id") == id) as JsonObject;
    JsonNode Ref(string list, int? id) => id == null ? null : A(list).FirstOrDefault(x => H.I(x, "Id") == id);
    public int NextId(string t) => T(t).Select(x => H.I(x, "Id") ?? 0).DefaultIfEmpty(0).Max() + 1;

    // ---------- users, access ----------
    public int? Auth(HttpRequest r)
    {
        var t = H.Token(r);
        return t != null && Tokens.TryGetValue(t, out var id) && User(id) != null ? id : null;
    }
    public JsonObject User(int id) => Find("Utenti", id);
    public JsonObject UserByEmail(string email) => T("Utenti").FirstOrDefault(u => H.Eq(H.S(u, "Email"), email?.Trim())) as JsonObject;
    public string FullName(int id) => $"{H.S(User(id), "Nome")} {H.S(User(id), "Cognome")}".Trim();
    public string EnteName(int? id) => id == null ? "" : H.S(Find("Ente", id.Value), "RagioneSociale");
    public HashSet<int> Linked(int u) => T("UtenteEnte").Where(l => H.I(l, "IdUtente") == u).Select(l => H.I(l, "IdEnte") ?? 0).ToHashSet();
    HashSet<int> Shared(int u) => T("Condivisione").Where(c => H.I(c, "IdUtenteDestinatario") == u).Select(c => H.I(c, "IdEnte") ?? 0).ToHashSet();
    HashSet<int> Accessible(int u) { var s = Linked(u); s.UnionWith(Shared(u)); return s; }
    bool Writable(int u, int? ente) => T("UtenteEnte").Any(l => H.I(l, "IdUtente") == u && H.I(l, "IdEnte") == ente && H.B(l, "CanEdit"));
    int? EnteOfVigneto(int? idV) => idV is int v && Find("Vigneto", v) is JsonObject vg ? H.I(Find("Vigna", H.I(vg, "IdVigna") ?? 0), "IdEnte") : null;

    static readonly string[] UserStr = { "Email", "Nome", "Cognome", "Cellulare", "Lingua", "NomeAzienda", "TipoAzienda", "Ruolo", "Nazione", "Regione", "Provincia", "Comune" };
    static readonly string[] UserBool = { "IsGuest", "IsSysAdmin", "IsMasterUser", "AbilitatoRilievi", "AbilitatoVendemmia", "CheckNfc", "CreaViaggi",
        "ScaricoUva", "AggiornaMatricola", "CheckIn", "CheckOut", "AbilitaCancellazioneViaggi", "AbilitatoIntornoAMe" };
    public JsonObject UserOut(JsonObject u, string token)
    {
        var o = new JsonObject { ["Id"] = H.I(u, "Id"), ["AccessToken"] = token, ["TokenType"] = "bearer", ["IdArea"] = H.I(u, "IdArea") ?? 1,
            ["NumBadge"] = 0, ["PrecisioneGPS"] = H.I(u, "PrecisioneGPS"), ["SistemaMetrico"] = H.I(u, "SistemaMetrico") ?? 1, ["LastActivity"] = H.S(u, "LastActivity") };
        foreach (var k in UserStr) o[k] = H.S(u, k);
        foreach (var k in UserBool) o[k] = H.B(u, k);
        return o;
    }

    public void Notify(int user, int tipo, string testata, string corpo) =>
        T("Notifica").Add(new JsonObject { ["IdNotifica"] = T("Notifica").Select(n => H.I(n, "IdNotifica") ?? 0).DefaultIfEmpty(0).Max() + 1,
            ["IdUtente"] = user, ["IdTipoNotifica"] = tipo, ["Testata"] = testata, ["Corpo"] = corpo ?? "", ["Link"] = null,
            ["DataCreazione"] = H.Now(), ["DataLettura"] = null, ["Icona"] = null });
    public JsonNode NotificaOut(JsonNode n)
    {
        var o = n.DeepClone().AsObject(); o.Remove("IdUtente"); return o;
    }
    public void Mail(string to, string text)
    {
        Console.WriteLine($"[stand-in outbox] to {to}: {text}");
        Outbox.Add(new JsonObject { ["To"] = to, ["Text"] = text, ["Data"] = H.Now() });
    }

    // ---------- places (DatiRegistrazione, profile checks, around me) ----------
    IEnumerable<JsonNode> Places(int level) => T("Luoghi").Where(p => H.S(p, "Area").Split('|').Length == level);
    JsonNode Place(int level, string code) => Places(level).FirstOrDefault(p => H.S(p, "Codice") == code);
    public JsonObject DatiRegistrazione()
    {
        JsonArray L(int lv, string area) => new(Places(lv).Select(p => (JsonNode)(area == null
            ? new JsonObject { ["Codice"] = H.S(p, "Codice"), ["Nome"] = H.S(p, "Nome") }
            : new JsonObject { [area] = H.S(p, "Area"), ["Codice"] = H.S(p, "Codice"), ["Nome"] = H.S(p, "Nome") })).ToArray());
        return new JsonObject { ["Nazioni"] = L(1, null), ["Regioni"] = L(2, "Area1"), ["Province"] = L(3, "Area2"), ["Comuni"] = L(4, "Area3") };
    }
    /// <summary>Checks a Nazione/Regione/Provincia/Comune choice; in Italy the whole chain is required.</summary>
    string CheckPlace(JsonNode b)
    {
        var n = Place(1, H.S(b, "Nazione"));
        if (n == null) return "Nazione non valida";
        if (H.S(n, "Codice") != "IT") return null;
        var r = Place(2, H.S(b, "Regione")); var p = Place(3, H.S(b, "Provincia")); var c = Place(4, H.S(b, "Comune"));
        if (r == null || p == null || c == null) return "Regione, provincia e comune sono obbligatori";
        if (!H.S(r, "Area").StartsWith("IT|") || !H.S(p, "Area").StartsWith(H.S(r, "Area") + "|") || !H.S(c, "Area").StartsWith(H.S(p, "Area") + "|"))
            return "Regione, provincia e comune non corrispondono";
        return null;
    }
    public string CheckProfile(JsonObject b)
    {
        if (!Lingue.Contains(H.S(b, "Lingua"))) return "Lingua non valida";
        if (!A("SistemaMetrico").Any(x => H.I(x, "Id") == H.I(b, "SistemaMetrico"))) return "Sistema metrico non valido";
        if (!A("Area").Any(x => H.I(x, "Id") == H.I(b, "IdArea"))) return "Area non valida";
        if (H.I(b, "PrecisioneGPS") is int g && !new[] { 10, 20, 50, 100, 150, 200 }.Contains(g)) return "Precisione GPS non valida";
        return CheckPlace(b);
    }

    public string Registra(JsonObject b)
    {
        string email = H.S(b, "Email")?.Trim(), pwd = H.S(b, "Password") ?? "";
        if (string.IsNullOrEmpty(email) || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return "Email non valida";
        if (UserByEmail(email) != null) return "Esiste già un utente registrato con questa email";
        if (pwd.Length < 6) return "La password deve avere almeno 6 caratteri";
        if (string.IsNullOrWhiteSpace(H.S(b, "Nome")) || string.IsNullOrWhiteSpace(H.S(b, "Cognome"))) return "Nome e cognome sono obbligatori";
        var lingua = (H.S(b, "Lingua") ?? "IT").ToUpperInvariant();
        if (!Lingue.Contains(lingua)) return "Lingua non valida";
        var perr = CheckPlace(b); if (perr != null) return perr;
        JsonNode invite = null;
        var token = H.S(b, "Token")?.Trim();
        if (!string.IsNullOrEmpty(token) && (invite = T("Ente").FirstOrDefault(e => H.Eq(H.S(e, "InviteToken"), token))) == null) return "Token non valido";
        int id = NextId("Utenti");
        bool it = H.S(b, "Nazione") == "IT";
        T("Utenti").Add(new JsonObject { ["Id"] = id, ["Email"] = email, ["Password"] = pwd, ["Nome"] = H.S(b, "Nome"), ["Cognome"] = H.S(b, "Cognome"),
            ["Cellulare"] = H.S(b, "Cellulare"), ["Lingua"] = lingua, ["SistemaMetrico"] = 1, ["IdArea"] = H.I(A("Area").FirstOrDefault(), "Id") ?? 1,
            ["Nazione"] = H.S(b, "Nazione"), ["Regione"] = it ? H.S(b, "Regione") : null, ["Provincia"] = it ? H.S(b, "Provincia") : null,
            ["Comune"] = it ? H.S(b, "Comune") : null, ["NomeAzienda"] = H.S(b, "NomeAzienda"), ["TipoAzienda"] = H.S(b, "TipoAzienda"),
            ["Ruolo"] = H.S(b, "Ruolo"), ["AbilitatoRilievi"] = true, ["AbilitatoIntornoAMe"] = true });
        int? idEnte = H.I(invite, "Id");
        if (idEnte == null && !string.IsNullOrWhiteSpace(H.S(b, "NomeAzienda")))
        {
            idEnte = NextId("Ente");
            T("Ente").Add(new JsonObject { ["Id"] = idEnte, ["RagioneSociale"] = H.S(b, "NomeAzienda").Trim(), ["Descrizione"] = H.S(b, "TipoAzienda"),
                ["AggiornamentiAbilitati"] = true, ["InviteToken"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)) });
        }
        if (idEnte != null) T("UtenteEnte").Add(new JsonObject { ["IdUtente"] = id, ["IdEnte"] = idEnte, ["CanEdit"] = true });
        Notify(id, 5, "Benvenuto in jalroVo", $"Ciao {H.S(b, "Nome")}, la registrazione è completata.");
        return null;
    }

    // ---------- 3. the sync snapshot ----------
    public JsonObject Anagrafiche(int uid, string token, string baseUrl)
    {
        var u = User(uid);
        var lang = H.S(u, "Lingua") ?? "IT";
        var o = new JsonObject();
        foreach (var k in ListKeys)
            o[k] = new JsonArray(A(k).Select(r => Localize(r, lang)).ToArray());
        var acc = Accessible(uid); var linked = Linked(uid);
        string[] enteKeys = { "Id", "RagioneSociale", "Descrizione", "Latitudine", "Longitudine", "ReferenteTelefono", "ReferenteCellulare" };
        o["Ente"] = new JsonArray(T("Ente").Where(e => acc.Contains(H.I(e, "Id") ?? 0)).Select(e =>
        {
            var x = new JsonObject(); foreach (var k in enteKeys) x[k] = e[k]?.DeepClone();
            x["AggiornamentiAbilitati"] = H.B(e, "AggiornamentiAbilitati"); return (JsonNode)x;
        }).ToArray());
        // Vineyards come with the linked companies only; shared ones are for monitoring.
        var vigne = T("Vigna").Where(v => linked.Contains(H.I(v, "IdEnte") ?? 0)).ToList();
        var vIds = vigne.Select(v => H.I(v, "Id")).ToHashSet();
        var vigneti = T("Vigneto").Where(v => vIds.Contains(H.I(v, "IdVigna")) && !H.B(v, "Estirpo")).ToList();
        var vgIds = vigneti.Select(v => H.I(v, "Id")).ToHashSet();
        o["Vigna"] = Clone(vigne);
        o["Vigneto"] = Clone(vigneti);
        o["SubVigneto"] = Clone(T("SubVigneto").Where(s => vgIds.Contains(H.I(s, "IdVigneto"))));
        o["Trappola"] = Clone(T("Trappola").Where(s => vgIds.Contains(H.I(s, "IdVigneto"))));
        var gruppi = T("Componente").Where(c => acc.Contains(H.I(c, "IdEnte") ?? 0)).Select(c => H.I(c, "IdGruppo")).ToHashSet();
        o["Gruppo"] = Clone(T("Gruppo").Where(g => gruppi.Contains(H.I(g, "Id"))));
        o["Condivisione"] = new JsonArray(T("Condivisione").Where(c => H.I(c, "IdUtenteSorgente") == uid || H.I(c, "IdUtenteDestinatario") == uid).Select(c =>
        {
            var x = c.DeepClone().AsObject();
            int other = H.I(c, "IdUtenteSorgente") == uid ? H.I(c, "IdUtenteDestinatario").Value : H.I(c, "IdUtenteSorgente").Value;
            x["NomeCompletoUtente"] = FullName(other); x["RagioneSocialeEnte"] = EnteName(H.I(c, "IdEnte"));
            return (JsonNode)x;
        }).ToArray());
        var links = A("Link").Where(l => H.S(l, "Lingua") == lang).ToList();
        if (links.Count == 0) links = A("Link").Where(l => H.S(l, "Lingua") == "IT").ToList();
        o["Link"] = new JsonArray(links.Select(l =>
        {
            var x = l.DeepClone(); if (H.S(x, "Url") is string url && url.StartsWith('/')) x["Url"] = baseUrl + url; return x;
        }).ToArray());
        o["Utente"] = UserOut(u, token);
        return o;
    }
    static JsonArray Clone(IEnumerable<JsonNode> rows) => new(rows.Select(r => r.DeepClone()).ToArray());
    /// <summary>Descrizione in the user's language when the seed has a Descrizione_XX for it.</summary>
    static JsonNode Localize(JsonNode row, string lang)
    {
        var o = row.DeepClone().AsObject();
        if (H.S(o, "Descrizione_" + lang) is string d) o["Descrizione"] = d;
        foreach (var k in o.Select(p => p.Key).Where(k => k.StartsWith("Descrizione_")).ToList()) o.Remove(k);
        return o;
    }

    // ---------- 21. surveys ----------
    public (JsonObject, IResult) UpsertRilievo(int uid, JsonObject b)
    {
        var tipo = Ref("TipoRilievo", H.I(b, "IdTipoRilievo"));
        if (tipo == null) return (null, H.E(400, "Tipo di rilievo non valido"));
        var key = H.WallClock(H.S(b, "InizioRilievo"));
        if (key == null) return (null, H.E(400, "InizioRilievo non valido"));
        if (!H.B(b, "PuntoRilievoSpot"))
        {
            int? e = H.I(b, "IdEnte"), vg = H.I(b, "IdVigna"), v = H.I(b, "IdVigneto"), sv = H.I(b, "IdSubVigneto");
            var vigneto = v == null ? null : Find("Vigneto", v.Value);
            var vigna = vg == null ? null : Find("Vigna", vg.Value);
            if (vigneto == null || vigna == null || H.I(vigneto, "IdVigna") != vg || H.I(vigna, "IdEnte") != e
                || (sv != null && H.I(Find("SubVigneto", sv.Value), "IdVigneto") != v))
                return (null, H.E(400, "Azienda, vigna e vigneto non corrispondono"));
            if (!Accessible(uid).Contains(e ?? 0)) return (null, H.E(403, "Non hai accesso a questa azienda"));
        }
        key = $"{uid}|{H.I(b, "Id")}|{key}";
        var r = rilievi.FirstOrDefault(x => x.Key == key);
        bool isNew = r == null;
        if (isNew) rilievi.Add(r = new Ril { Sid = rilievi.Count + 1, IdUtente = uid, Key = key });
        r.Data = H.Date(H.S(b, "InizioRilievo")).Value;
        var docs = b["Documenti"] as JsonArray;
        b.Remove("Documenti");
        r.J = b;
        foreach (var d in docs ?? new JsonArray())
        {
            var c = H.S(d, "Contenuto");
            if (c == null) continue;
            byte[] bytes;
            try { bytes = Convert.FromBase64String(c); } catch (FormatException) { continue; }
            var ext = Path.GetExtension(H.S(d, "Filename") ?? "").ToLowerInvariant();
            if (ext.Length == 0 || ext.Length > 5) ext = ".jpg";
            var path = $"rilievi/{r.Sid}/{H.I(d, "IdRow") ?? 0}{ext}";
            if (r.Docs.TryGetValue(H.I(d, "IdRow") ?? 0, out var old)) Files.Remove(old);
            r.Docs[H.I(d, "IdRow") ?? 0] = path;
            Files[path] = (bytes, ext == ".png" ? "image/png" : "image/jpeg");
        }
        // Side effects: last survey dates, traps, user activity, notifications.
        foreach (var (t, id) in new[] { ("Vigneto", r.I("IdVigneto")), ("SubVigneto", r.I("IdSubVigneto")) })
            if (id != null && Find(t, id.Value) is JsonObject row && (H.Date(H.S(row, "DataUltimoRilievo")) is not DateTime last || last < r.Data))
                row["DataUltimoRilievo"] = H.Fmt(r.Data);
        var trap = H.S(b, "CodTrappolaStrumento")?.Trim();
        if (!string.IsNullOrEmpty(trap) && r.I("IdVigneto") is int tv && !T("Trappola").Any(x => H.I(x, "IdVigneto") == tv && H.S(x, "CodiceTrappola") == trap))
            T("Trappola").Add(new JsonObject { ["Id"] = NextId("Trappola"), ["CodiceTrappola"] = trap, ["IdVigneto"] = tv });
        if (User(uid) is JsonObject u) u["LastActivity"] = H.Now();
        if (isNew && r.I("IdEnte") is int ente && !H.B(b, "PuntoRilievoSpot"))
        {
            var to = T("UtenteEnte").Where(l => H.I(l, "IdEnte") == ente).Select(l => H.I(l, "IdUtente") ?? 0)
                .Concat(T("Condivisione").Where(c => H.I(c, "IdEnte") == ente).Select(c => H.I(c, "IdUtenteDestinatario") ?? 0)).ToHashSet();
            to.Remove(uid);
            var vn = H.S(Find("Vigneto", r.I("IdVigneto") ?? 0), "Nome");
            foreach (var dest in to)
                Notify(dest, 2, "Nuovo rilievo", $"{FullName(uid)} ha caricato un rilievo \"{H.S(tipo, "Descrizione")}\" sul vigneto {vn} ({EnteName(ente)}).");
        }
        return (new JsonObject { ["Id"] = r.Sid }, null);
    }

    bool Match(Ril r, JsonObject f, bool monitoraggio)
    {
        var tipo = Ref("TipoRilievo", r.I("IdTipoRilievo"));
        if (H.I(f, "IdTipoRilievo") is int t && r.I("IdTipoRilievo") != t) return false;
        if (H.I(f, "IdCategoriaRilievo") is int c && H.I(tipo, "IdCategoriaRilievo") != c) return false;
        if (H.I(f, "Giorni") is int g) { if (r.Data < DateTime.Now.AddDays(-g)) return false; }
        else if (r.Data.Year != (H.I(f, "Anno") is int y && y > 0 ? y : DateTime.Now.Year)) return false;
        if (H.I(f, "IdOrgano") is int o && r.I("IdOrgano") != o) return false;
        var vg = Find("Vigneto", r.I("IdVigneto") ?? 0);
        if (H.I(f, "IdVitigno") is int vt && (r.I("IdVitigno") ?? H.I(vg, "IdVitigno")) != vt) return false;
        if (H.B(f, "SoloNonTrattato") && (r.I("IdConduzione") ?? H.I(vg, "IdConduzione")) != NonTrattato) return false;
        if (!monitoraggio) return true;
        if (H.B(f, "RilieviConFoto") && r.Docs.Count == 0) return false;
        if (H.B(f, "RilieviConNote") && string.IsNullOrWhiteSpace(H.S(r.J, "NoteRilievo"))) return false;
        if (H.I(f, "IdEnte") is int e && r.I("IdEnte") != e) return false;
        if (H.I(f, "IdGruppo") is int gr && !InGruppo(gr, r.I("IdEnte"))) return false;
        return true;
    }
    bool InGruppo(int g, int? ente) => T("Componente").Any(c => H.I(c, "IdGruppo") == g && H.I(c, "IdEnte") == ente);
    IEnumerable<Ril> Visible(int uid, JsonObject f)
    {
        var acc = Accessible(uid);
        return rilievi.Where(r => (r.IdUtente == uid || acc.Contains(r.I("IdEnte") ?? 0)) && Match(r, f, true));
    }

    JsonArray StatRows(IEnumerable<Ril> rs)
    {
        var rows = new JsonArray(new JsonArray(H.Cell("Tipo di rilievo", 0, "#DDEEDD"), H.Cell("N.", 2, "#DDEEDD"), H.Cell("Diffusione %", 2, "#DDEEDD"), H.Cell("Intensità %", 2, "#DDEEDD")));
        foreach (var g in rs.GroupBy(r => r.I("IdTipoRilievo")).OrderByDescending(g => g.Count()))
            rows.Add(new JsonArray(H.Cell(H.S(Ref("TipoRilievo", g.Key), "Descrizione")), H.Cell(g.Count().ToString(), 2),
                H.Cell(H.Pct(g.Select(r => H.M(r.J, "PercDiffusione")).OfType<decimal>()), 2), H.Cell(H.Pct(g.Select(r => H.M(r.J, "PercIntensita")).OfType<decimal>()), 2)));
        return rows;
    }
    static JsonObject Grid(JsonArray rows) => new() { ["Rows"] = rows };
    static JsonArray Row(string a, string b) => new(H.Cell(a), H.Cell(b, 2));

    // ---------- 16-20. monitoring ----------
    (double, double)? Coords(JsonNode o)
    {
        if (H.D(o, "Latitudine") is double la && H.D(o, "Longitudine") is double lo) return (la, lo);
        var ring = Ring(H.S(o, "Poligono"));
        return ring.Count == 0 ? null : (ring.Average(p => p.Lat), ring.Average(p => p.Lon));
    }
    public IResult CheckVignetoAccess(int uid, int idV, int? idS)
    {
        var v = Find("Vigneto", idV);
        if (v == null || (idS != null && H.I(Find("SubVigneto", idS.Value), "IdVigneto") != idV)) return H.E(404, "Vigneto non trovato");
        return Accessible(uid).Contains(EnteOfVigneto(idV) ?? 0) ? null : H.E(403, "Non hai accesso a questo vigneto");
    }
    public JsonObject MappaVigneti(int uid, JsonObject f)
    {
        var acc = Accessible(uid);
        var rs = Visible(uid, f).ToList();
        var vList = new JsonArray(); var sList = new JsonArray(); var used = new List<Ril>();
        foreach (var v in T("Vigneto"))
        {
            int id = H.I(v, "Id") ?? 0; var ente = EnteOfVigneto(id);
            if (ente == null || !acc.Contains(ente.Value) || H.B(v, "Estirpo")) continue;
            if (H.I(f, "IdEnte") is int e && ente != e) continue;
            if (H.I(f, "IdGruppo") is int g && !InGruppo(g, ente)) continue;
            if (H.I(f, "IdVitigno") is int vt && H.I(v, "IdVitigno") != vt) continue;
            if (H.B(f, "SoloNonTrattato") && H.I(v, "IdConduzione") != NonTrattato) continue;
            if (Coords(v) is not (double la, double lo)) continue;
            var mine = rs.Where(r => r.I("IdVigneto") == id).ToList(); used.AddRange(mine);
            DateTime? last = mine.Count == 0 ? null : mine.Max(r => r.Data);
            vList.Add(new JsonObject { ["Id"] = id, ["Nome"] = H.S(v, "Nome"), ["Latitudine"] = la, ["Longitudine"] = lo, ["Poligono"] = H.S(v, "Poligono"),
                ["Pin"] = H.Pin(last), ["VisualizzaPin"] = true, ["DataUltimoRilievo"] = last == null ? null : H.Fmt(last.Value) });
            if (!H.B(f, "MostraSubvigneti")) continue;
            foreach (var s in T("SubVigneto").Where(s => H.I(s, "IdVigneto") == id))
            {
                if (Coords(s) is not (double sla, double slo)) continue;
                var sr = mine.Where(r => r.I("IdSubVigneto") == H.I(s, "Id")).ToList();
                sList.Add(new JsonObject { ["Id"] = H.I(s, "Id"), ["Nome"] = H.S(s, "Nome"), ["Latitudine"] = sla, ["Longitudine"] = slo,
                    ["Poligono"] = H.S(s, "Poligono"), ["Pin"] = H.Pin(sr.Count == 0 ? null : sr.Max(r => r.Data)), ["IdVigneto"] = id, ["VisualizzaPin"] = true });
            }
        }
        var stats = StatRows(used); stats.Insert(0, Row("Vigneti", vList.Count.ToString())); stats.Insert(1, Row("Rilievi", used.Count.ToString()));
        return new JsonObject { ["Vigneti"] = vList, ["SubVigneti"] = sList, ["Statistiche"] = Grid(stats) };
    }
    IEnumerable<Ril> OnVigneto(int uid, JsonObject f, int idV, int? idS) =>
        Visible(uid, f).Where(r => r.I("IdVigneto") == idV && (idS == null || r.I("IdSubVigneto") == idS));
    public JsonObject StatisticheVigneto(int uid, JsonObject f, int idV, int? idS)
    {
        var rs = OnVigneto(uid, f, idV, idS).ToList();
        var name = idS == null ? H.S(Find("Vigneto", idV), "Nome") : H.S(Find("SubVigneto", idS.Value), "Nome");
        var rows = new JsonArray(new JsonArray(H.Cell(name, 0, "#DDEEDD")), Row("Ultimo rilievo", rs.Count == 0 ? "-" : rs.Max(r => r.Data).ToString("dd/MM/yyyy HH:mm")),
            Row("Rilievi", rs.Count.ToString()));
        foreach (var x in StatRows(rs)) rows.Add(x.DeepClone());
        return Grid(rows);
    }
    public JsonObject MappaRilievi(int uid, JsonObject f, int idV, int? idS, string baseUrl)
    {
        var list = new JsonArray();
        var fallback = Coords(idS == null ? Find("Vigneto", idV) : Find("SubVigneto", idS.Value)) ?? Coords(Find("Vigneto", idV));
        foreach (var r in OnVigneto(uid, f, idV, idS).OrderByDescending(r => r.Data))
        {
            if ((Coords(r.J) ?? fallback) is not (double la, double lo)) continue;
            var tipo = H.S(Ref("TipoRilievo", r.I("IdTipoRilievo")), "Descrizione");
            var avv = H.S(Ref("AvversitaCarenza", r.I("IdAvversitaCarenza")), "Descrizione");
            var rows = new JsonArray(new JsonArray(H.Cell(tipo, 0, "#DDEEDD")), Row("Data", r.Data.ToString("dd/MM/yyyy HH:mm")),
                Row("Rilevatore", FullName(r.IdUtente)));
            if (avv != null) rows.Add(Row("Avversità / carenza", avv));
            if (H.S(Ref("Organo", r.I("IdOrgano")), "Descrizione") is string org) rows.Add(Row("Organo", org));
            if (H.S(Ref("BBCH", r.I("IdBBCH")), "Descrizione") is string bbch) rows.Add(Row("BBCH", bbch));
            foreach (var (k, label) in new[] { ("NrOrganiControllati", "Organi controllati"), ("PercDiffusione", "Diffusione %"), ("PercIntensita", "Intensità %"), ("CatturePerTrappola", "Catture") })
                if (H.M(r.J, k) is decimal m) rows.Add(Row(label, m.ToString(CultureInfo.InvariantCulture)));
            if (!string.IsNullOrWhiteSpace(H.S(r.J, "NoteRilievo"))) rows.Add(Row("Note", H.S(r.J, "NoteRilievo")));
            var imgs = new JsonArray(r.Docs.Values.Select(p => (JsonNode)new JsonObject
                { ["Url"] = $"{baseUrl}/files/{p}", ["UrlThumbnail"] = $"{baseUrl}/files/{p}", ["UrlOriginal"] = $"{baseUrl}/files/{p}" }).ToArray());
            list.Add(new JsonObject { ["IdRilievo"] = H.Fmt(r.Data), ["Latitudine"] = (decimal)la, ["Longitudine"] = (decimal)lo,
                ["PercDiffusione"] = H.M(r.J, "PercDiffusione") ?? 0, ["PercIntensita"] = H.M(r.J, "PercIntensita") ?? 0,
                ["Descrizione"] = avv == null ? tipo : $"{tipo} - {avv}", ["Pin"] = H.Pin(r.Data), ["Statistiche"] = Grid(rows), ["Immagini"] = imgs });
        }
        return new JsonObject { ["Rilievi"] = list };
    }

    // ---------- 9-13. around me: every user's surveys, anonymised, by nearest seeded town ----------
    string AreaOf(Ril r)
    {
        var v = Find("Vigneto", r.I("IdVigneto") ?? 0);
        if ((Coords(r.J) ?? Coords(Find("SubVigneto", r.I("IdSubVigneto") ?? 0)) ?? Coords(v)) is not (double la, double lo)) return null;
        var best = Places(4).Select(p => (p, d: Km(la, lo, H.D(p, "Lat") ?? 0, H.D(p, "Lon") ?? 0))).OrderBy(x => x.d).FirstOrDefault();
        return best.p != null && best.d < 200 ? H.S(best.p, "Area") : null;
    }
    static double Km(double a1, double o1, double a2, double o2)
    {
        double r = Math.PI / 180, x = Math.Sin((a2 - a1) * r / 2), y = Math.Sin((o2 - o1) * r / 2);
        return 12742 * Math.Asin(Math.Sqrt(x * x + Math.Cos(a1 * r) * Math.Cos(a2 * r) * y * y));
    }
    public JsonObject Intornoame(JsonObject f, int level, string[] path)
    {
        var rs = rilievi.Where(r => Match(r, f, false)).Select(r => (r, a: AreaOf(r))).Where(x => x.a != null).ToList();
        string prefix = string.Join("|", path);
        bool Under(string area, string p) => area == p || area.StartsWith(p + "|");
        var here = level == 0 ? rs : rs.Where(x => Under(x.a, prefix)).ToList();
        var o = new JsonObject { ["Nazioni"] = new JsonArray(), ["LivelliAmministrativi1"] = new JsonArray(), ["LivelliAmministrativi2"] = new JsonArray(), ["LivelliAmministrativi3"] = new JsonArray() };
        if (level < 4)
        {
            string[] keys = { "Nazioni", "LivelliAmministrativi1", "LivelliAmministrativi2", "LivelliAmministrativi3" };
            var items = o[keys[level]].AsArray();
            foreach (var p in Places(level + 1))
            {
                var area = H.S(p, "Area");
                if (level > 0 && !area.StartsWith(prefix + "|")) continue;
                var mine = here.Where(x => Under(x.a, area)).ToList();
                if (mine.Count == 0) continue;
                var seg = area.Split('|');
                var it = new JsonObject { ["Id"] = T("Luoghi").IndexOf(p) + 1 };
                if (level == 0) { it["Codice"] = H.S(p, "Codice"); it["Nome"] = H.S(p, "Nome"); }
                else
                {
                    it["Nome"] = H.S(p, "Nome"); it["Country"] = seg[0];
                    for (int i = 1; i < seg.Length; i++) it["AdministrativeAreaLevel" + i] = seg[i];
                }
                it["Latitudine"] = H.M(p, "Lat"); it["Longitudine"] = H.M(p, "Lon"); it["Coordinate"] = null;
                it["Pin"] = H.Pin(mine.Max(x => x.r.Data));
                items.Add(it);
            }
        }
        var stats = StatRows(here.Select(x => x.r));
        stats.Insert(0, Row("Rilievi", here.Count.ToString()));
        o["Statistiche"] = Grid(stats);
        return o;
    }

    // ---------- 24-28. saves ----------
    public IResult SaveVigna(int uid, JsonObject b)
    {
        if (b == null) return H.E(400, "Richiesta non valida");
        int id = H.I(b, "Id") ?? 0, ente = H.I(b, "IdEnte") ?? 0;
        if (!Writable(uid, ente)) return H.E(403, "Non puoi modificare le vigne di questa azienda");
        var row = id > 0 ? Find("Vigna", id) : null;
        if (id > 0 && row == null) return H.E(404, "Vigna non trovata");
        if (row != null && !Writable(uid, H.I(row, "IdEnte"))) return H.E(403, "Non puoi modificare questa vigna");
        if (row == null) T("Vigna").Add(row = new JsonObject { ["Id"] = NextId("Vigna") });
        row["Nome"] = H.S(b, "Nome") ?? ""; row["IdEnte"] = ente;
        return H.J(row.DeepClone());
    }
    /// <summary>api/Vigneto, api/SubVigneto and their Geometria calls: store the row and return the canonical copy.</summary>
    public IResult SaveVigneto(int uid, JsonObject b, bool geometry, bool sub)
    {
        if (b == null) return H.E(400, "Richiesta non valida");
        string t = sub ? "SubVigneto" : "Vigneto", parentKey = sub ? "IdVigneto" : "IdVigna", dateKey = sub ? "DataUltimoAggiornamento" : "DataAggiornamentoStato";
        int? EnteOf(JsonNode row) => sub ? EnteOfVigneto(H.I(row, "IdVigneto")) : H.I(Find("Vigna", H.I(row, "IdVigna") ?? 0), "IdEnte");
        int id = H.I(b, "Id") ?? 0;
        var old = id > 0 ? Find(t, id) : null;
        if ((id > 0 || geometry) && old == null) return H.E(404, "Vigneto non trovato");
        if (old != null && !Writable(uid, EnteOf(old))) return H.E(403, "Non puoi modificare questo vigneto");
        if (geometry)
        {
            SetGeometry(old, H.S(b, "Poligono"));
            old[dateKey] = H.Now();
            return H.J(old.DeepClone());
        }
        int parent = H.I(b, parentKey) ?? 0;
        if (parent <= 0 || Find(sub ? "Vigneto" : "Vigna", parent) == null) return H.E(400, sub ? "Vigneto non valido" : "Vigna non valida");
        if (!Writable(uid, EnteOf(b))) return H.E(403, "Non puoi modificare i vigneti di questa azienda");
        if (!sub && Ref("Vitigno", H.I(b, "IdVitigno")) == null) return H.E(400, "Vitigno obbligatorio");
        var nome = H.S(b, "Nome")?.Trim();
        if (string.IsNullOrEmpty(nome)) return H.E(400, "Nome obbligatorio");
        if (T(t).Any(v => H.I(v, parentKey) == parent && H.I(v, "Id") != id && !H.B(v, "Estirpo") && H.Eq(H.S(v, "Nome")?.Trim(), nome)))
            return H.E(400, "Esiste già un vigneto con questo nome");
        var row = b.DeepClone().AsObject();
        row["Id"] = old == null ? NextId(t) : id;
        foreach (var k in new[] { "Poligono", "SuperficieCalcolataDaGis", "SuperficieCalcolataDaDB", "DataUltimoRilievo" }) row[k] = old?[k]?.DeepClone();
        row[dateKey] = H.Now(); row["StatoEntita"] = 1;
        if (old != null) T(t).Remove(old);
        T(t).Add(row);
        return H.J(row.DeepClone());
    }
    /// <summary>Stores a GeoJSON polygon (or clears it), with its spherical area and, if missing, its centroid.</summary>
    void SetGeometry(JsonObject row, string poligono)
    {
        var ring = Ring(poligono);
        row["Poligono"] = ring.Count == 0 ? null : poligono;
        row["SuperficieCalcolataDaGis"] = ring.Count < 3 ? null : Math.Round((decimal)Area(ring), 2);
        if (ring.Count > 0 && (H.D(row, "Latitudine") == null || H.D(row, "Longitudine") == null))
        {
            row["Latitudine"] = ring.Average(p => p.Lat); row["Longitudine"] = ring.Average(p => p.Lon);
        }
    }
    static List<(double Lat, double Lon)> Ring(string geojson)
    {
        var res = new List<(double, double)>();
        try
        {
            var g = JsonNode.Parse(geojson ?? "");
            var c = g?["coordinates"];
            var ring = H.S(g, "type") == "MultiPolygon" ? c?[0]?[0] : H.S(g, "type") == "Polygon" ? c?[0] : null;
            foreach (var p in ring?.AsArray() ?? new JsonArray()) res.Add(((double)p[1], (double)p[0]));
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException) { res.Clear(); }
        if (res.Count > 1 && res[0] == res[^1]) res.RemoveAt(res.Count - 1);
        return res;
    }
    /// <summary>Same formula as the app's GeoUtils.ComputeArea (sum of polar triangles, R = 6371009 m).</summary>
    static double Area(List<(double Lat, double Lon)> p)
    {
        double rad = Math.PI / 180, total = 0;
        var prev = p[^1];
        double pt = Math.Tan((Math.PI / 2 - prev.Lat * rad) / 2), pl = prev.Lon * rad;
        foreach (var q in p)
        {
            double t = Math.Tan((Math.PI / 2 - q.Lat * rad) / 2), l = q.Lon * rad, d = l - pl, tt = t * pt;
            total += 2 * Math.Atan2(tt * Math.Sin(d), 1 + tt * Math.Cos(d));
            pt = t; pl = l;
        }
        return Math.Abs(total * 6371009 * 6371009);
    }

    // ---------- 31. photo "recognition" stand-in ----------
    /// <summary>
    /// Not a model: the answer is derived from the uploaded bytes (SHA-256), so the same photo always gets
    /// the same answer and different photos differ. Leaf: Peronospora, Oidio or nothing; bunch: Botrite or nothing.
    /// </summary>
    public (JsonObject, string) FotoIA(byte[] data, int idOrgano)
    {
        bool jpg = data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8, png = data.Length > 8 && data[0] == 0x89 && data[1] == (byte)'P';
        if (!jpg && !png) return (null, "Il file non è un'immagine JPEG o PNG");
        int[] cand = idOrgano switch { 1 => new[] { 12, 11 }, 2 => new[] { 5 }, _ => null };
        if (cand == null) return (null, "Organo non valido");
        var h = SHA256.HashData(data);
        int pick = h[0] % (cand.Length + 1);
        if (pick == cand.Length || Ref("TipoRilievo", cand[pick]) is not JsonNode tipo)
            return (new JsonObject { ["IdTipoRilievo"] = null, ["Risultato"] = "", ["Valore"] = 0 }, null);
        return (new JsonObject { ["IdTipoRilievo"] = cand[pick], ["Risultato"] = H.S(tipo, "Descrizione"), ["Valore"] = 50 + h[1] % 50 }, null);
    }
}
