/*
 * Starts the Android app: it initialises Xamarin.Forms and the dialog, popup and media plugins,
 * records the screen size in device-independent units, then loads the shared App.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Solritra.Droid
{
    /// <summary>
    /// Handling size and orientation changes in place keeps rotation from recreating the activity,
    /// so OnCreate does not rerun and ScreenWidth and ScreenHeight keep their launch values.
    /// </summary>
    [Activity(Label = "Solritra", MainLauncher = true, Theme = "@style/Theme.AppCompat.Light.DarkActionBar",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Forms.Init(this, bundle);
            UserDialogs.Init(this);
            Rg.Plugins.Popup.Popup.Init(this);
            CrossMedia.Current.Initialize();

            // Pages size themselves in device-independent units.
            var metrics = Resources.DisplayMetrics;
            // For example, 1080 pixels at density 3.0 gives a width of 360.
            App.ScreenWidth = metrics.WidthPixels / metrics.Density;
            App.ScreenHeight = metrics.HeightPixels / metrics.Density;

            // Runs last, so Forms and the plugins are initialised and the screen size is set
            // before App is constructed.
            LoadApplication(new App());
        }
    }
}
