// Stand-in for the phone's web view: it loads pages over HTTP with one cookie jar for all web
// views, follows each redirect by hand and keeps the page's heading, text and links.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Phone
{
    public class WebPage
    {
        public string Url;
        public string Heading;
        public List<string> Text = new List<string>();
        public List<(string Text, string Url)> Links = new List<(string, string)>();
    }

    public class Browser
    {
        private readonly HttpClient http;
        private readonly ConditionalWeakTable<WebView, string> requested = new ConditionalWeakTable<WebView, string>();
        private readonly ConditionalWeakTable<WebView, WebPage> pages = new ConditionalWeakTable<WebView, WebPage>();

        public Browser()
        {
            http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
        }

        public static string SourceOf(WebView view)
        {
            return view is MellaRa.HybridWebView hybrid ? hybrid.Uri : (view.Source as UrlWebViewSource)?.Url;
        }

        public WebPage PageOf(WebView view) => pages.TryGetValue(view, out var page) ? page : null;

        /// <summary>
        /// Loads the view's page when it is first shown and whenever its source changes.
        /// </summary>
        public void Show(WebView view)
        {
            string source = SourceOf(view);
            requested.TryGetValue(view, out var last);
            if (source != null && source != last)
            {
                requested.AddOrUpdate(view, source);
                Navigate(view, source);
            }
        }

        /// <summary>
        /// Async void, so the UI thread counts it as running and an exception from a handler
        /// stops the app as it would on the phone. It starts as work of its own on the UI thread,
        /// so the phone catches up with the screen after each piece of it.
        /// </summary>
        public async void Navigate(WebView view, string url)
        {
            await Task.Yield();
            var controller = (IWebViewController)view;
            while (true)
            {
                var source = new UrlWebViewSource { Url = url };
                var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                controller.SendNavigating(navigating);
                if (navigating.Cancel)
                {
                    return;
                }
                HttpResponseMessage response;
                try
                {
                    response = await http.GetAsync(url);
                }
                catch (HttpRequestException e)
                {
                    pages.AddOrUpdate(view, new WebPage { Url = url, Heading = "Web page not available", Text = { e.Message } });
                    controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Failure));
                    return;
                }
                if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                {
                    url = new Uri(new Uri(url), response.Headers.Location).ToString();
                    continue;
                }
                pages.AddOrUpdate(view, Parse(url, await response.Content.ReadAsStringAsync()));
                controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
                return;
            }
        }

        private static WebPage Parse(string url, string html)
        {
            var page = new WebPage { Url = url };
            string Plain(string s) => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", "")), "\\s+", " ").Trim();
            var body = Regex.Match(html, "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            foreach (Match m in Regex.Matches(body.Success ? body.Groups[1].Value : html, "<(h[1-6]|p|li|div|td)[^>]*>(.*?)</\\1>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                if (m.Groups[1].Value.StartsWith("h", StringComparison.OrdinalIgnoreCase) && page.Heading == null)
                {
                    page.Heading = Plain(m.Groups[2].Value);
                    continue;
                }
                string line = m.Groups[2].Value;
                foreach (Match a in Regex.Matches(line, "<a[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    page.Links.Add((Plain(a.Groups[2].Value), new Uri(new Uri(url), WebUtility.HtmlDecode(a.Groups[1].Value)).ToString()));
                    line = line.Replace(a.Value, "\u0001" + page.Links.Count + "\u0001" + a.Groups[2].Value);
                }
                if (Plain(line).Length > 0)
                {
                    page.Text.Add(Plain(line));
                }
            }
            return page;
        }
    }
}
