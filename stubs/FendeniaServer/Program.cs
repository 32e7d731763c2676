// Stand-in for the Fendenia API server (and for the Google Places web service the app's PlacesBar calls):
// a small ASP.NET Core server on 127.0.0.1 that reads the app's protobuf requests and answers with the app's
// own Api/Output contracts. Port: --port N, else FENDENIA_SERVER_PORT, else 5080.
using System.IO.Compression;
using Fendenia.Api.Input;
using FendeniaServer;
using ProtoBuf.Meta;
using SJ = System.Text.Json;

static string Env(string name, string def) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : def;

int port = int.Parse(Env("FENDENIA_SERVER_PORT", "5080"));
int portArg = Array.IndexOf(args, "--port");
if (portArg >= 0 && portArg + 1 < args.Length) port = int.Parse(args[portArg + 1]);

// The protocol values the app sends; the same settings the app reads.
string protoType = Env("FENDENIA_API_PROTO_TYPE", "application/x-protobuf");
string gzip = Env("FENDENIA_API_GZIP", "gzip");
string headerName = Env("FENDENIA_API_HEADER_NAME", "X-Fendenia-App");
string headerValue = Env("FENDENIA_API_HEADER_VALUE", "fendenia-local");

string baseUrl = $"http://127.0.0.1:{port}";
string dataDir = Env("FENDENIA_SERVER_DATA_DIR", Path.GetTempPath());
Directory.CreateDirectory(dataDir);
var db = Data.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
var a = new Answers(db, baseUrl, dataDir);

static (Type type, Func<ApiInput, object?> run) R<T>(Func<T, object?> f) where T : ApiInput => (typeof(T), i => f((T)i));

var routes = new Dictionary<string, (Type type, Func<ApiInput, object?> run)>
{
    ["getnearmunicipalities"] = R<ApiNearMunicipalitiesInput>(a.NearMunicipalities),
    ["getmunicipalitystreets"] = R<ApiMunicipalityStreetsInput>(a.MunicipalityStreets),
    ["autocompleteutenzevie"] = R<ApiMunicipalityHouseholdStreetsInput>(a.HouseholdStreetsAnswer),
    ["autocompleteutenzecivici"] = R<ApiMunicipalityHouseholdsInput>(a.HouseholdsAnswer),
    ["getareainfopages"] = R<ApiAreaInfoPagesInput>(a.AreaInfoPages),
    ["getinfopage"] = R<ApiInfoPageInput>(a.InfoPageAnswer),
    ["getproductnew"] = R<ApiProductNewInput>(a.ProductNew),
    ["errorreport"] = R<ApiErrorReportInput>(a.ErrorReport),
    ["photoreport"] = R<ApiPhotoReportInput>(a.PhotoReport),
    ["reporttypes"] = R<ApiDegradoTypesInput>(a.ReportTypes),
    ["getgenericsnew"] = R<ApiGenericsNewInput>(a.GenericsNew),
    ["getgenericdetails"] = R<ApiGenericDetailsInput>(a.GenericDetails),
    ["symbols"] = R<ApiSymbolsInput>(a.Symbols),
    ["symboldetailsnew"] = R<ApiSymbolDetailsInput>(a.SymbolDetails),
    ["monocolouploadphoto"] = R<ApiMonocoloUploadPhotoInput>(a.UploadPhoto),
    ["monocologetstatus"] = R<ApiMonocoloGetStatusInput>(a.PhotoStatus),
    ["monocolosetvalidation"] = R<ApiMonocoloValidationInput>(a.Validation),
    ["webviewservices"] = R<ApiServicesInput>(a.WebviewServices),
    ["getpois"] = R<ApiPoisInput>(a.Pois),
    ["getconnectornew"] = R<ApiConnectorNewInput>(a.ConnectorNew),
    ["getcommunications"] = R<ApiCommunicationsInput>(a.Communications),
    ["registerdevice"] = R<ApiRegisterDeviceInput>(a.RegisterDevice),
};

// The app's input constructors run app code (HttpClient, device info), so requests are read
// without calling them: a protobuf model with UseConstructor = false.
var model = RuntimeTypeModel.Create();
foreach (var t in new[] { typeof(ApiDeviceInfo), typeof(ApiFendeniaInfo), typeof(ApiPosition) }.Concat(routes.Values.Select(r => r.type)))
    model.Add(t, true).UseConstructor = false;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.UseUrls(baseUrl);
var app = builder.Build();

app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"[server] {ctx.Request.Method} {ctx.Request.Path.Value?.TrimStart('/')} {ctx.Response.StatusCode}");
});

// POST <FENDENIA_API_URL>/<endpoint>; any path prefix of the base URL is ignored.
app.MapPost("/{**path}", async (HttpContext ctx, string? path) =>
{
    string endpoint = (path ?? "").TrimEnd('/').Split('/')[^1];
    if (!routes.TryGetValue(endpoint, out var route)) { ctx.Response.StatusCode = 404; return; }
    if (ctx.Request.Headers[headerName] != headerValue) { ctx.Response.StatusCode = 401; return; }

    var raw = new MemoryStream();
    await ctx.Request.Body.CopyToAsync(raw);
    raw.Position = 0;
    bool isGzip = ctx.Request.Headers.ContentEncoding.ToString().Trim().Equals(gzip, StringComparison.OrdinalIgnoreCase);

    ApiInput input;
    try
    {
        input = (ApiInput)model.Deserialize(route.type, isGzip ? new GZipStream(raw, CompressionMode.Decompress) : raw);
    }
    catch (Exception e) { Console.WriteLine($"[server] bad {endpoint} body: {e.Message}"); ctx.Response.StatusCode = 400; return; }

    object? result;
    try { result = route.run(input); }
    catch (Exception e) { Console.WriteLine($"[server] {endpoint} failed: {e}"); ctx.Response.StatusCode = 500; return; }

    if (result is int status) { ctx.Response.StatusCode = status; return; }
    ctx.Response.StatusCode = 200;
    if (result == null) return; // photoreport, errorreport: empty, no Content-Type

    var ms = new MemoryStream();
    RuntimeTypeModel.Default.Serialize(ms, result);
    ctx.Response.ContentType = protoType;
    await ctx.Response.Body.WriteAsync(ms.ToArray());
});

// Small pages for web services, info links and the activation page; any .png is a blank icon.
app.MapGet("/static/{**name}", (string name) =>
    name.EndsWith(".png") ? Results.Bytes(db.Icon, "image/png")
    : db.Pages.TryGetValue(name, out var html)
        ? Results.Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"></head><body>" + html + "</body></html>", "text/html; charset=utf-8")
        : Results.NotFound());

// Google Places stand-in: autocomplete over the municipality names, details with their coordinates.
app.MapGet("/places/autocomplete/json", (string? input) =>
{
    string q = (input ?? "").Trim();
    // Unlike Google's service, this answer needs no API key. It returns every municipality whose
    // name contains the typed text, or is contained in it, with no cap, whereas Google returns at
    // most five predictions.
    var found = q.Length == 0 ? [] : db.Municipalities
        .Where(t => t.Name.Contains(q, StringComparison.OrdinalIgnoreCase) || q.Contains(t.Name, StringComparison.OrdinalIgnoreCase))
        .OrderBy(t => t.Name.StartsWith(q, StringComparison.OrdinalIgnoreCase) ? 0 : 1).ThenBy(t => t.Name).ToList();
    var predictions = found.Select(t => new
    {
        description = $"{t.Name}, {t.Province}, Italia",
        place_id = "place-" + t.Id,
        structured_formatting = new { main_text = t.Name, secondary_text = $"{t.Province}, Italia" },
    });
    return Results.Text(SJ.JsonSerializer.Serialize(new { status = found.Count > 0 ? "OK" : "ZERO_RESULTS", predictions }), "application/json");
});

app.MapGet("/places/details/json", (string? placeid, string? place_id) =>
{
    string id = placeid ?? place_id ?? "";
    var t = db.Municipalities.FirstOrDefault(m => "place-" + m.Id == id);
    // Only the name and location are returned, and no fields parameter is read; Google's details
    // answer carries many more fields.
    object answer = t == null
        ? new { status = "NOT_FOUND" }
        : new { status = "OK", result = new { place_id = id, name = t.Name, geometry = new { location = new { lat = t.Lat, lng = t.Lon } } } };
    return Results.Text(SJ.JsonSerializer.Serialize(answer), "application/json");
});

Console.WriteLine($"[server] Fendenia API stand-in on {baseUrl} (data dir {dataDir})");
app.Run();
