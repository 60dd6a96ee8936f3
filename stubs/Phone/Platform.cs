// Stand-in for the phone's platform: what Android's head hands to Xamarin.Forms and the app.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MellaRa.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// The phone's one UI thread: every command and continuation runs here, in order. It counts
    /// the async void methods still running, web page loads among them.
    /// </summary>
    public class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private int running;

        public Thread Thread { get; } = Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override void OperationStarted() => Interlocked.Increment(ref running);

        public override void OperationCompleted() => Interlocked.Decrement(ref running);

        /// <summary>
        /// Runs posted work until the queue is empty and nothing is running; after each piece,
        /// step lets the phone catch up with the screen.
        /// </summary>
        public void RunUntilIdle(Action step)
        {
            step();
            while (queue.Count > 0 || running > 0)
            {
                // A real UI thread waits without limit; this one throws TimeoutException when
                // nothing is posted for 30 seconds while queued work or counted operations remain.
                if (!queue.TryTake(out var work, TimeSpan.FromSeconds(30)))
                {
                    throw new TimeoutException("The app did not become idle.");
                }
                work.Item1(work.Item2);
                step();
            }
        }
    }

    public class PlatformServices : IPlatformServices
    {
        private readonly UiThread ui;
        private readonly Action<string> say;

        public PlatformServices(UiThread ui, Action<string> say)
        {
            this.ui = ui;
            this.say = say;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != ui.Thread;

        public OSAppTheme RequestedTheme => OSAppTheme.Dark;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }));
        }

        /// <summary>
        /// Only prints a line, where Android's platform opens the URI in the phone's browser.
        /// </summary>
        public void OpenUriAction(Uri uri) => say("[browser] the phone's browser opens " + uri);

        public Ticker CreateTicker() => null;

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        /// <summary>
        /// Every named size gives 14 here, where Android's platform returns a different size for
        /// each NamedSize.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Returns an empty stream without fetching the URI, where Android's platform downloads it.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
    }

    public class Screen : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Width, Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        /// <summary>
        /// Fixed at 2, where Android reports the device's display density.
        /// </summary>
        public override double ScalingFactor => 2;
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The device's language.
    /// </summary>
    public class Localize : ILocalize
    {
        public Localize(CultureInfo culture)
        {
            Culture = culture;
        }

        public CultureInfo Culture { get; }

        public void SetLocale()
        {
            Thread.CurrentThread.CurrentCulture = Culture;
            Thread.CurrentThread.CurrentUICulture = Culture;
        }

        public CultureInfo GetCurrentCultureInfo() => Culture;
    }

    /// <summary>
    /// Keeps the loading page; the screen says "loading" while it is shown.
    /// </summary>
    public class LoadingPageService : ILodingPageService
    {
        public ContentPage Page { get; private set; }

        public bool Shown { get; private set; }

        public void InitLoadingPage(ContentPage loadingIndicatorPage) => Page = loadingIndicatorPage;

        public void ShowLoadingPage() => Shown = Page != null;

        public void HideLoadingPage() => Shown = false;
    }
}
