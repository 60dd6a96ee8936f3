using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MellaRa.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using MellaRa.Service;

using System.Net;
using MellaRa.Helpers;
using MellaRa.Interface;
using System.Net.Http.Headers;
using System.Net.Http;

namespace MellaRa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        string xEmail;
        string xJson;
        Package dataList;
        Reset xreset;

        public Login()
        {
            try
            {
                // Both stored lists are cleared on every new login page so that no previous
                // session's package is reused. These calls are not awaited.
                Preferences.SetAppPreferenceAsync(ApplicationPreference.DataListDB, string.Empty);
                Preferences.SetAppPreferenceAsync(ApplicationPreference.ConfigListDB, string.Empty);
                InitializeComponent();

                // The login button stays disabled until a password is typed or a database is
                // checked as free.
                btndb.IsVisible = false;
                btnOk.IsEnabled = false;
            }
            catch (Exception ex)
            {
                DisplayAlert("Info", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Sends two refresh requests, the first for the current project database and the second
        /// for a fixed one, and discards both replies; any exception is ignored.
        /// </summary>
        private async void WakeUp_Weather()
        {
            try
            {
                var refreshWeather = new Uri(Endpoints.get_refresh
                        + "/" + Settings.ProjectDB
                        + "/whome");

                var res = await Step10Process.ApiGetLiveEnv(refreshWeather);
                System.Diagnostics.Debug.WriteLine(refreshWeather);

                refreshWeather = new Uri(Endpoints.get_refresh
                        + "/argosmscsrv"
                        + "/whome");

                res = await Step10Process.ApiGetLiveEnv(refreshWeather);
                System.Diagnostics.Debug.WriteLine(refreshWeather);
            }
            catch
            { }
        }

        async void btnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Application.Current.MainPage is INavigationPage navigationPage)
                {
                    Application.Current.MainPage = new MasterDetailPage()
                    {
                        Master = new Views.MasterMenu(),
                        Detail = new Views.DetailPage(),
                    };
                }

                // Not awaited: both wake-up requests run in the background while the sign-in
                // continues, and their failures are swallowed.
                WakeUp_Weather();

                var user_check = txtUser.Text;

                //---
                // Run locale version
                // Given Emp. number is 8 digits, CashSale  before them have 
                // value 5000. Check with put around 5000    
                if (xJson == null && (user_check.Length == 13) && (user_check.StartsWith("5")))
                {
                    // then try if it is cashsale operator
                    Intent_Details(true);
                }
                else
                {
                    // Every other user takes the route chosen by the app-wide local-config flag.
                    Intent_Details(App.ConfigLocal);
                }
                //---
            }
            catch (Exception ex)
            {
                Utils.Message_Out_Post(App.MessageStyle
                    , ex.Message
                    , "#FF8080"
                    , "#000000"
                    , "#FF8080"
                    , "#FF8080");
            }
        }

        /// <summary>
        /// Loads the client's configuration package, stores it in app preferences and downloads its
        /// images, then opens the dashboard. localip is passed straight through to the
        /// configuration request.
        /// </summary>
        async void Intent_Details(bool localip)
        {
            try
            {
                // Replaces a navigation root with a master-detail root before loading;
                // btnOk_Clicked does the same, and the second call finds no navigation page and
                // skips it.
                if (Application.Current.MainPage is INavigationPage navigationPage)
                {
                    Application.Current.MainPage = new MasterDetailPage()
                    {
                        Master = new Views.MasterMenu(),
                        Detail = new Views.DetailPage(),
                    };
                }

                //---
                // Initialize model
                Package package = new Package();
                Archivo.ClientesDataTable CLIENTES = new Archivo.ClientesDataTable();
                package.Archivo.Clientes.Merge(CLIENTES);
                //---

                // Determine if it is a centralized "cashsale" operator
                //---
                Archivo.ClientesDataTable xclientes = new Archivo.ClientesDataTable();
                Archivo.ClientesRow xprestamo = null;
                if (xJson != null)
                {
                    string[,] xx;
                    xx = await Step10Process.RemoteDataRetriever(xJson);

                    int cols = 0;
                    int rows = 0;

                    // Rank of a two-dimensional array is always 2, so cols is half the total cell
                    // count and rows always comes out as 2; e.g. 26 cells give cols 13 and rows 2.
                    cols = xx.Length / xx.Rank;
                    rows = xx.Length / cols;

                    // Length counts every cell of the array, not its rows, so 13 means exactly
                    // thirteen cells in total.
                    if (xx.Length == 13)
                    {
                        // do it twice		[1]
                        Step10Process.ClientesClone(xx, rows, cols, xclientes);
                        // Takes the first cloned row; if the retrieved array held no rows this
                        // indexing throws and the catch below reports it.
                        xprestamo = xclientes[0];

                        package = await Step10Process.GetRemoteConfiguration(xprestamo.RIF_CEDULA, localip);
                        //========
                        // first time ???
                        // this time any way I don't have a valid  package var
                        package = await Step10Process.GetRemoteConfiguration(xprestamo.RIF_CEDULA, localip);
                    }
                    else
                    {
                        // do it once [2] & [3]
                        Step10Process.ClientesClone(xx, rows, cols, xclientes);
                        xprestamo = xclientes[0];

                        package = await Step10Process.GetRemoteConfiguration(xprestamo.RIF_CEDULA, localip);
                    }

                    dataList = package;

                    // The serialized package is stored even when it is null or has no Config rows;
                    // the empty check below comes after the save.
                    await Preferences.SetAppPreferenceAsync(ApplicationPreference.DataListDB, JsonConvert.SerializeObject(package));
                }
                else
                {
                    package = await Step10Process.GetRemoteConfiguration(txtUser.Text, localip);

                    dataList = package;

                    await Preferences.SetAppPreferenceAsync(ApplicationPreference.DataListDB, JsonConvert.SerializeObject(package));
                }
                //---

                // If it filed get remote package, drop
                if ((package == null) || (package.Config.Count == 0))
                {
                    Utils.Message_Out_Post(App.MessageStyle
                    , $"There is not data listening into the server"
                    + $" {Settings.ServerDB}"
                    , "#FF8080"
                    , "#000000"
                    , "#FF8080"
                    , "#FF8080");

                    return;
                }

                // Do it again ???
                //---
                if (xJson != null)
                {
                    string[,] xx;
                    xx = await Step10Process.RemoteDataRetriever(xJson);

                    int cols = 0;
                    int rows = 0;

                    cols = xx.Length / xx.Rank;
                    rows = xx.Length / cols;

                    if (xx.Length == 13)
                    {
                        // do it twice
                        Step10Process.ClientesClone(xx, rows, cols, xclientes);
                        xprestamo = xclientes[0];
                    }
                    else
                    {
                        // do it once
                        Step10Process.ClientesClone(xx, rows, cols, xclientes);
                        xprestamo = xclientes[0];
                    }
                }
                //---

                //===
                // download images
                var iResult = await Step10Process.LoadImagesLocal(App.GetImagesLocalDir(),
                  package.Imagenes.ImagenesDetRows,
                  xprestamo?.RIF_CEDULA ?? txtUser.Text);
                //===

                // Go to initial Main application page
                await Navigation.PopAsync();

                // The dashboard is pushed as a popup after this page is popped from the navigation
                // stack.
                await PopupNavigation.PushAsync(new Views.Dashboard());
            }
            catch (Exception ex)
            {
                Utils.Message_Out_Post(App.MessageStyle
                                    , ex.Message
                                    , "#FF8080"
                                    , "#000000"
                                    , "#FF8080"
                                    , "#FF8080");
            }
        }

        async void btnSetting_Clicked(object sender, EventArgs e)
        {
            var page = new Views.Configuration();
            page.LocalParamSaved += RefreshingView;
            page.RemoteParamSaved += RefreshingView;

            await Navigation.PushModalAsync(page);
        }

        protected override async void OnAppearing()
        {
            try
            {
                var txtpk = Args.Primary_Key?.Trim();
                // When the primary ID setting is "Barcode1" a stored key is never put into the
                // password box.
                if (string.IsNullOrEmpty(txtpk) || Settings.PrimaryID.Equals("Barcode1"))
                {
                    txtPass.Text = null;
                }
                else
                {
                    txtPass.Text = Args.Primary_Key;
                    Share.PkId = Args.Primary_Key;
                }

                // An email argument switches the page to reset mode: password, database picker and
                // settings are hidden, and login is enabled only with internet access.
                if (!string.IsNullOrEmpty(Args.Email))
                {
                    txtPass.IsVisible = false;
                    listdb.IsVisible = false;
                    btnSetting.IsVisible = false;
                    txtUser.Text = null;
                    btnMail.IsVisible = true;
                    btnOk.IsEnabled = (NetworkAccess.Internet == Connectivity.NetworkAccess);
                    xEmail = Args.Email;
                    btnMail.Text = Args.Email;
                }

                // Cleared each time the page appears, so the database list is rebuilt from the
                // server rather than read from preferences.
                await Preferences.SetAppPreferenceAsync(ApplicationPreference.ListDbEnv, string.Empty);
            }
            catch (Exception ex)
            {
                Utils.Message_Out_Post(App.MessageStyle
                    , ex.Message
                    , "#FF8080"
                    , "#000000"
                    , "#FF8080"
                    , "#FF8080");
            }
        }

        //-----
        async void RefreshingView(object sender, EventArgs e)
        {
            txtUser.Text = xJson;
            btndb.Text = Path.GetFileNameWithoutExtension(Settings.ProjectDB);

            // Either value being non-null triggers the check; btndb.Text is set just above from
            // the project database name, so it is usually non-null.
            if ((txtUser.Text != null) || (btndb.Text != null))
            {
                var responseActivar = new Uri(Endpoints.Txt_Dbf
                        + $"{Settings.ProjectDB}"
                        + "/solocashsale1111111111"
                        );

                System.Diagnostics.Debug.WriteLine($"------WebMethod----");
                System.Diagnostics.Debug.WriteLine($"{responseActivar}");

                string xResult;
                xResult = await Step10Process.GetProcesoActivar(responseActivar);

                System.Diagnostics.Debug.WriteLine($"Reply ---> {xResult}");
                System.Diagnostics.Debug.Assert(xResult == null);

                // An empty reply enables login and hides the settings buttons; any text marks the
                // database button in tomato and keeps login disabled.
                if (string.IsNullOrEmpty(xResult))
                {
                    btnOk.IsEnabled = true;
                    grdSetting.IsVisible = false;

                    btndb.BackgroundColor = Color.Transparent;
                }
                else
                {
                    btndb.Text = Path.GetFileNameWithoutExtension(Settings.ProjectDB);
                    btndb.BackgroundColor = Color.Tomato;
                    btnOk.IsEnabled = false;
                }

            }
            else
            {
                btnOk.IsEnabled = false;

                btndb.BackgroundColor = Color.Transparent;
            }
        }

        #region [ FirstScreen ]

        /// <summary>
        /// Indexed by the picker's selected position, so its order must match the names added to
        /// listdb.
        /// </summary>
        public static List<Reset> res { get; set; }

        /// <summary>
        /// Requires internet access. Without it a message is shown, the database button is hidden
        /// and the picker is shown instead.
        /// </summary>
        async void btnDb_Clicked(object sender, EventArgs e)
        {
            try
            {
                {
                    var access = Connectivity.NetworkAccess;

                    if (access == NetworkAccess.Internet)
                    {

                    }
                    else
                    {
                        Utils.Message_Out_Post(App.MessageStyle
                                    , $"Puede activar el acceso en Config:"
                                    , "#FF8080"
                                    , "#000000"
                                    , "#FF8080"
                                    , "#FF8080");

                        btndb.IsVisible = false;
                        listdb.IsVisible = true;

                        return;
                    }
                }

                btndb.BackgroundColor = Color.Transparent;
                txtUser.Text = null;
                txtPass.IsVisible = true;

                {
                    HttpClient httpClient = new HttpClient();
                    string uriUpdate = Endpoints.get_Databases
                          + $"/{Settings.ProjectDB}"
                          + "/projectdatabases";
                    httpClient.BaseAddress = new Uri(uriUpdate);
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    HttpResponseMessage response = await httpClient.GetAsync(uriUpdate);
                    string plainString = await response.Content.ReadAsStringAsync();

                    // This local dataList hides the page field of the same name, so the page's
                    // stored package is not changed here.
                    var dataList = JsonConvert.DeserializeObject<Package>(plainString);
                    if (dataList != null)
                    {

                        listdb.Items.Clear();
                        // Fills the picker with database names in server order. Setting
                        // SelectedIndex to 0 fires the change handler, which checks the first
                        // entry right away.
                        for (int i = 0; i < dataList.DB.Count; i++)
                        {
                            listdb.Items.Add(dataList.DB[i]
                                            .Name);

                        }
                        listdb.SelectedIndex = 0;
                    }
                    else
                    {
                        txtUser.Focus();
                        txtPass.Text = null;
                        btnOk.IsEnabled = false;
                        listdb.IsVisible = true;

                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Message_Out_Post(App.MessageStyle
                            , ex.Message
                            , "#FF8080"
                            , "#000000"
                            , "#FF8080"
                            , "#FF8080");
            }
        }

        async void listdb_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                var val = listdb.SelectedIndex;
                // A cleared or unset picker reports -1; that value is skipped here.
                if (val >= 0)
                {
                    // Reads the static res list by the same index; it throws if res is null or
                    // shorter than the picker list.
                    xreset = res[val];

                    txtUser.Text = xreset.DB;

                    // check if database isn't on usage already
                    {
                        // The same in-use check as in RefreshingView, but for the selected
                        // database; an empty reply means free.
                        var responseActivar = new Uri(Endpoints.Txt_Dbf
                                   + $"{xreset.DB}"
                                   + "/solocashsale1111111111"
                                   );

                        string xResult;
                        xResult = await Step10Process.GetProcesoActivar(responseActivar);

                        System.Diagnostics.Debug.WriteLine($"Reply ---> {xResult}");
                        System.Diagnostics.Debug.Assert(xResult == null);

                        if (string.IsNullOrEmpty(xResult))
                        {
                            btnOk.IsEnabled = true;
                            listdb.IsVisible = false;
                            btndb.BackgroundColor = Color.Transparent;

                            return;
                        }
                        else
                        {
                            btndb.Text = Path.GetFileNameWithoutExtension(txtUser.Text);
                            btndb.BackgroundColor = Color.Tomato;
                            btnOk.IsEnabled = false;

                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Message_Out_Post(App.MessageStyle
                            , ex.Message
                            , "#FF8080"
                            , "#000000"
                            , "#FF8080"
                            , "#FF8080");
            }
        }

        /// <summary>
        /// Handles text changes on both the user and password boxes. An empty password hides the
        /// database controls and disables login.
        /// </summary>
        void txtPass_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                var txtpk = txtPass.Text;
                if (string.IsNullOrEmpty(txtpk))
                {
                    btnOk.IsEnabled = false;
                    btndb.BackgroundColor = Color.Transparent;
                    btndb.IsVisible = false;
                    listdb.IsVisible = false;
                    my_activity_indicator.IsVisible = false;
                    return;
                }

                my_activity_indicator.IsVisible = true;
                // Login is enabled only while the app-wide local-config flag is true.
                btnOk.IsEnabled = (txtUser.Text != null) && (txtPass.Text != null) && (App.ConfigLocal == true);
            }
            catch (Exception ex)
            {
                Utils.Message_Out_Post(App.MessageStyle
                            , ex.Message
                            , "#FF8080"
                            , "#000000"
                            , "#FF8080"
                            , "#FF8080");
            }
        }
        #endregion


        #region [Reset Password From Email]

        async void btnMail_Clicked(object sender, EventArgs e)
        {
            try
            {
                var page = new Views.ResetPassword();
                page.LocalParamSaved += RefreshingView;
                page.RemoteParamSaved += RefreshingView;

                await Navigation.PushModalAsync(page);
            }
            catch (Exception ex)
            {
                Utils.Message_Out_Post(App.MessageStyle
                            , ex.Message
                            , "#FF8080"
                            , "#000000"
                            , "#FF8080"
                            , "#FF8080");
            }
        }
        #endregion

        #region [ Layout ]

        private CustomEntry txtUser;
        private CustomEntry txtPass;
        private Button btndb;
        private CustomPicker listdb;
        private Button btnOk;
        private ActivityIndicator my_activity_indicator;
        private Grid grdSetting;
        private Button btnSetting;
        private Button btnMail;

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "ImageBackgroundColor", Color.FromHex("#2C3043") },
                { "ButtonBackgroundColor", Color.FromHex("#3E445E") },
                { "EntryBackgroundColor", Color.Transparent },
            };

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            BackgroundColor = Color.FromHex("#2C3043");

            // Logo
            var mainImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)GetResource("MainImageStyle"),
            };
            mainImage.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)GetResource("ImageBackgroundColor"),
                (Color)GetResource("ImageBackgroundColor"));

            var imageStack = new StackLayout();
            imageStack.Children.Add(mainImage);

            // User, password, database and login
            var loginGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                },
            };

            loginGrid.Children.Add(IconButton("\uF007", 20, 45), 0, 0);

            txtUser = new CustomEntry
            {
                Style = (Style)GetResource("MainEntryStyle"),
                Placeholder = Translate("placeholder_username"),
                FontFamily = "Roboto-Regular",
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
            };
            txtUser.TextChanged += txtPass_TextChanged;
            txtUser.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)GetResource("EntryBackgroundColor"),
                (Color)GetResource("EntryBackgroundColor"));
            txtUser.Effects.Add(new ReturnKeyEffect { ReturnText = "Next" });
            loginGrid.Children.Add(txtUser, 2, 0);

            loginGrid.Children.Add(IconButton("\uF023", 20, 45), 0, 1);

            txtPass = new CustomEntry
            {
                FontFamily = "Roboto-Regular",
                IsPassword = true,
                Style = (Style)GetResource("MainEntryStyle"),
                Placeholder = Translate("placeholder_password"),
                IsSpellCheckEnabled = false,
                IsTextPredictionEnabled = false,
            };
            txtPass.TextChanged += txtPass_TextChanged;
            txtPass.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)GetResource("EntryBackgroundColor"),
                (Color)GetResource("EntryBackgroundColor"));
            loginGrid.Children.Add(txtPass, 2, 1);

            btndb = IconButton("\uF1C0", 20, 45);
            btndb.IsVisible = false;
            loginGrid.Children.Add(btndb, 0, 2);

            listdb = new CustomPicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                FontFamily = "Roboto-Regular",
                FontSize = 17,
                IsVisible = false,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
            };
            listdb.SetValue(CustomPicker.ImageProperty, "drop");
            listdb.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)GetResource("EntryBackgroundColor"),
                (Color)GetResource("EntryBackgroundColor"));
            listdb.SelectedIndexChanged += listdb_SelectedIndexChanged;
            loginGrid.Children.Add(listdb, 1, 3, 2, 3);

            btnOk = new Button
            {
                BorderColor = Color.FromHex("#464D6A"),
                TextColor = Color.White,
                Text = Translate("btn_login"),
                IsEnabled = false,
                TextTransform = TextTransform.None,
                Style = (Style)GetResource("MainButtonStyle"),
            };
            btnOk.Clicked += btnOk_Clicked;
            btnOk.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                (Color)GetResource("ButtonBackgroundColor"),
                (Color)GetResource("ButtonBackgroundColor"));
            loginGrid.Children.Add(btnOk, 0, 3, 3, 4);

            // Forgotten password and register links
            var linksGrid = new Grid
            {
                Margin = new Thickness(5, 20, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                },
            };
            linksGrid.Children.Add(LinkLabel("login_forget"), 0, 0);
            linksGrid.Children.Add(LinkLabel("login_register"), 0, 1);

            my_activity_indicator = new ActivityIndicator
            {
                Color = Color.White,
            };

            // Settings and mail buttons
            grdSetting = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
            };

            btnSetting = IconButton("\uF013", 25);
            btnSetting.Clicked += btnSetting_Clicked;
            btnSetting.Margin = PlatformMargin(new Thickness(0, 0, 10, 0), new Thickness(0, 0, -20, 0));
            grdSetting.Children.Add(btnSetting, 0, 0);

            btnMail = IconButton("\uF0E0", 25);
            btnMail.Margin = PlatformMargin(new Thickness(10, 0, 0, 0), new Thickness(-20, 0, 0, 0));
            grdSetting.Children.Add(btnMail, 1, 0);

            var settingStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
            };
            settingStack.Children.Add(grdSetting);

            var formStack = new StackLayout
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            formStack.Children.Add(loginGrid);
            formStack.Children.Add(linksGrid);
            formStack.Children.Add(my_activity_indicator);
            formStack.Children.Add(settingStack);

            var bodyStack = new StackLayout
            {
                Margin = new Thickness(30, 20, 30, 0),
            };
            bodyStack.Children.Add(imageStack);
            bodyStack.Children.Add(formStack);

            var scroll = new ScrollView
            {
                Content = bodyStack,
            };

            var pageStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            pageStack.Children.Add(scroll);

            Content = pageStack;
        }

        Button IconButton(string glyph, double fontSize, double size = -1)
        {
            return new Button
            {
                Text = glyph,
                FontSize = fontSize,
                FontFamily = FontResource("FontAwesomeSolid"),
                WidthRequest = size,
                HeightRequest = size,
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
            };
        }

        Label LinkLabel(string textKey)
        {
            var span = new Span
            {
                Text = Translate(textKey),
                TextColor = Color.DarkGray,
                FontSize = 17,
            };

            var tap = new TapGestureRecognizer
            {
                CommandParameter = "https://docs.microsoft.com/xamarin/",
            };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
            span.GestureRecognizers.Add(tap);

            return new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                FormattedText = new FormattedString { Spans = { span } },
                Margin = PlatformMargin(new Thickness(20, 0, 0, 0), new Thickness(0, 0, 0, 0)),
            };
        }

        /// <summary>
        /// Platforms other than iOS and Android get a zero margin.
        /// </summary>
        static Thickness PlatformMargin(Thickness iOS, Thickness android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return new Thickness(0);
            }
        }

        /// <summary>
        /// A key is looked up on the page first and then in application resources; the indexer
        /// throws if neither holds it.
        /// </summary>
        object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;

            return Application.Current.Resources[key];
        }

        string FontResource(string key)
        {
            var value = GetResource(key);
            // Font families may be defined per platform; the OnPlatform value is converted to the
            // string for the running platform.
            return value is OnPlatform<string> platform ? (string)platform : value as string;
        }

        static string Translate(string key)
        {
            // The translate markup extension is called directly with no service provider, so its
            // result is read as a plain string.
            return ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null) as string;
        }

        #endregion
    }
}
