// Stand-in for the phone: it starts Xamarin.Forms without a screen, hands in the platform's
// services, runs the app on one UI thread, draws a text screen and takes typed taps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using MellaRa.Helpers;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Phone
    {
        private readonly UiThread ui = new UiThread();
        private readonly Browser browser;
        private readonly StringBuilder said = new StringBuilder();
        private readonly List<Action> links = new List<Action>();
        private readonly LoadingPageService loading = new LoadingPageService();
        private Page mainPage;
        private Page shownPage;

        /// <summary>
        /// A 1080x1920 screen, or 720x1280 when small; online unless offline; the device's language.
        /// </summary>
        public Phone(bool small = false, bool offline = false, CultureInfo culture = null)
        {
            SynchronizationContext.SetSynchronizationContext(ui);
            DeviceDisplay.MainDisplayInfo = small ? new DisplayInfo(720, 1280) : new DisplayInfo(1080, 1920);
            Connectivity.NetworkAccess = offline ? NetworkAccess.None : NetworkAccess.Internet;
            Device.PlatformServices = new PlatformServices(ui, Say);
            Device.Info = new Screen();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.RegisterSingleton<ILocalize>(new Localize(culture ?? CultureInfo.CurrentCulture));
            DependencyService.RegisterSingleton<ILodingPageService>(loading);
            browser = new Browser();
        }

        private static Page Root => Application.Current.MainPage;

        private static Page Top => Root.Navigation.ModalStack.LastOrDefault() ?? Root;

        private static PopupPage Popup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>
        /// The page that the screen draws: the popup, the open menu or the page on top.
        /// </summary>
        public Page Shown => (Page)Popup ?? (Top is MasterDetailPage menu && menu.IsPresented ? menu.Master : Leaf(Top));

        private static Page Leaf(Page page)
        {
            return page is MasterDetailPage menu ? Leaf(menu.Detail) : page is NavigationPage stack ? Leaf(stack.CurrentPage) : page;
        }

        public string Start()
        {
            return Run(() => Application.Current = new MellaRa.App());
        }

        public string Execute(string line)
        {
            var words = line.Trim().Split(' ', 3);
            string name = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "type":
                    return Run(() => Find<Entry>(name).Text = words.Length > 2 ? words[2] : "");
                case "done":
                    return Run(() => ((IEntryController)Find<Entry>(name)).SendCompleted());
                case "tap":
                    return Run(() =>
                    {
                        var button = Find<Button>(name);
                        if (button.IsEnabled)
                            button.SendClicked();
                        else
                            Say(name + " is disabled");
                    });
                case "pick":
                    return Run(() => Find<Picker>(name).SelectedIndex = int.Parse(words[2]));
                case "select":
                    return Run(() =>
                    {
                        var list = Find<ListView>(name);
                        list.SelectedItem = list.ItemsSource.Cast<object>().ElementAt(int.Parse(words[2]));
                    });
                case "link":
                    return Run(() => links[int.Parse(name) - 1]());
                case "back":
                    return Run(Back);
                case "menu":
                    return Run(() => ((MasterDetailPage)Top).IsPresented = true);
                case "outside":
                    return Run(() => _ = Popup.SendBackgroundClick());
                default:
                    return Draw("unknown command: " + line + " (type, done, tap, pick, select, link, back, menu, outside, quit)");
            }
        }

        private void Say(string text) => said.AppendLine(text);

        private string Run(Action action)
        {
            ui.Post(_ =>
            {
                try
                {
                    action();
                }
                catch (KeyNotFoundException e)
                {
                    Say(e.Message);
                }
            }, null);
            ui.RunUntilIdle(Sync);
            return Draw(null);
        }

        /// <summary>
        /// The Android back key: the popup, then the page's OnBackButtonPressed, then the modal stack.
        /// </summary>
        private void Back()
        {
            if (Popup != null)
            {
                if (!Popup.SendBackButtonPressed())
                    _ = PopupNavigation.Instance.RemovePageAsync(Popup);
            }
            else if (!Top.SendBackButtonPressed())
            {
                // With no modal page left, Android would close the app; here only a line is
                // printed, and the app and its pages stay as they were, so later commands still
                // act on them.
                if (Root.Navigation.ModalStack.Count > 0)
                    _ = Root.Navigation.PopModalAsync();
                else
                    Say("[phone] the app closes");
            }
        }

        /// <summary>
        /// Does what Android's platform does after each step: a new MainPage replaces the screen,
        /// the page that comes on top appears, and the web views on it load.
        /// </summary>
        private void Sync()
        {
            if (Application.Current?.MainPage == null)
                return;
            if (Root != mainPage)
            {
                mainPage = Root;
                for (int i = Root.Navigation.ModalStack.Count; i > 0; i--)
                    _ = Root.Navigation.PopModalAsync(false);
            }
            var page = Leaf(Top);
            if (page != shownPage)
            {
                shownPage?.SendDisappearing();
                shownPage = page;
                page.SendAppearing();
            }
            foreach (var view in Elements(page).OfType<WebView>())
                browser.Show(view);
        }

        private static IEnumerable<Element> Elements(Page page)
        {
            var stack = new Stack<Element>(new Element[] { page, NavigationPage.GetTitleView(page) }.Where(e => e != null));
            while (stack.Count > 0)
            {
                var element = stack.Pop();
                yield return element;
                foreach (var child in ((IElementController)element).LogicalChildren.Reverse())
                    stack.Push(child);
            }
        }

        /// <summary>
        /// The page's controls by the names of the fields that hold them.
        /// </summary>
        private static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            for (var type = page.GetType(); type.Assembly != typeof(Page).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(page) is Element element && !names.ContainsKey(element))
                        names[element] = field.Name;
                }
            }
            return names;
        }

        private static bool Visible(Element element)
        {
            for (; element != null && !(element is Page); element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                    return false;
            }
            return true;
        }

        private T Find<T>(string name) where T : Element
        {
            var found = Names(Shown).Where(n => n.Value == name && n.Key is T && Visible(n.Key)).Select(n => (T)n.Key).FirstOrDefault();
            return found ?? throw new KeyNotFoundException("no " + typeof(T).Name.ToLowerInvariant() + " " + name + " on the screen");
        }

        private static string Shows(string text)
        {
            // Text with any character at or above U+E000, such as a glyph from an icon font's
            // private-use area, is left out entirely, where the phone would draw it.
            return text != null && text.All(c => c < '\uE000') ? " \"" + text + "\"" : "";
        }

        private string Draw(string message)
        {
            var screen = new StringBuilder(said.ToString());
            said.Clear();
            if (message != null)
                screen.AppendLine(message);
            var page = Shown;
            screen.AppendLine("== " + page.GetType().Name + (Popup != null ? " over " + Leaf(Top).GetType().Name : "") + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"") + " ==");
            if (loading.Shown)
                screen.AppendLine("(loading)");
            links.Clear();
            var names = Names(page);
            foreach (var element in Elements(page).Where(Visible))
            {
                names.TryGetValue(element, out var name);
                switch (element)
                {
                    case Label label when label.FormattedText != null:
                        foreach (var span in label.FormattedText.Spans)
                        {
                            var tap = span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                            if (tap == null)
                                continue;
                            links.Add(() => tap.SendTapped(label));
                            screen.AppendLine("[" + links.Count + "] " + span.Text);
                        }
                        break;
                    case Label label when name != null:
                        screen.AppendLine(name + ":" + Shows(label.Text));
                        break;
                    case Entry entry when name != null:
                        string text = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('•', entry.Text.Length) : entry.Text;
                        screen.AppendLine(name + " [entry]" + (string.IsNullOrEmpty(text) ? " (" + entry.Placeholder + ")" : Shows(text)));
                        break;
                    case Button button when name != null:
                        screen.AppendLine(name + " [button]" + Shows(button.Text) + (button.IsEnabled ? "" : " (disabled)"));
                        break;
                    case Picker picker when name != null:
                        screen.AppendLine(name + " [picker]");
                        for (int i = 0; i < picker.Items.Count; i++)
                            screen.AppendLine("  " + (i == picker.SelectedIndex ? "*" : " ") + i + " " + picker.Items[i]);
                        break;
                    case ListView list when name != null:
                        screen.AppendLine(name + " [list]");
                        int index = 0;
                        foreach (var item in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                            screen.AppendLine("  " + (Equals(item, list.SelectedItem) ? "*" : " ") + index++ + " " + Row(list, item));
                        break;
                    case ActivityIndicator indicator when name != null && indicator.IsRunning:
                        screen.AppendLine(name + " [running]");
                        break;
                    case WebView view:
                        var web = browser.PageOf(view);
                        screen.AppendLine((name ?? "web") + " [web] " + web?.Url);
                        if (web == null)
                            break;
                        int first = links.Count;
                        screen.AppendLine("  # " + web.Heading);
                        foreach (var line in web.Text)
                            screen.AppendLine("  " + System.Text.RegularExpressions.Regex.Replace(line, "\u0001(\\d+)\u0001", m => "[" + (first + int.Parse(m.Groups[1].Value)) + "] "));
                        foreach (var link in web.Links)
                            links.Add(() => browser.Navigate(view, link.Url));
                        break;
                }
            }
            return screen.ToString();
        }

        private static string Row(ListView list, object item)
        {
            // A phone draws the row's views; here the row becomes its labels' text joined by
            // spaces, indented by one space per 10 units of left margin summed over the cell's
            // view and its children, so margins of 20 and 15 give (int)35 / 10 = 3 spaces, and
            // marked "> " when the cell's view has a background with any alpha.
            if (list.ItemTemplate?.CreateContent() is ViewCell cell)
            {
                cell.BindingContext = item;
                var views = Enumerable.Prepend(cell.View.LogicalChildren, cell.View).OfType<View>().ToList();
                // A row is indented by its margins and marked by a background of its own.
                return new string(' ', (int)views.Sum(v => v.Margin.Left) / 10) + (cell.View.BackgroundColor.A > 0 ? "> " : "")
                    + string.Join(" ", views.OfType<Label>().Select(l => l.Text));
            }
            return item.ToString();
        }
    }
}
