/*
 * Maps the device's Android locale to a .NET CultureInfo, and pushes a chosen culture back into
 * both the current thread and the Android resource configuration. GetCurrentCultureInfo tries the
 * mapped locale, then a language-only fallback, then English, so it never returns null. Both
 * methods are reached through the ILocalize dependency registration.
 */
using System;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Android.Util;
using Solritra.Common;
using Xamarin.Forms;

[assembly: Dependency(typeof(Solritra.Droid.Localize))]

namespace Solritra.Droid
{
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Java.Util.Locale.Default;
            // Android writes locales with underscores, e.g. in_ID. After the replace it is in-ID,
            // which the switch below maps to id-ID.
            var netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));

            CultureInfo ci = null;
            try
            {
                ci = new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException e1)
            {
                try
                {
                    var fallback = ToDotnetFallbackLanguage(new PlatformCulture(netLanguage));
                    System.Console.WriteLine(netLanguage + " failed, trying " + fallback + " (" + e1.Message + ")");
                    ci = new CultureInfo(fallback);
                }
                catch (CultureNotFoundException e2)
                {
                    // if it fails, go for en
                    System.Console.WriteLine(netLanguage + " couldn't be set, using 'en' (" + e2.Message + ")");
                    ci = new CultureInfo("en");
                }
            }
            return ci;
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            // Requires Forms.Context to be an Activity; otherwise the as-cast gives null and
            // reading Resources throws.
            var activity = Forms.Context as Activity;
            Resources res = activity.Resources; 
            DisplayMetrics dm = res.DisplayMetrics;
            Android.Content.Res.Configuration conf = res.Configuration;
            // The Android country comes only from the language, not from ci's region: ms gives MY,
            // zh gives CN, and any other gives US. For example, zh-TW becomes zh_CN.
            var country = ci.TwoLetterISOLanguageName == "ms" ? "MY" : ci.TwoLetterISOLanguageName == "zh" ? "CN" : "US";
            conf.SetLocale(new Java.Util.Locale(ci.TwoLetterISOLanguageName, country));
            res.UpdateConfiguration(conf, dm);
        }

        private string AndroidToDotnetLanguage(string androidLanguage)
        {
            System.Console.WriteLine("Android Language:" + androidLanguage);

            var netLanguage = androidLanguage;

            // Only these exact tags are rewritten; every other tag is returned unchanged.
            switch (androidLanguage)
            {
                case "ms-BN": // "Malaysian (Brunei)" not supported .NET culture
                case "ms-MY": // "Malaysian (Malaysia)" not supported .NET culture
                case "ms-SG": // "Malaysian (Singapore)" not supported .NET culture
                    netLanguage = "ms"; // closest supported
                    break;
                case "in-ID": // "Indonesian (Indonesia)" has different code in  .NET
                    netLanguage = "id-ID"; // correct code for .NET
                    break;
                case "gsw-CH": // "Schwiizertüütsch (Swiss German)" not supported .NET culture
                    netLanguage = "de-CH"; // closest supported
                    break;
            }
            System.Console.WriteLine(".NET Language/Locale:" + netLanguage);
            return netLanguage;
        }

        string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            System.Console.WriteLine(".NET Fallback Language:" + platCulture.LanguageCode);
            var netLanguage = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);

            // Only gsw is remapped; any other language code is returned as is.
            switch (platCulture.LanguageCode)
            {
                case "gsw":
                    netLanguage = "de-CH";
                    break;
                default:
                    break;
            }

            System.Console.WriteLine(".NET Fallback Language/Locale:" + netLanguage + " (application-specific)");
            return netLanguage;
        }
    }

}
