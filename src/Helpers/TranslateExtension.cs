using System;
using MellaRa.App_GlobalResources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa.Helpers
{
    /// <summary>
    /// Gives the ln string for Text in ln.Culture.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return ln.ResourceManager.GetString(Text, ln.Culture);
        }
    }
}
