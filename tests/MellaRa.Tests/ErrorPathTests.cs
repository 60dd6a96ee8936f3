using System.Net;
using System.Net.Sockets;
using System.IO;
using Xunit;

namespace MellaRa.Tests
{
    /// <summary>
    /// The error paths that the jobs rest on; the alert's two ways to close ride along.
    /// </summary>
    public class ErrorPathTests : PhoneTest
    {
        [Fact]
        public void WrongPassword_ShowsThePortalsMessage_ClearsThePassword_OkClosesTheAlert()
        {
            Start();
            // "yanlis" is not ali's password "Ali.2024", so the portal answers with its badLogin
            // message, in Turkish because no language was chosen.
            var screen = SignIn("ali", "yanlis");
            Assert.Contains("== AlertPage over Login", screen);
            Assert.Contains("alertMsg: \"Kullanıcı adı veya şifre hatalı.\"", screen);
            screen = Do("tap btnOk");
            Assert.StartsWith("== Login ==", screen);
            Assert.Contains("txtUser [entry] \"ali\"", screen);
            // The user name survives the closed alert, but the password entry is back to its
            // placeholder.
            Assert.Contains("txtPass [entry] (Şifre)", screen);
        }

        [Fact]
        public void Offline_ShowsTheConnectionMessage_ABackgroundTapClosesTheAlert()
        {
            Start(offline: true);
            var screen = SignIn("ali", "Ali.2024");
            Assert.Contains("alertMsg: \"İnternet bağlantısı yok.", screen);
            Assert.StartsWith("== Login ==", Do("outside"));
        }

        [Fact]
        public void NoPortalAtTheAddress_ShowsTheServerMessage_AndClearsBothFields()
        {
            // Port 0 makes the OS hand out a free loopback port; stopping the listener before
            // Start leaves nothing listening on the address written to InfoFile.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            File.WriteAllText(InfoFile, "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            Start();
            var screen = SignIn("ali", "Ali.2024");
            Assert.Contains("alertMsg: \"Sunucuya bağlanılamadı.", screen);
            screen = Do("tap btnOk");
            // Unlike a wrong password, a server failure clears the user name as well.
            Assert.Contains("txtUser [entry] (Kullanıcı adı)", screen);
            Assert.Contains("txtPass [entry] (Şifre)", screen);
        }

        [Fact]
        public void RefusedPasswordChange_ShowsItsMessage_ClearsTheFields_AndStaysOnThePage()
        {
            Start();
            SignIn("ali", "Ali.2024");
            // Both new passwords match, so only the wrong old password makes the portal refuse the
            // change; it checks the old password first and answers with badOld.
            var screen = Do("menu", "tap btnUserInfo", "tap btnFont2", "type txtoldpass yanlis", "type txtPass a", "type txtPassConf a", "tap btnSavePass");
            Assert.Contains("alertMsg: \"Eski şifre hatalı.\"", screen);
            screen = Do("tap btnOk");
            Assert.StartsWith("== UserInfo", screen);
            Assert.Contains("txtoldpass [entry] (Eski şifre)", screen);
            Assert.Contains("txtPassConf [entry] (Yeni şifre (tekrar))", screen);
        }

        [Fact]
        public void PortalGone_EachCallShowsTheServerMessage_AndTheAppGoesOn()
        {
            Start();
            SignIn("ali", "Ali.2024");
            Do("menu", "tap btnSetting");
            // Blocks until the portal has stopped, so every later step meets a portal that is
            // gone.
            System.Threading.Tasks.Task.Run(() => Portal.StopAsync()).GetAwaiter().GetResult();
            // The expected text is read from the app's resources at each check rather than written
            // out, because the language switch below turns the app English.
            void Gone(string screen) => Assert.Contains("alertMsg: \"" + MellaRa.App_GlobalResources.ln.msg_err_server + "\"", screen);
            Gone(Do("select ListLang 1"));
            Gone(Do("tap btnOk", "menu", "tap btnSetting"));
            Assert.DoesNotContain("[running]", Do("tap btnOk"));
            Gone(Do("menu", "tap btnUserInfo", "tap btnFont1"));
            Assert.DoesNotContain("[running]", Do("tap btnOk"));
            Gone(Do("tap btnFont2", "type txtoldpass Ali.2024", "type txtPass a", "type txtPassConf a", "tap btnSavePass"));
            // The English placeholder shows that the language chosen at the first step took hold
            // in the app, although that step's call to the portal failed.
            Assert.Contains("txtoldpass [entry] (Old password)", Do("tap btnOk"));
            Gone(Do("menu", "tap btnOperation", "tap btnLocWeldDetail"));
            Assert.DoesNotContain("[running]", Do("tap btnOk"));
            Gone(Do("outside", "menu", "tap btnWelding", "tap btnLoc"));
            Assert.DoesNotContain("[running]", Do("tap btnOk"));
            Gone(Do("outside", "menu", "tap btnLogout"));
            // After a logout that could not reach the portal, closing the alert leaves the Master
            // page, not Login.
            Assert.StartsWith("== Master", Do("tap btnOk"));
        }
    }
}
