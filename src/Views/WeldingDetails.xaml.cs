/*
 * Shows a welding-details web page from the server inside the app, using a HybridWebView on
 * Android or a plain WebView on iOS, both pointed at App.Parameters.ServerAddress plus a fixed
 * path. A loading page is shown while the view stays hidden; OnNavigating shows the loading page
 * on every navigation and switches the app to Login for login URLs, and OnNavigated reveals the
 * view. Refresh either pushes a fresh page or rebuilds the web view in place, depending on
 * App.Parameters.CurrentPage. The back button trims the master-detail stack so that only the
 * previous page remains below this one.
 */
using MellaRa.Helpers;
using MellaRa.Models;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeldingDetails : ContentPage
    {
        /// <summary>
        /// Only one of hybridWebView and browser is assigned, chosen by platform; OnNavigated
        /// repeats the same platform check to pick which one to reveal.
        /// </summary>
        HybridWebView hybridWebView;
        WebView browser;

        Uri baseUri;
        Uri myUri;
        public WeldingDetails()
        {
            try
            {
                InitializeComponent();
                this.BindingContext = this;
                // The loading page is shown before any web view exists and stays up until
                // OnNavigated hides it.
                DependencyService.Get<ILodingPageService>().InitLoadingPage(new LoadingIndicatorPage());
                DependencyService.Get<ILodingPageService>().ShowLoadingPage();
                App.Parameters.Url = App.Parameters.ServerAddress + "/WeldingDetails/MobileWeldingDetails";

                if (Device.OS == TargetPlatform.Android)
                {
                    hybridWebView = new HybridWebView ();
                    // The view starts hidden so the loading page is what the user sees until the
                    // first navigation completes.
                    hybridWebView.IsVisible = false;
                    hybridWebView.Uri = App.Parameters.Url;
                    hybridWebView.VerticalOptions = LayoutOptions.FillAndExpand;
                    hybridWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
                    hybridWebView.BackgroundColor = Color.FromHex("2c3043");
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

                // Other parts of the app can send "RefreshWeldingDetails" to reload the newest
                // page through Refresh.
                MessagingCenter.Unsubscribe<App>(Application.Current, "RefreshWeldingDetails");
                // Unsubscribing first with the same subscriber removes the callback registered by
                // an earlier instance, so each message triggers only one Refresh.
                MessagingCenter.Subscribe<App>(Application.Current, "RefreshWeldingDetails", (sender) => {
                    Refresh();
                });

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// If another page is current, it marks WeldingDetails as current and pushes a new
        /// instance, whose constructor loads the page. Otherwise it builds a fresh view and
        /// replaces Content, which reloads the page in place.
        /// </summary>
        public async void Refresh()
        {
            // The master menu is closed before either branch runs.
            App.MasterDetail.IsPresented = false;
            if (App.Parameters.CurrentPage != typeof(WeldingDetails))
            {
                App.Parameters.CurrentPage = typeof(WeldingDetails);
                await App.NavigateMasterDetail(new WeldingDetails());
            }
            else
            {
                App.Parameters.Url = App.Parameters.ServerAddress + "/WeldingDetails/MobileWeldingDetails/";

                if (Device.OS == TargetPlatform.Android)
                {
                    hybridWebView = new HybridWebView();
                    hybridWebView.Uri = App.Parameters.Url;
                    hybridWebView.VerticalOptions = LayoutOptions.FillAndExpand;
                    hybridWebView.HorizontalOptions = LayoutOptions.FillAndExpand;
                    hybridWebView.BackgroundColor = Color.FromHex("2c3043");
                    hybridWebView.Navigating += OnNavigating;
                    hybridWebView.Navigated += OnNavigated;
                    Content = hybridWebView;
                }
                else if (Device.OS == TargetPlatform.iOS)
                {
                    browser = new WebView
                    {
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
        }

        /// <summary>
        /// Every navigation, including link clicks inside the page, shows the loading page. A URL
        /// containing "Login" (case-sensitive), for example one whose path ends in /Account/Login,
        /// replaces the whole MainPage with the Login page.
        /// </summary>
        public void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            DependencyService.Get<ILodingPageService>().ShowLoadingPage();
            if (e.Url.Contains("Login"))
            {
                Application.Current.MainPage = new Login();
            }
        }

        /// <summary>
        /// e.Result is not checked, so the view is revealed and the loading page hidden whether the
        /// load succeeded or failed.
        /// </summary>
        public void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            if (Device.OS == TargetPlatform.Android)
            {
                hybridWebView.IsVisible = true;
            }
            else if (Device.OS == TargetPlatform.iOS)
            {
                browser.IsVisible = true;
            }

            DependencyService.Get<ILodingPageService>().HideLoadingPage();
        }

        private void btnLocWeldDetail_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Opens the location popup with animation.
                PopupNavigation.Instance.PushAsync(new PopupWeldDetailLoc(), true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void OnAppearing()
        {
            // The selection is cleared on each appearance, so the popup starts with no chosen
            // location.
            App.Parameters.LocWeldDetailSelectedID = null;
        }

        protected override bool OnBackButtonPressed()
        {
            //Implement custom logic to display the previous page of this master detail page


            int i = App.MasterDetail.Detail.Navigation.NavigationStack.Count;

            // With this page alone on the stack there is nothing to go back to, so it navigates to
            // Welding and returns true to consume the press.
            if (i == 1)
            {
                App.NavigateMasterDetail(new Welding());
                App.Parameters.CurrentPage = typeof(Welding);
                return true;
            }
            // Example: a stack [A,B,C,D] has a count of 4, so lastPage is C at index 2. The loop
            // collects A and B, leaving [C,D], and the base handler then pops D back to C.
            Page lastPage = App.MasterDetail.Detail.Navigation.NavigationStack[i - 2];


            // Pages are collected first and removed afterwards, because removing during the index
            // loop would shift the positions it reads.
            List<Page> pagesToRemove = new List<Page>();

            for (int z = 0; z < i - 2; z++)
            {
                Page p = App.MasterDetail.Detail.Navigation.NavigationStack[z];
                pagesToRemove.Add(p);
            }


            foreach (var page in pagesToRemove)
            {
                App.MasterDetail.Detail.Navigation.RemovePage(page);
            }

            // CurrentPage is updated to the page that will be shown, so Refresh's type check
            // matches what is on screen.
            App.Parameters.CurrentPage = lastPage.GetType();

            return base.OnBackButtonPressed();
        }
    }
}
