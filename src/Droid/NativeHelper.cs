/*
 * Supplies app metadata and cookie clearing to shared code through the INative dependency
 * registration. The version name and label are read via the package manager for the app's own
 * package. The cookie call clears all cookies held by the WebView CookieManager singleton.
 */
using Android.Content;
using Android.Content.PM;
using Android.Webkit;
using Solritra.Common;
using Xamarin.Forms;

[assembly: Dependency(typeof(Solritra.Droid.NativeHelper))]

namespace Solritra.Droid
{
    public class NativeHelper : INative
    {
        public string AppVersionName
        {
            get
            {
                Context context = Forms.Context;
                // Flags 0 requests the package info without any extra sections.
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }

        public string PackageName
        {
            get
            {
                return Android.App.Application.Context.PackageName;
            }
        }

        public string AppName
        {
            get
            {
                Context context = Forms.Context;
                ApplicationInfo applicationInfo = context.ApplicationInfo;
                return applicationInfo.LoadLabel(context.PackageManager);
            }
        }

        public void ClearWebViewCookie()
        {
            CookieManager.Instance.RemoveAllCookie();
        }
    }
}
