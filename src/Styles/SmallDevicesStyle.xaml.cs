using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa
{
    /// <summary>
    /// The sizes App.LoadStyles merges for screens up to 768x1280.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmallDevicesStyle : ResourceDictionary
    {
        public static SmallDevicesStyle SharedInstance { get; } = new SmallDevicesStyle();

        public SmallDevicesStyle()
        {
            InitializeComponent();
        }
    }
}
