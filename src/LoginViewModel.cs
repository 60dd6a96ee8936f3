using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MellaRa
{
    /// <summary>
    /// Login's binding context: the page's links open their URL in the phone's browser.
    /// </summary>
    public class LoginViewModel
    {
        [Obsolete]
        public ICommand TapCommand => new Command<string>(url => Device.OpenUri(new Uri(url)));
    }
}
