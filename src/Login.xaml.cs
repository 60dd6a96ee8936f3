/*
 * Runs the login screen. On start it takes the server address from a cached file, or a built-in
 * default if that file is absent, and it enables OK only while both entries hold text. On click it
 * checks for internet, strips spaces, Base64-encodes the credentials into App.Parameters and
 * queries the server's MobileLogin endpoint. A {"msg"...} reply is shown as an alert. A single
 * returned database logs in at once, while several fill the listdb picker. A second click then
 * takes the other branch, reusing baseUri and the DbID chosen in the picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using MellaRa.Models;
using System.Net;
using System.Net.Http;
using System.Collections.ObjectModel;
using MellaRa.Helpers;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using System.Text;
using System.IO;
using Plugin.Connectivity;
using Network = Xamarin.Essentials.Connectivity;


namespace MellaRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {

        /// <summary>
        /// Databases from the last login reply; listdb shows their names in the same order, so a
        /// picker index maps straight back into this list.
        /// </summary>
        ObservableCollection<DbItems> trends;
        /// <summary>
        /// Set on the first click and reused by the picker branch of btnOk_Clicked, which never
        /// rebuilds it.
        /// </summary>
        Uri baseUri;
        Uri myUri;
        HybridWebView hybridWebView;
        WebView browser;

        [Obsolete]
        public ICommand TapCommand => new Command<string>(OpenBrowser);
        [Obsolete]
        private void OpenBrowser(string url)
        {
            Device.OpenUri(new Uri(url));
        }

        [Obsolete]
        public Login()
        {
            try
            {
                var login = new LoginViewModel();
                BindingContext = login;
                InitializeComponent();
                // An empty DbID makes the first request send "S=" with no value, so the server
                // replies with the database list.
                App.Parameters.DbID = "";

                // The whole file content is used as the server address, read as raw text without
                // any XML parsing.
                localPath = Path.Combine(FileSystem.CacheDirectory, localFileName);
                if (!File.Exists(localPath))
                {
                    App.Parameters.ServerAddress = "http://login-server.example";
                }
                else
                {
                    App.Parameters.ServerAddress = File.ReadAllText(localPath);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        void txtUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only null disables OK, so an emptied entry ("") still leaves it enabled; the
                // error paths set the text to null to turn it off.
                if (txtUser.Text != null && txtPass.Text != null)
                {
                    btnOk.IsEnabled = true;
                }
                else
                    btnOk.IsEnabled = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        void txtPass_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (txtUser.Text != null && txtPass.Text != null)
                {
                    btnOk.IsEnabled = true;
                }
                else
                    btnOk.IsEnabled = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        private const string localFileName = "info.xml";
        private string localPath;

        async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                NetworkAccess current = Network.NetworkAccess;
                my_activity_indicator.IsRunning = true;
                if (current != NetworkAccess.Internet)
                {
                    App.Parameters.AlertMsg = App_GlobalResources.ln.msg_err_conn;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.AlertPage(), true);
                    my_activity_indicator.IsRunning = false;
                    return;
                }
                // Removes every space, so " jo hn " is sent as "john".
                txtUser.Text = txtUser.Text.Replace(" ", "");
                txtPass.Text = txtPass.Text.Replace(" ", "");

                // Base64 of the UTF-8 bytes, e.g. "ab" becomes "YWI=". That can hold '+', '/' or
                // '=', which is why EscapeDataString runs below ("YWI=" goes out as "YWI%3D").
                App.Parameters.Username = Encryptdata(txtUser.Text);
                App.Parameters.Password = Encryptdata(txtPass.Text);

                // A null ItemsSource means no database list has been shown yet, so this is the
                // first pass.
                if (listdb.ItemsSource == null)
                {
                    baseUri = new Uri(App.Parameters.ServerAddress + "/Login/MobileLogin");
                    if (App.Parameters.SelectedLang != null)
                    {
                        // The L parameter takes SelectedLang when one is set and otherwise falls
                        // back to DefaultLang.
                        myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username) + "&P=" + Uri.EscapeDataString(App.Parameters.Password) + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.SelectedLang);
                    }
                    else
                    {
                        myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username) + "&P=" + Uri.EscapeDataString(App.Parameters.Password) + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.DefaultLang);
                    }

                    // Redirects are followed up to 100 times, and a new CookieContainer is made on
                    // every click, so no cookies carry over from earlier attempts.
                    var myHandler = new RedirectHandler(new HttpClientHandler()
                    {
                        AllowAutoRedirect = true,
                        MaxAutomaticRedirections = 100,
                        CookieContainer = new CookieContainer()
                    });
                    var client = new HttpClient(myHandler);
                    var stackInfo = await client.GetStringAsync(myUri.OriginalString);
                    // Errors are told apart only by this exact prefix; any other reply is parsed
                    // as a database list.
                    if (stackInfo.StartsWith("{\"msg\""))
                    {
                        App.Parameters.AlertMsg = JsonConvert.DeserializeObject<Message>(stackInfo).msg;
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.AlertPage(), true);
                        my_activity_indicator.IsRunning = false;
                        // Clearing the password raises txtPass_TextChanged, which disables OK
                        // again.
                        txtPass.Text = null;
                        return;
                    }
                    var result = JsonConvert.DeserializeObject<List<DbItems>>(stackInfo);
                    trends = new ObservableCollection<DbItems>(result);
                    // No databases at all just stops the spinner and shows no message.
                    if (trends.Count == 1)
                    {
                        App.Parameters.DbID = trends[0].CompanyID;
                        if (App.Parameters.SelectedLang != null)
                        {
                            myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username) + "&P=" + Uri.EscapeDataString(App.Parameters.Password) + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.SelectedLang);
                        }
                        else
                        {
                            myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username) + "&P=" + Uri.EscapeDataString(App.Parameters.Password) + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.DefaultLang);
                        }
                        // The full login URL is stored in App.Parameters before MainPage is
                        // pushed.
                        App.Parameters.Url = myUri.ToString();

                        // Sent on the same client, so any cookies set by the first request go
                        // along with it; the reply text is not examined.
                        stackInfo = await client.GetStringAsync(myUri.OriginalString);
                        
                        await Navigation.PushModalAsync(new Views.MainPage());
                    }
                    else if (trends.Count > 1)
                    {
                        // With several databases the user must pick one, and the next click takes
                        // the else branch below.
                        OnGetList();
                    }
                    else
                    {
                        my_activity_indicator.IsRunning = false;
                    }
                }
                else
                {
                    var myHandler = new RedirectHandler(new HttpClientHandler()
                    {
                        AllowAutoRedirect = true,
                        MaxAutomaticRedirections = 100,
                        CookieContainer = new CookieContainer()
                    });
                    var client = new HttpClient(myHandler);
                    if (App.Parameters.SelectedLang != null)
                    {
                        myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username) + "&P=" + Uri.EscapeDataString(App.Parameters.Password) + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.SelectedLang);
                    }
                    else
                    {
                        myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username) + "&P=" + Uri.EscapeDataString(App.Parameters.Password) + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.DefaultLang);
                    }
                    // The URL is rebuilt with the DbID set by listdb_SelectedIndexChanged.
                    App.Parameters.Url = myUri.ToString();                    
                    var stackInfo = await client.GetStringAsync(myUri.OriginalString);

                    await Navigation.PushModalAsync(new Views.MainPage());
                }
            }
            catch (Exception ex)
            {
                // Any failure in the steps above lands here, including an unreachable server or a
                // reply that isn't valid JSON. It shows the server-address message and clears both
                // entries.
                var x = ex;
                App.Parameters.AlertMsg = App_GlobalResources.ln.msg_err_serverip;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.AlertPage(), true);
                my_activity_indicator.IsRunning = false;
                txtUser.Text = null;
                txtPass.Text = null;
            }
        }

        public void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
        }

        public void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
        }

        /// <summary>
        /// Plain Base64 encoding with no key, which the server can decode directly.
        /// </summary>
        private string Encryptdata(string input)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(input));
        }

        [Obsolete]
        protected async void OnGetList()
        {
            // Nothing happens when CrossConnectivity reports no connection.
            if (CrossConnectivity.Current.IsConnected)
            {
                int flag = 0;
                System.Net.WebException exc = null;
                try
                {
                    listdb.IsVisible = true;
                    btndb.IsVisible = true;
                    // Names are projected in the same order as trends, keeping picker indexes
                    // aligned with it.
                    listdb.ItemsSource = trends.Select(x => x.CompanyName).ToList();
                    // Opens the picker on the first database.
                    listdb.SelectedItem = trends[0].CompanyName;
                    // The OK button is relabelled as "continue" for the second step.
                    btnOk.Text = App_GlobalResources.ln.btn_continue;
                    if (Device.OS == TargetPlatform.Android)
                    {
                        btnOk.Margin = new Thickness(0, 30, 0, 0);
                    }
                    else if (Device.OS == TargetPlatform.iOS)
                    {
                        btnOk.Margin = new Thickness(20, 30, 0, 0);
                    }

                    // Stopping the spinner here lets the user choose a database; the
                    // single-database path never reaches this method.
                    if (trends.Count > 1)
                    {
                        my_activity_indicator.IsRunning = false;
                    }
                }
                catch (System.Net.WebException ex)
                {
                    exc = ex;
                    flag = 1;

                }
                // The exception is kept and checked after the try; only a ConnectFailure status
                // shows msg_err_server, and any other WebException status ends silently.
                if (flag == 1)
                {
                    if (exc.Status == System.Net.WebExceptionStatus.ConnectFailure)
                    {
                        App.Parameters.AlertMsg = App_GlobalResources.ln.msg_err_server;
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.AlertPage(), true);
                        my_activity_indicator.IsRunning = false;
                    }
                }

            }
        }

        void btnSetting_Clicked(object sender, EventArgs e)
        {
            // Navigate to the new page
            Navigation.PushPopupAsync(new MellaRa.Views.SettingsPopup());
        }

        void listdb_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex indexes trends directly, relying on the order set by OnGetList.
            App.Parameters.DbID = trends[listdb.SelectedIndex].CompanyID;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Tells subscribers that landscape may be allowed again once this page is left.
            MessagingCenter.Send (this, "AllowLandscape");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Tells subscribers to keep this page out of landscape while it is visible.
            MessagingCenter.Send (this, "PreventLandscape");



        }



    }
}
