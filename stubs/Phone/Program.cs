// Stands in for the phone: the Xamarin.Forms platform, the WebView renderer, the touch screen (gestures on
// standard input: "tap ADDRESS", "pull", "back") and the Back key. SITE, a local origin, serves the pages.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GarlaTo.Phone
{
    class Program
    {
        static readonly HttpClient http = new HttpClient();
        static App app;
        static Action<string> tap;

        static void Main()
        {
            var platform = new Platform();
            SynchronizationContext.SetSynchronizationContext(platform);
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            var running = true;
            app = new App();
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Show(app.MainPage);
                }
            };
            Show(app.MainPage);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var gesture = line.Trim();
                    platform.BeginInvokeOnMainThread(() => running = Gesture(gesture));
                }
                platform.BeginInvokeOnMainThread(() => running = false);
            }) { IsBackground = true }.Start();
            while (running)
            {
                platform.Queue.Take()();
            }
        }

        static IEnumerable<Element> Walk(Page page) => new Element[] { page }.Concat(((IElementController)page).Descendants());

        static void Show(Page page)
        {
            foreach (var element in Walk(page))
            {
                if (element is Page)
                {
                    Console.WriteLine($"page {element.GetType().Name}");
                }
                if (element is Image image && image.Source is FileImageSource file)
                {
                    var found = File.Exists(Path.Combine(AppContext.BaseDirectory, file.File + ".png"));
                    Console.WriteLine($"image {file.File} {(found ? "found" : "missing")}");
                }
            }
            ((IPageController)page).SendAppearing();
            tap = null;
            foreach (var view in Walk(page).OfType<WebView>())
            {
                Attach(view);
            }
        }

        // The WebView renderer.
        static void Attach(WebView view)
        {
            var controller = (IWebViewController)view;
            string address = null;
            async void Open(string url, WebNavigationEvent kind)
            {
                var source = new UrlWebViewSource { Url = url };
                var navigating = new WebNavigatingEventArgs(kind, source, url);
                Console.WriteLine($"navigating {url}");
                controller.SendNavigating(navigating);
                if (navigating.Cancel)
                {
                    Console.WriteLine("cancelled");
                    return;
                }
                address = url;
                await Task.Yield(); // a page never loads within the call that asked for it
                var result = await Fetch(url);
                Console.WriteLine($"navigated {url} {result}");
                controller.SendNavigated(new WebNavigatedEventArgs(kind, source, url, result));
            }
            void Load()
            {
                if (view.Source is HtmlWebViewSource html)
                {
                    // An HTML source is only printed as text, never rendered as a page would be on
                    // a phone.
                    Console.WriteLine($"html {html.Html}");
                }
                else
                {
                    Open(((UrlWebViewSource)view.Source).Url, WebNavigationEvent.NewPage);
                }
            }
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                {
                    Load();
                }
            };
            controller.ReloadRequested += (sender, e) => Open(address, WebNavigationEvent.Refresh);
            // Scripts sent for evaluation are only measured and printed, never run, unlike a real
            // WebView, which executes them in the loaded page.
            controller.EvalRequested += (sender, e) => Console.WriteLine($"eval {e.Script.Length} chars");
            tap += url => Open(url, WebNavigationEvent.NewPage);
            Load();
        }

        // Returns false when the app has closed.
        static bool Gesture(string gesture)
        {
            if (gesture.StartsWith("tap "))
            {
                tap?.Invoke(gesture.Substring(4));
            }
            else if (gesture == "pull")
            {
                foreach (var view in Walk(app.MainPage).OfType<RefreshView>())
                {
                    ((IElementController)view).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
                    Console.WriteLine($"refreshing {view.IsRefreshing}");
                }
            }
            else if (gesture == "back" && !app.MainPage.SendBackButtonPressed())
            {
                Console.WriteLine("exit");
                return false;
            }
            return true;
        }

        static async Task<WebNavigationResult> Fetch(string address)
        {
            // Any http or https address is fetched from SITE with only its path and query, so the
            // host in the address plays no part, whereas a real WebView loads the address itself.
            var site = Environment.GetEnvironmentVariable("SITE");
            if (string.IsNullOrEmpty(site) || !Uri.TryCreate(address, UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http"))
            {
                return WebNavigationResult.Failure;
            }
            try
            {
                (await http.GetAsync(site.TrimEnd('/') + uri.PathAndQuery)).Dispose();
                return WebNavigationResult.Success;
            }
            catch (HttpRequestException)
            {
                return WebNavigationResult.Failure;
            }
        }

        // The main thread: a queue that Device.BeginInvokeOnMainThread and awaits post to. Members that
        // nothing calls throw.
        class Platform : SynchronizationContext, IPlatformServices, ISystemResourcesProvider
        {
            readonly Thread main = Thread.CurrentThread;
            public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
            public bool IsInvokeRequired => Thread.CurrentThread != main;
            /// <summary>
            /// The platform is always reported as Android, whatever machine runs this.
            /// </summary>
            public string RuntimePlatform => Device.Android;
            public override void Post(SendOrPostCallback callback, object state) => Queue.Add(() => callback(state));
            public void BeginInvokeOnMainThread(Action action) => Queue.Add(action);
            public Ticker CreateTicker() => new Ticks();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// The theme is fixed at Unspecified, while a device reports its light or dark setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
            public string GetHash(string input) => throw null;
            public string GetMD5Hash(string input) => throw null;
            public Color GetNamedColor(string name) => throw null;
            public double GetNamedSize(NamedSize size, Type type, bool old) => throw null;
            public SizeRequest GetNativeSize(VisualElement view, double width, double height) => throw null;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken token) => throw null;
            public IIsolatedStorageFile GetUserStoreForApplication() => throw null;
            public void OpenUriAction(Uri uri) => throw null;
            public void QuitApplication() => throw null;
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw null;
        }

        // Animation ticks from a timer, sent on the main thread, so that animations take their real time.
        class Ticks : Ticker
        {
            Timer timer;

            protected override void EnableTimer() => timer = new Timer(state => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => timer.Dispose();
        }
    }
}
