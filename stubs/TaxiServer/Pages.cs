// Stands in for the taxi backend's web pages: plain HTML saying what each page is and echoing what it was asked for; the account page links to the card payment gateway.
using System.Net;

namespace TaxiServer;

sealed partial class Backend
{
    public Reply Page(Req r)
    {
        var (u, lang, at) = (U(r), r["lang"], At(r["coox"], r["cooy"]));
        var city = City(r, at);
        var cityName = Loc(city["name"], lang);
        var order = r.Seg is ["taxiorder", var orderId, _] ? _orders.Find(x => x.Id == orderId) : null;
        var menu = _config["menuitems"].AsArray()
            .FirstOrDefault(m => string.Join("/", ((string)m["url"]).Split('/', StringSplitOptions.RemoveEmptyEntries)) == string.Join("/", r.Seg));
        var who = u == null ? "not signed in" : $"signed in as +{u.Phone}";
        var (title, text) = r.Seg switch
        {
            _ when menu != null => (Loc(menu["title"], lang), $"Menu page of {cityName}, {who}"),
            ["taxiorder", _, _] when order == null => (null, null),
            ["root", "mainmap"] => ("Main map", $"Map of {cityName}" + (at == null ? "" : $" centred on {F(at.Lat)}, {F(at.Lng)}")
                + (At(r["finx"], r["finy"]) is { } fin ? $", destination {F(fin.Lat)}, {F(fin.Lng)}" : "") + $", {who}"),
            ["taxiorder", var id, "webview2019searching"] => ("Searching for a car", Describe(order, id)),
            ["taxiorder", var id, "webview2019driver"] => ("Your driver", Describe(order, id)),
            ["taxiorder", var id, "share"] => ("Shared ride", Describe(order, id)),
            ["taxiorder", var id, "payios"] => ("Card payment", Pay(order, id, r["addtipsuah"])),
            ["root", "enterfinish"] => ("Where to?", $"Choose the destination in {cityName} from \"{r["addr"]}\""
                + (r["end_addr"] == "" ? "" : $", now \"{r["end_addr"]}\"")),
            ["delivery", "webview"] => (Loc(city["deliverytitle"], lang) is { Length: > 0 } t ? t : "Delivery",
                $"Restaurants delivering in {cityName}" + (r["rshow"] == "" ? "" : $", restaurant {r["rshow"]} {r["rurl"]}")),
            ["cargo", "webview"] => (Loc(city["cargotaxiname"], lang), $"Order a cargo car in {cityName}, {who}"),
            ["terminals", "webview2024"] => ("Account and cards", Account(u)),
            ["terminals", "popolnenie-v-terminalah", "iosnew"] => ("Top up in terminals", Account(u)),
            ["ordershistory", ..] => ("Order history", u == null ? who : string.Join("; ",
                _orders.Where(x => x.User == u).Select(x => $"{x.Id}: {x.Start.Name} -> {x.End?.Name}, {x.Price}, {x.Closed ?? x.Stage.ToString()}"))),
            ["family", ..] => ("Family account", u == null ? who : $"Family rides paid from the account of +{u.Phone}"),
            ["forbusiness", ..] => ("For business", $"Corporate rides in {cityName} with monthly invoices"),
            ["cashback", ..] => ("Cashback", u == null ? who
                : $"Cashback of +{u.Phone}: {_orders.Where(x => x.User == u && x.Closed == "rated").Sum(x => x.Price) * 5 / 100} (5% of rated rides)"),
            ["sharebonus", ..] => ("Share bonus", (u == null ? who : $"Your invite code is FRIEND{u.Phone[^4..]}. ") + Loc(city["bonustext"], lang)),
            ["calcprice", "webview2019"] => ("Tariffs", $"Tariffs of {cityName}: " + string.Join("; ", city["cartypes"].AsArray().Select(c =>
                $"{Loc(c["title"], lang)} {(int)c["base"]} + {(int)c["perkm"]}/km, at least {(int)c["min"]}"))),
            ["oferta"] => ("Public offer", "The terms on which the taxi service carries passengers"),
            _ => (null, null)
        };
        var link = r.Seg is ["terminals", _] && u != null ? $"<p><a href=\"https://pay.mbnk.example/topup/?phone={u.Phone}\">Top up by card</a></p>" : "";
        return title == null
            ? new(404, Html("Not found", "There is no such page", r), "text/html; charset=utf-8")
            : new(200, Html(title, text, r, link), "text/html; charset=utf-8");
    }

    static string Describe(Order o, string id) =>
        $"Order {id} from {o.Start.Name} to {o.End?.Name ?? "(not set)"}: {o.Closed ?? o.Stage.ToString()}"
          + (o.Driver == null ? "" : $", driver {o.Driver.Name}, {o.Driver.Phone}, {o.Driver.Car}") + $", price {o.Price}";

    static string Account(User u) => u == null ? "not signed in" : $"Phone +{u.Phone}, balance {u.Balance}" + (u.Card == "" ? ", no card" : $", card *{u.Card}");

    static string Pay(Order o, string id, string tips)
    {
        if (o.Paid)
            return $"Order {id} is already paid";
        if (o.Stage < Stage.OrderRequiresFeedback || o.Closed?.StartsWith("cancelled") == true)
            return $"Order {id} has nothing to pay yet: {o.Closed ?? o.Stage.ToString()}";
        o.Tips += int.TryParse(tips, out var t) ? t : 0;
        o.Paid = true;
        Log($"Order {id}: {o.Price} + tip {t} paid by card on the payment page");
        return $"Order {id}: {o.Price} + tip {t} paid";
    }

    static string Html(string title, string text, Req r, string link = "") =>
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{E(title)}</title></head><body><h1>{E(title)}</h1><p>{E(text)}</p>{link}"
        + $"<p>Asked for {E(r.Host)}{E(r.Path)} with:</p><ul>"
        + string.Concat(r.Query.Select(q => $"<li>{E(q.Key)} = {E(q.Value)}</li>")) + "</ul></body></html>";

    static string E(string s) => WebUtility.HtmlEncode(s);
}
