using MellaRa.Helpers;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MellaRa
{
	[XamlFilePathAttribute("Views\\Login.xaml")]
	public partial class Login : global::Xamarin.Forms.ContentPage
	{
		/// <summary>
		/// Inflates the page from its XAML at run time, then binds the named controls to fields, so
		/// those fields stay unset until this method has run.
		/// </summary>
		private void __InitComponentRuntime()
		{
			// Loading has to come first, because FindByName searches the element tree this call
			// builds; lookups made earlier would find nothing.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::MellaRa.Login));
			txtUser = this.FindByName<global::MellaRa.CustomEntry>("txtUser");
			txtPass = this.FindByName<global::MellaRa.CustomEntry>("txtPass");
			btndb = this.FindByName<global::Xamarin.Forms.Button>("btndb");
			// listdb is fetched as the Helpers CustomPicker type, unlike the text fields, which
			// use CustomEntry.
			listdb = this.FindByName<global::MellaRa.Helpers.CustomPicker>("listdb");
			btnOk = this.FindByName<global::Xamarin.Forms.Button>("btnOk");
			my_activity_indicator = this.FindByName<global::Xamarin.Forms.ActivityIndicator>("my_activity_indicator");
			grdSetting = this.FindByName<global::Xamarin.Forms.Grid>("grdSetting");
			btnSetting = this.FindByName<global::Xamarin.Forms.Button>("btnSetting");
			btnMail = this.FindByName<global::Xamarin.Forms.Button>("btnMail");
		}
	}
}
