/*
 * Plain pair of a language's display name and its code.
 */
namespace MellaRa.Models
{
    public class Language
    {
        public string LanguageName { get; set; }
        public string LanguageCode { get; set; }

    }
}
