using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MellaRa.Tests
{
    /// <summary>
    /// A portal of its own on a free loopback port, and a phone set to it through the server
    /// setting's file. Forms and the app keep static state, which is cleared first.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        protected readonly WebApplication Portal;
        protected readonly string Address;
        protected Phone.Phone Phone;

        protected PhoneTest()
        {
            foreach (var field in typeof(App.Parameters).GetFields(BindingFlags.Public | BindingFlags.Static))
                field.SetValue(null, null);
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.RemovePageAsync(PopupNavigation.Instance.PopupStack[0]);
            Portal = global::Portal.PortalServer.Create("http://127.0.0.1:0");
            Portal.StartAsync().GetAwaiter().GetResult();
            Address = Portal.Urls.First();
            File.WriteAllText(InfoFile, Address);
        }

        protected static string InfoFile => Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "info.xml");

        /// <summary>
        /// Starts the app on a phone, Turkish unless told otherwise, and gives its first screen.
        /// </summary>
        protected string Start(bool small = false, bool offline = false, string culture = "tr-TR")
        {
            Phone = new Phone.Phone(small, offline, new CultureInfo(culture));
            return Phone.Start();
        }

        /// <summary>
        /// Types each command and gives the last screen.
        /// </summary>
        protected string Do(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
                screen = Phone.Execute(command);
            return screen;
        }

        protected string SignIn(string user, string password)
        {
            return Do("type txtUser " + user, "type txtPass " + password, "tap btnOk");
        }

        /// <summary>
        /// How many subscriptions the message has in Forms' MessagingCenter.
        /// </summary>
        protected static int Subscribers(string message)
        {
            var all = (System.Collections.IDictionary)typeof(MessagingCenter).GetField("_subscriptions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MessagingCenter.Instance);
            return all.Keys.Cast<Tuple<string, Type, Type>>().Where(k => k.Item1 == message).Sum(k => ((System.Collections.IList)all[k]).Count);
        }

        public void Dispose()
        {
            Portal.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)Portal).Dispose();
        }
    }
}
