// Stand-in for the Fendenia API server: one answer per endpoint, computed from the request and the data file.
using System.Security.Cryptography;
using System.Text.Json;
using Fendenia.Api.Input;
using Fendenia.Api.Output;

namespace FendeniaServer;

public class Answers(Data db, string baseUrl, string dataDir)
{
    readonly object sync = new();
    readonly List<string> reports = [];                 // kept reports, one JSON object each
    readonly Dictionary<int, string> photos = [];       // photoId -> SHA-256 of the uploaded photo
    readonly Dictionary<int, int> polls = [];           // photoId -> status polls so far
    readonly Dictionary<string, string> hubs = [];      // gcmId -> msgHubRegId
    int lastPhotoId;

    // ---- helpers

    string Url(string s) => string.IsNullOrEmpty(s) ? s : s.StartsWith('/') ? baseUrl + s : s;

    static int AreaOf(ApiInput i) => i.fendeniaInfo?.municipalityId ?? 0;

    static string Hex(byte[] bytes) => Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();

    void Keep(string endpoint, ApiInput input, object fields)
    {
        var line = JsonSerializer.Serialize(new
        {
            time = DateTime.Now.ToString("s"),
            endpoint,
            municipalityId = AreaOf(input),
            lat = input.userPosition?.lat ?? 0,
            lon = input.userPosition?.lon ?? 0,
            fields,
        });
        lock (sync)
        {
            reports.Add(line);
            File.AppendAllText(Path.Combine(dataDir, "reports.jsonl"), line + "\n");
        }
    }

    ApiVirtualBin VBin(Bin b) => new()
    {
        id = b.Id, desc = b.Desc, color = unchecked((int)Convert.ToUInt32(b.Color, 16)), icon = db.Icon,
        isDoorToDoor = b.DoorToDoor, hasInfoPage = b.HasInfoPage, parentId = b.Parent,
    };

    List<ApiVirtualBin> VBins(IEnumerable<int> ids)
    {
        var set = ids.ToHashSet();
        return db.Bins.Where(b => set.Contains(b.Id)).Select(VBin).ToList();
    }

    static IEnumerable<int> BinsOf(IEnumerable<Part> parts) =>
        parts.SelectMany(p => p.Details.Select(d => d.Bin).Append(p.Bin));

    // A part with its details; a calendar detail carries the next collection of its bin in the area
    // and is left out when the area has none.
    ApiProductPartNew PartOut(Part p, int areaId)
    {
        var details = new List<ApiProductPartDetailsNew>();
        foreach (var d in p.Details)
        {
            var detail = new ApiProductPartDetailsNew { vBinId = d.Bin, type = d.Type, mapFilter = d.Filter };
            if (d.Type == 1)
            {
                var next = db.NextEvent(areaId, d.Bin);
                if (next == null) continue;
                detail.nextEventDate = next.Day.ToString("yyyy-MM-dd");
                detail.nextEventStartTime = next.Rule.Start;
                detail.nextEventEndTime = next.Rule.End;
            }
            details.Add(detail);
        }
        return new ApiProductPartNew
        {
            desc = p.Desc, categoryId = p.CategoryId, category = p.Category, materialId = p.MaterialId,
            material = p.Material, materialCode = p.MaterialCode, vBinId = p.Bin, partDetails = details,
        };
    }

    List<ApiExtraInfo> Infos(IEnumerable<int> ids) =>
        db.Infos.Where(i => ids.Contains(i.Id)).Select(i => new ApiExtraInfo { id = i.Id, content = i.Html, photoUrl = Url(i.Photo) }).ToList();

    ApiMunicipality Municipality(Town t)
    {
        var c = db.CustomerOf(t);
        ApiMunicipality Child(Area a) => new()
        {
            municipalityId = a.Id, name = a.Name, centerLat = t.Lat, centerLon = t.Lon, province = t.Province,
            customerId = c.Id, customerName = c.Name, areaLogoUrl = Url(c.Logo), parentId = t.Id,
            hasInfoPage = a.HasInfoPage, environmentalRequestEnabled = t.EnvironmentalRequest, geoLocationType = t.GeoLocationType,
        };
        var m = Child(t);
        m.parentId = 0;
        m.streetsEnabled = t.StreetsEnabled;
        m.displayStreet = t.DisplayStreet;
        m.forceShowInfoPage = t.ForceShowInfoPage;
        m.showPub = t.ShowPub;
        m.markerInfoTitle = t.Name;
        m.markerInfoLink = "";
        m.children = t.Children.Select(Child).ToList();
        return m;
    }

    ApiProductNewOutput ProductOut(Product p, int areaId) => new()
    {
        id = p.Id, brand = p.Brand, barcode = p.Barcode, desc = p.Desc, image_url = Url(p.Image),
        vBins = VBins(BinsOf(p.Parts)), parts = p.Parts.Select(x => PartOut(x, areaId)).ToList(), infos = Infos(p.Infos),
        response_type = p.NotManaged ? 7 : 0, response_type_desc = p.NotManaged ? "Prodotto non gestito" : "OK",
    };

    ApiGenericDetailsOutput GenericOut(Generic g, int areaId) => new()
    {
        vBins = VBins(g.Part == null ? [] : BinsOf([g.Part])),
        genericDetails = g.Part == null ? null : PartOut(g.Part, areaId),
        infos = Infos(g.Infos),
    };

    List<ApiCalendarEntry> CalendarOut(int areaId) => db.Calendar(areaId).Select(e => new ApiCalendarEntry
    {
        id = e.Id, vBinId = e.Rule.Bin, day = e.Day.ToString("yyyy-MM-dd"), start = e.Rule.Start, end = e.Rule.End,
        alarm = e.Rule.Alarm, isNotifDisabled = e.Rule.NotifDisabled, isSpecial = e.Rule.Special,
    }).ToList();

    List<Comm> CommsOf(int areaId)
    {
        var (town, area) = db.Find(areaId);
        return town == null ? [] : db.Communications.Where(c => db.Applies(c.Area, town, area!)).ToList();
    }

    ApiCommunication CommOut(Comm c) => new()
    {
        id = c.Id, source = c.Source, type = c.Type, title = c.Title, plainText = c.Text,
        htmlText = string.IsNullOrEmpty(c.Html) ? "<p>" + System.Net.WebUtility.HtmlEncode(c.Text) + "</p>" : c.Html,
        date = DateTime.Today.AddDays(-c.DaysAgo).AddHours(9).ToString("yyyy-MM-ddTHH:mm:ss"),
        photoUrl = Url(c.Photo), thumbnailUrl = Url(c.Photo),
    };

    ApiWebviewService ServiceOut(Service s) => new()
    {
        name = s.Name, logoUrl = Url(s.Logo), startUrl = Url(s.Url), tokenCookieName = s.Cookie,
        activationCode = string.IsNullOrEmpty(s.Code) ? null : s.Code, uniqueKey = s.Key, nativeNavigation = s.Native,
        sortOrder = s.Order, childServices = s.Children.Select(ServiceOut).ToArray(),
    };

    List<ApiWebviewService> ServicesOf(Town t) =>
        db.Services.Where(s => s.Towns == null || s.Towns.Contains(t.Id)).OrderBy(s => s.Order).Select(ServiceOut).ToList();

    // ---- endpoints

    public object NearMunicipalities(ApiNearMunicipalitiesInput i) => new ApiNearMunicipalitiesOutput
    {
        municipalities = db.Municipalities
            .Select(t => (t, km: Data.DistanceKm(i.lat, i.lon, t.Lat, t.Lon)))
            .Where(x => x.km <= 50).OrderBy(x => x.km).Select(x => Municipality(x.t)).ToList(),
    };

    public object MunicipalityStreets(ApiMunicipalityStreetsInput i)
    {
        var (town, area) = db.Find(i.areaId);
        var areas = town == null ? [] : area == town ? town.Children : [area!];
        var streets = areas.SelectMany(a => (a.Streets.Count > 0 ? a.Streets : [a.Name])
            .Select(s => new ApiStreet { areaId = a.Id, name = s, hasInfoPage = a.HasInfoPage }));
        return new ApiMunicipalityStreetsOutput { streets = streets.OrderBy(s => s.name).ToList() };
    }

    IEnumerable<(Area area, Households h)> HouseholdStreets(int areaId)
    {
        var (town, area) = db.Find(areaId);
        if (town == null) return [];
        var areas = area == town ? town.Children.Append(town) : [area!];
        return areas.SelectMany(a => a.Households.Select(h => (a, h)));
    }

    public object HouseholdStreetsAnswer(ApiMunicipalityHouseholdStreetsInput i) => new ApiMunicipalityStreetsOutput
    {
        streets = HouseholdStreets(i.areaId)
            .Where(x => x.h.Street.Contains(i.queryVia ?? "", StringComparison.OrdinalIgnoreCase))
            .Select(x => new ApiStreet { areaId = x.area.Id, name = x.h.Street })
            .OrderBy(s => s.name).ToList(),
    };

    public object HouseholdsAnswer(ApiMunicipalityHouseholdsInput i) => new ApiMunicipalityHouseholdsOutput
    {
        households = HouseholdStreets(i.areaId)
            .Where(x => string.Equals(x.h.Street, i.nomeVia ?? i.queryVia, StringComparison.OrdinalIgnoreCase))
            .SelectMany(x => x.h.Numbers.Select(n => (x.area, x.h, n)))
            .Where(x => x.n.StartsWith(i.queryCivico ?? "", StringComparison.OrdinalIgnoreCase))
            .Select(x => new ApiHousehold
            {
                areaId = x.area.Id, streetName = x.h.Street, streetNumber = x.n,
                idUtenza = $"UT-{x.area.Id}-{x.area.Households.IndexOf(x.h) + 1:00}-{x.n.Replace("/", "")}",
            }).ToList(),
    };

    public object AreaInfoPages(ApiAreaInfoPagesInput i)
    {
        var (town, area) = db.Find(AreaOf(i));
        List<ApiAreaInfoPage> Pages(Area? a) => a == null ? [] : db.InfoPages.Where(p => p.Area == a.Id).Select(p => new ApiAreaInfoPage
        {
            pageName = p.Name, pageType = p.Type, externalLink = Url(p.Link), htmlContent = p.Html, templateType = p.Template,
            templatePoiId = p.Poi, templateVirtualBinId = p.Bin, templateAreaId = p.Type == 2 ? p.Area : 0,
        }).ToList();
        return new ApiAreaInfoPagesOutput { parentPages = Pages(town), childPages = area == town ? [] : Pages(area) };
    }

    public object InfoPageAnswer(ApiInfoPageInput i)
    {
        if (!db.Templates.TryGetValue(i.templateType.ToString(), out var html)) return 404;
        var (town, area) = db.Find(i.areaId != 0 ? i.areaId : AreaOf(i));
        var poi = db.Pois.FirstOrDefault(p => p.Id == i.poiId);
        if (town == null && poi != null) (town, area) = db.Find(poi.Area);
        var bin = db.Bins.FirstOrDefault(b => b.Id == i.virtualBinId);
        html = html.Replace("{customer}", town == null ? "" : db.CustomerOf(town).Name)
            .Replace("{municipality}", town?.Name ?? "").Replace("{area}", area?.Name ?? "")
            .Replace("{bin}", bin?.Desc ?? "").Replace("{poi}", poi?.Desc ?? "");
        return new ApiInfoPageOutput { content = "<html><body>" + html + "</body></html>" };
    }

    public object ProductNew(ApiProductNewInput i)
    {
        var p = db.Products.FirstOrDefault(x => x.Barcode == i.barcode?.Trim());
        if (p == null)
            return new ApiProductNewOutput { barcode = i.barcode, response_type = 1, response_type_desc = "Prodotto non trovato" };
        return ProductOut(p, AreaOf(i));
    }

    public object? ErrorReport(ApiErrorReportInput i)
    {
        Keep("errorreport", i, new { i.error, i.barcode, i.msg, i.feedback });
        return null;
    }

    public object? PhotoReport(ApiPhotoReportInput i)
    {
        Keep("photoreport", i, new { i.type, i.msg, i.envReportType, image = i.image == null ? null : Convert.ToBase64String(i.image) });
        return null;
    }

    public object ReportTypes(ApiInput i) => new ApiDegradoTypesOutput
    {
        report_types = db.ReportTypes.Select(r => new ApiDegradoType { reportTypeId = r.Id, reportTypeName = r.Name }).ToList(),
    };

    public object GenericsNew(ApiGenericsNewInput i) => new ApiGenericsOutputNew
    {
        maxRowversion = db.Generics.Max(g => g.Rv),
        generics = db.Generics.Where(g => g.Rv > i.localMaxRowversion).Select(g => new ApiGenericNew { ID = g.Id, description = g.Desc }).ToList(),
    };

    public object GenericDetails(ApiGenericDetailsInput i)
    {
        var g = db.Generics.FirstOrDefault(x => x.Id == i.genericId);
        return g == null ? 404 : GenericOut(g, AreaOf(i));
    }

    // shapeId 0 = every shape, otherwise that shape (1 = undefined); the query matches the description.
    public object Symbols(ApiSymbolsInput i) => new ApiSymbolsOutput
    {
        symbolIcons = db.Symbols
            .Where(s => (i.shapeId == 0 || s.Shape == i.shapeId) && s.Desc.Contains((i.query ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
            .SelectMany(s => s.Icons.Select(id => new ApiSymbolIcon { iconId = id, symId = s.Id, shapeId = s.Shape, icon = db.Icon }))
            .ToList(),
    };

    public object SymbolDetails(ApiSymbolDetailsInput i)
    {
        var s = db.Symbols.FirstOrDefault(x => x.Id == i.symId);
        if (s == null) return 404;
        return new ApiSymbolDetailsOutputNew
        {
            symbol = new ApiSymbolDetailsNew
            {
                symId = s.Id, desc = s.Desc, info = s.Info,
                icons = s.Icons.Select(id => new ApiSymbolIcon { iconId = id, symId = s.Id, shapeId = s.Shape, icon = db.Icon }).ToList(),
            },
            vBins = VBins(BinsOf(s.Parts)), parts = s.Parts.Select(p => PartOut(p, AreaOf(i))).ToList(), infos = Infos(s.Infos),
        };
    }

    public object UploadPhoto(ApiMonocoloUploadPhotoInput i)
    {
        lock (sync)
        {
            int id = ++lastPhotoId;
            photos[id] = Hex(i.photo ?? []);
            polls[id] = 0;
            return new ApiMonocoloUploadPhotoOutput { photoId = id };
        }
    }

    // The first poll for a photo finds the job running; later polls find it done, with the product
    // or generic whose reference photo has the same SHA-256, or with nothing.
    public object PhotoStatus(ApiMonocoloGetStatusInput i)
    {
        string? hash;
        lock (sync)
        {
            if (!photos.TryGetValue(i.photoId, out hash)) return 404;
            if (polls[i.photoId]++ == 0) return new ApiMonocoloGetStatusOutput { jobCompleted = false };
        }
        var output = new ApiMonocoloGetStatusOutput { jobCompleted = true };
        var product = db.Products.FirstOrDefault(p => p.Photo == hash);
        var generic = db.Generics.FirstOrDefault(g => g.Photo == hash);
        if (product != null) output.product = ProductOut(product, AreaOf(i));
        else if (generic != null)
        {
            output.genericId = generic.Id;
            output.genericName = generic.Desc;
            output.generic = GenericOut(generic, AreaOf(i));
        }
        return output;
    }

    public object Validation(ApiMonocoloValidationInput i)
    {
        string? sha256;
        lock (sync) sha256 = photos.GetValueOrDefault(i.photoId);
        Keep("monocolosetvalidation", i, new { i.photoId, i.correct, i.genericId, sha256 });
        return new ApiMonocoloValidationOutput();
    }

    public object WebviewServices(ApiServicesInput i)
    {
        var (town, _) = db.Find(i.municipalityId != 0 ? i.municipalityId : AreaOf(i));
        if (town == null) return new ApiServicesOutput { forceRelocalize = true };
        return new ApiServicesOutput
        {
            environmentalRequestEnabled = town.EnvironmentalRequest, webviewServices = ServicesOf(town),
            webviewServicesActivationPage = Url(db.ActivationPage),
        };
    }

    // The POIs of the request's municipality, else those within 20 km of the position.
    public object Pois(ApiPoisInput i)
    {
        var (town, _) = db.Find(AreaOf(i));
        double lat = i.userPosition?.lat ?? 0, lon = i.userPosition?.lon ?? 0;
        if (lat == 0 && lon == 0 && town != null) (lat, lon) = (town.Lat, town.Lon);
        var pois = db.Pois
            .Where(p => town != null ? db.Find(p.Area).town == town : Data.DistanceKm(lat, lon, p.Lat, p.Lon) <= 20)
            .ToList();
        var keys = pois.Select(p => p.Icon).ToHashSet();
        return new ApiPoisOutput
        {
            pois = pois.Select(p =>
            {
                var owner = db.Find(p.Area).town;
                var customer = owner == null ? null : db.CustomerOf(owner);
                return new ApiPoi
                {
                    id = p.Id, desc = p.Desc, lat = p.Lat, lon = p.Lon, vBinId = p.Bins[0], vBinIdMain = p.Bins[0], vBinIds = p.Bins,
                    extendedInfo = Url(p.Info), hasInfoPage = p.HasInfoPage, areaId = p.Area, isGreenEcoPoint = p.Green,
                    dist = (float)(Data.DistanceKm(lat, lon, p.Lat, p.Lon) * 1000), markerIconKey = p.Icon,
                    customerId = customer?.Id ?? 0, customerDesc = customer?.Name, ownerId = p.Area, ownerDesc = p.Owner,
                };
            }).OrderBy(p => p.dist).ToList(),
            vBins = VBins(pois.SelectMany(p => p.Bins)),
            markerIcons = db.Markers.Where(m => keys.Contains(m.Key))
                .Select(m => new ApiPoiIcon { markerIconKey = m.Key, vBinId = m.Bin, isMulti = m.Multi, markerIcon = db.Icon }).ToList(),
        };
    }

    public object ConnectorNew(ApiConnectorNewInput i)
    {
        var (town, area) = db.Find(i.municipalityId != 0 ? i.municipalityId : AreaOf(i));
        if (town == null || area == null) return 404;
        var customer = db.CustomerOf(town);
        var comms = CommsOf(area.Id);
        string lang = (i.fendeniaInfo?.lang ?? "").ToLowerInvariant();
        return new ApiConnectorOutputNew
        {
            connectorId = 1000 + town.Id, customerId = customer.Id, customerName = customer.Name,
            supportedLangs = customer.Langs, selectedLang = customer.Langs.Contains(lang) ? lang : customer.Langs[0],
            communicationsMaxRowversion = comms.Count == 0 ? 0 : comms.Max(c => c.Rv), communications = comms.Select(CommOut).ToList(),
            vBins = db.Bins.Select(VBin).ToList(), calendar = CalendarOut(area.Id),
            genericsMaxRowversion = db.Generics.Max(g => g.Rv),
            generics = db.Generics.Select(g => new ApiGenericNew { ID = g.Id, description = g.Desc }).ToList(),
            syms = db.Symbols.Select(s =>
            {
                var p = s.Parts.FirstOrDefault() ?? new Part();
                return new ApiSym { id = s.Id, desc = s.Desc, categoryId = p.CategoryId, category = p.Category, materialId = p.MaterialId, material = p.Material, vBinId = p.Bin };
            }).ToArray(),
            environmentalRequestEnabled = town.EnvironmentalRequest, otocEnabled = town.OtocProject > 0, otocProjectId = town.OtocProject,
            showPub = town.ShowPub, webviewServices = ServicesOf(town), webviewServicesActivationPage = Url(db.ActivationPage),
            areaLogoUrl = Url(customer.Logo), subAreaName = area == town ? null : area.Name,
        };
    }

    public object Communications(ApiCommunicationsInput i)
    {
        var comms = CommsOf(AreaOf(i));
        ulong max = comms.Count == 0 ? 0 : comms.Max(c => c.Rv);
        return new ApiCommunicationsOutput
        {
            notificationSeq = comms.Count, maxRowversion = Math.Max(max, i.localMaxRowversion),
            communications = comms.Where(c => c.Rv > i.localMaxRowversion).Select(CommOut).ToList(),
        };
    }

    public object RegisterDevice(ApiRegisterDeviceInput i)
    {
        if (string.IsNullOrWhiteSpace(i.gcmId)) return 400;
        lock (sync)
        {
            if (!hubs.TryGetValue(i.gcmId, out var hub))
                hubs[i.gcmId] = hub = "hub-" + (hubs.Count + 1);
            return new ApiRegisterDeviceOutput { msgHubRegId = hub };
        }
    }
}
