/*
 * Shows a popup listing welding locations fetched from the server and lets the user pick one. The
 * constructor starts the busy indicator and fires GetList without awaiting it. GetList logs in
 * with the stored credentials, requests the location list over the same HttpClient, then
 * highlights and indents the entries before binding them to listLocItem. Picking an entry saves
 * its id and a detail URL into App.Parameters, which the next GetList run reads to highlight that
 * entry, then opens the detail page and closes the popup. Tapping the background only closes the
 * popup.
 */
using MellaRa.Helpers;
using MellaRa.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupWeldingLoc : PopupPage
    {
        private ObservableCollection<LocItems> trends;
        private Uri baseUri;
        private Uri myUri;
        public List<LocItems> locList { get; set; }
        public PopupWeldingLoc()
        {
            InitializeComponent();

            BindingContext = this;
            my_activity_indicator.IsRunning = true;

            // GetList is async void, so the constructor returns before the list arrives; the
            // indicator keeps running until GetList finishes or fails.
            GetList();
        }

        protected async void GetList()
        {
            try
            {
                // Both requests use this one client and its cookie container, so any cookies set
                // by the login response are sent with the list request.
                var client = new HttpClient(new RedirectHandler(new HttpClientHandler()
                {
                    AllowAutoRedirect = true,
                    MaxAutomaticRedirections = 100,
                    CookieContainer = new CookieContainer()
                }));

                baseUri = new Uri(App.Parameters.ServerAddress + "/Login/MobileLogin");
                // When no language has been selected, the L parameter falls back to DefaultLang.
                if (App.Parameters.SelectedLang != null)
                {
                    myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username ?? "") + "&P=" + Uri.EscapeDataString(App.Parameters.Password ?? "") + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.SelectedLang);
                }
                else
                {
                    myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username ?? "") + "&P=" + Uri.EscapeDataString(App.Parameters.Password ?? "") + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.DefaultLang);
                }
                // The login response body is never read, but this call must complete before the
                // list is requested.
                var content = await client.GetStringAsync(myUri.OriginalString);

                baseUri = new Uri(App.Parameters.ServerAddress + "/Welding/GetLocList");

                var response = await client.GetStringAsync(baseUri.OriginalString);

                // This local variable shadows the locList property, which is rebuilt below from
                // the same items.
                List<LocItems> locList = JsonConvert.DeserializeObject<List<LocItems>>(response);
                trends = new ObservableCollection<LocItems>(locList);

                this.locList = new List<LocItems>();
                foreach (var i in trends)
                {
                    this.locList.Add(i);
                }

                for (int i = 0; i < this.locList.Count; i++)
                {
                    // This highlights the entry whose id matches the one saved by the last
                    // selection.
                    if (this.locList[i].id == App.Parameters.LocWeldingSelectedID)
                    {
                        this.locList[i].SelectedColor = Color.FromHex("4e4e4eff");
                    }
                    // Id "0" keeps its default margin, and other ids are indented by level. For
                    // example, "3" gets a left margin of 10, while "3-1" contains a hyphen and
                    // gets 40.
                    if (this.locList[i].id.Equals("0")==false)
                    {
                        if (this.locList[i].id.Contains('-') == false)
                        {
                            this.locList[i].margin = new Thickness(10, 0, 0, 0);
                        }
                        else
                        {
                            this.locList[i].margin = new Thickness(40, 0, 0, 0);
                        }
                    }
                }

                // ItemsSource is set only after every margin and highlight has been applied.
                listLocItem.ItemsSource = this.locList;

                my_activity_indicator.IsRunning = false;
            }
            catch (Exception)
            {
                my_activity_indicator.IsRunning = false;
                // A failure in either request or in parsing lands here, so the list stays unbound
                // and the server error alert is shown instead.
                App.Parameters.AlertMsg = MellaRa.App_GlobalResources.ln.msg_err_server;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertPage(), true);
            }
        }

        private async void listLocItem_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var selectedLocation = e.SelectedItem as LocItems;
                App.Parameters.LocWeldingSelectedID = selectedLocation.id;
                baseUri = new Uri(App.Parameters.ServerAddress + "/Welding/MobileDetail");
                // For id "3-1", this builds the MobileDetail address with the query "?s=3-1".
                myUri = new Uri(baseUri, "?s=" + selectedLocation.id);

                App.Parameters.LocWeldingUrl = myUri.ToString();

                await App.NavigateMasterDetail(new WeldMonitoringLocDetail());
                // The popup closes only after navigation to the detail page has completed.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            }
            catch(Exception)
            {
                throw;
            }
        }

        private async void PopupPage_BackgroundClicked(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }
    }

}
