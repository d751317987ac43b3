using System;
using System.Collections;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace Solritra.Common
{
    public class CustomButton : Button { }

    public class CustomPicker : Picker { }

    public class CustomWebView : WebView { }

    /// <summary>
    /// The Android renderer sets HeightRequest to the loaded content's height.
    /// </summary>
    public class AutoResizeWebView : WebView { }

    public class CustomSegmentedControl : SegmentedControl.FormsPlugin.Abstractions.SegmentedControl { }

    public class CustomEntry : Entry
    {
        /// <summary>
        /// The keyboard's return key, read by the platform renderer.
        /// </summary>
        public new ReturnType ReturnType { get; set; }

        public void InvokeCompleted()
        {
            SendCompleted();
        }
    }

    public class Checkbox : CheckBox
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Checkbox));
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(Checkbox));

        /// <summary>
        /// Raised whenever IsChecked changes, with the checkbox as sender.
        /// </summary>
        public event EventHandler Checked;

        public Checkbox()
        {
            CheckedChanged += (sender, e) => Checked?.Invoke(this, e);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    public class UnderlineLabel : Label
    {
        public static readonly BindableProperty IsUnderlineProperty = BindableProperty.Create(nameof(IsUnderline), typeof(bool), typeof(UnderlineLabel), false);

        public bool IsUnderline
        {
            get { return (bool)GetValue(IsUnderlineProperty); }
            set { SetValue(IsUnderlineProperty, value); }
        }
    }

    /// <summary>
    /// A drawable named by Source, tinted with Foreground by the platform renderer.
    /// </summary>
    public class IconView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(IconView));
        public static readonly BindableProperty ForegroundProperty = BindableProperty.Create(nameof(Foreground), typeof(Color), typeof(IconView), Color.Default);

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Color Foreground
        {
            get { return (Color)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }
    }

    /// <summary>
    /// Content clipped to a circle of Radius by the platform renderer.
    /// </summary>
    public class MyCircleBox : ContentView
    {
        public double Radius { get; set; }
    }

    /// <summary>
    /// A ListView that runs LoadMoreCommand when its last item appears and it is not busy.
    /// </summary>
    public class InfiniteListView : ListView
    {
        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(InfiniteListView));

        public InfiniteListView() : this(ListViewCachingStrategy.RetainElement) { }

        // XAML's CachingStrategy attribute is passed here, as XamlC does for ListView.
        public InfiniteListView([Parameter("CachingStrategy")] ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            ItemAppearing += (sender, e) =>
            {
                var items = ItemsSource as IList;
                if (!IsBusy && items != null && items.Count > 0 && e.Item == items[items.Count - 1] && LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
                {
                    LoadMoreCommand.Execute(null);
                }
            };
        }

        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        /// <summary>
        /// Set by the page while a page of items loads.
        /// </summary>
        public bool IsBusy { get; set; }
    }

    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }

    /// <summary>
    /// A horizontal strip holding one ItemTemplate view per item of ItemsSource.
    /// </summary>
    public class ImageGallery : ScrollView
    {
        readonly StackLayout itemsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
        IEnumerable itemsSource;

        public ImageGallery()
        {
            Orientation = ScrollOrientation.Horizontal;
            Content = itemsLayout;
        }

        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                itemsLayout.Children.Clear();
                foreach (var item in value)
                {
                    var view = (View)ItemTemplate.CreateContent();
                    view.BindingContext = item;
                    itemsLayout.Children.Add(view);
                }
            }
        }
    }

    /// <summary>
    /// Zooms its content with a pinch (never below its own size) and moves it with a pan.
    /// </summary>
    public class PinchAndPanContainer : ContentView
    {
        double startX, startY;

        public PinchAndPanContainer()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += (sender, e) =>
            {
                if (e.Status == GestureStatus.Running)
                {
                    Content.Scale = Math.Max(1, Content.Scale * e.Scale);
                }
            };
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += (sender, e) =>
            {
                if (e.StatusType == GestureStatus.Started)
                {
                    startX = Content.TranslationX;
                    startY = Content.TranslationY;
                }
                else if (e.StatusType == GestureStatus.Running)
                {
                    Content.TranslationX = startX + e.TotalX;
                    Content.TranslationY = startY + e.TotalY;
                }
            };
            GestureRecognizers.Add(pinch);
            GestureRecognizers.Add(pan);
        }
    }
}

namespace Xamarin.Forms
{
    /// <summary>
    /// XamlC passes an attribute to the constructor parameter that carries this attribute with
    /// the attribute's name (Forms' own one is internal).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    sealed class ParameterAttribute : Attribute
    {
        public ParameterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
