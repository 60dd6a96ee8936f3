// Stand-in for Xamarin.Essentials, whose netstandard build throws off a phone. It holds the
// device's state; the stand-in phone (stubs/Phone) sets the screen and the network.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Online unless the phone says otherwise.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// In pixels, as the phone reports them.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920);
    }

    public static class FileSystem
    {
        /// <summary>
        /// The app's own cache folder beside the running program, made when missing.
        /// </summary>
        public static string CacheDirectory
        {
            get { return Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "cache")).FullName; }
        }
    }
}
