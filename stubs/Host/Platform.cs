// Stands in for the Xamarin.Forms Android platform (Forms.Init) and the Android head's services:
// platform services, device info, system resources, the animation ticker, ILocalize and INative.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Host.IsUiThread;

        /// <summary>
        /// The theme is fixed at Light here, whereas on Android it follows the device's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Host.Post(action);

        public Ticker CreateTicker() => new UiTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        // The sizes Android gives the named font sizes, in dp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16, NamedSize.Caption => 12,
            NamedSize.Header => 96, NamedSize.Subtitle => 16, NamedSize.Title => 24, _ => 14
        };

        /// <summary>
        /// Every name gives Color.Default in this stub, whereas the Android platform looks the name
        /// up among the system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Routing.Client.GetAsync(uri, cancellationToken);
            return await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync();
        }

        // The app's private storage (the image cache uses it): a folder under the machine's temporary folder.
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

        public void OpenUriAction(Uri uri) => Host.OpenUri(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Host.Post(async () =>
            {
                do
                {
                    await Task.Delay(interval);
                }
                while (callback());
            });
        }

        public void QuitApplication() => Console.WriteLine("[Host] Quit");

        /// <summary>
        /// Every native view measures 0 by 0 here, whereas Android measures the real view, so
        /// layout that depends on native sizes will differ.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    class AppStorage : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "app-storage");

        static string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>Animation frames, every 16 ms, on the UI thread.</summary>
    class UiTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => Host.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    /// <summary>A phone of 411 x 731 dp at 2.625 pixels per dp, held upright.</summary>
    class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The orientation is set once and never changes, whereas on a phone it follows rotation.
        /// </summary>
        public PhoneDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;

        public override Size PixelScreenSize => new Size(Host.ScreenWidth * ScalingFactor, Host.ScreenHeight * ScalingFactor);

        public override Size ScaledScreenSize => new Size(Host.ScreenWidth, Host.ScreenHeight);

        public override double ScalingFactor => 2.625;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        readonly ResourceDictionary resources = new ResourceDictionary();

        /// <summary>
        /// The dictionary stays empty in this stub, whereas Android fills the system resources with
        /// the Device.Styles entries, so those style keys find nothing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => resources;
    }

    /// <summary>What Droid's Localize does, with this machine's culture for the device's.</summary>
    public class Localize : Solritra.ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var culture = CultureInfo.InstalledUICulture;
            return string.IsNullOrEmpty(culture.Name) ? new CultureInfo("en") : culture;
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
    }

    /// <summary>What Droid's NativeHelper does: the app's version and name, and the web view's cookies.</summary>
    public class NativeHelper : Solritra.INative
    {
        static AssemblyName App => typeof(Solritra.App).Assembly.GetName();

        public string AppVersionName => App.Version.ToString(3);

        public string PackageName => App.Name;

        public string AppName => App.Name;

        public void ClearWebViewCookie() => Host.ClearCookies();
    }
}
