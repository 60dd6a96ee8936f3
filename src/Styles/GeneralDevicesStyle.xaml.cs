using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa
{
    /// <summary>
    /// The sizes App.LoadStyles merges for screens larger than 768x1280.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralDevicesStyle : ResourceDictionary
    {
        public static GeneralDevicesStyle SharedInstance { get; } = new GeneralDevicesStyle();

        public GeneralDevicesStyle()
        {
            InitializeComponent();
        }
    }
}
