using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa.Views
{
    /// <summary>
    /// Shown by the platform's ILodingPageService while a web page loads.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingIndicatorPage : ContentPage
    {
        public LoadingIndicatorPage()
        {
            InitializeComponent();
        }
    }
}
