// Stands in for the Android host (MainActivity) and the Xamarin.Forms platform: the start, the UI thread,
// the alerts and action sheets, the opened addresses, and what the screen shows.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Flurl.Http;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>An alert or action sheet the app showed, and the button that answered it.</summary>
    public class Dialog
    {
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public IReadOnlyList<string> Buttons { get; set; }
        public string Answer { get; set; }

        public override string ToString() => $"{Kind} '{Title}' '{Message}' [{string.Join(", ", Buttons)}] -> {Answer}";
    }

    public static class Host
    {
        static readonly ConcurrentQueue<Dialog> dialogs = new ConcurrentQueue<Dialog>();
        static readonly ConcurrentQueue<Uri> openedUris = new ConcurrentQueue<Uri>();
        static readonly ConcurrentQueue<Exception> errors = new ConcurrentQueue<Exception>();
        static readonly ConcurrentQueue<string> answers = new ConcurrentQueue<string>();
        static UiContext ui;

        /// <summary>Address of the server replacement; every request the app sends goes there.</summary>
        public static string ServerUrl { get; set; } = Environment.GetEnvironmentVariable("APP_SERVER_URL") ?? "http://127.0.0.1:5080";

        /// <summary>The phone's screen, in dp.</summary>
        public const double ScreenWidth = 411, ScreenHeight = 731;

        /// <summary>Cookies of the routed HTTP and the web view.</summary>
        public static CookieContainer Cookies { get; } = new CookieContainer();

        public static IReadOnlyList<Dialog> Dialogs => dialogs.ToArray();
        public static IReadOnlyList<Uri> OpenedUris => openedUris.ToArray();
        /// <summary>Exceptions that reached the UI thread's loop (on a phone, the app would have crashed).</summary>
        public static IReadOnlyList<Exception> Errors => errors.ToArray();

        public static bool IsUiThread => Thread.CurrentThread == ui?.Thread;
        public static Page MainPage => Application.Current?.MainPage;

        /// <summary>The page on top: the last modal, else the main page, down through its current pages.</summary>
        public static Page CurrentPage
        {
            get
            {
                var page = Application.Current == null ? null : Screen.Top(Application.Current);
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                return page;
            }
        }

        /// <summary>
        /// Sets up the platform once per process; every call takes the server address (else keeps
        /// <see cref="ServerUrl"/>) and clears what was recorded, the queued answers and the cookies.
        /// </summary>
        public static void Start(string serverUrl = null)
        {
            ServerUrl = serverUrl ?? ServerUrl;
            dialogs.Clear();
            openedUris.Clear();
            errors.Clear();
            answers.Clear();
            ClearCookies();
            lock (answers)
            {
                if (ui != null)
                {
                    return;
                }
                ui = new UiContext();
                Device.PlatformServices = new PlatformServices();
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(new string[0]);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                DependencyService.Register<Solritra.ILocalize, Localize>();
                DependencyService.Register<Solritra.INative, NativeHelper>();
                Solritra.App.ScreenWidth = ScreenWidth;
                Solritra.App.ScreenHeight = ScreenHeight;
                FlurlHttp.Configure(s => s.HttpClientFactory = new RoutedHttpClientFactory());
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Host), Page.AlertSignalName, (page, args) => OnAlert(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Host), Page.ActionSheetSignalName, (page, args) => OnActionSheet(args));
            }
        }

        /// <summary>
        /// What the activity does with the app: creates it on the UI thread, sends its start (OnStart) and
        /// shows its main page (Appearing).
        /// </summary>
        public static T Load<T>(Func<T> create) where T : Application
        {
            return Run(() =>
            {
                var app = create();
                Application.Current = app;
                Screen.Attach(app);
                app.SendStart();
                Screen.Show(Screen.Top(app));
                return app;
            });
        }

        /// <summary>Queues the buttons the user will press on the next alerts or action sheets, in order.</summary>
        public static void Answer(params string[] buttons)
        {
            foreach (var button in buttons)
            {
                answers.Enqueue(button);
            }
        }

        /// <summary>Runs on the UI thread and waits; an exception comes back to the caller.</summary>
        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        public static T Run<T>(Func<T> func)
        {
            if (IsUiThread)
            {
                return func();
            }
            T result = default(T);
            RunAsync(() => { result = func(); return Task.CompletedTask; }).GetAwaiter().GetResult();
            return result;
        }

        /// <summary>Starts async work on the UI thread; the task ends when the work ends.</summary>
        public static Task RunAsync(Func<Task> work)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try
                {
                    await work();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>Checks the condition on the UI thread until it holds, or false when the time (10 s by default) is up.</summary>
        public static bool WaitFor(Func<bool> condition, TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
            while (!Run(condition))
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Stands in for the user following a link in the web view, or sending a form (its fields posted).</summary>
        public static void Follow(WebView view, string url, IDictionary<string, string> form = null)
        {
            Post(() => Browser.Navigate(view, url, form, WebNavigationEvent.NewPage));
        }

        internal static void Post(Action action) => ui.Post(_ => action(), null);

        internal static void ClearCookies()
        {
            foreach (Cookie cookie in Cookies.GetAllCookies())
            {
                cookie.Expired = true;
            }
        }

        internal static void OpenUri(Uri uri)
        {
            openedUris.Enqueue(uri);
            Console.WriteLine($"[Host] OpenUri {uri}");
        }

        static void Record(Dialog dialog)
        {
            dialogs.Enqueue(dialog);
            Console.WriteLine($"[Host] {dialog}");
        }

        static void OnAlert(AlertArguments args)
        {
            var answer = answers.TryDequeue(out var a) ? a : args.Accept ?? args.Cancel;
            var buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList();
            Record(new Dialog { Kind = "Alert", Title = args.Title, Message = args.Message, Buttons = buttons, Answer = answer });
            Post(() => args.SetResult(args.Accept != null && answer == args.Accept));
        }

        static void OnActionSheet(ActionSheetArguments args)
        {
            var buttons = (args.Buttons ?? new string[0]).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToList();
            var answer = answers.TryDequeue(out var a) ? a : buttons.FirstOrDefault();
            Record(new Dialog { Kind = "ActionSheet", Title = args.Title, Buttons = buttons, Answer = answer });
            Post(() => args.SetResult(answer));
        }

        /// <summary>The UI thread: runs what is posted to it, one at a time, with itself as the context.</summary>
        sealed class UiContext : SynchronizationContext
        {
            readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
            public readonly Thread Thread;

            public UiContext()
            {
                Thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                Thread.Start();
            }

            void Loop()
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        errors.Enqueue(e);
                        Console.WriteLine($"[Host] Unhandled on the UI thread: {e}");
                    }
                }
            }

            public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
