// Stand-in for the SuaveControls.FloatingActionButton package: a round button floating over the
// page, with a fill colour. It is a Button, so Clicked works as on any button, and the image the
// XAML sets (Image="guide.png") is the Button's own Image.
using Xamarin.Forms;

namespace SuaveControls.Views
{
    public class FloatingActionButton : Button
    {
        public static readonly BindableProperty ButtonColorProperty =
            BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(FloatingActionButton), Color.Default);

        public Color ButtonColor
        {
            get { return (Color)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }
    }
}
