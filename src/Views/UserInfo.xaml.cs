/*
 * Account page where the user switches the active company or changes the password, both through
 * the server's /Login endpoints. Two pairs of arrow buttons work as an accordion: opening one
 * panel (stack1 for companies, stack2 for password) closes the other, and opening the company
 * panel reloads the list. Each network action first replays the stored credentials, DbID and
 * language to MobileLogin on a new HttpClient with its own CookieContainer, then calls the second
 * endpoint on that same client, so the second request carries any cookies the login set. The
 * "RefreshUserInfo" message resets the panels and password fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MellaRa.Helpers;
using MellaRa.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System.Text;
using static MellaRa.App.Parameters;

namespace MellaRa.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInfo : ContentPage {
        /// <summary>
        /// Items from the last company fetch; GetCompanyList replaces it on every load.
        /// </summary>
        ObservableCollection<DbItems> trends;
        /// <summary>
        /// Scratch URIs reused by GetCompanyList and btnSavePass_Clicked; each call overwrites
        /// them, so no value carries between calls.
        /// </summary>
        Uri baseUri;
        Uri myUri;
        /// <summary>
        /// Null until a list item is selected; a null concatenates as empty, so saving without a
        /// selection sends "s=" with no value.
        /// </summary>
        string _selectedID;
        /// <summary>
        /// Only one of the two views is created, chosen by platform in btnSaveCompany_Clicked, and
        /// OnNavigated dereferences the matching one.
        /// </summary>
        private HybridWebView hybridWebView;
        private WebView browser;
        public UserInfo() {
            InitializeComponent();
            listCompany.ItemTemplate = CreateCompanyTemplate();
            BindingContext = this;
            // The subscriber key is Application.Current, which is shared by every instance, so
            // unsubscribing first leaves only the newest page's handler attached instead of
            // accumulating one per construction.
            MessagingCenter.Unsubscribe<App>(Application.Current, "RefreshUserInfo");
            MessagingCenter.Subscribe<App>(Application.Current, "RefreshUserInfo", (sender) => {
                Refresh();
               
            });
            // Both buttons of a pair share one handler, which toggles on the panel's visibility
            // rather than on which button was pressed.
            btnFont1.Clicked += button1_Clicked;
            btnFont1up.Clicked += button1_Clicked;
            btnFont2.Clicked += button2_Clicked;
            btnFont2up.Clicked += button2_Clicked;
        }
        /// <summary>
        /// When another page is current, a new UserInfo is navigated to, but the reset below still
        /// runs on this instance, not on the new one.
        /// </summary>
        public async void Refresh() {
            App.MasterDetail.IsPresented = false;
            // The CurrentPage check keeps a repeated message from navigating to a second copy of
            // the page.
            if (App.Parameters.CurrentPage != typeof(UserInfo)) {
                App.Parameters.CurrentPage = typeof(UserInfo);
                await App.NavigateMasterDetail(new UserInfo());
            }
            stack1.IsVisible = false;
            stack2.IsVisible = false;
            btnFont1.IsVisible = true;
            btnFont1up.IsVisible = false;
            btnFont2.IsVisible = true;
            btnFont2up.IsVisible = false;
            txtoldpass.Text = "";
            txtPass.Text = "";
            txtPassConf.Text = "";
        }

        private void listCompany_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
            DbItems selection = e.SelectedItem as DbItems;

            var item = selection;
            // ItemSelected also fires with null when the selection is cleared, and that case is
            // ignored.
            if (item == null) {
                return;
            }
            _selectedID = item.CompanyID;
            // DbID changes immediately on selection, before Save is pressed, so the next login
            // replay in this page already sends the new ID.
            App.Parameters.DbID = _selectedID;


        }
        private async void btnSaveCompany_Clicked(object sender, EventArgs e) {
            string s = _selectedID;
            // The ID is appended without escaping, unlike the username and password in the login
            // URLs.
            App.Parameters.Url = App.Parameters.ServerAddress +"/Login/MobileSwitchCmp?s="+ s;
            // Only Android and iOS get a web view; on any other platform the content stays as it
            // is, but the modal push below still runs.
            if (Device.OS == TargetPlatform.Android) {
                hybridWebView = new HybridWebView() {
                    IsVisible = false,
                    Uri = App.Parameters.Url,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("2c3043"),
                };
                hybridWebView.Navigating += OnNavigating;
                hybridWebView.Navigated += OnNavigated;
                // Replaces the whole page content; the view stays hidden until OnNavigated reveals
                // it.
                this.Content = hybridWebView;
            } else if (Device.OS == TargetPlatform.iOS) {
                browser = new WebView() {
                    IsVisible = false,
                    Source = App.Parameters.Url,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("2c3043")
                };
                browser.Navigating += OnNavigating;
                browser.Navigated += OnNavigated;

                this.Content = browser;
            }
            // The modal MainPage is pushed without waiting for the web view to finish loading.
            await Navigation.PushModalAsync(new MainPage());
            App.Parameters.CurrentPage = typeof(Detail);
        }
        public void OnNavigating(object sender, WebNavigatingEventArgs e) {
            // Runs on every navigation, including each redirect, so the loading page can be shown
            // several times before one hide.
            DependencyService.Get<ILodingPageService>().InitLoadingPage(new LoadingIndicatorPage());
            DependencyService.Get<ILodingPageService>().ShowLoadingPage();
        }
        public void OnNavigated(object sender, WebNavigatedEventArgs e) {
            if (Device.OS == TargetPlatform.Android) {
                hybridWebView.IsVisible = true;
            } else if (Device.OS == TargetPlatform.iOS) {
                browser.IsVisible = true;
            }

            DependencyService.Get<ILodingPageService>().HideLoadingPage();
        }
        /// <summary>
        /// Because this is async void, button1_Clicked cannot await or catch it, so all failures
        /// are handled in the catch below.
        /// </summary>
        public async void GetCompanyList() {
            try {
                baseUri = new Uri(App.Parameters.ServerAddress + "/Login/MobileLogin");
                if (App.Parameters.SelectedLang != null) {
                    // The relative "?U=…" reference resolves against baseUri, keeping its path and
                    // supplying the query; only the username and password are escaped, and
                    // SelectedLang falls back to DefaultLang.
                    myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username) + "&P=" + Uri.EscapeDataString(App.Parameters.Password) + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.SelectedLang);
                }
                else {
                    myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username) + "&P=" + Uri.EscapeDataString(App.Parameters.Password) + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.DefaultLang);
                }
                var handler = new RedirectHandler(new HttpClientHandler() {
                    AllowAutoRedirect = true,
                    MaxAutomaticRedirections = 100,
                    CookieContainer = new CookieContainer()
                });
                HttpClient client = new HttpClient(handler);

                // The response body is discarded; the call only establishes the session in this
                // client's cookie container.
                await client.GetStringAsync(myUri.OriginalString);

                baseUri = new Uri(App.Parameters.ServerAddress + "/Login/MobileCompany");
                var jsonresult = await client.GetStringAsync(baseUri.OriginalString);

                var searchResults = JsonConvert.DeserializeObject<List<DbItems>>(jsonresult);
                // If the JSON is the literal null, the collection constructor throws
                // ArgumentNullException and the catch shows the server error.
                trends = new ObservableCollection<DbItems>(searchResults);
                my_activity_indicator.IsRunning = false;
                listCompany.ItemsSource = trends;
                // Preselects the first item whose Active equals "selected". Setting SelectedItem
                // raises ItemSelected, which writes DbID; with no match it is null and the handler
                // returns early.
                listCompany.SelectedItem = trends.Where(x => x.Active == "selected").FirstOrDefault();

            } catch (Exception) {
                my_activity_indicator.IsRunning = false;
                App.Parameters.AlertMsg = MellaRa.App_GlobalResources.ln.msg_err_server;
                await PopupNavigation.Instance.PushAsync(new AlertPage());
            }
        }
        [Obsolete]
        private async void btnSavePass_Clicked(object sender, EventArgs e) {
            try {
                activity_indicator.IsRunning = true;
                // Spaces are stripped everywhere, then the entries are overwritten with their
                // encoded form. For example "ab c" becomes "abc", then "YWJj". Each assignment
                // also fires the TextChanged handlers.
                txtoldpass.Text = txtoldpass.Text.Replace(" ", "");
                txtPass.Text = txtPass.Text.Replace(" ", "");
                txtPassConf.Text = txtPassConf.Text.Replace(" ", "");

                txtoldpass.Text = Encryptdata(txtoldpass.Text);
                txtPass.Text = Encryptdata(txtPass.Text);
                txtPassConf.Text = Encryptdata(txtPassConf.Text);

                baseUri = new Uri(App.Parameters.ServerAddress + "/Login/MobileLogin");
                if (App.Parameters.SelectedLang != null) {
                    myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username) + "&P=" + Uri.EscapeDataString(App.Parameters.Password) + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.SelectedLang);
                }
                else {
                    myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username) + "&P=" + Uri.EscapeDataString(App.Parameters.Password) + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.DefaultLang);
                }
                var handler = new RedirectHandler(new HttpClientHandler() {
                    AllowAutoRedirect = true,
                    MaxAutomaticRedirections = 100,
                    CookieContainer = new CookieContainer()
                });
                HttpClient client = new HttpClient(handler);
                // Same login replay as GetCompanyList, so the change request below runs inside a
                // fresh session.
                await client.GetStringAsync(myUri.OriginalString);


                baseUri = new Uri(App.Parameters.ServerAddress + "/Login/MobileChangePassword");
                // The three encoded values go as s1 (old), s2 (new) and s3 (confirmation), each
                // escaped, because Base64 can contain '+', '/' and '='.
                myUri = new Uri(baseUri, "?s1=" + Uri.EscapeDataString(txtoldpass.Text) + "&s2=" + Uri.EscapeDataString(txtPass.Text) + "&s3=" + Uri.EscapeDataString(txtPassConf.Text));
                var jsonresult = await client.GetStringAsync(myUri.OriginalString);

                var searchResults = JsonConvert.DeserializeObject<Message>(jsonresult);
                App.Parameters.AlertMsg = searchResults.msg;
                await PopupNavigation.Instance.PushAsync(new AlertPage());
            
                activity_indicator.IsRunning = false;

                // Only a server message containing this exact substring sends the app back to
                // Login; any other message clears the fields.
                if (App.Parameters.AlertMsg.Contains("güncellendi")) {
                    Application.Current.MainPage = new Login();
                } else {
                    txtoldpass.Text = "";
                    txtPass.Text = "";
                    txtPassConf.Text = "";
                }

            } catch (Exception) {
                activity_indicator.IsRunning = false;
                txtoldpass.Text = "";
                txtPass.Text = "";
                txtPassConf.Text = "";
                App.Parameters.AlertMsg = MellaRa.App_GlobalResources.ln.msg_err_server;
                await PopupNavigation.Instance.PushAsync(new AlertPage());
            }
        }
        private string Encryptdata(string input) {
            // UTF-8 bytes to Base64 with no key, so the server can reverse it directly.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
        }

        private void txtoldpass_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                // Enabled only when all three entries are non-empty; the clears after a save
                // therefore leave the button disabled.
                if (!string.IsNullOrEmpty(txtoldpass.Text) && !string.IsNullOrEmpty(txtPass.Text) && !string.IsNullOrEmpty(txtPassConf.Text)) {
                    btnSavePass.IsEnabled = true;
                } else {
                    btnSavePass.IsEnabled = false;
                }
            } catch (Exception ex) {

                throw ex;
            }

        }
        private void txtPass_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                // Same rule as txtoldpass_TextChanged, repeated so an edit in any of the three
                // entries re-evaluates the button.
                if (!string.IsNullOrEmpty(txtoldpass.Text) && !string.IsNullOrEmpty(txtPass.Text) && !string.IsNullOrEmpty(txtPassConf.Text)) {
                    btnSavePass.IsEnabled = true;
                } else {
                    btnSavePass.IsEnabled = false;
                }
            } catch (Exception ex) {

                throw ex;
            }

        }
        private void txtPassConf_TextChanged(object sender, TextChangedEventArgs e) {
            try {
                // Same rule again for the confirmation entry.
                if (!string.IsNullOrEmpty(txtoldpass.Text) && !string.IsNullOrEmpty(txtPass.Text) && !string.IsNullOrEmpty(txtPassConf.Text)) {
                    btnSavePass.IsEnabled = true;
                } else {
                    btnSavePass.IsEnabled = false;
                }
            } catch (Exception ex) {

                throw ex;
            }

        }

        void button1_Clicked(object sender, EventArgs e) {
            try {
                if (stack1.IsVisible == false) {
                    stack1.IsVisible = true;
                    btnFont1.IsVisible = false;
                    btnFont1up.IsVisible = true;

                    stack2.IsVisible = false;
                    btnFont2up.IsVisible = false;
                    btnFont2.IsVisible = true;
                    // The list reloads every time the panel opens; GetCompanyList is not awaited
                    // and stops the indicator itself.
                    my_activity_indicator.IsRunning = true;
                    GetCompanyList();
                } else {
                    stack1.IsVisible = false;
                    btnFont1.IsVisible = true;
                    btnFont1up.IsVisible = false;
                }

            } catch (Exception) {

                throw;
            }
        }
        void button2_Clicked(object sender, EventArgs e) {
            try {
                if (stack2.IsVisible == false) {
                    // Mirror of button1_Clicked for the password panel, but it loads nothing.
                    stack2.IsVisible = true;
                    btnFont2.IsVisible = false;
                    btnFont2up.IsVisible = true;

                    stack1.IsVisible = false;
                    btnFont1up.IsVisible = false;
                    btnFont1.IsVisible = true;
                    btnFont1.IsVisible = true;
                } else {
                    stack2.IsVisible = false;
                    btnFont2up.IsVisible = false;
                    btnFont2.IsVisible = true;
                }

            } catch (Exception) {

                throw;
            }
        }
        protected override bool OnBackButtonPressed() {
            var s = App.MasterDetail.Detail.Navigation.NavigationStack.Count;
            // With only this page on the detail stack, the press goes to Welding and is consumed
            // by returning true.
            if (s == 1) {
                App.NavigateMasterDetail(new Welding());
                App.Parameters.CurrentPage = typeof(Welding);
                return true;
            } else {

                // Otherwise every page below the one under the top is removed. For example, a
                // stack of [A,B,C,D] leaves [C,D], CurrentPage becomes C's type, and the press is
                // handed to the base implementation.
                var page = App.MasterDetail.Detail.Navigation.NavigationStack[s - 2];
                List<Page> myPages = new List<Page>();
                for (int i = 0; i < s - 2; i++) {
                    var pageObj = App.MasterDetail.Detail.Navigation.NavigationStack[i];
                    myPages.Add(pageObj);
                }
                foreach (var item in myPages) {
                    App.MasterDetail.Detail.Navigation.RemovePage(item);
                }
                App.Parameters.CurrentPage = page.GetType();

                return base.OnBackButtonPressed();
            }
        }
    }
}
