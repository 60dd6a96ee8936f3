// Stand-in for Xam.Plugin.Connectivity: it answers from the same device state as the
// Xamarin.Essentials stand-in, so both agree.
using Xamarin.Essentials;

namespace Plugin.Connectivity
{
    public class CrossConnectivity
    {
        public static CrossConnectivity Current { get; } = new CrossConnectivity();

        public bool IsConnected
        {
            get { return Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet; }
        }
    }
}
