using MellaRa.Helpers;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Detail : ContentPage
    {
        private HybridWebView hybridWebView;

        /// <summary>
        /// Element for iOS App
        /// </summary>
        private WebView browser;

        Uri baseUri;
        Uri myUri;
                     
        /// <summary>
        /// Obsolete is required because Device.OS and TargetPlatform are themselves marked
        /// obsolete.
        /// </summary>
        [Obsolete]
        /// <summary>
        /// Inicialice the app
        /// </summary>
        public Detail()
        {
            try
            {
                InitializeComponent();

                // The loading page is set up before any web view exists, and it stays shown until
                // the first Navigated event.
                DependencyService.Get<ILodingPageService>().InitLoadingPage(new LoadingIndicatorPage());
                DependencyService.Get<ILodingPageService>().ShowLoadingPage();

                // Android gets a HybridWebView and iOS a plain WebView. On any other platform,
                // Content is never set and both fields stay null.
                if (Device.OS is TargetPlatform.Android)
                {
                    // The view starts hidden and OnNavigated makes it visible, so an unloaded page
                    // is never shown.
                    hybridWebView = new HybridWebView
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
                else if (Device.OS is TargetPlatform.iOS)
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
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Event raised while navigating a web page in the WebView
        /// </summary>
        /// <param name="sender">Object of type HybridWebView or WebView</param>
        /// <param name="e">Web detination</param>
        public async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // The loading overlay is shown before the URL check, so a cancelled monitor link still
            // leaves it visible until another page hides it.
            DependencyService.Get<ILodingPageService>().ShowLoadingPage();
            string navdestination = e.Url;

            // Any URL containing "MobileMonitor" is cancelled here and reopened on a separate
            // Welding page, with App.Parameters.Url carrying the target so that page can load it.
            // The check is case-sensitive and matches anywhere in the URL, query string included.
            if (navdestination.Contains("MobileMonitor"))
            {
                e.Cancel = true;

                App.Parameters.Url = navdestination;

                await App.NavigateMasterDetail(new Welding());
            }
            else
            {
                // Every other navigation clears the Monitor flag, which OnBackButtonPressed reads
                // to decide whether back returns to the welding list.
                App.Parameters.Monitor = false;
            }
        }

        /// <summary>
        /// Event raised after navigating a web page in the WebView and the web page fully loaded
        /// </summary>
        /// <param name="sender">Object of type HybridWebView or WebView</param>
        /// <param name="e">Web url</param>
        [Obsolete]
        public void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // This uses the same platform test as the constructor. Only the view created there is
            // non-null.
            if (Device.OS is TargetPlatform.Android)
            {
                hybridWebView.IsVisible = true;
            }
            else if (Device.OS is TargetPlatform.iOS)
            {
                browser.IsVisible = true;
            }

            DependencyService.Get<ILodingPageService>().HideLoadingPage();
        }
        
        /// <summary>
        /// button event raised to open Popup Pages
        /// </summary>
        /// <param name="sender">Object of type Button</param>
        /// <param name="e">Object of type Button</param>
        private void btnLoc_Clicked(object sender, EventArgs e)
        {
            try
            {
                PopupNavigation.Instance.PushAsync(new PopupWeldingLoc());
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// button event raised to open search entry and make a search and after make the search
        /// </summary>
        /// <param name="sender">Object of type Button</param>
        /// <param name="e">Object of type Button</param>
        private async void imgBtnSearch_Clicked(object sender, EventArgs e)
        {
            // A null Text means the search bar is closed. Every close path sets Text back to null,
            // and opening it sets Text to "", so the next press is treated as a search.
            if (txtSearch.Text == null) //open search bar
            {
                TitleTxt.IsVisible = false;
                txtSearch.IsVisible = true;
                imgBtnClose.IsVisible = true;

                // Focus is requested only after this delay, once the entry has been made visible.
                await Task.Delay(500);

                txtSearch.Focus();
                txtSearch.Text = "";
            }
            else //make search
            {
                if (txtSearch.Text != null)
                {
                    var searchTextbox = txtSearch.Text;

                    baseUri = new Uri(App.Parameters.ServerAddress + "/Welding/MobileWelding");
                    // The search text is escaped for the query. Because the relative part
                    // starts with "?", it replaces only the query of the base URI, e.g. base
                    // ".../Welding/MobileWelding" with "abc" gives
                    // ".../Welding/MobileWelding?s=abc".
                    myUri = new Uri(baseUri, "?s=" + Uri.EscapeDataString(searchTextbox));

                    // The built URL is handed over through shared parameters, and
                    // WeldMonitoringLocDetail reads it from there.
                    App.Parameters.WeldingSearchUrl = myUri.ToString();

                    // The search bar is reset only after navigation completes, so if navigation
                    // throws, the bar stays open with its text.
                    await App.NavigateMasterDetail(new WeldMonitoringLocDetail());

                    txtSearch.Unfocus();
                    txtSearch.IsVisible = false;
                    imgBtnClose.IsVisible = false;
                    TitleTxt.IsVisible = true;

                    imgBtnSearch.Margin = new Thickness(0, 0, -10, 0);
                }

                //close entry
                txtSearch.Text = null;
            }
        }

        /// <summary>
        /// button event raised to close search entry
        /// </summary>
        /// <param name="sender">Object of type Button</param>
        /// <param name="e">Object of type Button</param>
        private void imgBtnClose_Clicked(object sender, EventArgs e)
        {
            //close the search entry
            txtSearch.Text = null;
            txtSearch.IsVisible = false;
            imgBtnClose.IsVisible = false;
            TitleTxt.IsVisible = true;

            imgBtnSearch.Margin = new Thickness(0, 0, -10, 0);
        }

        /// <summary>
        /// entry event raised to make search
        /// </summary>
        /// <param name="sender">Object of type Button</param>
        /// <param name="e">Object of type Button</param>
        private async void txtSearch_Completed(object sender, EventArgs e)
        {
            //make search
            if (txtSearch.Text != null)
            {
                var searchTextbox = txtSearch.Text;

                // This is the same URL building as in imgBtnSearch_Clicked. Keep both in step if
                // the search path or parameter changes.
                baseUri = new Uri(App.Parameters.ServerAddress + "/Welding/MobileWelding");
                myUri = new Uri(baseUri, "?s=" + Uri.EscapeDataString(searchTextbox));

                App.Parameters.WeldingSearchUrl = myUri.ToString();

                await App.NavigateMasterDetail(new WeldMonitoringLocDetail());

                txtSearch.Unfocus();
                txtSearch.IsVisible = false;
                imgBtnClose.IsVisible = false;
                TitleTxt.IsVisible = true;

                imgBtnSearch.Margin = new Thickness(0, 0, -10, 0);

                //close entry
                txtSearch.Text = null;
            }
        }

        /// <summary>
        /// On back button press
        /// </summary>
        /// <returns>True to cancel back</returns>
        protected override bool OnBackButtonPressed()
        {
            // Both branches return true, so the platform back action never runs on this page. Only
            // the Monitor case does anything: it resets the URL to the welding list and reopens
            // Welding.
            if (App.Parameters.Monitor)
            {
                App.Parameters.Url = App.Parameters.ServerAddress + "/Welding/MobileWelding";

                // This call is not awaited, because OnBackButtonPressed must return its bool
                // synchronously.
                App.NavigateMasterDetail(new Welding());

                return true;
            }

            //PRESS BACK BUTTON OVERIDE
            return true;
        }

        /// <summary>
        /// Raised When this page appear on the screen
        /// </summary>
        protected override void OnAppearing()
        {
            //clean selected welding
            App.Parameters.LocWeldingSelectedID = null;
        }
    }
}
