/*
 * Builds the login page's whole visual tree in code. Page-local colors are set first, then a grid
 * holding the user and password entries, a database icon and picker that start hidden, and a login
 * button that starts disabled. Link labels, an activity indicator and the settings and mail
 * buttons follow, all nested in stacks inside a scroll view. The helpers below build icon buttons
 * and link labels, pick margins per platform, and look up resources on the page before the
 * application.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MellaRa.Helpers;

namespace MellaRa
{
    public partial class Login : ContentPage
    {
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

        /// <summary>
        /// Resources must be assigned first, because each later GetResource call looks in the
        /// page's dictionary before the application's.
        /// </summary>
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
            // With the default size of -1, no explicit width or height is requested.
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
            // Command is resolved from TapCommand on the binding context, so a tap does nothing
            // unless that context supplies it.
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

        static Thickness PlatformMargin(Thickness iOS, Thickness android)
        {
            // Platforms other than iOS and Android get a zero margin.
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

        object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;

            // Unlike TryGetValue, this indexer throws when the key is absent.
            return Application.Current.Resources[key];
        }

        string FontResource(string key)
        {
            var value = GetResource(key);
            // An OnPlatform<string> converts to the current platform's value, and any other
            // non-string value yields null.
            return value is OnPlatform<string> platform ? (string)platform : value as string;
        }

        static string Translate(string key)
        {
            // ProvideValue is called with a null service provider.
            return ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null) as string;
        }

        #endregion
    }
}
