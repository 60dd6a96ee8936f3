using Xamarin.Forms;

namespace MellaRa
{
    /// <summary>
    /// The app's entry; the platforms draw it without the native underline.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
