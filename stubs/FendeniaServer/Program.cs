// Stand-in for the Fendenia API server (and for the Google Places web service the app's PlacesBar calls):
// a small ASP.NET Core server on 127.0.0.1 that reads the app's protobuf requests and answers with the app's
// own Api/Output contracts. Port: --port N, else FENDENIA_SERVER_PORT, else 5080.
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using Fendenia.Api.Input;
using FendeniaServer;
using Newtonsoft.Json.Serialization;
using ProtoBuf.Meta;
using NJ = Newtonsoft.Json;
using SJ = System.Text.Json;

static string Env(string name, string def) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : def;

int port = int.Parse(Env("FENDENIA_SERVER_PORT", "5080"));
int portArg = Array.IndexOf(args, "--port");
if (portArg >= 0 && portArg + 1 < args.Length) port = int.Parse(args[portArg + 1]);

// The protocol values the app sends (PLAN.md 6); the same settings the app reads.
string protoType = Env("FENDENIA_API_PROTO_TYPE", "application/x-protobuf");
string jsonType = Env("FENDENIA_API_JSON_TYPE", "application/json");
string gzip = Env("FENDENIA_API_GZIP", "gzip");
string deflate = Env("FENDENIA_API_DEFLATE", "deflate");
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
    ["getcalendar"] = R<ApiCalendarInput>(a.CalendarAnswer),
    ["getcommunications"] = R<ApiCommunicationsInput>(a.Communications),
    ["registerdevice"] = R<ApiRegisterDeviceInput>(a.RegisterDevice),
    ["registerapp"] = R<ApiRegisterAppConnectionInput>(a.RegisterApp),
    ["otoc"] = R<ApiOtocInput>(a.Otoc),
    ["getextrainfo"] = R<ApiExtraInfoInput>(a.ExtraInfo),
    ["getvirtualbins"] = R<ApiVirtualBinsInput>(a.VirtualBins),
};

// The app's input constructors run app code (HttpClient, device info), so requests are read
// without calling them: a protobuf model with UseConstructor = false, and a JSON resolver that
// creates uninitialized objects.
var model = RuntimeTypeModel.Create();
foreach (var t in new[] { typeof(ApiDeviceInfo), typeof(ApiFendeniaInfo), typeof(ApiPosition) }.Concat(routes.Values.Select(r => r.type)))
    model.Add(t, true).UseConstructor = false;
var jsonIn = new NJ.JsonSerializerSettings { ContractResolver = new NoConstructorResolver() };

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
    string encoding = ctx.Request.Headers.ContentEncoding.ToString().Trim();
    bool isGzip = encoding.Equals(gzip, StringComparison.OrdinalIgnoreCase);
    if (encoding != "" && encoding != "identity" && !isGzip && !encoding.Equals(deflate, StringComparison.OrdinalIgnoreCase))
    { ctx.Response.StatusCode = 415; return; }

    ApiInput input;
    try
    {
        byte[] body = encoding == "" || encoding == "identity" ? raw.ToArray() : Decompress(raw.ToArray(), isGzip);
        if (MediaType(ctx.Request.ContentType) == jsonType)
            input = (ApiInput)NJ.JsonConvert.DeserializeObject(System.Text.Encoding.UTF8.GetString(body), route.type, jsonIn)!;
        else
            input = (ApiInput)model.Deserialize(route.type, new MemoryStream(body));
    }
    catch (Exception e) { Console.WriteLine($"[server] bad {endpoint} body: {e.Message}"); ctx.Response.StatusCode = 400; return; }

    object? result;
    try { result = route.run(input); }
    catch (Exception e) { Console.WriteLine($"[server] {endpoint} failed: {e}"); ctx.Response.StatusCode = 500; return; }

    if (result is int status) { ctx.Response.StatusCode = status; return; }
    ctx.Response.StatusCode = 200;
    if (result == null) return; // photoreport, errorreport, registerapp: empty, no Content-Type

    bool json = ctx.Request.Headers.Accept.Any(v => v != null && v.Split(',').Any(m => MediaType(m) == jsonType));
    byte[] bytes;
    if (json) bytes = System.Text.Encoding.UTF8.GetBytes(NJ.JsonConvert.SerializeObject(result));
    else
    {
        var ms = new MemoryStream();
        RuntimeTypeModel.Default.Serialize(ms, result);
        bytes = ms.ToArray();
    }
    ctx.Response.ContentType = json ? jsonType : protoType;
    await ctx.Response.Body.WriteAsync(bytes);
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
    object answer = t == null
        ? new { status = "NOT_FOUND" }
        : new { status = "OK", result = new { place_id = id, name = t.Name, geometry = new { location = new { lat = t.Lat, lng = t.Lon } } } };
    return Results.Text(SJ.JsonSerializer.Serialize(answer), "application/json");
});

Console.WriteLine($"[server] Fendenia API stand-in on {baseUrl} (data dir {dataDir})");
app.Run();

static string MediaType(string? value) =>
    MediaTypeHeaderValue.TryParse(value?.Trim(), out var m) ? m.MediaType ?? "" : "";

// gzip, or deflate as raw or zlib-wrapped data.
static byte[] Decompress(byte[] data, bool isGzip)
{
    var input = new MemoryStream(data);
    bool zlib = data.Length > 1 && (data[0] & 0x0F) == 8 && (data[0] * 256 + data[1]) % 31 == 0;
    using Stream s = isGzip ? new GZipStream(input, CompressionMode.Decompress)
        : zlib ? new ZLibStream(input, CompressionMode.Decompress) : new DeflateStream(input, CompressionMode.Decompress);
    var output = new MemoryStream();
    s.CopyTo(output);
    return output.ToArray();
}

class NoConstructorResolver : DefaultContractResolver
{
    protected override JsonObjectContract CreateObjectContract(Type objectType)
    {
        var contract = base.CreateObjectContract(objectType);
        contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
        return contract;
    }
}
