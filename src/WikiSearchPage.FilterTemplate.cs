/*
 * Builds the item template for the page's filter list, where each row shows up to four tappable
 * categories side by side. The row's binding context must expose TapCommand and Item1 through
 * Item4; each ItemN supplies Name, Description, ForegroundColor and BackgroundColor. Column N of
 * the row's grid holds a circle with an icon above a centred name label, and every column binds to
 * its own ItemN. Tapping anywhere in a column runs the row's TapCommand with that column's ItemN
 * as the parameter.
 */
using Solritra.Common;
using Xamarin.Forms;

namespace Solritra
{
    public partial class WikiSearchPage : BasePage
    {
        /// <summary>
        /// The caller assigns the result as a list's item template; it holds no state of its own
        /// and reads no page fields.
        /// </summary>
        DataTemplate LoadFilterTemplate()
        {
            // The factory lambda runs again for every cell the list creates, so each cell gets its
            // own grid, recognizers and bindings rather than sharing control instances.
            return new DataTemplate(() =>
            {
                // Four columns at "25*" each share the width in equal quarters. For a
                // 400-unit-wide row with three 1-unit gaps, each column gets (400 - 3) / 4 = 99.25
                // units.
                Grid grid = new Grid
                {
                    Padding = new Thickness(0,0),
                    ColumnSpacing = 1,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter ().ConvertFromInvariantString("25*") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter ().ConvertFromInvariantString("25*") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter ().ConvertFromInvariantString("25*") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter ().ConvertFromInvariantString("25*") }
                    },
                    RowDefinitions = { new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")} }
                };

                // Each column is a vertical stack of circle above label, so the label sits under
                // the icon. The 10-unit vertical padding enlarges the area that accepts taps.
                var wrapperCategory = new StackLayout
                {
                    Padding = new Thickness(0, 10),
                    Orientation = StackOrientation.Vertical
                };
                // Without this the stack would take the default column 0; the four blocks differ
                // only in this column index and the Item number in their paths.
                Grid.SetColumn(wrapperCategory, 0);
                var tapCategory = new TapGestureRecognizer();
                // This path has no ItemN prefix, so the command is looked up on the row's context
                // and one command serves all four columns.
                tapCategory.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
                // The tapped column's item object itself becomes the command parameter, which is
                // how the handler tells the four columns apart.
                tapCategory.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item1");
                wrapperCategory.GestureRecognizers.Add(tapCategory);
                // InputTransparent keeps the icon from swallowing touches, so a tap on the icon
                // still reaches the recognizer on the enclosing stack. Scale is 1 on iOS and 2 on
                // Android, so the icon draws twice as large on Android.
                var iconCategory = new IconView { HorizontalOptions = LayoutOptions.Center, InputTransparent = true, Scale = new OnPlatform<double> { iOS = 1, Android = 2 } };
                // The icon source is bound to the item's Description property, not to its Name.
                iconCategory.SetBinding(IconView.SourceProperty, "Item1.Description");
                iconCategory.SetBinding(IconView.ForegroundProperty, "Item1.ForegroundColor");
                // The icon is the circle's content, so the circle's radius of 31 sets the icon's
                // backdrop size while BackgroundColor fills it per item.
                var wrapperCategoryCircle = new MyCircleBox { Radius = 31, Content = iconCategory };
                wrapperCategoryCircle.SetBinding(VisualElement.BackgroundColorProperty, "Item1.BackgroundColor");
                wrapperCategory.Children.Add(wrapperCategoryCircle);
                var nameCategory = new Label
                {
                    TextColor = (Color)Application.Current.Resources["GreenButton"],
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                nameCategory.SetBinding(Label.TextProperty, "Item1.Name");
                wrapperCategory.Children.Add(nameCategory);
                // The column is attached only after its children and recognizer are in place, and
                // the next three blocks repeat the same order.
                grid.Children.Add(wrapperCategory);

                // This block is the column-0 block with column 1 and Item2 paths.
                var wrapperCategory2 = new StackLayout
                {
                    Padding = new Thickness(0, 10),
                    Orientation = StackOrientation.Vertical
                };
                Grid.SetColumn(wrapperCategory2, 1);
                var tapCategory2 = new TapGestureRecognizer();
                tapCategory2.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
                tapCategory2.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item2");
                wrapperCategory2.GestureRecognizers.Add(tapCategory2);
                var iconCategory2 = new IconView { HorizontalOptions = LayoutOptions.Center, InputTransparent = true, Scale = new OnPlatform<double> { iOS = 1, Android = 2 } };
                iconCategory2.SetBinding(IconView.SourceProperty, "Item2.Description");
                iconCategory2.SetBinding(IconView.ForegroundProperty, "Item2.ForegroundColor");
                var wrapperCategoryCircle2 = new MyCircleBox { Radius = 31, Content = iconCategory2 };
                wrapperCategoryCircle2.SetBinding(VisualElement.BackgroundColorProperty, "Item2.BackgroundColor");
                wrapperCategory2.Children.Add(wrapperCategoryCircle2);
                var nameCategory2 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["GreenButton"],
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                nameCategory2.SetBinding(Label.TextProperty, "Item2.Name");
                wrapperCategory2.Children.Add(nameCategory2);
                grid.Children.Add(wrapperCategory2);

                // This block is the same build for column 2, reading Item3.
                var wrapperCategory3 = new StackLayout
                {
                    Padding = new Thickness(0, 10),
                    Orientation = StackOrientation.Vertical
                };
                Grid.SetColumn(wrapperCategory3, 2);
                var tapCategory3 = new TapGestureRecognizer();
                tapCategory3.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
                tapCategory3.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item3");
                wrapperCategory3.GestureRecognizers.Add(tapCategory3);
                var iconCategory3 = new IconView { HorizontalOptions = LayoutOptions.Center, InputTransparent = true, Scale = new OnPlatform<double> { iOS = 1, Android = 2 } };
                iconCategory3.SetBinding(IconView.SourceProperty, "Item3.Description");
                iconCategory3.SetBinding(IconView.ForegroundProperty, "Item3.ForegroundColor");
                var wrapperCategoryCircle3 = new MyCircleBox { Radius = 31, Content = iconCategory3 };
                wrapperCategoryCircle3.SetBinding(VisualElement.BackgroundColorProperty, "Item3.BackgroundColor");
                wrapperCategory3.Children.Add(wrapperCategoryCircle3);
                var nameCategory3 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["GreenButton"],
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                nameCategory3.SetBinding(Label.TextProperty, "Item3.Name");
                wrapperCategory3.Children.Add(nameCategory3);
                grid.Children.Add(wrapperCategory3);

                // This block is the same build for the last column, reading Item4.
                var wrapperCategory4 = new StackLayout
                {
                    Padding = new Thickness(0, 10),
                    Orientation = StackOrientation.Vertical
                };
                Grid.SetColumn(wrapperCategory4, 3);
                var tapCategory4 = new TapGestureRecognizer();
                tapCategory4.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
                tapCategory4.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item4");
                wrapperCategory4.GestureRecognizers.Add(tapCategory4);
                var iconCategory4 = new IconView { HorizontalOptions = LayoutOptions.Center, InputTransparent = true, Scale = new OnPlatform<double> { iOS = 1, Android = 2 } };
                iconCategory4.SetBinding(IconView.SourceProperty, "Item4.Description");
                iconCategory4.SetBinding(IconView.ForegroundProperty, "Item4.ForegroundColor");
                var wrapperCategoryCircle4 = new MyCircleBox { Radius = 31, Content = iconCategory4 };
                wrapperCategoryCircle4.SetBinding(VisualElement.BackgroundColorProperty, "Item4.BackgroundColor");
                wrapperCategory4.Children.Add(wrapperCategoryCircle4);
                var nameCategory4 = new Label
                {
                    TextColor = (Color)Application.Current.Resources["GreenButton"],
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                nameCategory4.SetBinding(Label.TextProperty, "Item4.Name");
                wrapperCategory4.Children.Add(nameCategory4);
                grid.Children.Add(wrapperCategory4);
                // The grid is wrapped in a ViewCell because list item templates must produce
                // cells, not bare views.
                return new ViewCell { View = grid };

            });
        }
    }
}
