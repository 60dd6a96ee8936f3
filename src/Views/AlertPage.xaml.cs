/*
 * Shows a popup alert whose text is read once from App.Parameters.AlertMsg when the page is built,
 * so later changes to that value don't update an open alert. Tapping the background or OK pops the
 * top popup.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MellaRa.Helpers;
using Rg.Plugins.Popup.Animations;

namespace MellaRa.Views
{
	[XamlCompilationAttribute(XamlCompilationOptions.Compile)]
	public partial class AlertPage : global::Rg.Plugins.Popup.Pages.PopupPage
	{
		public AlertPage()
		{
			InitializeComponent();
			alertMsg.Text = App.Parameters.AlertMsg;
		}
		private async void PopupPage_BackgroundClicked(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PopAsync();
		}
		private async void btnOk_Clicked(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PopAsync();
		}
	}
}
