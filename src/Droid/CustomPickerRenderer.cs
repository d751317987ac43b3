/*
 * Replaces the background of every Picker's native control with a drawable loaded by a fixed
 * numeric resource id, once the base renderer has created that control.
 */
using Solritra.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Picker), typeof(CustomPickerRenderer))]
namespace Solritra.Droid
{
    public class CustomPickerRenderer : PickerRenderer
    {
       protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                this.Control.Background = Resources.GetDrawable(2131165306);
            }
        }


    }
}
