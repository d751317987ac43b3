using System;
using Android.Content;
using Xamarin.Forms;
using Solritra.Droid.Renderers;
using Xamarin.Forms.Platform.Android;
using Solritra.Droid;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Solritra.Common;

[assembly: ExportRenderer (typeof (MyCircleBox), typeof (MyCircleBoxRender))]
namespace Solritra.Droid.Renderers
{

    /// <summary>
    /// Renderer for MyCircleBox that clips its content to a circle, with a bitmap overlay fallback
    /// on older Android versions.
    /// </summary>
    public class MyCircleBoxRender : VisualElementRenderer<MyCircleBox>
    {

        /// <summary>
        /// Evaluated once per process; true selects the path-clipping branch in Draw, false the
        /// bitmap overlay branch.
        /// </summary>
        static bool CanClipPath = Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBeanMr2;

        private Android.Graphics.Color BgColor;

        protected override void OnElementChanged(ElementChangedEventArgs<MyCircleBox> e)
        {
            base.OnElementChanged(e);
            // Both the box and its content are forced to center so the circle drawn around the
            // canvas midpoint lines up with the content.
            Element.HorizontalOptions = LayoutOptions.Center;
            Element.VerticalOptions = LayoutOptions.Center;
            if (Element.Content != null)
            {
                Element.Content.HorizontalOptions = LayoutOptions.Center;
                Element.Content.VerticalOptions = LayoutOptions.Center;
            }
        }

        protected override void UpdateBackgroundColor()
        {
            if (!CanClipPath)
            {
                // The original color is kept in BgColor before the element is made transparent, so
                // later calls that see Transparent leave the saved color untouched.
                if (!Element.BackgroundColor.Equals(Xamarin.Forms.Color.Transparent))
                {
                    BgColor = Element.BackgroundColor.ToAndroid();
                    Element.BackgroundColor = Xamarin.Forms.Color.Transparent;// NB : BackgroundColor as to be set transparent so that Bg is not draw above mask			
                }
            }
            // if not called UpdateBackgroundColor of VisualElementRenderer, it will not be possible to use Visual State Manager (in Xf)
            // nor to use a style with property Visual #Forms9Patch
            base.UpdateBackgroundColor();

        }
        /// <summary>
        /// Clipping and background fill happen before base.Draw so child views are drawn inside the
        /// circle.
        /// </summary>
        public override void Draw(Android.Graphics.Canvas canvas)
        {
            if (CanClipPath)
            {
                canvas.DrawFilter = new PaintFlagsDrawFilter(PaintFlags.AntiAlias | PaintFlags.FilterBitmap, PaintFlags.AntiAlias | PaintFlags.FilterBitmap);

                // Radius is in density-independent units; at density 2.0 a Radius of 20 gives a 40
                // pixel circle.
                var r = Context.Resources.DisplayMetrics.Density;
                var path = new Android.Graphics.Path();
                path.AddCircle(canvas.Width / 2, canvas.Height / 2, (float)Element.Radius * r, Android.Graphics.Path.Direction.Ccw);
                // Intersect narrows the canvas clip to the circle, so DrawColor fills only the
                // circle area.
                canvas.ClipPath(path, Android.Graphics.Region.Op.Intersect);
                canvas.DrawColor(Element.BackgroundColor.ToAndroid());
                path.Dispose();
            }
            else
            {
                // draw a transparent circle except the Element color around
                //using a transparent image (ClipBitmap) and drawing it with other
                //graphics will create a transparent hole 
                Android.Graphics.Bitmap imgClip = GetClip(canvas.Width, canvas.Height, BgColor);
                // Paint and bitmap are disposed right after drawing because a new pair is created
                // on every Draw call.
                Android.Graphics.Paint paint = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
                canvas.DrawBitmap(imgClip, 0, 0, paint);
                paint.Dispose();
                imgClip.Dispose();
            }
            base.Draw(canvas);


        }
        //create an transparent image with a hole based on XE and Y
        private  Android.Graphics.Bitmap GetClip(int width, int height, Android.Graphics.Color color)
        {
            // ARGB_8888 keeps an alpha channel, which the transparent areas of the clip need.
            Bitmap  bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            Paint paint = new Paint();
            Rect rect = new Rect(0, 0, width, height);
            paint.Color = color;
            paint.SetStyle(Paint.Style.Fill);
            paint.AntiAlias = true;
            canvas.DrawARGB(0, 0, 0, 0);
            // Radius is the element's, in density-independent units, as in the path-clipping branch.
            canvas.DrawCircle(width / 2, height / 2, (float)Element.Radius * Context.Resources.DisplayMetrics.Density, paint);
            var xfermode = new PorterDuffXfermode(PorterDuff.Mode.SrcIn);
            paint.SetXfermode(xfermode);
            xfermode.Dispose();
            rect.Dispose();
            paint.Dispose();
            canvas.Dispose();

            return bitmap;
        }

    }
}
