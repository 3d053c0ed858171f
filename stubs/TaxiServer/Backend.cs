// Stands in for the taxi backend: accounts, sign-in codes, orders on a timeline, drivers, geocoding and prices,
// kept in memory and seeded from data/*.json.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TaxiServer;

enum Stage { Search, DriverFound, ClientInCar, OrderRequiresFeedback }

sealed class Place
{
    public string Id, Name = "";
    public int City;
    public double Lat, Lng;
}

sealed class Driver
{
    public int Id, City;
    public string Name, Phone, Car;
    public double Lat, Lng;
    public bool Busy;
}

sealed class User
{
    public string Phone, Card = "", Korp = "No", Radio = "-1";
    public int Balance;
    public bool Telegram;
    public List<Place> Points = new();
    public HashSet<string> Promos = new();
}

sealed class Order
{
    public string Id, Closed, Comment = "", Rating;
    public User User;
    public JsonNode City, Car;
    public Place Start, End;
    public Stage Stage;
    public DateTime Created, StageAt;
    public DateTime? Due, InCarAt;
    public Driver Driver;
    public double Km;
    public int Price, Tips;
    public bool Paid;
    public List<byte[]> Voice = new();
}

sealed partial class Backend
{
    const string OtherCity = "Смените город в настройках";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly Reply NoCookie = new(403, "no cookie");
    readonly JsonNode _config, _promos, _radio, _feedback;
    readonly List<Place> _addresses;
    readonly List<Driver> _drivers;
    readonly Dictionary<string, User> _users = new(), _sessions = new();
    readonly Dictionary<string, string> _codes = new();
    readonly Dictionary<string, DateTime> _calls = new();
    readonly List<Order> _orders = new();
    readonly List<(string From, string Text, List<byte[]> Photos)> _serviceFeedback = new();
    readonly double _step = Seconds("TAXI_SERVER_STEP_SECONDS", 10), _callAnswer = Seconds("TAXI_SERVER_CALL_SECONDS", 5);
    int _lastOrder = 1000, _lastPoint;

    public Backend(string dataDir)
    {
        JsonNode Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, name)));
        _config = Load("config.json");
        _promos = Load("promocodes.json");
        _radio = Load("radio.json");
        _feedback = Load("feedback.json");
        _addresses = Load("addresses.json").AsArray()
            .Select(a => new Place { Name = (string)a["name"], City = (int)a["city"], Lat = (double)a["lat"], Lng = (double)a["lng"] }).ToList();
        _drivers = Load("drivers.json").AsArray()
            .Select(d => new Driver { Id = (int)d["id"], City = (int)d["city"], Name = (string)d["name"], Phone = (string)d["phone"], Car = (string)d["car"], Lat = (double)d["lat"], Lng = (double)d["lng"] }).ToList();
        foreach (var u in Load("users.json").AsArray())
            _users[(string)u["phone"]] = new User
            {
                Phone = (string)u["phone"], Balance = (int)u["balance"], Card = (string)u["card"] ?? "", Korp = (string)u["korp"] ?? "No",
                Telegram = (bool?)u["telegram"] ?? false,
                Points = u["points"]?.AsArray().Select(p => new Place { Id = (++_lastPoint).ToString(Inv), Name = (string)p["name"], Lat = (double)p["lat"], Lng = (double)p["lng"] }).ToList() ?? new()
            };
    }

    public static void Log(string line) => Console.WriteLine($"{DateTime.Now:HH:mm:ss} {line.ReplaceLineEndings("\\n")}");

    static double Seconds(string name, double fallback) =>
        double.TryParse(Environment.GetEnvironmentVariable(name), NumberStyles.Float, Inv, out var v) ? v : fallback;

    IEnumerable<JsonNode> Cities => _config["cities"].AsArray();
    static int Id(JsonNode city) => (int)city["id"];
    static string Domain(JsonNode city) => (string)city["domain"];
    JsonNode CityOfHost(string host) => Cities.FirstOrDefault(c => Domain(c) == host);
    JsonNode CityAt(Place p) => p == null ? null : Cities.FirstOrDefault(c => Inside(c, p));
    JsonNode City(Req r, Place at = null) => CityOfHost(r.Host) ?? CityAt(at) ?? Cities.First();
    static bool Inside(JsonNode c, Place p) =>
        p.Lat >= (double)c["bottom"] && p.Lat <= (double)c["top"] && p.Lng >= (double)c["left"] && p.Lng <= (double)c["right"];
    IEnumerable<Place> AddressesIn(JsonNode city) => _addresses.Where(a => a.City == Id(city));
    IEnumerable<Driver> Free(JsonNode city) => _drivers.Where(d => d.City == Id(city) && !d.Busy);
    User U(Req r) => _sessions.GetValueOrDefault(r["cookie"]);

    static double? D(string s) => double.TryParse(s.Replace(',', '.'), NumberStyles.Float, Inv, out var v) ? v : null;
    static Place At(string lat, string lng) =>
        D(lat) is double a && D(lng) is double o && (a != 0 || o != 0) ? new Place { Lat = a, Lng = o } : null;
    static string F(double v) => v.ToString("0.######", Inv);
    static string F1(double v) => v.ToString("0.0", Inv);

    static double Km(double lat1, double lng1, double lat2, double lng2)
    {
        double Rad(double d) => d * Math.PI / 180;
        var h = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lng2 - lng1) / 2), 2);
        return 2 * 6371 * Math.Asin(Math.Sqrt(h));
    }

    static double Km(Place a, Place b) => Km(a.Lat, a.Lng, b.Lat, b.Lng);
    static Place Nearest(IEnumerable<Place> places, Place at) => places.MinBy(p => Km(p, at));
    static int Eta(IEnumerable<Driver> drivers, Place at) =>
        (int)Math.Max(1, Math.Ceiling(drivers.Min(d => Km(d.Lat, d.Lng, at.Lat, at.Lng)) / 0.5));

    static string Unescape(string s)
    {
        try { return Regex.Unescape(s); }
        catch (ArgumentException) { return s; }
    }

    static string[] Words(string s) => Regex.Split(s.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(w => w != "").ToArray();
    static bool Matches(string name, string[] q) => q.Length > 0 && q.All(t => Words(name).Any(w => w.StartsWith(t)));

    static string Loc(JsonNode n, string lang) => n is JsonObject o ? (string)(o[lang] ?? o["en"]) : (string)n;

    static JsonNode Localize(JsonNode n, string lang) => n switch
    {
        JsonObject o when o.ContainsKey("en") => (JsonNode)Loc(o, lang),
        JsonObject o => new JsonObject(o.Select(p => KeyValuePair.Create(p.Key, Localize(p.Value, lang)))),
        JsonArray a => new JsonArray(a.Select(x => Localize(x, lang)).ToArray()),
        _ => n?.DeepClone()
    };

    static Reply Ok(string text) => new(200, text);
    static Reply Json(JsonNode n) => new(200, n.ToJsonString(JsonOptions), "application/json; charset=utf-8");

    public Reply Config(Req r) => Json(new JsonObject
    {
        ["Cities"] = Localize(_config["cities"], r["lang"]),
        ["sendfeedback"] = Localize(_config["sendfeedback"], r["lang"]),
        ["menuitems"] = Localize(_config["menuitems"], r["lang"])
    });

    // Registration: codes go to the log as the message the phone would get.

    static string Phone(string p)
    {
        var digits = new string(p.Where(char.IsAsciiDigit).ToArray());
        return digits.Length is >= 9 and <= 15 ? digits : null;
    }

    string NewCode(string phone, string channel)
    {
        var code = RandomNumberGenerator.GetInt32(10000).ToString("D4", Inv);
        _codes[phone] = code;
        Log($"{channel} to +{phone}: \"{code} is your taxi sign-in code\"");
        return "Ok";
    }

    string Login(string phone)
    {
        if (!_users.TryGetValue(phone, out var u))
            _users[phone] = u = new User { Phone = phone };
        var cookie = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        _sessions[cookie] = u;
        Log($"+{phone} signed in, session cookie {cookie}");
        return cookie;
    }

    public Reply SendSms(Req r) => Phone(r["phone"]) is { } p ? Ok(NewCode(p, "SMS")) : new(400, "wrong phone");

    public Reply SendTelegram(Req r) =>
        Phone(r["phone"]) is not { } p ? Ok("-2")
        : _users.GetValueOrDefault(p)?.Telegram != true ? Ok("-1")
        : Ok(NewCode(p, "Telegram message"));

    public Reply SendCall(Req r)
    {
        if (Phone(r["phone"]) is not { } p)
            return new(400, "wrong phone");
        if (_callAnswer < 0)
        {
            Log($"Call to +{p}: nobody answers");
            return Ok("Ok");
        }
        _calls[p] = DateTime.Now.AddSeconds(_callAnswer);
        Log($"Call to +{p}: the phone rings and is answered after {_callAnswer} s");
        return Ok("Ok");
    }

    public Reply CheckCall(Req r)
    {
        var p = Phone(r["phone"]);
        if (p == null || !_calls.TryGetValue(p, out var answered) || DateTime.Now < answered)
            return Ok("Wrong");
        _calls.Remove(p);
        return Ok(Login(p));
    }

    public Reply CheckCode(Req r)
    {
        var p = Phone(r["phone"]);
        if (p == null || !_codes.TryGetValue(p, out var code) || code != r["code"])
            return Ok("Wrong");
        _codes.Remove(p);
        return Ok(Login(p));
    }

    public Reply UserStatus(Req r)
    {
        if (U(r) is not { } u)
            return Ok("no cookie");
        var mine = _orders.Where(x => x.User == u && x.Closed == null).ToList();
        var active = mine.Where(x => x.Due == null).ToList();
        var pre = mine.Where(x => x.Due != null).MinBy(x => x.Due);
        return Json(new JsonObject
        {
            ["userStatus"] = new JsonObject
            {
                ["status"] = active.Count > 0 ? active[0].Stage.ToString() : "NoOrder",
                ["debt"] = u.Balance < 0 ? $"Unpaid cancellation fees: {-u.Balance}" : "",
                ["serviceMessage"] = "",
                ["balance"] = u.Balance.ToString(Inv),
                ["hasCard"] = u.Card != "",
                ["toTimeOrderId"] = pre?.Id,
                ["toToTimeMsg"] = pre == null ? "" : $"Taxi at {pre.Due:HH:mm} from {pre.Start.Name}",
                ["cardLastDigits"] = u.Card,
                ["orders"] = new JsonArray(active.Select(OrderJson).ToArray()),
                ["hastelegram"] = u.Telegram,
                ["korpClient"] = u.Korp,
                ["phone"] = u.Phone
            }
        });
    }

    static JsonNode OrderJson(Order o) => new JsonObject
    {
        ["status"] = o.Stage.ToString(),
        ["orderId"] = o.Id,
        ["sendusercoos"] = o.Stage == Stage.DriverFound,
        ["sharelink"] = $"https://{Domain(o.City)}/taxiorder/{o.Id}/share/",
        ["driver"] = o.Driver == null ? null : new JsonObject
        {
            ["drivername"] = o.Driver.Name,
            ["phone"] = o.Driver.Phone,
            ["photo"] = $"https://{Domain(o.City)}/img//driver/?id={o.Driver.Id}",
            ["car"] = o.Driver.Car
        },
        ["comment"] = o.Comment
    };

    // Orders move Search -> DriverFound -> ClientInCar -> OrderRequiresFeedback, one step every TAXI_SERVER_STEP_SECONDS.
    public void Tick()
    {
        var now = DateTime.Now;
        foreach (var o in _orders.Where(x => x.Closed == null))
            Advance(o, now);
    }

    void Advance(Order o, DateTime now)
    {
        if (o.Due is { } due)
        {
            if (now < due)
                return;
            (o.Due, o.Created, o.StageAt) = (null, due, due);
            Log($"Order {o.Id}: the preliminary order is due, searching for a car");
        }
        while (o.Stage < Stage.OrderRequiresFeedback && now >= o.StageAt.AddSeconds(_step))
        {
            if (o.Stage == Stage.Search)
            {
                o.Driver = Free(o.City).MinBy(d => Km(d.Lat, d.Lng, o.Start.Lat, o.Start.Lng));
                if (o.Driver == null)
                {
                    o.StageAt = now.AddSeconds(-_step);
                    return;
                }
                o.Driver.Busy = true;
            }
            else if (o.Stage == Stage.DriverFound)
                (o.Driver.Lat, o.Driver.Lng, o.InCarAt) = (o.Start.Lat, o.Start.Lng, o.StageAt.AddSeconds(_step));
            else
            {
                o.Driver.Busy = false;
                if (o.End != null)
                    (o.Driver.Lat, o.Driver.Lng) = (o.End.Lat, o.End.Lng);
                o.Paid = o.User.Card != "";
            }
            o.Stage++;
            o.StageAt = o.StageAt.AddSeconds(_step);
            Log($"Order {o.Id}: {o.Stage}" + (o.Stage == Stage.DriverFound ? $", driver {o.Driver.Name}, {o.Driver.Car}" : "")
                + (o.Paid && o.Stage == Stage.OrderRequiresFeedback ? $", {o.Price} charged to card *{o.User.Card}" : ""));
        }
    }

    void Close(Order o, string how)
    {
        o.Closed = how;
        if (o.Driver != null && o.Stage < Stage.OrderRequiresFeedback)
            o.Driver.Busy = false;
        Log($"Order {o.Id} {how}");
    }

    Order Active(User u, string id) => _orders.Find(x => x.User == u && x.Id == id && x.Closed == null && x.Due == null);
    Order Mine(Req r, string id) => U(r) is { } u ? _orders.Find(x => x.User == u && x.Id == id) : null;

    // Geocoding over data/addresses.json and the user's own points.

    Place Find(JsonNode city, string text, User u)
    {
        var q = Words(text);
        var all = (u?.Points ?? new()).Concat(AddressesIn(city)).ToList();
        return all.FirstOrDefault(a => Words(a.Name).SequenceEqual(q)) ?? all.FirstOrDefault(a => Matches(a.Name, q));
    }

    Place PlaceOf(string text, Place at, JsonNode city, User u)
    {
        text = Unescape(text);
        var known = text == "" ? null : Find(city, text, u);
        var name = known != null && Words(known.Name).SequenceEqual(Words(text)) ? known.Name : text;
        if (at != null)
        {
            at.Name = name != "" ? name : Nearest(AddressesIn(city), at)?.Name ?? "";
            return at;
        }
        return known == null ? null : new Place { Name = name, Lat = known.Lat, Lng = known.Lng };
    }

    public Reply AddressAt(Req r)
    {
        if (At(r["coox"], r["cooy"]) is not { } at)
            return Ok("");
        var city = CityOfHost(r.Host) ?? CityAt(at);
        return Ok(city == null || !Inside(city, at) ? OtherCity : Nearest(AddressesIn(city), at).Name);
    }

    public Reply PinnedAddressAt(Req r)
    {
        if (U(r) is not { } u || At(r["coox"], r["cooy"]) is not { } at)
            return Ok("");
        var city = CityOfHost(r.Host) ?? CityAt(at);
        if (city == null || !Inside(city, at))
            return Ok(OtherCity);
        var p = Nearest(u.Points.Concat(AddressesIn(city)), at);
        return Ok(p != null && Km(p, at) <= 0.15 ? $"{F(p.Lat)},{F(p.Lng)}\r\n{p.Name}" : "");
    }

    public Reply PositionOf(Req r) =>
        Ok(Find(City(r), Unescape(r["adr"]), U(r)) is { } p ? $"{F(p.Lat)}\r\n{F(p.Lng)}" : "-1");

    public Reply Search(Req r)
    {
        var q = Words(r["start"]);
        var at = At(r["coox"], r["cooy"]);
        var found = AddressesIn(City(r, at)).Where(a => Matches(a.Name, q)).OrderBy(a => at == null ? 0 : Km(a, at)).ToList();
        var lines = new List<string>();
        if (!q.Any(w => w.Any(char.IsDigit)))
            foreach (var street in found.GroupBy(a => a.Name.Split(',')[0]).Where(s => Matches(s.Key, q)))
                lines.AddRange([street.Key, "0", F(street.First().Lat), F(street.First().Lng)]);
        foreach (var a in found.Take(10))
            lines.AddRange([a.Name, "1", F(a.Lat), F(a.Lng)]);
        return Ok(string.Join("\r\n", lines));
    }

    // Prices: max(min, base + perkm * km) of the car type, x surge, +10 % air conditioning, +20 % animals, - promo discount.

    static JsonNode CarType(JsonNode city, Req r)
    {
        var cars = city["cartypes"].AsArray();
        return cars.FirstOrDefault(c => (string)c["param"] is { Length: > 0 } param
            && param.Split('&').All(kv => kv.Split('=') is [var k, var v] && r[k] == v)) ?? cars[0];
    }

    static int PriceOf(JsonNode car, double km, bool cond, bool animals, double surge, int discount) =>
        (int)Math.Round(Math.Max((double)car["min"], (double)car["base"] + (double)car["perkm"] * km)
            * surge * (cond ? 1.1 : 1) * (animals ? 1.2 : 1) * (100 - discount) / 100);

    double Surge(JsonNode city) =>
        _orders.Count(x => x.City == city && x.Closed == null && x.Due == null && x.Stage == Stage.Search) >= Free(city).Count() ? 1.3 : 1.0;

    public Reply CalcPrice(Req r)
    {
        var points = new List<Place>();
        for (var i = 1; At(r["coox" + i], r["cooy" + i]) is { } p; i++)
            points.Add(p);
        var city = City(r, points.FirstOrDefault());
        var car = CarType(city, r);
        var surge = Surge(city);
        var km = points.Skip(1).Select((p, i) => Km(points[i], p)).Sum();
        var (price, info) =
            points.Count < 2 ? ("Choose at least two points of the route", "")
            : points.Any(p => !Inside(city, p)) ? ($"The route leaves {Loc(city["name"], r["lang"])}", "")
            : (PriceOf(car, km, r["cond"] == "1", r["animals"] == "1", surge, 0).ToString(Inv), $"{F1(km)} km, {Loc(car["title"], r["lang"])}");
        return Json(new JsonObject { ["Price"] = price, ["CurKoef"] = F1(surge), ["Info"] = info });
    }

    (int Status, string Message, int Discount) Promo(User u, JsonNode city, string code)
    {
        var p = _promos.AsArray().FirstOrDefault(x => string.Equals((string)x["code"], code, StringComparison.OrdinalIgnoreCase));
        if (p == null)
            return (0, $"Promo code {code} does not exist", 0);
        if (DateTime.Parse((string)p["until"], Inv) < DateTime.Today)
            return (0, $"Promo code {code} expired on {(string)p["until"]}", 0);
        if (p["city"] != null && (int)p["city"] != Id(city))
            return (0, $"Promo code {code} is not valid in {Loc(city["name"], "en")}", 0);
        if (u != null && u.Promos.Contains((string)p["code"]))
            return (0, $"Promo code {code} has already been used", 0);
        return (1, $"Promo code {code}: {(int)p["discount"]}% off your next ride", (int)p["discount"]);
    }

    public Reply CheckPromocode(Req r)
    {
        var (status, message, _) = Promo(U(r), City(r), r["promocode"]);
        return Json(new JsonObject { ["Status"] = status, ["Message"] = message });
    }

    public Reply Banner(Req r)
    {
        var u = U(r);
        var at = At(r["coox"], r["cooy"]);
        var city = City(r, at);
        var text = "";
        if (r.Query.ContainsKey("end_addr"))
        {
            if (PlaceOf(r["addr"], at, city, u) is { } start && PlaceOf(r["end_addr"], At(r["finx"], r["finy"]), city, u) is { } end)
            {
                var car = CarType(city, r);
                var price = PriceOf(car, Km(start, end), r["conditioner"] == "1", r["animal"] == "1", Surge(city), 0);
                text = $"{Loc(car["title"], r["lang"])} to {end.Name}: about {price}, {F1(Km(start, end))} km";
            }
        }
        else if (at != null)
        {
            var free = Free(city).ToList();
            text = free.Count == 0 ? "No free cars nearby right now"
                : $"{free.Count} free car{(free.Count == 1 ? "" : "s")} nearby" + (r["nocartime"] == "1" ? "" : $", the nearest in {Eta(free, at)} min");
        }
        if (r["nototime"] != "1" && u != null && _orders.Where(x => x.User == u && x.Closed == null && x.Due != null).MinBy(x => x.Due) is { } pre)
            text += $" (taxi booked for {pre.Due:HH:mm})";
        return Ok(text);
    }

    public Reply CarTime(Req r)
    {
        if (At(r["coox"], r["cooy"]) is not { } at)
            return Ok("");
        var city = City(r, at);
        var free = Free(city).ToList();
        return Ok(free.Count == 0 || !Inside(city, at) ? "" : $"{Eta(free, at)} min");
    }

    static DateTime? DueAt(string hhmm)
    {
        if (!TimeSpan.TryParseExact(hhmm, @"hh\:mm", Inv, out var time))
            return null;
        var due = DateTime.Today + time;
        return due <= DateTime.Now ? due.AddDays(1) : due;
    }

    public Reply MakeOrder(Req r)
    {
        if (U(r) is not { } u)
            return NoCookie;
        var at = At(r["coox"], r["cooy"]);
        var city = City(r, at);
        var start = u.Points.Find(p => p.Id == r["prevuserpoint"]) ?? PlaceOf(r["addr"], at, city, u);
        if (start == null)
            return new(400, "no start address");
        var end = PlaceOf(r["end_addr"], At(r["finx"], r["finy"]), city, u);
        var (promo, _, discount) = r["promocode"] == "" ? (0, "", 0) : Promo(u, city, r["promocode"]);
        if (promo == 1)
            u.Promos.Add(r["promocode"].ToUpperInvariant());
        var car = CarType(city, r);
        var km = end == null ? 0 : Km(start, end);
        var o = new Order
        {
            Id = (++_lastOrder).ToString(Inv), User = u, City = city, Car = car, Start = start, End = end, Km = km,
            Comment = Unescape(r["comment"]), Created = DateTime.Now, StageAt = DateTime.Now, Due = DueAt(r["cartime"]),
            Price = PriceOf(car, km, r["conditioner"] == "1", r["animal"] == "1", Surge(city), discount)
        };
        _orders.Add(o);
        foreach (var p in new[] { start, end })
            if (p != null && p.Name != "" && !u.Points.Any(x => x.Name == p.Name))
                u.Points.Add(new Place { Id = (++_lastPoint).ToString(Inv), Name = p.Name, Lat = p.Lat, Lng = p.Lng });
        Log($"Order {o.Id} for +{u.Phone} in {Loc(city["name"], "en")}: {start.Name} -> {end?.Name ?? "(no destination)"}, "
            + $"{Loc(car["title"], "en")}, {F1(km)} km, price {o.Price}{(discount > 0 ? $" after {discount}% off" : "")}"
            + (o.Due is { } due ? $", preliminary for {due:yyyy-MM-dd HH:mm}" : ""));
        return Ok(o.Id);
    }

    static Reply CancelAnswer(string act, string mess, int money) =>
        Json(new JsonObject { ["act"] = act, ["mess"] = mess, ["money"] = money });

    // Cancelling is free while searching, costs the city's cancelfee once a driver is found, and is refused once the ride started.
    public Reply CancelOrder(Req r, string id)
    {
        if (U(r) is not { } u)
            return NoCookie;
        if (Active(u, id) is not { } o)
            return CancelAnswer("done", $"Order {id} is already cancelled or finished", 0);
        if (o.Stage >= Stage.ClientInCar)
            return CancelAnswer("no", $"The ride {id} has already started and cannot be cancelled", 0);
        var fee = o.Stage == Stage.DriverFound ? (int)o.City["cancelfee"] : 0;
        if (r["action"] != "cancel")
            return CancelAnswer("ask", fee == 0 ? $"Cancel order {id}? It is free while a car is being searched for."
                : $"The driver is on the way. Cancelling order {id} costs {fee}. Cancel?", fee);
        if ((int.TryParse(r["money"], out var money) ? money : 0) < fee)
            return CancelAnswer("ask", $"Cancelling order {id} now costs {fee}. Cancel?", fee);
        Close(o, fee == 0 ? "cancelled" : $"cancelled, {fee} charged");
        u.Balance -= fee;
        return CancelAnswer("done", fee == 0 ? $"Order {id} is cancelled" : $"Order {id} is cancelled, {fee} charged", fee);
    }

    public Reply CancelPreorder(Req r, string id)
    {
        if (Mine(r, id) is not { Closed: null, Due: not null } o)
            return Ok("Not cancelled");
        Close(o, "cancelled");
        return Ok("Cancelled");
    }

    public Reply Receipt(Req r, string id)
    {
        if (Mine(r, id) is not { } o)
            return new(404, "no such order");
        var wait = Math.Ceiling(((o.InCarAt ?? DateTime.Now) - o.Created).TotalMinutes);
        return Ok($"{wait.ToString(Inv)}\r\n{F1(o.Km)}\r\n{o.Price.ToString(Inv)}\r\n{(o.Paid ? 1 : 0)}");
    }

    public Reply RouteAddresses(Req r, string id) =>
        Mine(r, id) is { } o ? Ok($"{o.Start.Name}\r\n{o.End?.Name}") : new(404, "no such order");

    public Reply SaveRating(Req r, string id)
    {
        if (Mine(r, id) is not { Closed: null } o)
            return new(404, "no such order");
        o.Rating = r["userrating"];
        o.Tips += int.TryParse(r["addtipsuah"], out var tips) ? tips : 0;
        var complaints = r["options"].Split([',', '.'], StringSplitOptions.RemoveEmptyEntries)
            .Select(i => Loc(_feedback.AsArray().FirstOrDefault(f => (string)f["id"] == i)?["name"], "en") ?? i);
        Log($"Order {id} rated {o.Rating} by +{o.User.Phone}, tip {tips}, complaints: {string.Join("; ", complaints)}");
        if (o.Stage == Stage.OrderRequiresFeedback)
            Close(o, "rated");
        return Ok("Ok");
    }

    public Reply AddComment(Req r, string id)
    {
        if (U(r) is not { } u)
            return NoCookie;
        if (Active(u, id) is not { } o)
            return new(404, "no such order");
        o.Comment = r["text"];
        Log($"Order {id}: comment from +{u.Phone} for the driver: {o.Comment}");
        return Ok("Ok");
    }

    public Reply VoiceMessage(Req r, string id)
    {
        if (U(r) is not { } u)
            return NoCookie;
        if (Active(u, id) is not { } o)
            return new(404, "no such order");
        if (r.Form?.Files["voiceMessage"] is not { } file)
            return new(400, "no voiceMessage part");
        using var data = new MemoryStream();
        file.CopyTo(data);
        o.Voice.Add(data.ToArray());
        Log($"Order {id}: voice message {o.Voice.Count} from +{u.Phone} for driver {o.Driver?.Name ?? "(none yet)"}, {data.Length} bytes {file.ContentType}");
        return Ok("Ok");
    }

    public Reply ServiceFeedback(Req r)
    {
        var from = U(r) is { } u ? "+" + u.Phone : "an anonymous user";
        var text = Unescape(r["text"]);
        var photos = r.Form?.Files.ToList() ?? [];
        _serviceFeedback.Add((from, text, photos.Select(f => { using var s = new MemoryStream(); f.CopyTo(s); return s.ToArray(); }).ToList()));
        Log($"Service feedback #{_serviceFeedback.Count} from {from}, city {r["city"]}, app {r["version"]}: \"{text}\"; photos: "
            + (photos.Count == 0 ? "none" : string.Join(", ", photos.Select(f => $"{f.FileName} ({f.Length} bytes)"))));
        return Ok("Ok");
    }

    public Reply UserPoints(Req r) =>
        U(r) is { } u ? Ok(string.Join("\r\n", u.Points.Select(p => $"{p.Name}\r\n{p.Id}\r\n{F(p.Lat)}\r\n{F(p.Lng)}"))) : NoCookie;

    public Reply EditUserPoint(Req r)
    {
        if (U(r) is not { } u)
            return NoCookie;
        if (u.Points.Find(p => p.Id == r["upid"]) is not { } point)
            return new(404, "no such point");
        Log($"+{u.Phone} {(r["newname"] == "" ? "removed" : "renamed")} point {point.Id} \"{point.Name}\" {r["newname"]}");
        if (r["newname"] == "")
            u.Points.Remove(point);
        else
            point.Name = r["newname"];
        return Ok("Ok");
    }

    public Reply RadioList(Req r) =>
        Ok(string.Join("\r\n", (_radio[Id(City(r)).ToString(Inv)]?.AsArray() ?? []).Select(s => $"{(string)s["id"]}\r\n{(string)s["name"]}")));

    public Reply FeedbackOptions(Req r) =>
        Ok(string.Join("\r\n", _feedback.AsArray().Select(f => $"{(string)f["id"]}\r\n{Loc(f["name"], r["lang"])}")));

    public Reply SaveProfile(Req r)
    {
        if (U(r) is not { } u)
            return NoCookie;
        u.Radio = r["radio"] == "" ? "-1" : r["radio"];
        Log($"+{u.Phone} saved the profile: radio station {u.Radio}");
        return Ok("Ok");
    }

    /// <summary>A 16x16 BMP of one colour derived from the seed (driver photos, car type icons).</summary>
    public static Reply Image(string seed)
    {
        var hash = seed.Aggregate(2166136261u, (h, c) => (h ^ c) * 16777619u);
        const int side = 16, size = 54 + side * side * 3;
        var bmp = new byte[size];
        "BM"u8.CopyTo(bmp);
        BitConverter.TryWriteBytes(bmp.AsSpan(2), size);
        (bmp[10], bmp[14], bmp[18], bmp[22], bmp[26], bmp[28]) = (54, 40, side, side, 1, 24);
        for (var i = 54; i < size; i++)
            bmp[i] = (byte)(hash >> ((i - 54) % 3 * 8));
        return new Reply(200, "", "image/bmp", bmp);
    }
}
