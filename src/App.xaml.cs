/*
 * Sets up the app at launch by starting analytics, crash reporting and push notifications, then
 * either showing a language chooser or applying the saved culture and opening the buy page inside
 * a styled navigation page. When the app starts, it asks a server config endpoint for the latest
 * version on the current platform. If that differs from the installed version, it alerts the user
 * and opens the store link from the same response. Any failure in that check is swallowed
 * silently.
 */
using System;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using FormsPlugin.Iconize;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Microsoft.Azure.Mobile;
using Microsoft.Azure.Mobile.Analytics;
using Microsoft.Azure.Mobile.Crashes;

using Com.OneSignal;
using Com.OneSignal.Abstractions;

namespace Solritra
{
    public partial class App : Application
    {
        public static double ScreenHeight;
        public static double ScreenWidth;
        public const string shopURL = Config.DOMAIN;

        public App()
        {
            InitializeComponent();

            if (!"https://b2b.example".Contains("staging"))
            {
                MobileCenter.Start("ios=<appcenter-ios-secret>;android=<appcenter-android-secret>;", typeof(Analytics), typeof(Crashes));
            }

            OneSignal.Current.StartInit("<onesignal-app-id>")
                         .EndInit();

            // The culture is applied to resources and the native locale before any page is built,
            // so pages created afterwards show translated text.
            if (Config.HasChosenLanguage)
            {
                var ci = new System.Globalization.CultureInfo(Config.Language);
                AppResources.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);
            }
            else
            {
                MainPage = new ChooseLanguagePage();
                // Returning here skips building the buy page, leaving the chooser as the only
                // page.
                return;
            }

            var navigationPage = new IconNavigationPage(new BuyPage());
            navigationPage.Style = (Style)Resources["NaviBarStyle"];
            MainPage = navigationPage;
        }

        protected override void OnStart()
        {
            // CheckForUpdate is not awaited, so start-up continues while the request runs.
            CheckForUpdate();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        async Task CheckForUpdate()
        {
            // A network error, invalid JSON or a missing "version" or "storeUrl" key all end in
            // the empty catch, so the user sees nothing.
            try
            {
                string jsonRes = await "https://b2b.example/api/"
                    .AppendPathSegment("config")
                    .AppendPathSegment("appversion")
                    .AppendPathSegment(Device.RuntimePlatform)
                .GetStringAsync();
                JObject versionInfo = JObject.Parse(jsonRes);
                string latestVersion = versionInfo["version"].ToString();
                string currentVer = DependencyService.Get<INative>().AppVersionName;
                // Any string difference triggers the prompt, not only a higher number; for example
                // "1.2" against "1.2.0" would prompt.
                if (latestVersion != currentVer)
                {
                    await MainPage.DisplayAlert(AppResources.NewVersionAvailable, AppResources.PleaseUpdate, AppResources.UpdateNow);
                    string storeUrl = versionInfo["storeUrl"].ToString();
                    // The alert is awaited, so the store opens only after the user dismisses it.
                    Device.OpenUri(new Uri(storeUrl));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
