/*
 * Edits the server address: the field starts from App.Parameters.ServerAddress, and Save writes
 * the text to info.xml in the cache directory and to App.Parameters, then closes the popup.
 */
using System;
using System.IO;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace MellaRa.Views
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : global::Rg.Plugins.Popup.Pages.PopupPage
    {
        public SettingsPopup()
        {
            InitializeComponent();
            txtServer.Text = App.Parameters.ServerAddress;
        }

        /// <summary>
        /// Keeps the address in info.xml, where Login's constructor reads it.
        /// </summary>
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            File.WriteAllText(Path.Combine(FileSystem.CacheDirectory, "info.xml"), txtServer.Text);
            App.Parameters.ServerAddress = txtServer.Text;
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
