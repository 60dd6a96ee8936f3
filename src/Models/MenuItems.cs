/*
 * Menu entry holding an icon, title, a page instance and a view-name string.
 */
using Xamarin.Forms;

namespace MellaRa.Models
{
    public class MenuItems
    {
        public string Icon { get; set; }
        public string Title { get; set; }
        public Page TargetPage { get; set; }

        public string ViewName { get; set; }
    }
}
