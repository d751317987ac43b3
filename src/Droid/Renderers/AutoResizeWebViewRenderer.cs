/*
 * Grows a web view's Forms element to fit its loaded page on Android. When an AutoResizeWebView is
 * first attached, the renderer installs a client that waits for each page to finish, polls until
 * its content height is nonzero, then writes that height to HeightRequest.
 */
using Android.Webkit;
using Solritra.Common;
using Solritra.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(AutoResizeWebView), typeof(AutoResizeWebViewRenderer))]
namespace Solritra.Droid.Renderers
{
    using Android.Content;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class AutoResizeWebViewRenderer: WebViewRenderer
    {
        public AutoResizeWebViewRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            // Only on first attachment (no old element), so the client is not replaced when
            // elements are swapped.
            if (e.NewElement is AutoResizeWebView && e.OldElement == null)
            {
                Control.SetWebViewClient(new ExtendedWebViewClient((AutoResizeWebView)e.NewElement));
            }
        }

        private class ExtendedWebViewClient : WebViewClient
        {
            private readonly AutoResizeWebView _control;
            public ExtendedWebViewClient(AutoResizeWebView control)
            {
                _control = control;
            }

            public override async void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                if (_control != null)
                {
                    // Ten waits of 100 ms cap polling near one second; if the height is still
                    // zero, HeightRequest becomes 0.
                    var i = 10;
                    while (view.ContentHeight == 0 && i-- > 0) // try 10 times max
                        await Task.Delay(100);

                    _control.HeightRequest = view.ContentHeight;

                }

                base.OnPageFinished(view, url);
            }
        }

    }
}
