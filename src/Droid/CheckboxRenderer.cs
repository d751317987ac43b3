/*
 * Android renderer that backs the shared Checkbox element with a native CheckBox. When an element
 * is attached, it builds the control, copies the model's checked state and text into it, and
 * registers a click listener that flips the model's IsChecked. The renderer also stores itself in
 * the control's Tag.
 */
using Android.Views;
using Android.Widget;
using Solritra.Common;
using Solritra.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Checkbox), typeof(CheckboxRenderer))]
namespace Solritra.Droid
{
    public class CheckboxRenderer : ViewRenderer<Checkbox, CheckBox>
    {
        private CheckBox checkBox;

        protected override void OnElementChanged(ElementChangedEventArgs<Checkbox> e)
        {
            base.OnElementChanged(e);
            var model = e.NewElement;
            // When the element is detached, NewElement is null and nothing is built.
            if (model == null)
                return;

            checkBox = new CheckBox(Context);

            checkBox.Tag = this;
            CheckboxPropertyChanged(model, null);
            checkBox.Text = model.Text;
            checkBox.SetOnClickListener(new ClickListener(model));
            SetNativeControl(checkBox);
        }

        private void CheckboxPropertyChanged(Checkbox model, string propertyName)
        {
            // A null property name means refresh everything; otherwise only a change to IsChecked
            // is copied into the native control.
            if(propertyName == null || Checkbox.IsCheckedProperty.PropertyName == propertyName)
            {
                checkBox.Checked = model.IsChecked;
            }
        }

        public class ClickListener : Java.Lang.Object, Android.Views.View.IOnClickListener
        {
            private Checkbox _myCheckbox;
            public ClickListener(Checkbox myCheckbox)
            {
                _myCheckbox = myCheckbox;
            }

            public void OnClick(Android.Views.View v)
            {
                _myCheckbox.IsChecked = !_myCheckbox.IsChecked;
            }
        }
    }
}
