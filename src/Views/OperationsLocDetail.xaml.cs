/*
 * Shows a weld detail web page inside a platform-specific web view, with a loading overlay
 * covering it until the page has loaded. The constructor uses the one-shot detail URL from the
 * shared App.Parameters and then clears it. OnNavigating shows the overlay and switches the app to
 * the Login page when a login URL appears. OnNavigated reveals the web view and hides the overlay.
 * The button handler opens a weld detail popup.
 */
using System;
using Rg.Plugins.Popup.Services;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationsLocDetail : ContentPage
    {
        /// <summary>
        /// Only one of these two views is created, chosen by platform; the other stays null.
        /// </summary>
        HybridWebView hybridWebView;
        WebView browser;

        public OperationsLocDetail()
        {
            InitializeComponent();          

            // The loading page must be set up before it can be shown; it stays up until the first
            // OnNavigated.
            DependencyService.Get<Helpers.ILodingPageService>().InitLoadingPage(new LoadingIndicatorPage());
            DependencyService.Get<Helpers.ILodingPageService>().ShowLoadingPage();

            // Copies the detail URL into the shared Url, which the web view below loads.
            App.Parameters.Url = App.Parameters.LocWeldDetailUrl;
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
                hybridWebView.Navigating += OnNavigating;
                hybridWebView.Navigated += OnNavigated;

                Content = hybridWebView;
            }
            else if (Device.OS == TargetPlatform.iOS)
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
            // Clears the detail URL once it has been used, so the value serves this page only
            // once.
            App.Parameters.LocWeldDetailUrl = null;
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            DependencyService.Get<Helpers.ILodingPageService>().ShowLoadingPage();
            // Any URL containing "Login" replaces the whole app main page with Login rather than
            // loading inside this page.
            if (e.Url.Contains("Login"))
                Application.Current.MainPage = new Login();
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Uses the same platform check as the constructor, so only the view that was created
            // is touched.
            if (Device.OS == TargetPlatform.Android)
            {
                hybridWebView.IsVisible = true;
            }
            else if (Device.OS == TargetPlatform.iOS)
            {
                browser.IsVisible = true;
            }
            DependencyService.Get<Helpers.ILodingPageService>().HideLoadingPage();
        }

        void btnLocWeldDetail_Clicked(object sender, EventArgs e)
        {
            try
            {
                // PushAsync is not awaited, so the catch only sees exceptions raised before the
                // task is returned, and it rethrows them unchanged.
                PopupNavigation.Instance.PushAsync(new PopupWeldDetailLoc());

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
