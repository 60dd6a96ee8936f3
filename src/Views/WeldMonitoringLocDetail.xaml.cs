/*
 * Shows a server web page inside a platform-specific web view, with a header that switches between
 * a title and a search entry. The constructor takes its start URL from the shared App.Parameters
 * state and places a hidden HybridWebView on iOS or a WebView on Android as the page content.
 * OnNavigating shows the loading page and uses the target URL to decide whether to stay on this
 * page, hand off to the Welding page or return to Login. OnNavigated reveals the view and hides
 * the loading page. The search button and the entry's Completed event build a MobileWelding search
 * URL, store it in App.Parameters and replace the content with a new web view.
 */
using MellaRa.Helpers;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeldMonitoringLocDetail : ContentPage
    {
        /// <summary>
        /// Only the iOS branches use hybridWebView and only the Android branches use browser; each
        /// search assigns a new instance, and that instance becomes Content.
        /// </summary>
        private HybridWebView hybridWebView;
        private WebView browser;
        /// <summary>
        /// baseUri and myUri hold only the most recent search URL and are overwritten on each
        /// search.
        /// </summary>
        private Uri baseUri;
        private Uri myUri;

        #region LifyCycle
        public WeldMonitoringLocDetail()
        {
            InitializeComponent();
            // The loading page must be initialized before the Show and Hide calls made here and in
            // the navigation handlers.
            DependencyService.Get<ILodingPageService>().InitLoadingPage(new LoadingIndicatorPage());
            DependencyService.Get<ILodingPageService>().ShowLoadingPage();
            if (App.Parameters.WeldingSearchUrl != null)
            {
                App.Parameters.Url = App.Parameters.WeldingSearchUrl;
            }
            // This check runs second, so LocWeldingUrl wins when both URLs are set, and the search
            // URL is then cleared. If neither is set, Url keeps its previous value.
            if (App.Parameters.LocWeldingUrl != null)
            {
                App.Parameters.Url = App.Parameters.LocWeldingUrl;
                App.Parameters.WeldingSearchUrl = null;
            }
            // On any other platform, Content stays as InitializeComponent set it.
            if (Device.OS == TargetPlatform.iOS)
            {
                // The view starts hidden, and OnNavigated makes it visible once a page has loaded,
                // so the loading page covers it until then.
                hybridWebView = new HybridWebView()
                {
                    IsVisible = false,
                    Uri = App.Parameters.Url,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("2c3043")
                };

                hybridWebView.Navigating += OnNavigating;
                hybridWebView.Navigated += OnNavigated;
                Content = hybridWebView;
            }
            else if (Device.OS == TargetPlatform.Android)
            {
                browser = new WebView
                {
                    IsVisible = false,
                    Source = App.Parameters.Url,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("2c3043")
                };

                browser.Navigating += OnNavigating;
                browser.Navigated += OnNavigated;
                Content = browser;
            }
            // Clearing LocWeldingUrl makes it a one-shot value: a later construction falls back to
            // WeldingSearchUrl unless LocWeldingUrl is set again.
            App.Parameters.LocWeldingUrl = null;
        }
        async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            DependencyService.Get<ILodingPageService>().ShowLoadingPage();
            string _url = e.Url;
            if (_url.Contains("MobileMonitor"))
            {
                // A MobileMonitor URL stays on this page only when the selected ID contains '-'.
                // In that case the header switches to title mode, and Monitor and CurrentPage
                // record this page. Any other MobileMonitor URL is handed to the Welding page.
                if (App.Parameters.LocWeldingSelectedID != null && App.Parameters.LocWeldingSelectedID.Contains("-"))
                {
                    imgBtnSearch.IsVisible = false;
                    imgBtnClose.IsVisible = false;
                    txtSearch.IsVisible = false;
                    TitleTxt.IsVisible = true;
                    App.Parameters.Monitor = true;
                    App.Parameters.CurrentPage = typeof(WeldMonitoringLocDetail);
                }
                else
                {
                    // Cancel is set before the first await, because the handler returns to the web
                    // view at that point.
                    e.Cancel = true;
                    App.Parameters.Url = _url;
                    await App.NavigateMasterDetail(new Welding());
                }
            }
            else
            {
                App.Parameters.Monitor = false;
                // For non-monitor URLs, an active search puts the header back into search mode and
                // shows the stored term.
                if (App.Parameters.WeldingSearchUrl != null)
                {
                    TitleTxt.IsVisible = false;
                    txtSearch.IsVisible = true;
                    imgBtnClose.IsVisible = true;
                    // The search term is the unescaped text after the last '='. For example,
                    // ".../MobileWelding?s=pipe" gives "pipe".
                    txtSearch.Text = Uri.UnescapeDataString(App.Parameters.WeldingSearchUrl.Split('=').Last());
                    // Focus is removed so that the restored term is displayed without the entry
                    // taking input.
                    txtSearch.Unfocus();
                }

            }

            // Any URL containing "Login" replaces the application's main page with a new Login
            // page. This happens after the checks above, and the navigation itself is not
            // cancelled here.
            if (_url.Contains("Login"))
            {
                Application.Current.MainPage = new Login();
            }
        }

        /// <summary>
        /// Runs after each completed navigation and shows whichever view the current platform uses.
        /// </summary>
        void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                hybridWebView.IsVisible = true;
            }
            else if (Device.OS == TargetPlatform.Android)
            {
                browser.IsVisible = true;
            }
            DependencyService.Get<ILodingPageService>().HideLoadingPage();
        }

        private void btnLoc_Clicked(object sender, EventArgs e)
        {
            try
            {
                PopupWeldingLoc popup = new PopupWeldingLoc();
                // The push is not awaited, so this handler returns before the popup has finished
                // appearing.
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Works in two stages. When Text is null, the first click opens search mode and focuses
        /// the entry after a 500 ms pause. Once Text is non-null, the next click runs the search.
        /// </summary>
        private async void imgBtnSearch_Clicked(object sender, EventArgs e)
        {
            if (txtSearch.Text == null)
            {
                TitleTxt.IsVisible = false;
                txtSearch.IsVisible = true;
                imgBtnClose.IsVisible = true;
                await Task.Delay(500);  
                txtSearch.Focus();
                // Setting Text to an empty string instead of null marks search mode as open, so
                // the next click takes the search branch even if nothing was typed.
                txtSearch.Text = string.Empty;
            }
            else if (txtSearch.Text != null)
            {
                string _text = txtSearch.Text;
                baseUri = new Uri(App.Parameters.ServerAddress + "/Welding/MobileWelding");
                // The relative "?s=..." reference keeps the base path and replaces only the query.
                // For example, the text "pipe fit" gives ServerAddress +
                // "/Welding/MobileWelding?s=pipe%20fit".
                myUri = new Uri(baseUri, "?s=" + Uri.EscapeDataString(_text));
                App.Parameters.WeldingSearchUrl = myUri.ToString();
                App.Parameters.Url = App.Parameters.WeldingSearchUrl;
                // A new view is built rather than changing the existing one's source. It starts
                // hidden and has the same handlers attached.
                if (Device.OS == TargetPlatform.iOS)
                {
                    hybridWebView = new HybridWebView()
                    {
                        IsVisible = false,
                        Uri = App.Parameters.Url,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex("2c3043")
                    };

                    hybridWebView.Navigating += OnNavigating;
                    hybridWebView.Navigated += OnNavigated;
                    Content = hybridWebView;
                }
                else if (Device.OS == TargetPlatform.Android)
                {
                    browser = new WebView
                    {
                        IsVisible = false,
                        Source = App.Parameters.Url,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex("2c3043")
                    };

                    browser.Navigating += OnNavigating;
                    browser.Navigated += OnNavigated;
                    Content = browser;
                }
                // An empty search still loads the URL ending in "?s=". The header then returns to
                // title mode, and Text goes back to null so that the next click reopens search
                // mode.
                if (txtSearch.Text == "")
                {
                    txtSearch.IsVisible = false;
                    imgBtnClose.IsVisible = false;
                    TitleTxt.IsVisible = true;
                    imgBtnSearch.Margin = new Thickness(0, 0, -10, 0);
                    txtSearch.Text = null;
                }
            }

        }

        /// <summary>
        /// Resets the header to title mode without reloading. WeldingSearchUrl keeps its value, so
        /// the next non-monitor navigation shows the search entry again.
        /// </summary>
        private void imgBtnClose_Clicked(object sender, EventArgs e)
        {
            txtSearch.Text = null;
            txtSearch.IsVisible = false;
            imgBtnClose.IsVisible = false;
            TitleTxt.IsVisible = true;
            imgBtnSearch.Margin = new Thickness(0, 0, -10, 0);
        }

        /// <summary>
        /// Repeats the search branch of imgBtnSearch_Clicked for the keyboard's completion key, so
        /// any change to URL building or view creation must be made in both places.
        /// </summary>
        private async void txtSearch_Completed(object sender, EventArgs e)
        {
            if (txtSearch.Text != null)
            {
                string _text = txtSearch.Text;
                baseUri = new Uri(App.Parameters.ServerAddress + "/Welding/MobileWelding");
                myUri = new Uri(baseUri, "?s=" + Uri.EscapeDataString(_text));
                App.Parameters.WeldingSearchUrl = myUri.ToString();
                App.Parameters.Url = App.Parameters.WeldingSearchUrl;
                if (Device.OS == TargetPlatform.iOS)
                {
                    hybridWebView = new HybridWebView()
                    {
                        IsVisible = false,
                        Uri = App.Parameters.Url,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex("2c3043")
                    };

                    hybridWebView.Navigating += OnNavigating;
                    hybridWebView.Navigated += OnNavigated;
                    Content = hybridWebView;
                }
                else if (Device.OS == TargetPlatform.Android)
                {
                    browser = new WebView
                    {
                        IsVisible = false,
                        Source = App.Parameters.Url,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex("2c3043")
                    };

                    browser.Navigating += OnNavigating;
                    browser.Navigated += OnNavigated;
                    Content = browser;
                }
                if (txtSearch.Text == "")
                {
                    txtSearch.IsVisible = false;
                    imgBtnClose.IsVisible = false;
                    TitleTxt.IsVisible = true;
                    imgBtnSearch.Margin = new Thickness(0, 0, -10, 0);
                    txtSearch.Text = null;
                }
            }
        }
        #endregion
    }
}
