/*
 * Starts the Xamarin.Forms app: on Android or iOS it sets the locale through a dependency service
 * and stores the resulting culture name as the default language. It then merges a small-device or
 * general style dictionary, chosen from the main display's size, and shows the Login page.
 * Parameters holds app-wide values as public static fields. NavigateMasterDetail needs
 * MasterDetail assigned first; it closes the master pane and pushes the page onto the detail's
 * navigation stack.
 */
using MellaRa.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MellaRa
{
    public partial class App : Application
    {
        /// <summary>
        /// A display counts as small only when its width and height are both at or below these
        /// limits.
        /// </summary>
        private const int smallWightResolution = 768;
        private const int smallHeightResolution = 1280;
        public static MasterDetailPage MasterDetail { get; set; }

        public class Parameters
        {
            public static string Username;

            public static string Password;

            public static string DbID;

            public static string DefaultLang;

            public static string SelectedLang;

            public static string Url;

            public static string LocWeldingUrl;

            public static string LocWeldDetailUrl;

            public static string LocWeldingSelectedID;

            public static string LocWeldDetailSelectedID;

            public static string ServerAddress;

            public static string AlertTitle;

            public static string AlertMsg;

            public static bool NewPage;

            public static bool SmallDevice;

            public static bool Monitor;

            public static System.Type CurrentPage;

            public static string WeldingSearchUrl;
        }

        public static async System.Threading.Tasks.Task NavigateMasterDetail(Page page)
        {
            MasterDetail.IsPresented = false;
            await MasterDetail.Detail.Navigation.PushAsync(page);
        }

        [System.Obsolete]
        public App()
        {
            InitializeComponent();

            if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS)
            {
                // SetLocale runs before the culture is read, so the resource culture and
                // DefaultLang reflect the locale it applied.
                DependencyService.Get<Helpers.ILocalize>().SetLocale();

                MellaRa.App_GlobalResources.ln.Culture = DependencyService.Get<Helpers.ILocalize>().GetCurrentCultureInfo();
                Parameters.DefaultLang = MellaRa.App_GlobalResources.ln.Culture.ToString();
            }

            // Styles are merged and Parameters.SmallDevice is set before the Login page is
            // created.
            LoadStyles();

            MainPage = new Login();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        private void LoadStyles()
        {
            if (IsASmallDevice())
            {
                Parameters.SmallDevice = true;
                dictionary.MergedDictionaries.Add(SmallDevicesStyle.SharedInstance);
            }
            else
            {
                Parameters.SmallDevice = false;
                dictionary.MergedDictionaries.Add(GeneralDevicesStyle.SharedInstance);
            }
        }

        public static bool IsASmallDevice()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var width = displayInfo.Width;
            var height = displayInfo.Height;

            // 720x1280 gives true, 768x1920 gives false; in landscape the axes swap, so 1280x720
            // also gives false.
            return width <= smallWightResolution && height <= smallHeightResolution;
        }
    }
}
