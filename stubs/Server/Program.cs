// STAND-IN for the jalroVo app's backend server (development and tests only): this is NOT the real
// server. It answers every call of the app's WebApi class with the answers that class reads,
// keeps its data in memory (seeded from seed.json beside it) and forgets everything when it stops.
// No password hashing, mail, push or persistent storage, on purpose.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:PORT
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using JalroVoServerStandIn;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 256L * 1024 * 1024);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var seedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");
if (!File.Exists(seedPath)) seedPath = Path.Combine(builder.Environment.ContentRootPath, "seed.json");
var S = new Store(JsonNode.Parse(File.ReadAllText(seedPath)).AsObject());
Console.WriteLine($"[stand-in] jalroVo server stand-in, seed {seedPath}; login demo@vineyard.local / demo123");

// Every failure answers with a Web API 2 style JSON body carrying ExceptionMessage.
app.Use(async (ctx, next) =>
{
    try { await next(); }
    catch (Exception ex) when (!ctx.Response.HasStarted)
    {
        Console.WriteLine($"[stand-in] error on {ctx.Request.Path}: {ex}");
        ctx.Response.Clear();
        await H.E(ex is BadHttpRequestException b ? b.StatusCode : 500, ex.Message).ExecuteAsync(ctx);
    }
});
app.UseStatusCodePages(async sc =>
{
    var c = sc.HttpContext;
    await H.E(c.Response.StatusCode, c.Response.StatusCode == 404 ? "Risorsa non trovata" : "Richiesta non valida").ExecuteAsync(c);
});

string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
IResult NoAuth() => H.E(401, "Authorization has been denied for this request.");
// Runs f for the caller of a valid token, under the store lock; 401 otherwise.
IResult With(HttpRequest r, Func<int, IResult> f) { lock (S) { var u = S.Auth(r); return u == null ? NoAuth() : f(u.Value); } }

// ---- 1. token: the grant's fields come as a urlencoded form ----
app.MapPost("/token", async (HttpRequest req) =>
{
    var q = req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;
    string email = q["username"].ToString(), pwd = q["password"].ToString();
    IResult LoginErr(string code, string text) =>
        H.J(new JsonObject { ["error"] = code, ["error_description"] = text, ["ExceptionMessage"] = text }, 400);
    if (q["grant_type"].ToString() != "password") return LoginErr("unsupported_grant_type", "grant_type deve essere password");
    lock (S)
    {
        var u = S.UserByEmail(email);
        if (u == null || string.IsNullOrEmpty(pwd) || H.S(u, "Password") != pwd)
            return LoginErr("credenziali_non_valide", "Utente o password errati");
        var tok = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        S.Tokens[tok] = H.I(u, "Id").Value;
        return H.J(new JsonObject { ["access_token"] = tok, ["token_type"] = "bearer", ["userName"] = H.S(u, "Email") });
    }
});

app.MapGet("/api/Verify", (HttpRequest req) => { lock (S) return S.Auth(req) == null ? NoAuth() : H.J(new JsonObject()); });

// ---- 3. full reference snapshot for the caller ----
app.MapGet("/api/Anagrafiche/v2", (HttpRequest req) =>
{
    return With(req, u => H.J(S.Anagrafiche(u, H.Token(req), Base(req))));
});

// ---- 4. profile ----
app.MapPost("/api/Utente", async (HttpRequest req) =>
{
    var b = await H.Body(req);
    return With(req, uid =>
    {
        if (b == null) return H.E(400, "Richiesta non valida");
        var err = S.CheckProfile(b); if (err != null) return H.E(400, err);
        var u = S.User(uid);
        foreach (var k in new[] { "Nome", "Cognome", "Cellulare", "Lingua", "SistemaMetrico", "Nazione", "Regione", "Provincia", "Comune", "PrecisioneGPS", "IdArea" })
            u[k] = b[k]?.DeepClone();
        if (H.S(u, "Nazione") != "IT") u["Regione"] = u["Provincia"] = u["Comune"] = null;
        return H.J(S.UserOut(u, H.Token(req)));
    });
});

// ---- 5/6. sharing ----
app.MapPost("/api/Condivisione/condividirilievicon", async (HttpRequest req) =>
{
    var b = await H.Body(req);
    return With(req, uid =>
    {
        var dest = S.UserByEmail(H.S(b, "Email"));
        int idEnte = H.I(b, "IdEnte") ?? 0;
        if (dest == null) return H.E(400, "Nessun utente registrato con questa email");
        int idDest = H.I(dest, "Id").Value;
        if (idDest == uid) return H.E(400, "Non puoi condividere i rilievi con te stesso");
        if (!S.Linked(uid).Contains(idEnte)) return H.E(403, "Non sei abbinato a questa azienda");
        var rows = S.T("Condivisione");
        if (!rows.Any(c => H.I(c, "IdUtenteSorgente") == uid && H.I(c, "IdEnte") == idEnte && H.I(c, "IdUtenteDestinatario") == idDest))
        {
            rows.Add(new JsonObject { ["Id"] = S.NextId("Condivisione"), ["IdUtenteSorgente"] = uid, ["IdEnte"] = idEnte, ["IdUtenteDestinatario"] = idDest });
            S.Notify(idDest, 3, "Rilievi condivisi con te", $"{S.FullName(uid)} ha condiviso con te i rilievi di {S.EnteName(idEnte)}.");
        }
        Console.WriteLine($"[stand-in outbox] to {H.S(dest, "Email")}: rilievi di {S.EnteName(idEnte)} condivisi da {S.FullName(uid)}");
        return H.J(new JsonObject());
    });
});
app.MapDelete("/api/Condivisione/condividirilievicon/{idDest:int}/{idEnte:int}", (HttpRequest req, int idDest, int idEnte) =>
{
    return With(req, uid =>
    {
        H.RemoveWhere(S.T("Condivisione"), c => H.I(c, "IdUtenteSorgente") == uid && H.I(c, "IdEnte") == idEnte && H.I(c, "IdUtenteDestinatario") == idDest);
        return H.J(new JsonObject());
    });
});

// ---- 7. company linking (auto-approved) ----
app.MapPost("/api/utente/abbinaadazienda", async (HttpRequest req) =>
{
    var b = await H.Body(req);
    return With(req, uid =>
    {
        string email = H.S(b, "Email")?.Trim(), rs = H.S(b, "RagioneSociale")?.Trim();
        if (string.IsNullOrEmpty(email) && string.IsNullOrEmpty(rs)) return H.E(400, "Indicare email o ragione sociale dell'azienda");
        var ente = S.T("Ente").FirstOrDefault(e => H.Eq(H.S(e, "Email"), email) || H.Eq(H.S(e, "RagioneSociale"), rs));
        if (ente == null)
        {
            ente = new JsonObject { ["Id"] = S.NextId("Ente"), ["RagioneSociale"] = string.IsNullOrEmpty(rs) ? email : rs, ["AggiornamentiAbilitati"] = true, ["Email"] = email };
            S.T("Ente").Add(ente);
        }
        int idEnte = H.I(ente, "Id").Value;
        bool edit = H.B(b, "AggiuntaVigneti");
        var link = S.T("UtenteEnte").FirstOrDefault(l => H.I(l, "IdUtente") == uid && H.I(l, "IdEnte") == idEnte);
        if (link == null) S.T("UtenteEnte").Add(new JsonObject { ["IdUtente"] = uid, ["IdEnte"] = idEnte, ["CanEdit"] = edit });
        else if (edit) link["CanEdit"] = true;
        S.Notify(uid, 4, "Abbinamento effettuato", $"Sei stato abbinato all'azienda {H.S(ente, "RagioneSociale")}.");
        return H.J(new JsonObject());
    });
});

app.MapPost("/api/utente/device", async (HttpRequest req) =>
{
    var b = await H.Body(req);
    return With(req, uid =>
    {
        if (b == null) return H.E(400, "Richiesta non valida");
        string key = $"{uid}|{H.S(b, "Modello")}|{H.S(b, "Nome")}";
        S.Devices[key] = b;
        return H.J(new JsonObject());
    });
});

// ---- 9-13. around me ----
IResult Intorno(HttpRequest req, JsonObject f, int level, params string[] path)
{
    return With(req, uid =>
        H.J(S.Intornoame(f ?? new JsonObject(), level, path.Select(p => Uri.UnescapeDataString(p ?? "")).ToArray())));
}
app.MapPost("/api/Intornoame/nazioni", async (HttpRequest r) => Intorno(r, await H.Body(r), 0));
app.MapPost("/api/Intornoame/livelliAmministrativi1/{c}", async (HttpRequest r, string c) => Intorno(r, await H.Body(r), 1, c));
app.MapPost("/api/Intornoame/livelliAmministrativi2/{c}/{l1}", async (HttpRequest r, string c, string l1) => Intorno(r, await H.Body(r), 2, c, l1));
app.MapPost("/api/Intornoame/livelliAmministrativi3/{c}/{l1}/{l2}", async (HttpRequest r, string c, string l1, string l2) => Intorno(r, await H.Body(r), 3, c, l1, l2));
app.MapPost("/api/Intornoame/livelloAmministrativo3/{c}/{l1}/{l2}/{l3}", async (HttpRequest r, string c, string l1, string l2, string l3) => Intorno(r, await H.Body(r), 4, c, l1, l2, l3));

// ---- 14/15. notifications ----
app.MapGet("/api/Notifiche", (HttpRequest req) =>
{
    return With(req, uid =>
    {
        var list = S.T("Notifica").Where(n => H.I(n, "IdUtente") == uid).OrderByDescending(n => H.S(n, "DataCreazione")).ThenByDescending(n => H.I(n, "IdNotifica"));
        return H.J(new JsonArray(list.Select(S.NotificaOut).ToArray()));
    });
});
app.MapGet("/api/Notifiche/NotificaLetta/{id:int}", (HttpRequest req, int id, bool? letta) =>
{
    return With(req, uid =>
    {
        var n = S.T("Notifica").FirstOrDefault(x => H.I(x, "IdNotifica") == id && H.I(x, "IdUtente") == uid);
        if (n == null) return H.E(404, "Notifica non trovata");
        if (letta ?? true) { if (n["DataLettura"] == null) n["DataLettura"] = H.Now(); }
        else n["DataLettura"] = null;
        return H.J(S.NotificaOut(n));
    });
});

// ---- 16-20. monitoring ----
app.MapPost("/api/Monitoraggio/MappaVigneti", async (HttpRequest req) =>
{
    var f = await H.Body(req) ?? new JsonObject();
    return With(req, uid => H.J(S.MappaVigneti(uid, f)));
});
app.MapPost("/api/Monitoraggio/MappaRilievi", async (HttpRequest req, int idVigneto, int? idSubVigneto) =>
{
    var f = await H.Body(req) ?? new JsonObject();
    return With(req, uid =>
    {
        var err = S.CheckVignetoAccess(uid, idVigneto, idSubVigneto); if (err != null) return err;
        return H.J(S.MappaRilievi(uid, f, idVigneto, idSubVigneto, Base(req)));
    });
});
app.MapPost("/api/Monitoraggio/StatisticheVigneto", async (HttpRequest req, int idVigneto) =>
{
    var f = await H.Body(req) ?? new JsonObject();
    return With(req, uid =>
    {
        var err = S.CheckVignetoAccess(uid, idVigneto, null); if (err != null) return err;
        return H.J(S.StatisticheVigneto(uid, f, idVigneto, null));
    });
});
app.MapPost("/api/Monitoraggio/StatisticheSubVigneto", async (HttpRequest req, int idSubVigneto) =>
{
    var f = await H.Body(req) ?? new JsonObject();
    return With(req, uid =>
    {
        var sv = S.Find("SubVigneto", idSubVigneto); if (sv == null) return H.E(404, "Sottovigneto non trovato");
        int idV = H.I(sv, "IdVigneto") ?? 0;
        var err = S.CheckVignetoAccess(uid, idV, idSubVigneto); if (err != null) return err;
        return H.J(S.StatisticheVigneto(uid, f, idV, idSubVigneto));
    });
});

// ---- 21/22. uploads ----
app.MapPost("/api/Rilievo", async (HttpRequest req) =>
{
    var b = await H.Body(req);
    return With(req, uid =>
    {
        if (b == null) return H.E(400, "Rilievo non valido");
        var (res, err) = S.UpsertRilievo(uid, b);
        return err ?? H.J(res);
    });
});
app.MapPost("/api/Nfc", async (HttpRequest req) =>
{
    var b = await H.Body(req);
    return With(req, uid =>
    {
        if (b == null) return H.E(400, "Richiesta non valida");
        S.Nfc[$"{uid}|{H.S(b, "IdRiga")}|{H.S(b, "IdNFC")}|{H.S(b, "DataOraUltimoAggiornamentoNFC")}"] = b;
        return H.J(new JsonObject());
    });
});

// ---- 23. registration (no auth) ----
app.MapPost("/api/Registrazione", async (HttpRequest req) =>
{
    var b = await H.Body(req);
    lock (S) { var err = b == null ? "Richiesta non valida" : S.Registra(b); return err == null ? H.J(new JsonObject()) : H.E(400, err); }
});

// ---- 24-28. saves ----
app.MapPost("/api/Vigna", async (HttpRequest r) => { var b = await H.Body(r); return With(r, u => S.SaveVigna(u, b)); });
app.MapPost("/api/Vigneto", async (HttpRequest r) => { var b = await H.Body(r); return With(r, u => S.SaveVigneto(u, b, false, false)); });
app.MapPost("/api/GeometriaVigneto", async (HttpRequest r) => { var b = await H.Body(r); return With(r, u => S.SaveVigneto(u, b, true, false)); });
app.MapPost("/api/SubVigneto", async (HttpRequest r) => { var b = await H.Body(r); return With(r, u => S.SaveVigneto(u, b, false, true)); });
app.MapPost("/api/GeometriaSubVigneto", async (HttpRequest r) => { var b = await H.Body(r); return With(r, u => S.SaveVigneto(u, b, true, true)); });

// ---- 29/30. password change: the code goes to the console (and /dev/outbox) instead of a mail ----
app.MapPost("/api/utente/richiestacambiopassword", async (HttpRequest req) =>
{
    var b = await H.Body(req);
    lock (S)
    {
        var u = S.UserByEmail(H.S(b, "Email"));
        if (u == null) return H.E(400, "Email non registrata");
        var pwd = H.S(b, "Password") ?? "";
        if (pwd.Length < 6) return H.E(400, "La password deve avere almeno 6 caratteri");
        var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
        S.Resets[H.I(u, "Id").Value] = (pwd, code, DateTime.Now.AddMinutes(30));
        S.Mail(H.S(u, "Email"), $"Codice per il cambio password: {code}");
        return H.J(new JsonObject());
    }
});
app.MapPost("/api/utente/confermacambiopassword", async (HttpRequest req) =>
{
    var b = await H.Body(req);
    lock (S)
    {
        var u = S.UserByEmail(H.S(b, "Email"));
        int id = u == null ? 0 : H.I(u, "Id").Value;
        if (u == null || !S.Resets.TryGetValue(id, out var p) || p.Expires < DateTime.Now || p.Code != H.S(b, "Codice")?.Trim())
            return H.E(400, "Codice non valido o scaduto");
        u["Password"] = p.Password;
        S.Resets.Remove(id);
        S.Notify(id, 1, "Password modificata", "La password del tuo account è stata modificata.");
        return H.J(new JsonObject());
    }
});
app.MapGet("/dev/outbox", () => { lock (S) return H.J(new JsonArray(S.Outbox.Select(m => (JsonNode)m.DeepClone()).ToArray())); });
// A session that runs out: the user's tokens are dropped, so the app's next call gets a 401.
app.MapPost("/dev/expire", (string email) =>
{
    lock (S)
    {
        var id = H.I(S.UserByEmail(email), "Id");
        foreach (var t in S.Tokens.Where(kv => kv.Value == id).Select(kv => kv.Key).ToList()) S.Tokens.Remove(t);
        return H.J(new JsonObject());
    }
});

// ---- 31. photo recognition: a plain stand-in, computed from the bytes of the uploaded file ----
app.MapPost("/api/IA/Foto", async (HttpRequest req, int? idOrgano) =>
{
    if (!req.HasFormContentType) return H.E(400, "Nessun file ricevuto");
    var form = await req.ReadFormAsync();
    if (form.Files.Count == 0) return H.E(400, "Nessun file ricevuto");
    using var ms = new MemoryStream();
    await form.Files[0].CopyToAsync(ms);
    lock (S)
    {
        if (S.Auth(req) == null) return NoAuth();
        var (res, err) = S.FotoIA(ms.ToArray(), idOrgano ?? 0);
        return err != null ? H.E(400, err) : H.J(res);
    }
});

// ---- 32. places for registration and profile (no auth) ----
app.MapGet("/api/DatiRegistrazione", (string lang) => { lock (S) return H.J(S.DatiRegistrazione()); });

// ---- public files: survey pictures and documents ----
app.MapGet("/files/{**path}", (string path) =>
{
    lock (S)
        return S.Files.TryGetValue(path ?? "", out var f) ? Results.Bytes(f.Data, f.Type) : H.E(404, "File non trovato");
});

app.MapFallback(() => H.E(404, "Risorsa non trovata"));
app.Run();
