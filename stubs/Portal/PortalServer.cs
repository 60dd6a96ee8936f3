// Stands in for the weld-monitoring web portal that the MellaRa app talks to: the endpoints the app calls.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using static Portal.Texts;

namespace Portal;

public static class PortalServer
{
    public const string Cookie = "PortalSession";

    public static WebApplication Create(string[] args) => Build(args ?? [], null);

    // Test style: Create("http://127.0.0.1:0"), StartAsync, then read app.Urls for the bound address.
    public static WebApplication Create(string url = null) => Build([], url);

    static WebApplication Build(string[] args, string url)
    {
        var b = WebApplication.CreateBuilder(args);
        if (!string.IsNullOrEmpty(url))
        {
            b.WebHost.UseUrls(url);
        }
        b.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft", LogLevel.Warning);
        b.Services.AddSingleton<PortalData>();
        b.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
        });
        var app = b.Build();
        var data = app.Services.GetRequiredService<PortalData>();

        static string Q(HttpContext c, string key) => c.Request.Query[key].ToString();
        static string Loc(HttpContext c) => Q(c, "s") is { Length: > 0 } s ? s : "0";
        static IResult Html(string html, int status = 200) => Results.Content(html, "text/html; charset=utf-8", Encoding.UTF8, status);
        static IResult Msg(string lang, string key) => Results.Json(new { msg = T(lang, key) });
        static string Link(Robot r) => $"<a href=\"/Welding/MobileMonitor?id={Uri.EscapeDataString(r.Id)}\">{H(r.Name)}</a>";

        IResult Auth(HttpContext c, Func<Session, Company, string, IResult> f)
        {
            var s = data.Find(c.Request.Cookies[Cookie]);
            return s == null ? Results.Redirect("/Login/Index") : f(s, data.Companies[s.Company], s.Lang);
        }

        IResult CompanyList(User u, string active) => Results.Json(u.Companies.Select(id =>
            new { CompanyID = id, CompanyName = data.Companies[id].Name, Active = id == active ? "selected" : "" }));

        string LocLine(Company co, string lang, string locId) =>
            $"{T(lang, "location")}: {(locId == "0" ? T(lang, "all") : co.Loc(locId)?.Name ?? locId)}";

        // Heading names the page and company; items are HTML.
        IResult Show(Company co, string lang, string page, string line, IEnumerable<string> items) =>
            Html(Page(T(lang, page), $"{T(lang, page)} — {co.Name}", line, items.DefaultIfEmpty(H(T(lang, "none")))));

        IResult Robots(Company co, string lang, string page, string line, List<Robot> list) =>
            Show(co, lang, page, $"{line}{T(lang, "robots")}: {list.Count}", list.Select(r => $"{Link(r)} — {H(T(lang, r.Status))}"));

        IResult Welds(Company co, string lang, string line, IEnumerable<Robot> list)
        {
            var items = list.SelectMany(r => r.Welds.Select(w => $"{H(w.Id)} — {H(w.Date)} — {Link(r)} — "
                + $"{H(T(lang, "seam"))} {H(w.Seam)} — {H(T(lang, w.Ok ? "ok" : "nok"))}")).ToList();
            return Show(co, lang, "details", $"{line}{T(lang, "ops")}: {items.Count}", items);
        }

        app.MapGet("/Login/Index", (HttpContext c) =>
        {
            var l = Lang(Q(c, "L"));
            return Html(Page(T(l, "login"), T(l, "login"), T(l, "loginText"), []));
        });

        app.MapGet("/Login/MobileLogin", (HttpContext c) =>
        {
            var lang = Lang(Q(c, "L"));
            var (name, pw, company) = (Decode(Q(c, "U")), Decode(Q(c, "P")), Q(c, "S"));
            if (name == null || !data.Users.TryGetValue(name, out var u) || u.Password != pw)
            {
                return Msg(lang, "badLogin");
            }
            if (company == "")
            {
                return CompanyList(u, u.LastCompany);
            }
            if (!u.Companies.Contains(company))
            {
                return Msg(lang, "badCompany");
            }
            u.LastCompany = company;
            c.Response.Cookies.Append(Cookie, data.Open(u, company, lang), new CookieOptions { Path = "/", HttpOnly = true });
            return Results.Redirect("/Welding/MobileWelding");
        });

        app.MapGet("/Login/MobileLogout", (HttpContext c) =>
        {
            if (c.Request.Cookies[Cookie] is string id)
            {
                data.Sessions.TryRemove(id, out _);
                c.Response.Cookies.Delete(Cookie, new CookieOptions { Path = "/" });
            }
            return Results.Text("OK");
        });

        app.MapGet("/Login/MobileLanguage", () => Results.Json(new[]
            { new { LanguageName = "Türkçe", LanguageCode = "tr-TR" }, new { LanguageName = "English", LanguageCode = "en-US" } }));

        app.MapGet("/Login/MobileCompany", (HttpContext c) => Auth(c, (s, co, lang) => CompanyList(data.Users[s.User], s.Company)));

        app.MapGet("/Login/MobileSwitchCmp", (HttpContext c) => Auth(c, (s, co, lang) =>
        {
            var u = data.Users[s.User];
            if (u.Companies.Contains(Q(c, "s")))
            {
                s.Company = u.LastCompany = Q(c, "s");
            }
            return Results.Redirect("/Welding/MobileWelding");
        }));

        app.MapGet("/Login/MobileChangePassword", (HttpContext c) => Auth(c, (s, co, lang) =>
        {
            var u = data.Users[s.User];
            var (old, pw, again) = (Decode(Q(c, "s1")), Decode(Q(c, "s2")), Decode(Q(c, "s3")));
            var error = old != u.Password ? "badOld" : string.IsNullOrEmpty(pw) ? "emptyNew" : pw != again ? "mismatch" : null;
            if (error == null)
            {
                u.Password = pw;
            }
            return Msg(lang, error ?? "pwdOk");
        }));

        app.MapGet("/Welding/GetLocList", (HttpContext c) => Auth(c, (s, co, lang) => Results.Json(co.Locations.Select((l, i) =>
        {
            var name = l.Id == "0" ? T(lang, "all") : l.Name;
            var type = l.Id == "0" ? "all" : l.ParentId == "0" ? "area" : "line";
            var status = co.At(l.Id).Count().ToString();
            return new { id = l.Id, pId = l.ParentId, name, type, open = "true", icon = "", title = name, status, Ord = i.ToString() };
        }))));

        app.MapGet("/Welding/MobileWelding", (HttpContext c) => Auth(c, (s, co, lang) =>
        {
            var q = Q(c, "s");
            bool Has(string text) => text.Contains(q, StringComparison.OrdinalIgnoreCase);
            var list = co.Robots.Where(r => Has(r.Name) || Has(co.Loc(r.Loc).Name)).ToList();
            return Robots(co, lang, "welding", q == "" ? "" : $"{T(lang, "search")}: {q} — ", list);
        }));

        app.MapGet("/Welding/MobileDetail", (HttpContext c) =>
            Auth(c, (s, co, lang) => Robots(co, lang, "detail", LocLine(co, lang, Loc(c)) + " — ", co.At(Loc(c)).ToList())));

        app.MapGet("/Welding/MobileMonitor", (HttpContext c) => Auth(c, (s, co, lang) =>
        {
            var r = co.Robots.FirstOrDefault(x => x.Id.Equals(Q(c, "id"), StringComparison.OrdinalIgnoreCase));
            if (r == null)
            {
                return Html(Page(T(lang, "monitor"), $"{T(lang, "monitor")} — {co.Name}", T(lang, "noRobot"), []), 404);
            }
            string Fig(string key, double v, string f, string unit) => $"{H(T(lang, key))}: {v.ToString(f, CultureInfo.InvariantCulture)} {unit}";
            return Show(co, lang, "monitor", $"{r.Name} — {LocLine(co, lang, r.Loc)}",
            [
                $"{H(T(lang, "status"))}: {H(T(lang, r.Status))}",
                Fig("current", r.Current, "0", "A"),
                Fig("voltage", r.Voltage, "0.0", "V"),
                Fig("wire", r.WireSpeed, "0.0", "m/min"),
                Fig("gas", r.GasFlow, "0", "l/min"),
            ]);
        }));

        app.MapGet("/WeldingDetails/MobileWeldingDetails", (HttpContext c) => Auth(c, (s, co, lang) => Welds(co, lang, "", co.Robots)));

        app.MapGet("/WeldingDetails/MobileDetail", (HttpContext c) =>
            Auth(c, (s, co, lang) => Welds(co, lang, LocLine(co, lang, Loc(c)) + " — ", co.At(Loc(c)))));

        return app;
    }

    // Base64 of UTF-8, escaped in the query: a raw '+' reaches us as a space and spoils it.
    static string Decode(string s)
    {
        var buf = new byte[s.Length];
        return s != "" && Convert.TryFromBase64String(s, buf, out var n) ? Encoding.UTF8.GetString(buf, 0, n) : null;
    }
}
