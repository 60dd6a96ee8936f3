using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa.Views
{
    /// <summary>
    /// The menu and the pages after sign-in; App.MasterDetail points here.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        public MainPage()
        {
            InitializeComponent();
            App.MasterDetail = this;
        }
    }
}
