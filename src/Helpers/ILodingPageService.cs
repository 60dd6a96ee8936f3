using Xamarin.Forms;

namespace MellaRa.Helpers
{
    /// <summary>
    /// Shows a loading page over the app while a web page loads; each platform implements it.
    /// </summary>
    public interface ILodingPageService
    {
        void InitLoadingPage(ContentPage loadingIndicatorPage);

        void ShowLoadingPage();

        void HideLoadingPage();
    }
}
