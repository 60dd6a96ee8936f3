using System.Globalization;

namespace MellaRa.Helpers
{
    /// <summary>
    /// The device's culture; each platform implements it.
    /// </summary>
    public interface ILocalize
    {
        void SetLocale();

        CultureInfo GetCurrentCultureInfo();
    }
}
