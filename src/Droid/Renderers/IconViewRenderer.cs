/*
 * Shows an IconView as a native ImageView holding its Source drawable tinted with its Foreground
 * color. The ImageView is created when the first element attaches. The image is rebuilt on each
 * element change and whenever Source or Foreground changes.
 */
using System.ComponentModel;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Solritra.Common;
using Solritra.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(IconView), typeof(IconViewRenderer))]
namespace Solritra.Droid.Renderers
{
    public class IconViewRenderer : ViewRenderer<IconView, ImageView>
    {
        public IconViewRenderer()
        {
            AutoPackage = false;
        }

        private bool _isDisposed;
        protected override void Dispose(bool disposing)
        {
            // Only the first call reaches the base; the flag also stops later UpdateBitmap calls.
            if (_isDisposed) return;

            _isDisposed = true;

            base.Dispose(disposing);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<IconView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement == null)
            {
                // do this once only, at the start
                var imageView = new ImageView(Context);
                SetNativeControl(imageView);
            }

            UpdateBitmap(e.OldElement);
        }

        protected override void OnElementPropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == IconView.SourceProperty.PropertyName)
            {
                UpdateBitmap();
            }
            else if (e.PropertyName == IconView.ForegroundProperty.PropertyName)
            {
                UpdateBitmap();
            }
        }

        private void UpdateBitmap(IconView previous = null)
        {
            if (_isDisposed) return;

            // A Source with no drawable leaves the current image untouched.
            if (ResourceManager.GetDrawable(this.Resources, Element.Source) == null)
                return;
            // Mutate keeps the tint and alpha from reaching other users of the same drawable.
            var drawable = ResourceManager.GetDrawable(this.Resources, Element.Source).Mutate();

            // The color is used for both multiply and add, so each channel becomes min(255,
            // src*c/255 + c). For example, a pure red foreground gives red 255 and green and blue
            // 0 on every pixel.
            drawable.SetColorFilter(new LightingColorFilter(
                Element.Foreground.ToAndroid(),
                Element.Foreground.ToAndroid()));

            drawable.Alpha = Element.Foreground.ToAndroid().A;

            Control.SetImageDrawable(drawable);

            ((IVisualElementController)Element).NativeSizeChanged();
        }
    }
}
