// Stands in for the weld-monitoring web portal that the MellaRa app talks to: its texts in two languages.
using System.Text.Encodings.Web;
using System.Text.Unicode;

namespace Portal;

public static class Texts
{
    static readonly Dictionary<string, (string Tr, string En)> All = new()
    {
        ["badLogin"] = ("Kullanıcı adı veya şifre hatalı.", "Wrong user name or password."),
        ["badCompany"] = ("Bu firmaya erişim yetkiniz yok.", "You have no access to this company."),
        ["badOld"] = ("Eski şifre hatalı.", "The old password is wrong."),
        ["emptyNew"] = ("Yeni şifre boş olamaz.", "The new password cannot be empty."),
        ["mismatch"] = ("Yeni şifreler aynı değil.", "The new passwords differ."),
        ["pwdOk"] = ("Şifreniz güncellendi.", "Your password has been updated."),
        ["running"] = ("Çalışıyor", "Running"),
        ["stopped"] = ("Durdu", "Stopped"),
        ["alarm"] = ("Alarm", "Alarm"),
        ["all"] = ("Tümü", "All"),
        ["login"] = ("Giriş", "Sign in"),
        ["loginText"] = ("Lütfen giriş yapın.", "Please sign in."),
        ["welding"] = ("Kaynak İzleme", "Weld Monitoring"),
        ["detail"] = ("Konum Detayı", "Location Detail"),
        ["monitor"] = ("Robot İzleme", "Robot Monitor"),
        ["details"] = ("Kaynak Detayları", "Weld Details"),
        ["robots"] = ("Robot sayısı", "Robots"),
        ["search"] = ("Arama", "Search"),
        ["location"] = ("Konum", "Location"),
        ["ops"] = ("Kaynak işlemi sayısı", "Weld operations"),
        ["none"] = ("Kayıt bulunamadı.", "No records found."),
        ["noRobot"] = ("Robot bulunamadı.", "Robot not found."),
        ["status"] = ("Durum", "Status"),
        ["current"] = ("Akım", "Current"),
        ["voltage"] = ("Gerilim", "Voltage"),
        ["wire"] = ("Tel hızı", "Wire speed"),
        ["gas"] = ("Gaz debisi", "Gas flow"),
        ["seam"] = ("Dikiş", "Seam"),
        ["ok"] = ("Uygun", "OK"),
        ["nok"] = ("Hatalı", "Faulty"),
    };

    public static string Lang(string l) => l == "en-US" ? "en-US" : "tr-TR";

    public static string T(string lang, string key) => lang == "en-US" ? All[key].En : All[key].Tr;

    // Escapes only what HTML needs, so Turkish letters stay readable.
    static readonly HtmlEncoder Enc = HtmlEncoder.Create(UnicodeRanges.All);

    public static string H(string s) => Enc.Encode(s);

    // Title, then heading, then a line of text, then the body lines (already HTML).
    public static string Page(string title, string heading, string line, IEnumerable<string> items) =>
        $"<html><head><title>{H(title)}</title></head><body><h1>{H(heading)}</h1><p>{H(line)}</p>"
        + string.Concat(items.Select(i => $"<p>{i}</p>")) + "</body></html>";
}
