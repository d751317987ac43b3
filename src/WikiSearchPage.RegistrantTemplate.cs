/*
 * Builds the list cell for registrants on the wiki search page in code: one row split into three
 * columns, each a tappable stack with an image above a centred name. The cell holds no state. All
 * content comes from bindings by path on the row object, so each column is made by the same static
 * helper with only its column index and item path changed.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using Solritra.Common;

namespace Solritra {
    public partial class WikiSearchPage : BasePage {
        /// <summary>
        /// Each row of the list is one cell holding three registrants, so the bound row object must
        /// expose Item1, Item2 and Item3 plus a TapCommand.
        /// </summary>
        private ViewCell CreateRegistrantCell() {
            var grid = new Grid {
                Padding = new Thickness(0, 0),
                ColumnSpacing = 1
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star widths of 33, 34 and 33 share the width left after the two 1-unit column gaps.
            // A 300-wide cell leaves 298, which splits into about 98.3, 101.3 and 98.3.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });

            grid.Children.Add(CreateRegistrantColumn(0, "Item1"));
            grid.Children.Add(CreateRegistrantColumn(1, "Item2"));
            grid.Children.Add(CreateRegistrantColumn(2, "Item3"));

            return new ViewCell { View = grid };
        }

        private static StackLayout CreateRegistrantColumn(int column, string item) {
            var stack = new StackLayout {
                Padding = new Thickness(0, 10),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(stack, column);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
            // The parameter is the whole ItemN object, so the row's TapCommand receives the tapped
            // registrant itself rather than its index.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, item);
            stack.GestureRecognizers.Add(tap);

            var image = new CachedImage {
                WidthRequest = 100,
                HeightRequest = 100,
                Aspect = Aspect.AspectFit
            };
            // The image and the label bind through the same item path, so a row with fewer than
            // three items simply leaves the missing column's bindings unresolved.
            image.SetBinding(CachedImage.SourceProperty, item + ".Src");
            stack.Children.Add(image);

            var label = new Label {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, item + ".Name");
            stack.Children.Add(label);

            return stack;
        }
    }
}
