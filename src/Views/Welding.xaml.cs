/*
 * Shows the server's mobile welding page in a web view, choosing HybridWebView on iOS and WebView
 * on Android. The view starts hidden behind a loading page, which each navigation shows again and
 * each completed navigation hides. Navigating watches the URL: a "MobileMonitor" URL turns on
 * monitor mode and the back button, and a "Login" URL swaps the app to the login screen. The
 * header search builds a "?s=" query into App.Parameters.WeldingSearchUrl and opens
 * WeldMonitoringLocDetail. Page state is shared with the rest of the app through App.Parameters.
 */
using MellaRa.Helpers;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;

namespace MellaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Welding : ContentPage
    {
        //Webview değişkeni

        HybridWebView hybridWebView;
        /// <summary>
        /// Only the field matching the running platform is assigned, and OnNavigated repeats the
        /// same platform test to pick which view to reveal.
        /// </summary>
        WebView browser;
        /// <summary>
        /// Rebuilt on every search and used only to produce WeldingSearchUrl.
        /// </summary>
        Uri baseUri, myUri;

        [Obsolete]
        public Welding()
        {
            try
            {
                InitializeComponent();

                BindingContext = this;

                NavigationPage.SetHasBackButton(this, false);

                // InitLoadingPage runs before ShowLoadingPage, and the loading page stays up until
                // OnNavigated hides it.
                DependencyService.Get<ILodingPageService>().InitLoadingPage(new LoadingIndicatorPage());
                DependencyService.Get<ILodingPageService>().ShowLoadingPage();

                // A URL already pointing at a monitor page is kept so the page opens there; any
                // other URL is reset to the welding list.
                if (!App.Parameters.Url.Contains("MobileMonitor"))
                {
                    App.Parameters.Url = App.Parameters.ServerAddress + "/Welding/MobileWelding";
                }

                if (Device.OS == TargetPlatform.iOS)
                {
                    // Starts hidden so nothing shows before the first page finishes loading;
                    // OnNavigated makes it visible.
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
                // Only the newest Welding page runs Refresh on "RefreshWelding".
                MessagingCenter.Unsubscribe<App>(Application.Current, "RefreshWelding");
                MessagingCenter.Subscribe<App>(
                Application.Current, "RefreshWelding", (sender) =>
                {
                    Refresh();
                });
            }
            catch (Exception)
            {

                // The catch only rethrows, so any exception still reaches the caller.
                throw;
            }
        }

        [Obsolete]
        void Refresh()
        {
            App.MasterDetail.IsPresented = false;

            if (App.Parameters.CurrentPage != typeof(Welding))
            {
                App.Parameters.CurrentPage = typeof(Welding);
            }

            App.Parameters.Url = App.Parameters.ServerAddress + "/Welding/MobileWelding/";

            if (Device.OS == TargetPlatform.iOS)
            {
                // Unlike in the constructor, this view is created visible; Navigating still shows
                // the loading page and Navigated hides it.
                hybridWebView = new HybridWebView
                {
                    Uri = App.Parameters.Url,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("2c3043")
                };

                Content = hybridWebView;

                hybridWebView.Navigating += OnNavigating;

                hybridWebView.Navigated += OnNavigated;
            }

            else if (Device.OS == TargetPlatform.Android)
            {
                browser = new WebView
                {
                    Source = App.Parameters.Url,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("2c3043")
                };

                Content = browser;

                browser.Navigating += OnNavigating;

                browser.Navigated += OnNavigated;
            }
            // Null Text puts the search button back into its "open the field" state, the same
            // reset imgBtnClose_Clicked performs.
            txtSearch.Text = null;
            txtSearch.IsVisible = false;
            imgBtnClose.IsVisible = false;
            TitleTxt.IsVisible = true;
            imgBtnSearch.Margin = new Thickness(0, 0, -10, 0);
        }

        //Navigating Event

        public void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Runs for every navigation inside the view, not only the first load.
            DependencyService.Get<ILodingPageService>().ShowLoadingPage();

            string eventURL = e.Url;

            //Eğer Url MobileMonitor içerir ise, Geri tuşunu göster 
            if (eventURL.Contains("MobileMonitor"))
            {
                imgBtnSearch.IsVisible = false;
                imgBtnClose.IsVisible = false;
                txtSearch.IsVisible = false;
                TitleTxt.IsVisible = true;
                App.Parameters.Monitor = true;
                App.Parameters.CurrentPage = typeof(Welding);
                // The back button then reaches OnBackButtonPressed, which reads the Monitor flag
                // set here.
                NavigationPage.SetHasBackButton(this, true);
            }
            else
            {
                App.Parameters.Monitor = false;
            }
            //Session düştüyse Login adımına git
            if (eventURL.Contains("Login"))
            {
                // Replaces the application's main page outright rather than pushing Login onto the
                // current navigation stack.
                Application.Current.MainPage = new Login();
            }
        }

        //Navigated Event

        [Obsolete]
        public void OnNavigated(object sender, WebNavigatedEventArgs e)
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
                // PushAsync is not awaited, so the handler returns before the popup has finished
                // opening.
                PopupNavigation.Instance.PushAsync(new PopupWeldingLoc());
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Acts as a two-state button: null Text means the field is closed and a tap opens it, any
        /// other value means a tap runs the search.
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
                // Moving Text from null to "" switches the button to its search state, so the next
                // tap searches instead of reopening the field.
                txtSearch.Text = "";
            }
            else if (txtSearch.Text != null)
            {
                string textsearch = txtSearch.Text;
                // An empty search gives S + "/Welding/MobileWelding?s=", since
                // EscapeDataString("") is empty.
                baseUri = new Uri(App.Parameters.ServerAddress + "/Welding/MobileWelding");
                // Example: search "abc" on server S gives S + "/Welding/MobileWelding?s=abc",
                // because the relative "?s=" reference replaces only the query.
                myUri = new Uri(baseUri, "?s=" + Uri.EscapeDataString(textsearch));
                App.Parameters.WeldingSearchUrl = myUri.ToString();

                // The search URL is written to App.Parameters before navigating.
                await App.NavigateMasterDetail(new WeldMonitoringLocDetail());

                // After the search, an empty field collapses the header back to the title and
                // returns Text to null, so the next tap opens the field again.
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

        private void imgBtnClose_Clicked(object sender, EventArgs e)
        {
            txtSearch.Text = null;
            txtSearch.IsVisible = false;
            imgBtnClose.IsVisible = false;
            TitleTxt.IsVisible = true;
            imgBtnSearch.Margin = new Thickness(0, 0, -10, 0);
        }

        protected override void OnAppearing()
        {
            // Clears any selected welding location each time this page appears.
            App.Parameters.LocWeldingSelectedID = null;
        }

        private async void txtSearch_Completed(object sender, EventArgs e)
        {
            // Fires when the user confirms input in the field, and builds the same search URL as
            // the search button's second state.
            if (txtSearch.Text != null)
            {
                string textsearch = txtSearch.Text;
                baseUri = new Uri(App.Parameters.ServerAddress + "/Welding/MobileWelding");
                myUri = new Uri(baseUri, "?s=" + Uri.EscapeDataString(textsearch));
                App.Parameters.WeldingSearchUrl = myUri.ToString();

                await App.NavigateMasterDetail(new WeldMonitoringLocDetail());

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

		protected override bool OnBackButtonPressed()
		{
			// In monitor mode the URL is reset and a new Welding page is opened without awaiting;
			// its constructor sees no "MobileMonitor" and loads the welding list.
			if (App.Parameters.Monitor)
			{
				App.Parameters.Url = App.Parameters.ServerAddress + "/Welding/MobileWelding";

				App.NavigateMasterDetail(new Welding());

				return true;
			}
			else
			{
				// Returning true in both branches consumes every back press, so the system never
				// pops this page itself.
				return true;
			}
		}
	}
}
