/*
 * Adds a bindable selected-background color to a view cell; it only stores the value, and nothing
 * here reads it.
 */
using Xamarin.Forms;

namespace MellaRa.Helpers
{
    public class ExtendedViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(
            "SelectedBackgroundColor",
            typeof(Color),
            typeof(ExtendedViewCell),
            Color.Default);

        public Color SelectedBackgroundColor
        {
            // Goes through GetValue, so bindings, styles and direct sets all read the same stored
            // value.
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
    }
}
