/*
 * Builds a Xamarin.Forms list-row template that shows each item's CompanyName as a white 15-point
 * Roboto label.
 */
using Xamarin.Forms;

namespace MellaRa.Views
{
    public partial class UserInfo : ContentPage
    {
        private static DataTemplate CreateCompanyTemplate()
        {
            // The factory runs for each row created, so rows never share a label or layout.
            return new DataTemplate(() =>
            {
                Label textCell = new Label
                {
                    FontFamily = "Roboto",
                    FontSize = 15,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                // The path resolves against each row's BindingContext, the item being shown.
                textCell.SetBinding(Label.TextProperty, new Binding("CompanyName"));

                // Padding is left 20, top 10, right 0, bottom 10; Spacing does nothing with one
                // child.
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(20,10,0,10),
                        Spacing = 20,
                        Children =
                        {
                            textCell
                        }
                    }
                };
            });
        }
    }
}
