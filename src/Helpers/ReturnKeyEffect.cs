using Xamarin.Forms;

namespace MellaRa.Helpers
{
    /// <summary>
    /// Sets the text of the keyboard's return key; the platforms implement the effect.
    /// </summary>
    public class ReturnKeyEffect : RoutingEffect
    {
        public ReturnKeyEffect() : base("MellaRa.ReturnKeyEffect")
        {
        }

        public string ReturnText { get; set; }
    }
}
