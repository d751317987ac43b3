using Android.Graphics;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using Solritra.Common;
using Solritra.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ReturnType = Solritra.Common.ReturnType;

[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomEntryRenderer))]
namespace Solritra.Droid.Renderers
{
    /// <summary>
    /// Entry renderer that sets the keyboard return key and its completion behaviour
    /// </summary>
    public class CustomEntryRenderer : EntryRenderer
    {


        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {

            base.OnElementChanged(e);

            // A direct cast, not "as". The renderer is registered only for CustomEntry.
            var entry = (CustomEntry)Element;

            if (Control != null && entry != null)
            {
                SetReturnType(entry);
                // ReturnType is read when the key is pressed, but the IME action is set only in
                // SetReturnType. The native control outlives a change of element, so the handler
                // is added once and acts on the current element.
                if (e.OldElement == null)
                {
                    Control.EditorAction += (object sender, TextView.EditorActionEventArgs args) =>
                    {
                        // Next keeps focus and the keyboard so input can move on. Every other action
                        // ends editing.
                        if (((CustomEntry)Element).ReturnType != ReturnType.Next)
                        {
                            // hide keyboard
                            Element.Unfocus();
                        }

                        // run attached events
                        ((CustomEntry)Element).InvokeCompleted();

                    };
                }
            }
        }

        private void SetReturnType(CustomEntry entry)
        {
            // Each case sets the IME action and a matching label together. Any value not listed
            // here falls back to Done.
            switch (entry.ReturnType)
            {
                case ReturnType.Go:
                    {
                        Control.ImeOptions = ImeAction.Go;
                        // Labels are fixed English strings; they do not come from localized
                        // resources.
                        Control.SetImeActionLabel("Go", ImeAction.Go);
                        break;
                    }
                case ReturnType.Next:
                    {
                        Control.ImeOptions = ImeAction.Next;
                        Control.SetImeActionLabel("Next", ImeAction.Next);
                        break;
                    }
                case ReturnType.Send:
                    {
                        Control.ImeOptions = ImeAction.Send;
                        Control.SetImeActionLabel("Send", ImeAction.Send);
                        break;
                    }
                case ReturnType.Search:
                    {
                        Control.ImeOptions = ImeAction.Search;
                        Control.SetImeActionLabel("Search", ImeAction.Search);
                        break;
                    }
                default:
                    {
                        Control.ImeOptions = ImeAction.Done;
                        Control.SetImeActionLabel("Done", ImeAction.Done);
                        break;
                    }
            }
        }
    }
}
