/*
 * Drives the menu pane of a master-detail layout: four menu buttons each switch the detail area to
 * one page type, and a logout button calls the server and returns to the login page. Each switch
 * button checks App.Parameters.CurrentPage. If its page type is already recorded there, it sends a
 * MessagingCenter refresh message. Otherwise it trims the detail navigation stack and navigates to
 * a new instance. In both cases it then highlights its own button, clears the other three and sets
 * the pane title. App.Parameters carries the shared state: CurrentPage, the NewPage flag and the
 * Welding URL fields cleared before a switch.
 */
using MellaRa.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Master : ContentPage
    {

        /// <summary>
        /// Written and read only inside the logout handler; it keeps the last logout address built.
        /// </summary>
        private Uri baseUri;
        [Obsolete]
        public Master()
        {
            // Must run before the handlers below are attached, because it creates the buttons they
            // reference.
            InitializeComponent();

            btnWelding.Clicked += async (sender, e) =>
            {
                // Read once before any removal, so the index arithmetic below uses the stack size
                // at the moment of the click.
                int count = App.MasterDetail.Detail.Navigation.NavigationStack.Count;

                if (App.Parameters.CurrentPage != null && App.Parameters.CurrentPage == typeof(Welding))
                {
                    // Replaces the recorded Welding type with the type of the topmost detail page,
                    // so a second click on this button takes the else branch.
                    App.Parameters.CurrentPage = App.MasterDetail.Detail.Navigation.NavigationStack[count - 1].GetType();
                    App.Parameters.LocWeldingUrl = null;
                    // Subscribers must listen with the App type as sender and this exact string,
                    // or the refresh is not received.
                    MessagingCenter.Send((App)Application.Current, "RefreshWelding");
                    // Exactly one of the four menu buttons carries the highlight colour after any
                    // switch; the other three are reset to transparent.
                    btnWelding.BackgroundColor = Color.FromHex("4e4e4eff");
                    btnOperation.BackgroundColor = Color.Transparent;
                    btnUserInfo.BackgroundColor = Color.Transparent;
                    btnSetting.BackgroundColor = Color.Transparent;
                    Title = btnWelding.Text;
                }
                else
                {

                    // Cleared before the new page is built, so the new Welding instance starts
                    // without a previously stored location.
                    App.Parameters.LocWeldingUrl = null;
                    List<Page> list = new List<Page>();

                    // Collects every page except the last two; with 5 pages, indexes 0 to 2 are
                    // taken and 2 remain, while with 2 or fewer pages nothing is removed.
                    // Collecting first keeps RemovePage from shifting the indexes still being
                    // read.
                    for (int i = 0; i < count - 2; i++)
                    {
                        Page currentPage = App.MasterDetail.Detail.Navigation.NavigationStack[i];
                        list.Add(currentPage);
                    }

                    foreach (Page page in list)
                    {
                        App.MasterDetail.Detail.Navigation.RemovePage(page);
                    }

                    App.Parameters.CurrentPage = typeof(Welding);
                    // Here NewPage is set before navigating, while the UserInfo and Settings
                    // handlers set it only after their navigation completes.
                    App.Parameters.NewPage = true;
                    // The button colours and title below change only after this awaited call
                    // returns.
                    await App.NavigateMasterDetail(new Welding());
                    btnWelding.BackgroundColor = Color.FromHex("4e4e4eff");
                    btnOperation.BackgroundColor = Color.Transparent;
                    btnUserInfo.BackgroundColor = Color.Transparent;
                    btnSetting.BackgroundColor = Color.Transparent;
                    Title = btnWelding.Text;
                }

            };


            // Same pattern as the Welding button, keyed on WeldingDetails and clearing
            // LocWeldDetailUrl instead.
            btnOperation.Clicked += async (sender, e) =>
            {
                int count = App.MasterDetail.Detail.Navigation.NavigationStack.Count;
                if (App.Parameters.CurrentPage != null && App.Parameters.CurrentPage == typeof(WeldingDetails))
                {
                    App.Parameters.CurrentPage = App.MasterDetail.Detail.Navigation.NavigationStack[count - 1].GetType();
                    App.Parameters.LocWeldDetailUrl = null;
                    MessagingCenter.Send((App)Application.Current, "RefreshWeldingDetails");
                    btnOperation.BackgroundColor = Color.FromHex("4e4e4eff");
                    btnWelding.BackgroundColor = Color.Transparent;
                    btnUserInfo.BackgroundColor = Color.Transparent;
                    btnSetting.BackgroundColor = Color.Transparent;
                    Title = btnOperation.Text;
                }
                else
                {

                    App.Parameters.LocWeldDetailUrl = null;
                    List<Page> list = new List<Page>();

                    for (int i = 0; i < count - 2; i++)
                    {
                        Page currentPage = App.MasterDetail.Detail.Navigation.NavigationStack[i];
                        list.Add(currentPage);
                    }

                    foreach (Page page in list)
                    {
                        App.MasterDetail.Detail.Navigation.RemovePage(page);
                    }

                    App.Parameters.CurrentPage = typeof(WeldingDetails);
                    App.Parameters.NewPage = true;
                    await App.NavigateMasterDetail(new WeldingDetails());
                    btnOperation.BackgroundColor = Color.FromHex("4e4e4eff");
                    btnWelding.BackgroundColor = Color.Transparent;
                    btnUserInfo.BackgroundColor = Color.Transparent;
                    btnSetting.BackgroundColor = Color.Transparent;
                    Title = btnOperation.Text;
                }

            };


            // Same pattern as the Welding button for UserInfo, but with no URL field to clear.
            btnUserInfo.Clicked += async (sender, e) =>
             {

                 int count = App.MasterDetail.Detail.Navigation.NavigationStack.Count;
                 if (App.Parameters.CurrentPage != null && App.Parameters.CurrentPage == typeof(UserInfo))
                 {
                     App.Parameters.CurrentPage = App.MasterDetail.Detail.Navigation.NavigationStack[count - 1].GetType();
                     MessagingCenter.Send((App)Application.Current, "RefreshUserInfo");
                     btnUserInfo.BackgroundColor = Color.FromHex("4e4e4eff");
                     btnWelding.BackgroundColor = Color.Transparent;
                     btnOperation.BackgroundColor = Color.Transparent;
                     btnSetting.BackgroundColor = Color.Transparent;
                     Title = btnUserInfo.Text;
                 }
                 else
                 {

                     List<Page> list = new List<Page>();

                     for (int i = 0; i < count - 2; i++)
                     {
                         Page currentPage = App.MasterDetail.Detail.Navigation.NavigationStack[i];
                         list.Add(currentPage);
                     }

                     foreach (Page page in list)
                     {
                         App.MasterDetail.Detail.Navigation.RemovePage(page);
                     }

                     App.Parameters.CurrentPage = typeof(UserInfo);
                     await App.NavigateMasterDetail(new UserInfo());
                     btnUserInfo.BackgroundColor = Color.FromHex("4e4e4eff");
                     btnWelding.BackgroundColor = Color.Transparent;
                     btnOperation.BackgroundColor = Color.Transparent;
                     btnSetting.BackgroundColor = Color.Transparent;
                     Title = btnUserInfo.Text;
                     App.Parameters.NewPage = true;
                 }

             };

            // Same pattern as the UserInfo button, keyed on Settings.
            btnSetting.Clicked += async (sender, e) =>
             {
                 int count = App.MasterDetail.Detail.Navigation.NavigationStack.Count;
                 if (App.Parameters.CurrentPage != null && App.Parameters.CurrentPage == typeof(Settings))
                 {
                     App.Parameters.CurrentPage = App.MasterDetail.Detail.Navigation.NavigationStack[count - 1].GetType();
                     MessagingCenter.Send((App)Application.Current, "RefreshSettings");
                     btnSetting.BackgroundColor = Color.FromHex("4e4e4eff");
                     btnWelding.BackgroundColor = Color.Transparent;
                     btnOperation.BackgroundColor = Color.Transparent;
                     btnUserInfo.BackgroundColor = Color.Transparent;
                     Title = btnSetting.Text;
                 }
                 else
                 {

                     List<Page> list = new List<Page>();

                     for (int i = 0; i < count - 2; i++)
                     {
                         Page currentPage = App.MasterDetail.Detail.Navigation.NavigationStack[i];
                         list.Add(currentPage);
                     }

                     foreach (Page page in list)
                     {
                         App.MasterDetail.Detail.Navigation.RemovePage(page);
                     }

                     App.Parameters.CurrentPage = typeof(Settings);
                     await App.NavigateMasterDetail(new Settings());
                     btnSetting.BackgroundColor = Color.FromHex("4e4e4eff");
                     btnWelding.BackgroundColor = Color.Transparent;
                     btnOperation.BackgroundColor = Color.Transparent;
                     btnUserInfo.BackgroundColor = Color.Transparent;
                     Title = btnSetting.Text;
                     App.Parameters.NewPage = true;
                 }

             };

            btnLogout.Clicked += async (sender, e) =>
            {
                try
                {
                    // A malformed ServerAddress makes the Uri constructor throw, which lands in
                    // the catch below and shows the server error alert.
                    baseUri = new Uri(App.Parameters.ServerAddress +
                                                   "/Login/MobileLogout");


                    // A new handler and an empty cookie container are built on every logout click,
                    // so this request starts with no stored cookies.
                    HttpClientHandler handler = new HttpClientHandler();
                    handler.AllowAutoRedirect = true;
                    handler.MaxAutomaticRedirections = 100;
                    handler.CookieContainer = new CookieContainer();

                    // The redirect handling of the inner handler is wrapped by RedirectHandler,
                    // and every call goes through that wrapper.
                    HttpClient client = new HttpClient(new RedirectHandler(handler));


                    // A failed connection is caught below, which shows the server message.
                    HttpResponseMessage response = await client.GetAsync(baseUri.OriginalString);
                    // A non-success status neither changes the page nor shows a message; only an
                    // exception reaches the alert.
                    if (response.IsSuccessStatusCode)
                    {
                        // Replacing MainPage discards the whole master-detail layout, including
                        // this menu and its detail stack.
                        Application.Current.MainPage = new Login();
                    }
                }
                catch (Exception)
                {
                    // AlertMsg is set before the popup is pushed, so AlertPage is created after
                    // the message text is in place.
                    App.Parameters.AlertMsg = MellaRa.App_GlobalResources.ln.msg_err_server;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertPage(), true);
                }
            };

        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button does not pop
        /// or leave this menu page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override void OnAppearing()
        {

            var page = App.Parameters.CurrentPage;
        }


    }
}
