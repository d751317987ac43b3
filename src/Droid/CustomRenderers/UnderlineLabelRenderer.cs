/*
 * Registered for every Label, this renderer adds underline drawing only when the element is an
 * UnderlineLabel with IsUnderline set. All other Labels keep the base renderer's look.
 */
using Android.Graphics;
using Solritra.Common;
using Solritra.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(UnderlineLabelRenderer))]

namespace Solritra.Droid.CustomRenderers
{
    public class UnderlineLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The as-cast gives null for any Label that is not an UnderlineLabel.
                UnderlineLabel view = e.NewElement as UnderlineLabel;

                // set underline property
                if (view != null && view.IsUnderline)
                {
                    // Adds underline to the existing paint flags.
                    Control.PaintFlags |= PaintFlags.UnderlineText;
                }
            }
        }
    }
}
