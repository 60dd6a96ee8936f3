/*
 * Logs in to the server, loads the list of available languages and lets the user switch language.
 * On construction, and on each "RefreshSettings" message, GetLangList logs in through MobileLogin
 * with the stored credentials and current language. It then reads MobileLanguage into the list,
 * appending ".png" to each code. Selecting an item strips that suffix, applies the culture, logs
 * in again with the new language, puts a hidden web view for that URL in place of the page content
 * and pushes MainPage modally. The back button trims the detail navigation stack and records the
 * page that becomes current in App.Parameters.CurrentPage.
 */
using MellaRa.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Globalization;
using System.Threading;
namespace MellaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        /// <summary>
        /// Languages from the server; after GetLangList each LanguageCode holds the code plus
        /// ".png".
        /// </summary>
        ObservableCollection<Language> trends;
        Uri baseUri;
        Uri myUri;
        HybridWebView hybridWebView;
        WebView browser;

        public Settings()
        {
            InitializeComponent();
            BindingContext = this;
            // Unsubscribing first keeps a single handler, because every new Settings subscribes
            // again with the same sender and message.
            MessagingCenter.Unsubscribe<App>(Application.Current, "RefreshSettings");
            MessagingCenter.Subscribe<App>(Application.Current, "RefreshSettings", (sender) =>
            {
                Refresh();
            });
            my_activity_indicator.IsRunning = true;
            // Not awaited, so the constructor returns while the requests are still running and the
            // indicator keeps spinning until they end.
            GetLangList();
        }

        async void Refresh()
        {
            App.MasterDetail.IsPresented = false;
            // When another page is current, a fresh Settings replaces the detail; when this page
            // is already current, it only reloads its list.
            if (App.Parameters.CurrentPage != typeof(Settings))
            {
                App.Parameters.CurrentPage = typeof(Settings);
                await App.NavigateMasterDetail(new Settings());
            }
            else
            {
                my_activity_indicator.IsRunning = true;
                GetLangList();
            }
        }

        protected async void GetLangList()
        {
            try
            {
                // The same client and cookie container serve both requests below, so any cookies
                // set by the login are sent with the language request.
                var http = new HttpClientHandler
                {
                    AllowAutoRedirect = true,
                    MaxAutomaticRedirections = 100,
                    CookieContainer = new CookieContainer()
                };

                var client = new HttpClient(new MellaRa.Helpers.RedirectHandler(http));

                // A relative "?U=..." resolved against baseUri keeps the path and supplies the
                // query string.
                baseUri = new Uri(App.Parameters.ServerAddress + "/Login/MobileLogin");
                // Falls back to DefaultLang until the user has picked a language.
                if (App.Parameters.SelectedLang != null)
                {
                    myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username)
                                + "&P=" + Uri.EscapeDataString(App.Parameters.Password)
                                + "&S=" + App.Parameters.DbID
                                + "&L=" + App.Parameters.SelectedLang);
                }
                else
                {
                    myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username)
                                           + "&P=" + Uri.EscapeDataString(App.Parameters.Password)
                                           + "&S=" + App.Parameters.DbID
                                           + "&L=" + App.Parameters.DefaultLang);

                }

                var loginresponse = await client.GetStringAsync(myUri.OriginalString);
                baseUri = new Uri(App.Parameters.ServerAddress + "/Login/MobileLanguage");
                var langresponse = await client.GetStringAsync(baseUri.OriginalString);
                List<Language> trendslist = JsonConvert.DeserializeObject<List<Language>>(langresponse);
                trends = new ObservableCollection<Language>(trendslist);
                // For example, "fr-FR" becomes "fr-FR.png", which is why ListLang_ItemSelected
                // splits on '.' to recover the code.
                for (var i = 0; i < trends.Count; i++)
                {
                    var path = trends[i].LanguageCode;
                    trends[i].LanguageCode = path + ".png";
                }
                ListLang.ItemsSource = trends.ToList();

                
                my_activity_indicator.IsRunning = false;
            }
            catch (Exception)
            {
                // Any failure, including bad JSON, stops the indicator and shows the server error
                // popup.
                my_activity_indicator.IsRunning = false;
                App.Parameters.AlertMsg = MellaRa.App_GlobalResources.ln.msg_err_server;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertPage(), true);
            }
        }

        async void ListLang_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            try
            {
                Language selectedLang = e.SelectedItem as Language;
                // This mutates the shared item, so "fr-FR.png" becomes "fr-FR" in the list as
                // well.
                selectedLang.LanguageCode = selectedLang.LanguageCode.Split('.').First();
                // An unknown name throws CultureNotFoundException, and a null selection throws
                // when the code is read; the catch below handles both with the error popup.
                CultureInfo culture = new CultureInfo(selectedLang.LanguageCode);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
                MellaRa.App_GlobalResources.ln.Culture = culture;
                // The culture name, such as "fr-FR", becomes the L value for later logins,
                // including those made by GetLangList.
                App.Parameters.SelectedLang = culture.ToString();

                // This is a new handler, so cookies gathered in GetLangList are not carried into
                // this login.
                var http = new HttpClientHandler
                {
                    AllowAutoRedirect = true,
                    MaxAutomaticRedirections = 100,
                    CookieContainer = new CookieContainer()
                };

                var client = new HttpClient(new MellaRa.Helpers.RedirectHandler(http));

                baseUri = new Uri(App.Parameters.ServerAddress + "/Login/MobileLogin");
                myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username)
                            + "&P=" + Uri.EscapeDataString(App.Parameters.Password)
                            + "&S=" + App.Parameters.DbID
                            + "&L=" + App.Parameters.SelectedLang);
                // The web views below load this same login URL.
                App.Parameters.Url = myUri.ToString();
                var loginresponse = await client.GetStringAsync(myUri.OriginalString);

                // Only Android and iOS replace the page content; on any other platform the current
                // content stays.
                if (Device.OS == TargetPlatform.Android)
                {
                    hybridWebView = new HybridWebView
                    {
                        IsVisible = false,
                        Uri = App.Parameters.Url,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex("2c3043")
                    };

                    this.Content = hybridWebView;
                }
                else if (Device.OS == TargetPlatform.iOS)
                {
                  var browser1 = this;
                  var browser2 = new WebView
                  {
                    IsVisible = false,
                    Source = App.Parameters.Url,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("2c3043"),
                  };
                  // browser1 is this page, so the field is set and then used as the content.
                  browser1.browser = browser2;
                  this.Content = browser;
                }
            
                await Navigation.PushModalAsync(new MainPage());
                // CurrentPage is set to Detail only after the modal push completes.
                App.Parameters.CurrentPage = typeof(Detail);
            }
            catch (Exception)
            {
                App.Parameters.AlertMsg = MellaRa.App_GlobalResources.ln.msg_err_server;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertPage(), true);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            var count = App.MasterDetail.Detail.Navigation.NavigationStack.Count;
            // A count of one means this page is alone on the detail stack, so the back press goes
            // to Welding and returns true to consume it.
            if (count == 1)
            {
                App.NavigateMasterDetail(new Welding());
                App.Parameters.CurrentPage = typeof(Welding);
                return true;
            }
            else
            {
                Page previousPage = App.MasterDetail.Detail.Navigation.NavigationStack[count - 2];

                var pageToRemove = new List<Page>();

                // Removes every page below the previous one. For example, with count 4, indices 0
                // and 1 are removed, index 2 is the previous page and index 3 is this page.
                for (int i = 0; i < count - 2; i++)
                {
                    Page olderPage = App.MasterDetail.Detail.Navigation.NavigationStack[i];
                    pageToRemove.Add(olderPage);
                }

                foreach (var page in pageToRemove)
                {
                    App.MasterDetail.Detail.Navigation.RemovePage(page);
                }

                App.Parameters.CurrentPage = previousPage.GetType();

                // The base result is returned, so the platform's default back handling applies to
                // the trimmed stack.
                return base.OnBackButtonPressed();
            }
        }
    }
}
