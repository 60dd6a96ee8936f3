/*
 * Logs in to the server, fetches a list of weld locations and shows them with the previously
 * chosen one highlighted and child entries indented. Both requests share one HttpClient whose
 * handler holds a cookie container, so cookies set by the login response can go with the list
 * request. Picking an item stores its id and detail URL in App.Parameters, opens the detail page,
 * then closes the popup.
 */
using MellaRa.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupWeldDetailLoc : PopupPage
    {
        public List<LocItems> locList { get; set; }
        ObservableCollection<LocItems> trends;
        Uri baseUri; Uri myUri;

        public PopupWeldDetailLoc()
        {
            InitializeComponent();
            this.BindingContext = this;
            my_activity_indicator.IsRunning = true;
            // GetList is not awaited, so the constructor returns before any data arrives and the
            // activity indicator keeps spinning until the load succeeds or fails.
            GetList();
        }

        protected async void GetList()
        {
            try
            {
                var handler = new Helpers.RedirectHandler(new HttpClientHandler()
                {
                    AllowAutoRedirect = true,
                    MaxAutomaticRedirections = 100,
                    CookieContainer = new CookieContainer()
                });
                var client = new HttpClient(handler);
                baseUri = new Uri(App.Parameters.ServerAddress + "/Login/MobileLogin");
                if (App.Parameters.SelectedLang != null)
                    myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username ?? "") + "&P=" + Uri.EscapeDataString(App.Parameters.Password ?? "") + "&S=" + App.Parameters.DbID + "&L=" +App.Parameters.SelectedLang);
                else
                    myUri = new Uri(baseUri, "?U=" + Uri.EscapeDataString(App.Parameters.Username ?? "") + "&P=" + Uri.EscapeDataString(App.Parameters.Password ?? "") + "&S=" + App.Parameters.DbID + "&L=" + App.Parameters.DefaultLang);
                // This login request must finish before the list request below, which uses the
                // same client.
                var response = await client.GetStringAsync(myUri.OriginalString);

                baseUri = new Uri(App.Parameters.ServerAddress + "/Welding/GetLocList");
                // If the response deserializes to null, building the collection throws, and the
                // catch shows the server error alert.
                var toPosts = JsonConvert.DeserializeObject<List<LocItems>>(await client.GetStringAsync(baseUri.OriginalString));
                trends = new ObservableCollection<LocItems>(toPosts);
                locList = new List<LocItems>();
                foreach (LocItems trend in trends)
                {
                    locList.Add(trend);
                }
                for (int i = 0; i < locList.Count; i++)
                {
                    // An id equal to the one stored by the last selection gets the dark highlight
                    // color.
                    if (locList[i].id == App.Parameters.LocWeldDetailSelectedID)
                    {
                        locList[i].SelectedColor = Color.FromHex("4e4e4eff");

                    }
                    // The "0" entry keeps its default margin. Ids containing a dash are indented
                    // as children: "3-1" gets a left margin of 40, while "3" gets 10.
                    if (!locList[i].id.Equals("0"))
                    {
                        if (locList[i].id.Contains('-'))
                        {
                            locList[i].margin = new Thickness(40, 0, 0, 0);
                        }
                        else
                        {
                            locList[i].margin = new Thickness(10, 0, 0, 0);
                        }
                    }

                }
                listLocItem.ItemsSource = locList;

                my_activity_indicator.IsRunning = false;
            }
            catch (Exception)
            {
                // Any failure, whether network, parsing or a missing field, ends here: the spinner
                // stops and an alert popup is shown instead of the list.
                my_activity_indicator.IsRunning = false;
                App.Parameters.AlertMsg = MellaRa.App_GlobalResources.ln.msg_err_server;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlertPage(), true);
            }
        }

        private async void listLocItem_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                LocItems _LocItem = e.SelectedItem as LocItems;
                // Storing the id makes this item highlighted the next time the popup loads.
                App.Parameters.LocWeldDetailSelectedID = _LocItem.id;
   

                baseUri = new Uri(App.Parameters.ServerAddress + "/WeldingDetails/MobileDetail");
                // A relative URI made only of a query keeps the base path, so id "3-1" gives
                // ServerAddress/WeldingDetails/MobileDetail?s=3-1.
                myUri = new Uri(baseUri, "?s="+_LocItem.id);
                App.Parameters.LocWeldDetailUrl = myUri.ToString();
                // The detail page is navigated to first, and the popup is removed only after that.
                await App.NavigateMasterDetail(new OperationsLocDetail());
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                
            }
            catch (Exception)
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
