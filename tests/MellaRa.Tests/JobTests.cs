using System.IO;
using System.Linq;
using Xunit;

namespace MellaRa.Tests
{
    /// <summary>
    /// One test a job, through the phone's screen and taps. Accounts of the portal: ali is in
    /// one company, zeynep in three.
    /// </summary>
    public class JobTests : PhoneTest
    {
        [Fact]
        public void Start_OpensLogin_WithTheStylesOfTheScreenSize()
        {
            Assert.StartsWith("== Login ==", Start());
            Assert.Contains(GeneralDevicesStyle.SharedInstance, Xamarin.Forms.Application.Current.Resources.MergedDictionaries);
            Assert.Contains("btnOk [button] \"Giriş\" (disabled)", Start(small: true));
            Assert.Contains(SmallDevicesStyle.SharedInstance, Xamarin.Forms.Application.Current.Resources.MergedDictionaries);
            Assert.True(App.Parameters.SmallDevice);
        }

        [Fact]
        public void ServerSetting_SavesTheAddressThatTheNextLoginUses()
        {
            // With InfoFile deleted, the server entry shows the app's fallback address. Saving
            // Address there is what lets the next Start reach the test portal.
            File.Delete(InfoFile);
            Start();
            Assert.Contains("txtServer [entry] \"http://login-server.example\"", Do("tap btnSetting"));
            Assert.Contains("== Login ==", Do("type txtServer " + Address, "tap btnSave"));
            Start();
            Assert.Contains("Demir Otomotiv", SignIn("ali", "Ali.2024"));
        }

        [Fact]
        public void SignIn_WithOneCompany_OpensTheWeldingPage_WithSeveral_TheChosenOne()
        {
            Start();
            // ali belongs only to company 101, so sign-in goes straight to its welding page with
            // no company picker.
            var screen = SignIn("ali", "Ali.2024");
            Assert.Contains("== Detail", screen);
            Assert.Contains("[web] " + Address + "/Welding/MobileWelding", screen);
            Assert.Contains("Kaynak İzleme — Demir Otomotiv", screen);

            Start();
            // The portal sorts zeynep's companies by id (101, 102, 103), so picker row 2 is
            // company 103, Ege Çelik Konstrüksiyon.
            screen = SignIn("zeynep", "Mella~2025");
            Assert.Contains("listdb [picker]", screen);
            Assert.Contains("2 Ege Çelik Konstrüksiyon", screen);
            Assert.Contains("btnOk [button] \"Devam\"", screen);
            Assert.Contains("Kaynak İzleme — Ege Çelik Konstrüksiyon", Do("pick listdb 2", "tap btnOk"));

            // The same account under en-US gets the portal's English page title.
            Start(culture: "en-US");
            Assert.Contains("Weld Monitoring — Demir Otomotiv", SignIn("ali", "Ali.2024"));
        }

        [Fact]
        public void LoginLink_AsksThePhonesBrowserToOpenItsUrl()
        {
            Start();
            Assert.Contains("[browser] the phone's browser opens https://docs.microsoft.com/xamarin/", Do("link 1"));
        }

        [Fact]
        public void Menu_OpensEachPage_AndTheShownEntryAgainRefreshesIt()
        {
            Start();
            SignIn("ali", "Ali.2024");
            Assert.Contains("== Welding", Do("menu", "tap btnWelding"));
            // A second tap on the entry already shown reloads that page. The reload's URL ends in
            // a slash, which tells it apart from the first load.
            Assert.Contains("[web] " + Address + "/Welding/MobileWelding/", Do("menu", "tap btnWelding"));
            Assert.Contains("== WeldingDetails", Do("menu", "tap btnOperation"));
            Assert.Contains("[web] " + Address + "/WeldingDetails/MobileWeldingDetails/", Do("menu", "tap btnOperation"));
            Assert.Contains("== UserInfo", Do("menu", "tap btnUserInfo"));
            Assert.Contains("== Settings", Do("menu", "tap btnSetting"));
            Assert.Contains("English", Do("menu", "tap btnSetting"));
            // Each page is opened again several times. The checks below pass only if reopening a
            // page adds no second subscriber to its refresh message.
            Do("menu", "tap btnSetting", "menu", "tap btnOperation", "menu", "tap btnOperation", "menu", "tap btnUserInfo", "menu", "tap btnUserInfo", "menu", "tap btnUserInfo");
            foreach (var message in new[] { "RefreshWelding", "RefreshWeldingDetails", "RefreshUserInfo", "RefreshSettings" })
                Assert.Equal(1, Subscribers(message));
        }

        [Fact]
        public void MonitorLink_OpensWeldingInMonitorMode_AndBackReturnsToTheList()
        {
            Start();
            SignIn("ali", "Ali.2024");
            var screen = Do("link 1");
            Assert.Contains("== Welding", screen);
            // R11 is the portal's id for company 101's first robot: the last digit of the company
            // id, then the robot's place counted from one.
            Assert.Contains("/Welding/MobileMonitor?id=R11", screen);
            Assert.DoesNotContain("imgBtnSearch", screen);
            Assert.True(App.Parameters.Monitor);
            // Back leaves monitor mode, and the search button returns with the plain welding list.
            screen = Do("back");
            Assert.Contains("== Welding", screen);
            Assert.Contains("[web] " + Address + "/Welding/MobileWelding", screen);
            Assert.Contains("imgBtnSearch", screen);
            Assert.Equal(1, Subscribers("RefreshWelding"));
        }

        [Fact]
        public void Search_OpensTheBox_AndATermOpensTheFilteredList()
        {
            Start();
            SignIn("ali", "Ali.2024");
            Assert.Contains("txtSearch [entry]", Do("tap imgBtnSearch"));
            // The portal matches robot and location names without regard to case, so "kr03" finds
            // only DMR-KR03.
            var screen = Do("type txtSearch kr03", "tap imgBtnSearch");
            Assert.Contains("== WeldMonitoringLocDetail", screen);
            Assert.Contains("/Welding/MobileWelding?s=kr03", screen);
            Assert.Contains("DMR-KR03", screen);
            Assert.DoesNotContain("DMR-KR01", screen);
        }

        [Fact]
        public void LocationPopup_ListsTheTree_AndOpensTheChosenLocation()
        {
            Start();
            SignIn("ali", "Ali.2024");
            var screen = Do("tap btnLoc");
            Assert.Contains("== PopupWeldingLoc over Detail", screen);
            // Rows follow the portal's location order: 0 (all), 1, 1-1, 1-2, 2, 2-1. Deeper rows
            // are indented further.
            Assert.Contains("0 Tümü", screen);
            Assert.Contains("1  Gövde Hattı", screen);
            Assert.Contains("2     Gövde Hattı 1", screen);
            screen = Do("select listLocItem 1");
            Assert.Contains("== WeldMonitoringLocDetail", screen);
            Assert.Contains("/Welding/MobileDetail?s=1", screen);
            Assert.Contains("DMR-KR03", screen);
            Assert.DoesNotContain("DMR-KR04", screen);
            // Reopening the popup marks the location now shown with ">".
            Assert.Contains("1  > Gövde Hattı", Do("tap btnLoc"));
        }

        [Fact]
        public void Operations_ShowsItsPage_AndItsLocationPopupOpensOperationsLocDetail()
        {
            Start();
            SignIn("ali", "Ali.2024");
            // Company 101 has 4 robots with 3 welds each, so 4 × 3 = 12 operations.
            Assert.Contains("Kaynak işlemi sayısı: 12", Do("menu", "tap btnOperation"));
            Assert.Contains("== PopupWeldDetailLoc", Do("tap btnLocWeldDetail"));
            var screen = Do("select listLocItem 2");
            Assert.Contains("== OperationsLocDetail", screen);
            Assert.Contains("/WeldingDetails/MobileDetail?s=1-1", screen);
            Assert.Contains("Kaynak işlemi sayısı: 6", screen);
        }

        [Fact]
        public void UserInfoCompany_ListsThePortalsCompanies_AndSavesTheChosenOne()
        {
            Start();
            SignIn("zeynep", "Mella~2025");
            Do("tap btnOk");
            var screen = Do("menu", "tap btnUserInfo", "tap btnFont1");
            Assert.Contains("*0 Demir Otomotiv A.Ş.", screen);
            Assert.Contains("2 Ege Çelik Konstrüksiyon", screen);
            // Row 2 is company 103 because the portal sorts the list by id. Saving switches the
            // portal session to that company and reloads the welding page.
            screen = Do("select listCompany 2", "tap btnSaveCompany");
            Assert.Contains("== Detail", screen);
            Assert.Contains("Kaynak İzleme — Ege Çelik Konstrüksiyon", screen);
        }

        [Fact]
        public void UserInfoPassword_ChangeReturnsToLogin_AndTheNewPasswordSignsIn()
        {
            Start();
            SignIn("zeynep", "Mella~2025");
            // After the change the app returns to Login with the portal's pwdOk message. The
            // portal now holds the new password, so the next sign-in uses it.
            var screen = Do("tap btnOk", "menu", "tap btnUserInfo", "tap btnFont2", "type txtoldpass Mella~2025", "type txtPass Yeni.Sifre1", "type txtPassConf Yeni.Sifre1", "tap btnSavePass");
            Assert.Contains("== AlertPage over Login", screen);
            Assert.Contains("güncellendi", screen);
            Do("tap btnOk");
            SignIn("zeynep", "Yeni.Sifre1");
            Assert.Contains("Kaynak İzleme — Demir Otomotiv", Do("tap btnOk"));
        }

        [Fact]
        public void Language_English_TurnsTheAppAndThePortalEnglish()
        {
            Start();
            SignIn("zeynep", "Mella~2025");
            var screen = Do("tap btnOk", "menu", "tap btnSetting");
            Assert.Contains("0  Türkçe", screen);
            Assert.Contains("1  English", screen);
            screen = Do("select ListLang 1");
            Assert.Contains("TitleTxt: \"Weld Monitoring\"", screen);
            // Four robots means company 101 is open; companies 102 and 103 have three robots each.
            Assert.Contains("Robots: 4", screen);
            Assert.Contains("btnLogout [button] \"Logout\"", Do("menu"));
        }

        [Fact]
        public void Logout_ReturnsToLogin()
        {
            Start();
            SignIn("ali", "Ali.2024");
            Assert.StartsWith("== Login ==", Do("menu", "tap btnLogout"));
        }

        [Fact]
        public void SessionEnded_APageSentToTheSignInReturnsToLogin()
        {
            Start();
            SignIn("ali", "Ali.2024");
            ((global::Portal.PortalData)Portal.Services.GetService(typeof(global::Portal.PortalData))).Sessions.Clear();
            var screen = Do("menu", "tap btnOperation");
            Assert.StartsWith("== Login ==", screen);
        }
    }
}
