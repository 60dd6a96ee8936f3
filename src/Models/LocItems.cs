/*
 * Data record with string text fields plus a Xamarin.Forms margin and selection color.
 */
namespace MellaRa.Models
{
    public class LocItems
    {
        public string id { get; set; }
        public string pId { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string open { get; set; }
        public string icon { get; set; }
        public string title { get; set; }
        public string status { get; set; }
        /// <summary>
        /// Held as a string, so any ordering by it compares text, putting "10" before "9".
        /// </summary>
        public string Ord { get; set; }
        public Xamarin.Forms.Thickness margin { get; set; }
        public Xamarin.Forms.Color SelectedColor { get; set; }


    }
}
