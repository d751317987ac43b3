// Stand-in for the AsNum.XFControls package: radio groups. Each item of ItemsSource becomes a child
// view showing the item's DisplayPath member, dressed in the selected or unselected control template;
// tapping a child selects its item.
using System.Collections;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    public abstract class RadioGroupBase : StackLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadioGroupBase),
                propertyChanged: (b, o, n) => ((RadioGroupBase)b).BuildItems());

        public static readonly BindableProperty DisplayPathProperty =
            BindableProperty.Create(nameof(DisplayPath), typeof(string), typeof(RadioGroupBase),
                propertyChanged: (b, o, n) => ((RadioGroupBase)b).BuildItems());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadioGroupBase), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadioGroupBase)b).ApplyTemplates());

        public static readonly BindableProperty SelectedItemControlTemplateProperty =
            BindableProperty.Create(nameof(SelectedItemControlTemplate), typeof(ControlTemplate), typeof(RadioGroupBase),
                propertyChanged: (b, o, n) => ((RadioGroupBase)b).ApplyTemplates());

        public static readonly BindableProperty UnSelectedItemControlTemplateProperty =
            BindableProperty.Create(nameof(UnSelectedItemControlTemplate), typeof(ControlTemplate), typeof(RadioGroupBase),
                propertyChanged: (b, o, n) => ((RadioGroupBase)b).ApplyTemplates());

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string DisplayPath
        {
            get { return (string)GetValue(DisplayPathProperty); }
            set { SetValue(DisplayPathProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public ControlTemplate SelectedItemControlTemplate
        {
            get { return (ControlTemplate)GetValue(SelectedItemControlTemplateProperty); }
            set { SetValue(SelectedItemControlTemplateProperty, value); }
        }

        public ControlTemplate UnSelectedItemControlTemplate
        {
            get { return (ControlTemplate)GetValue(UnSelectedItemControlTemplateProperty); }
            set { SetValue(UnSelectedItemControlTemplateProperty, value); }
        }

        void BuildItems()
        {
            Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }

            foreach (var item in ItemsSource)
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, string.IsNullOrEmpty(DisplayPath) ? "." : DisplayPath);
                var view = new ContentView { BindingContext = item, Content = label };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => SelectedItem = ((View)sender).BindingContext;
                view.GestureRecognizers.Add(tap);
                Children.Add(view);
            }

            ApplyTemplates();
        }

        void ApplyTemplates()
        {
            foreach (var child in Children)
            {
                if (child is ContentView view)
                {
                    view.ControlTemplate = Equals(view.BindingContext, SelectedItem)
                        ? SelectedItemControlTemplate
                        : UnSelectedItemControlTemplate;
                }
            }
        }
    }

    public class RadioGroup : RadioGroupBase
    {
    }

    public class RadioButtonGroup : RadioGroupBase
    {
        public static readonly BindableProperty ShowRadioProperty =
            BindableProperty.Create(nameof(ShowRadio), typeof(bool), typeof(RadioButtonGroup), true);

        public bool ShowRadio
        {
            get { return (bool)GetValue(ShowRadioProperty); }
            set { SetValue(ShowRadioProperty, value); }
        }
    }
}
