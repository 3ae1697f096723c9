// Stand-in for the Jaldatia cloud API, Anticipa, the Paraguay RUC registry, VisaNet's key service and the
// Bancard POS backend, written for this project's tests and local runs. It answers from data.json (beside the
// executable) and from what it is sent, keeps the posted transactions in a JSON file and serves blank images.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var portText = args.SkipWhile(a => a != "--port").Skip(1).FirstOrDefault()
    ?? args.FirstOrDefault(a => !a.StartsWith('-'))
    ?? Environment.GetEnvironmentVariable("JALDATIA_SERVICES_PORT") ?? "5080";
if (!int.TryParse(portText, out var port) || port <= 0 || port > 65535)
{
    Console.Error.WriteLine($"Puerto no válido: {portText}");
    return 2;
}

var dataPath = Environment.GetEnvironmentVariable("JALDATIA_SERVICES_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data.json");
var imagesDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataPath))!, "images");
var statePath = Path.GetFullPath(Environment.GetEnvironmentVariable("JALDATIA_SERVICES_STATE") ?? "/tmp/jaldatia-services/transacciones.json");
var data = JsonNode.Parse(File.ReadAllText(dataPath))!.AsObject();
var fileOpts = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

// Kept transactions: reloaded at start, appended on each POST, written back whole.
var gate = new object();
Directory.CreateDirectory(Path.GetDirectoryName(statePath)!);
var state = File.Exists(statePath) && new FileInfo(statePath).Length > 0
    ? JsonNode.Parse(File.ReadAllText(statePath)) as JsonArray ?? throw new InvalidDataException($"{statePath} no es un arreglo JSON")
    : new JsonArray();
long nextId = state.Select(t => Num(t?["id_transaccion"])).DefaultIfEmpty(1000).Max() + 1;
var usedTokens = new Dictionary<string, string>();          // Anticipa token -> totem that confirmed it
var pendingSales = new Dictionary<string, JsonNode>();      // Bancard nsu -> card chosen for that sale
var bancardSeq = 0;

foreach (var img in ImageNames(data).Distinct().Where(i => !File.Exists(Path.Combine(imagesDir, i))))
    Console.Error.WriteLine($"aviso: data.json nombra images/{img}, que no existe");

var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode}");
});

JsonArray Arr(JsonNode? n, string key) => n?[key] as JsonArray ?? new JsonArray();
JsonNode? Totem(string id) => Arr(data, "totems").FirstOrDefault(t => Str(t?["config"]?["id_totem"]) == id);
JsonNode? Productor(string id) => Arr(data, "productores").FirstOrDefault(p => Str(p?["id_productor"]) == id);
JsonArray Copy(JsonArray a, Action<JsonObject>? edit = null) =>
    new(a.Select(n => { var c = n!.DeepClone().AsObject(); edit?.Invoke(c); return (JsonNode?)c; }).ToArray());

// ---- Jaldatia cloud API (UrlServices = http://127.0.0.1:5080/api/) ----
app.MapGet("/api/configuracion/{mac}/{version?}", (string mac, string? version) =>
{
    var t = Arr(data, "totems").FirstOrDefault(x => string.Equals(Str(x?["mac"]), mac.Trim(), StringComparison.OrdinalIgnoreCase));
    return t == null ? Text("[\"\"]") : Json(t["config"]!.DeepClone());
});

app.MapGet("/api/categorias/{idProductor}", (string idProductor) => Json(Copy(Arr(Productor(idProductor), "categorias"))));

app.MapGet("/api/productos/{idProductor}/{idTotem}", (string idProductor, string idTotem) =>
    Str(Totem(idTotem)?["config"]?["id_productor"]) != idProductor ? Json(new JsonArray())
        : Json(Copy(Arr(Productor(idProductor), "productos"), p => p["precio"] = Num(p["precio"]).ToString())));

app.MapGet("/api/extras/{idProductor}", (HttpRequest req, string idProductor) =>
    Json(Copy(Arr(Productor(idProductor), "extras"), e => e["imagen"] = $"http://{req.Host}/images/{Str(e["imagen"])}")));

app.MapGet("/api/mediospago/{idTotem}", (string idTotem) => Json(Copy(Arr(Totem(idTotem), "mediospago"))));

app.MapGet("/api/soporte/{idTotem}", (string idTotem) => Text(Totem(idTotem) != null ? "[\"OK\"]" : "[\"\"]"));

app.MapPost("/api/transaccion", async (HttpRequest req) =>
{
    if (await Body(req) is not JsonObject tx) return Json(new JsonObject { ["message"] = "Transacción no válida." }, 400);
    var lines = new JsonArray();
    lock (gate)
    {
        var id = (nextId++).ToString();
        var i = 0;
        foreach (var p in Arr(tx, "productos").OfType<JsonObject>())
            lines.Add(new JsonObject
            {
                ["id"] = Str(p["id"]), ["id_insert"] = $"{id}{++i:D2}", ["total"] = (int)LineTotal(p),
                ["name"] = Str(p["name"]), ["summary"] = Str(p["summary"]), ["quantity"] = (int)Num(p["quantity"]),
                ["price"] = (int)Num(p["price"]), ["extra"] = p["extra"]?.DeepClone(),
            });
        tx["id_transaccion"] = id;
        tx["fecha_recepcion"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        tx["data_productos"] = lines.DeepClone();
        state.Add(tx);
        var tmp = statePath + ".tmp";
        File.WriteAllText(tmp, state.ToJsonString(fileOpts));
        File.Move(tmp, statePath, true);
        return Json(new JsonObject { ["id_transaccion"] = id, ["data_productos"] = lines });
    }
});

app.MapGet("/api/cierre/{idTotem}/{fecha}", (string idTotem, string fecha) =>
{
    if (!DateTime.TryParseExact(fecha, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
        return Json(new JsonObject { ["message"] = "Fecha no válida (yyyy-MM-dd)." }, 400);
    var d = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    List<JsonNode> txs;
    lock (gate) txs = state.Where(t => Str(t?["totem"]) == idTotem && Str(t?["fecha_recepcion"]).StartsWith(d)).Select(t => t!.DeepClone()).ToList();
    var groups = new[] { "debito", "credito_vi", "credito_mc", "credito_ax", "credito_dn", "credito_otras" }.ToDictionary(k => k, _ => (n: 0L, sum: 0L));
    foreach (var t in txs)
    {
        var k = Str(t["tipo"]).Trim().Equals("DB", StringComparison.OrdinalIgnoreCase) ? "debito" : Brand(Str(t["marca"]));
        groups[k] = (groups[k].n + 1, groups[k].sum + Num(t["monto"]));
    }
    var totem = Totem(idTotem)?["config"];
    var r = new JsonObject
    {
        ["idTotem"] = int.TryParse(idTotem, out var it) ? it : 0, ["pais"] = totem?["pais"]?.DeepClone(),
        ["id_informe"] = $"{day:yyyyMMdd}{it % 100:D2}",
        ["total"] = txs.Sum(t => Num(t["monto"])).ToString(), ["cantidad"] = txs.Count.ToString(),
        ["fechaInicio"] = txs.Select(t => Str(t["fecha_recepcion"])).DefaultIfEmpty($"{d}T00:00:00").Min(),
        ["fechaCierre"] = txs.Select(t => Str(t["fecha_recepcion"])).DefaultIfEmpty($"{d}T23:59:59").Max(),
    };
    foreach (var (k, g) in groups) { r["cantidad_" + k] = g.n.ToString(); r["total_" + k] = g.sum.ToString(); }
    r["productos"] = new JsonArray(txs.SelectMany(t => Arr(t, "productos").OfType<JsonObject>())
        .GroupBy(p => Str(p["name"]))
        .Select(g => (JsonNode?)new JsonObject
        {
            ["nombre"] = g.Key, ["cantidad"] = g.Sum(p => Num(p["quantity"])).ToString(), ["subtotal"] = g.Sum(LineTotal).ToString(),
        }).ToArray());
    return Json(r);
});

app.MapGet("/api/ventas/{idProductor}/{idTotem}", (string idProductor, string idTotem) =>
{
    lock (gate)
        return Json(new JsonArray(state.Where(t => Str(t?["productora"]) == idProductor && Str(t?["totem"]) == idTotem)
            .Select(t => (JsonNode?)new JsonObject { ["fecha"] = Str(t!["fecha_recepcion"]), ["total"] = (int)Num(t["monto"]) }).ToArray()));
});

// ---- Anticipa (pre-paid QR tokens) ----
JsonObject Answer(string code, string msg) => new() { ["codigo_respuesta"] = code, ["mensaje_respuesta"] = msg };
JsonNode? Token(string token, string idProductor) =>
    Arr(data, "anticipa").FirstOrDefault(t => Str(t?["token"]) == token && Str(t?["id_productor"]) == idProductor);

app.MapGet("/anticipa/validar/{token}/{idProductor}", (string token, string idProductor) =>
{
    var t = Token(token, idProductor);
    if (t == null) return Json(Answer("1", "Token no válido."));
    lock (gate) if (usedTokens.ContainsKey(token)) return Json(Answer("2", "Token ya utilizado."));
    var prods = Arr(t, "productos").Select(p => (JsonNode?)new JsonObject
    {
        ["codigo_producto"] = Str(p?["codigo_producto"]), ["descripcion"] = Str(p?["descripcion"]),
        ["cantidad"] = Num(p?["cantidad"]).ToString(), ["precio_unitario"] = Num(p?["precio_unitario"]).ToString(),
        ["precio_total"] = (Num(p?["cantidad"]) * Num(p?["precio_unitario"])).ToString(),
    }).ToArray();
    var r = Answer("0", "Token válido.");
    r["id_transaccion"] = Str(t["id_transaccion"]);
    r["total_transaccion"] = prods.Sum(p => Num(p!["precio_total"])).ToString();
    r["productos"] = new JsonArray(prods);
    return Json(r);
});

app.MapGet("/anticipa/confirmar/{token}/{idProductor}/{idTotem}", (string token, string idProductor, string idTotem) =>
{
    if (Token(token, idProductor) == null) return Json(Answer("1", "Token no válido."));
    lock (gate)
    {
        if (!usedTokens.TryAdd(token, idTotem)) return Json(Answer("2", "Token ya utilizado."));
    }
    var r = Answer("0", "Token confirmado.");
    r["token"] = token;
    return Json(r);
});

// ---- Paraguay RUC registry ----
app.MapGet("/ruc/{ruc}", (string ruc) =>
{
    var q = ruc.Split('-')[0].Trim();
    return Json(q.Length == 0 ? null : Arr(data, "contribuyentes")
        .FirstOrDefault(c => Str(c?["ruc"]) == q || Str(c?["resultado"]?["cedula"]) == q)?.DeepClone());
});

// ---- VisaNet key service: the key carries the amount to the terminal stand-in ----
app.MapGet("/visanet/{token}/monto/{total}", (string token, string total) =>
    long.TryParse(total, NumberStyles.None, CultureInfo.InvariantCulture, out var m) && m > 0
        ? Json(JsonValue.Create($"VN{RandomNumberGenerator.GetHexString(16, true)}:{m}"))
        : Json(new JsonObject { ["message"] = "Monto no válido." }, 400));

// ---- Bancard POS backend ----
IResult PosError(string msg) => Json(new JsonObject { ["statusCode"] = "400", ["error"] = "Bad Request", ["message"] = msg }, 400);

app.MapPost("/bancard/venta", async (HttpRequest req) =>
{
    var cards = Arr(data["bancard"], "tarjetas");
    if (await Body(req) is not JsonObject b || cards.Count == 0) return PosError("Solicitud no válida.");
    lock (gate)
    {
        var seq = ++bancardSeq;
        var card = cards[(seq - 1) % cards.Count]!;
        var nsu = $"{Math.Abs(Num(b["facturaNro"])) % 1000000:D6}{seq % 10000:D4}";
        pendingSales[nsu] = card;
        return Json(new JsonObject { ["bin"] = Str(card["bin"]), ["nsu"] = nsu });
    }
});

app.MapPost("/bancard/descuento", async (HttpRequest req) =>
{
    if (await Body(req) is not JsonObject b) return PosError("Solicitud no válida.");
    if (Num(b["monto"]) <= 0) return PosError("Monto no permitido.");
    var nsu = Str(b["nsu"]);
    JsonNode? card;
    lock (gate)
        if (!pendingSales.Remove(nsu, out card) || Str(card["bin"]) != Str(b["bin"])) return PosError("Operación no encontrada.");
    return Json(new JsonObject
    {
        ["codigoAutorizacion"] = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(),
        ["nroBoleta"] = nsu[^4..], ["codigocomercio"] = Str(data["bancard"]?["codigocomercio"]),
        ["nombreTarjeta"] = Str(card["nombreTarjeta"]), ["pan"] = $"{Str(card["bin"])}******{Str(card["final"])}",
        ["mensajeDisplay"] = "APROBADA", ["nombreCliente"] = Str(card["nombreCliente"]), ["issuerId"] = Str(card["issuerId"]),
    });
});

app.MapGet("/bancard/eco", () => Json(new JsonObject { ["status"] = "ok" }));

// ---- Images (UrlImages, UrlPaymentImage, UrlVoucherImage) ----
app.MapGet("/images/{file}", (string file) =>
{
    var path = Path.Combine(imagesDir, file);
    if (file != Path.GetFileName(file) || file.StartsWith('.') || !File.Exists(path)) return Results.NotFound();
    var type = Path.GetExtension(file).ToLowerInvariant() switch { ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".gif" => "image/gif", _ => "application/octet-stream" };
    return Results.Bytes(File.ReadAllBytes(path), type);
});

Console.WriteLine($"Servicios stand-in en http://127.0.0.1:{port}/ (datos {dataPath}, estado {statePath}, {state.Count} transacciones)");
app.Run();
return 0;

static IResult Text(string s, int status = 200) => Results.Text(s, "application/json; charset=utf-8", null, status);
static IResult Json(JsonNode? n, int status = 200) => Text(n?.ToJsonString() ?? "null", status);

static async Task<JsonNode?> Body(HttpRequest req)
{
    try { return JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()); }
    catch (JsonException) { return null; }
}

static string Str(JsonNode? n) => n is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : "";

// Integer from a JSON number or from a string such as "1500", "15.000" or "$ 1.500" (digits only).
static long Num(JsonNode? n)
{
    if (n is not JsonValue v) return 0;
    if (v.TryGetValue<long>(out var l)) return l;
    if (v.TryGetValue<decimal>(out var d)) return (long)d;
    if (!v.TryGetValue<string>(out var s)) return 0;
    var digits = new string(s.Where(char.IsAsciiDigit).ToArray());
    return digits.Length == 0 ? 0 : long.Parse(digits) * (s.TrimStart().StartsWith('-') ? -1 : 1);
}

// A cart line: quantity x (unit price + its extras).
static long LineTotal(JsonObject p) =>
    Num(p["quantity"]) * (Num(p["price"]) + ((p["extra"] as JsonArray)?.Sum(e => Num(e?["precio"])) ?? 0));

static string Brand(string marca) => marca.Trim().ToUpperInvariant() switch
{
    "VI" or "VISA" => "credito_vi",
    "MC" or "MASTERCARD" => "credito_mc",
    "AX" or "AMEX" or "AMERICAN EXPRESS" => "credito_ax",
    "DN" or "DINERS" or "DINERS CLUB" => "credito_dn",
    _ => "credito_otras",
};

static IEnumerable<string> ImageNames(JsonNode? n) => n switch
{
    JsonObject o => o.SelectMany(kv => kv.Key is "imagen" or "img_banner" or "img_voucher" && Str(kv.Value) is { Length: > 0 } s
        ? new[] { s } : ImageNames(kv.Value)),
    JsonArray a => a.SelectMany(ImageNames),
    _ => Enumerable.Empty<string>(),
};
