// Stands in for the weld-monitoring web portal that the MellaRa app talks to: its in-memory data.
using System.Collections.Concurrent;

namespace Portal;

public record Location(string Id, string ParentId, string Name);

public record Weld(string Id, string Date, string Seam, bool Ok);

public record Robot(string Id, string Name, string Loc, string Status, double Current, double Voltage, double WireSpeed, double GasFlow, Weld[] Welds);

public record Company(string Id, string Name, Location[] Locations, Robot[] Robots)
{
    public Location Loc(string id) => Locations.FirstOrDefault(l => l.Id == id);

    // "0" is everything; a top location also holds its lines.
    public IEnumerable<Robot> At(string locId) =>
        Robots.Where(r => locId == "0" || r.Loc == locId || r.Loc.StartsWith(locId + "-"));
}

public class User
{
    public string Name;
    public string Password;
    public string[] Companies;
    public string LastCompany;
}

public class Session
{
    public string User;
    public string Company;
    public string Lang;
}

public class PortalData
{
    public Dictionary<string, User> Users { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, Company> Companies { get; } = new();
    public ConcurrentDictionary<string, Session> Sessions { get; } = new();

    public PortalData()
    {
        AddCompany("101", "Demir Otomotiv A.Ş.", ["Gövde Hattı", "Gövde Hattı 1", "Gövde Hattı 2"], ["Şasi Hattı", "Şasi Hattı 1"],
            ("DMR-KR01", "1-1", "running"), ("DMR-KR02", "1-1", "stopped"), ("DMR-KR03", "1-2", "alarm"), ("DMR-KR04", "2-1", "running"));
        AddCompany("102", "Kuzey Makine Sanayi", ["Kaynak Atölyesi", "Hücre A", "Hücre B"], ["Montaj", "Montaj Hattı"],
            ("KZY-FANUC-1", "1-1", "running"), ("KZY-FANUC-2", "1-2", "running"), ("KZY-ABB-1", "2-1", "stopped"));
        AddCompany("103", "Ege Çelik Konstrüksiyon", ["Ana Üretim", "Kiriş Hattı", "Kolon Hattı"], ["Bakım", "Test Standı"],
            ("EGE-YASKAWA-1", "1-1", "alarm"), ("EGE-YASKAWA-2", "1-2", "running"), ("EGE-OTC-1", "2-1", "stopped"));
        AddUser("ali", "Ali.2024", "101");
        AddUser("zeynep", "Mella~2025", "102", "101", "103");
    }

    void AddUser(string name, string password, params string[] companies) =>
        Users[name] = new User { Name = name, Password = password, Companies = companies.Order().ToArray(), LastCompany = companies[0] };

    // Tops are [name, line names...] with ids "1", "2", lines "1-1", "1-2"...; robots get ids R11, R12... (company 101).
    void AddCompany(string id, string name, string[] top1, string[] top2, params (string Name, string Loc, string Status)[] robots)
    {
        var locs = new List<Location> { new("0", "", null) };
        string[][] tops = [top1, top2];
        for (int t = 0; t < tops.Length; t++)
        {
            locs.Add(new($"{t + 1}", "0", tops[t][0]));
            for (int l = 1; l < tops[t].Length; l++)
            {
                locs.Add(new($"{t + 1}-{l}", $"{t + 1}", tops[t][l]));
            }
        }
        var list = robots.Select((r, k) =>
        {
            var (on, rid) = (r.Status == "running" ? 1 : 0, $"{id[^1]}{k + 1}");
            var welds = Enumerable.Range(1, 3).Select(j => new Weld($"W{rid}{j}",
                $"2025-03-{10 + j} {8 + k:00}:{15 * j:00}", $"S-{k + 1}{j}", (k + j) % 4 != 0));
            return new Robot("R" + rid, r.Name, r.Loc, r.Status, on * (180 + 12 * k), on * (22.5 + k), on * (7.5 + 0.5 * k), on * (12 + k), welds.ToArray());
        }).ToArray();
        Companies[id] = new Company(id, name, locs.ToArray(), list);
    }

    public Session Find(string id) => id != null && Sessions.TryGetValue(id, out var s) ? s : null;

    public string Open(User u, string company, string lang)
    {
        var id = Guid.NewGuid().ToString("N");
        Sessions[id] = new Session { User = u.Name, Company = company, Lang = lang };
        return id;
    }
}
