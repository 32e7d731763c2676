// Stand-in for the Fendenia API server: the data file (data.json) and the lookups and calendar rules computed from it.
using System.Text.Json;

namespace FendeniaServer;

public class Customer { public int Id; public string Name = "", Logo = ""; public string[] Langs = []; }
public class Households { public string Street = ""; public List<string> Numbers = []; }

// A zone / sub-area of a municipality; Town (the municipality itself) extends it.
public class Area
{
    public int Id; public string Name = ""; public bool HasInfoPage;
    public List<string> Streets = []; public List<Households> Households = [];
}

public class Town : Area
{
    public string Province = ""; public double Lat, Lon; public int Customer, GeoLocationType, OtocProject;
    public bool StreetsEnabled, DisplayStreet, EnvironmentalRequest, ForceShowInfoPage, ShowPub;
    public List<Area> Children = [];
}

public class Bin { public int Id; public string Desc = "", Color = "FF000000"; public bool DoorToDoor, HasInfoPage; public int Parent; }
public class Rule { public int Area, Bin; public string Day = "", Start = "", End = "", Alarm = ""; public bool Special, NotifDisabled; }
public class Detail { public int Type, Bin; public int[] Filter = []; }
public class Part { public string Desc = "", Category = "", Material = "", MaterialCode = ""; public int CategoryId, MaterialId, Bin; public List<Detail> Details = []; }
public class Info { public int Id; public string Html = "", Photo = ""; }
public class Product { public int Id; public string Barcode = "", Brand = "", Desc = "", Image = "", Photo = ""; public bool NotManaged; public List<Part> Parts = []; public int[] Infos = []; }
public class Generic { public int Id; public string Desc = "", Photo = ""; public ulong Rv; public Part? Part; public int[] Infos = []; }
public class Symbol { public int Id, Shape; public string Desc = "", Info = ""; public int[] Icons = []; public List<Part> Parts = []; public int[] Infos = []; }
public class Marker { public string Key = ""; public int Bin; public bool Multi; }
public class Poi { public int Id, Area; public string Desc = "", Icon = "", Owner = "", Info = ""; public double Lat, Lon; public int[] Bins = []; public bool Green, HasInfoPage; }
public class Comm { public int Id, Type, Area, DaysAgo; public ulong Rv; public string Source = "", Title = "", Text = "", Html = "", Photo = ""; }
public class Service { public string Key = "", Name = "", Logo = "", Url = "", Cookie = "", Code = ""; public bool Native; public int Order; public int[]? Towns; public List<Service> Children = []; }
public class ReportType { public int Id; public string Name = ""; }
public class InfoPage { public int Area, Type, Template, Bin, Poi; public string Name = "", Link = "", Html = ""; }

public class Data
{
    public string Png = "", ActivationPage = "";
    public List<Customer> Customers = []; public List<Town> Municipalities = []; public List<Bin> Bins = [];
    public List<Rule> Rules = []; public List<Info> Infos = []; public List<Product> Products = [];
    public List<Generic> Generics = []; public List<Symbol> Symbols = []; public List<Marker> Markers = [];
    public List<Poi> Pois = []; public List<Comm> Communications = []; public List<Service> Services = [];
    public List<ReportType> ReportTypes = []; public List<InfoPage> InfoPages = [];
    public Dictionary<string, string> Templates = [], Pages = [];

    public static Data Load(string path)
    {
        var options = new JsonSerializerOptions
        {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };
        return JsonSerializer.Deserialize<Data>(File.ReadAllText(path), options)!;
    }

    public byte[] Icon => Convert.FromBase64String(Png);

    // The municipality and the area (the municipality itself or one of its children) for an id.
    public (Town? town, Area? area) Find(int id)
    {
        foreach (var t in Municipalities)
        {
            if (t.Id == id) return (t, t);
            var child = t.Children.FirstOrDefault(c => c.Id == id);
            if (child != null) return (t, child);
        }
        return (null, null);
    }

    // A municipality without a customer ("customer" left out: 0) is not registered: an empty one.
    public Customer CustomerOf(Town t) => Customers.FirstOrDefault(c => c.Id == t.Customer) ?? new Customer { Langs = ["it"] };

    // True if something tagged with areaId (0 = everywhere) belongs to the area asked for:
    // the municipality's own items apply to every zone, a zone's items only to that zone.
    public bool Applies(int areaId, Town town, Area area) => areaId == 0 || areaId == town.Id || areaId == area.Id;

    public static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
    {
        double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }

    public record Event(int Id, DateTime Day, Rule Rule);

    // Collection days of an area from the start of this week (Monday) to 3 weeks from today.
    public List<Event> Calendar(int areaId)
    {
        var (town, area) = Find(areaId);
        var events = new List<Event>();
        if (town == null || area == null) return events;
        DateTime today = DateTime.Today;
        DateTime first = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        for (DateTime day = first; day <= today.AddDays(21); day = day.AddDays(1))
        {
            for (int i = 0; i < Rules.Count; i++)
            {
                var rule = Rules[i];
                if (Applies(rule.Area, town, area) && Enum.Parse<DayOfWeek>(rule.Day, true) == day.DayOfWeek)
                    events.Add(new Event((int)(day - new DateTime(2000, 1, 1)).TotalDays * 1000 + i, day, rule));
            }
        }
        return events;
    }

    // The next collection of a bin in an area that has not started yet.
    public Event? NextEvent(int areaId, int binId)
    {
        DateTime now = DateTime.Now;
        return Calendar(areaId).FirstOrDefault(e => e.Rule.Bin == binId && e.Day + TimeSpan.Parse(e.Rule.Start) >= now);
    }
}
