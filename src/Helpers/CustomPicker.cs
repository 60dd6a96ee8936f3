using Xamarin.Forms;

namespace MellaRa.Helpers
{
    public class CustomPicker : Picker
    {
        /// <summary>
        /// Name of the image the platforms draw as the picker's drop-down arrow.
        /// </summary>
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
            "Image",
            typeof(string),
            typeof(CustomPicker),
            string.Empty);

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
