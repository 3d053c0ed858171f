// Stands in for the taxi backend: the HTTPS/HTTP host on 127.0.0.1 and the routes the app calls.
using System.Security.Cryptography.X509Certificates;

namespace TaxiServer;

public static class Program
{
    public static void Main(string[] args) =>
        Create(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("TAXI_SERVER_URLS")).Run();

    /// <summary>urls: ';'-separated, default "https://127.0.0.1:443;http://127.0.0.1:80".</summary>
    public static WebApplication Create(string urls = null)
    {
        var dir = AppContext.BaseDirectory;
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = dir });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls((string.IsNullOrEmpty(urls) ? "https://127.0.0.1:443;http://127.0.0.1:80" : urls).Split(';'));
        builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h =>
            h.ServerCertificate = X509Certificate2.CreateFromPemFile(Path.Combine(dir, "taxi.pem"), Path.Combine(dir, "taxi.key"))));
        var app = builder.Build();
        var backend = new Backend(Path.Combine(dir, "data"));
        app.Lifetime.ApplicationStarted.Register(() => Backend.Log("taxi server listening on " + string.Join(", ", app.Urls)));
        app.Run(async ctx =>
        {
            var r = ctx.Request;
            IFormCollection form = null;
            try
            {
                form = r.HasFormContentType ? await r.ReadFormAsync() : null;
            }
            catch (InvalidDataException)
            {
                // A multipart body without parts (an empty MultipartFormDataContent) carries no fields.
            }
            var req = new Req(r.Host.Host, r.Path.Value, r.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries), r.Query, form);
            Reply reply;
            lock (backend)
            {
                backend.Tick();
                reply = Route(backend, r.Method, req);
            }
            var shown = reply.Bytes != null ? $"[{reply.Bytes.Length} bytes]" : reply.Text.Length > 120 ? reply.Text[..120] + "..." : reply.Text;
            Backend.Log($"{r.Method} {r.Scheme}://{r.Host}{r.Path}{r.QueryString} -> {reply.Code} {shown}");
            ctx.Response.StatusCode = reply.Code;
            ctx.Response.ContentType = reply.Type;
            if (reply.Bytes != null)
                await ctx.Response.Body.WriteAsync(reply.Bytes);
            else
                await ctx.Response.WriteAsync(reply.Text);
        });
        return app;
    }

    static Reply Route(Backend b, string method, Req r) => (method, r.Seg) switch
    {
        ("GET", ["root", "cities"]) => b.Config(r),
        ("GET", ["promocodes", "check"]) => b.CheckPromocode(r),
        ("GET", ["root", "Sajt", "getuserstatusjson3"]) => b.UserStatus(r),
        ("GET", ["newclient"]) => b.SendSms(r),
        ("GET", ["newclient", "sendcall"]) => b.SendCall(r),
        ("GET", ["newclient", "checkcall"]) => b.CheckCall(r),
        ("GET", ["newclient", "checkcode"]) => b.CheckCode(r),
        ("GET", ["telegram", "sendcode"]) => b.SendTelegram(r),
        ("GET", ["geo", "getaddrbycoo"]) => b.AddressAt(r),
        ("GET", ["geo", "clientcoo"]) => b.PinnedAddressAt(r),
        ("GET", ["geo", "getcoobyaddr"]) => b.PositionOf(r),
        ("GET", ["geo", "fuzzy2coos"]) => b.Search(r),
        ("GET", ["makeorder", "done"]) => b.MakeOrder(r),
        ("GET", ["taxiorder", var id, "cancelapi"]) => b.CancelOrder(r, id),
        ("GET", ["taxiorder", var id, "cancel"]) => b.CancelPreorder(r, id),
        ("GET", ["taxiorder", var id, "rate"]) => b.Receipt(r, id),
        ("GET", ["taxiorder", var id, "finaddr"]) => b.RouteAddresses(r, id),
        ("GET", ["taxiorder", var id, "saverating"]) => b.SaveRating(r, id),
        ("GET", ["taxiorder", var id, "addcomment"]) => b.AddComment(r, id),
        ("POST", ["taxiorder", var id, "sendvoicemessage"]) => b.VoiceMessage(r, id),
        ("POST", ["feedback", "app"]) => b.ServiceFeedback(r),
        ("GET", ["userpoints", "coos"]) => b.UserPoints(r),
        ("GET", ["userpoints", "edit"]) => b.EditUserPoint(r),
        ("GET", ["root", "curinfo"]) => b.Banner(r),
        ("GET", ["root", "cartime"]) => b.CarTime(r),
        ("GET", ["root", "radiolist"]) => b.RadioList(r),
        ("GET", ["root", "feedbackoptions"]) => b.FeedbackOptions(r),
        ("GET", ["saveprofile"]) => b.SaveProfile(r),
        ("GET", ["calcprice", "coos"]) => b.CalcPrice(r),
        ("GET", ["img", var kind]) => Backend.Image(kind + r["id"]),
        ("GET", _) => b.Page(r),
        _ => new Reply(405, "method not allowed")
    };
}

sealed record Req(string Host, string Path, string[] Seg, IQueryCollection Query, IFormCollection Form)
{
    public string this[string key] => Query[key].FirstOrDefault() ?? "";
}

sealed record Reply(int Code, string Text, string Type = "text/plain; charset=utf-8", byte[] Bytes = null);
