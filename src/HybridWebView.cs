using Xamarin.Forms;

namespace MellaRa
{
    /// <summary>
    /// A web view that shows the page at Uri.
    /// </summary>
    public class HybridWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            "Uri",
            typeof(string),
            typeof(HybridWebView),
            default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
