/*
 * Builds the row template for a list in which each row shows three result tiles side by side.
 * CreateCropTemplate makes a one-row grid of three star-sized columns and fills each with a tile
 * from CreateResultTile, bound to Item1, Item2 and Item3 of the row's binding context. Each tile
 * shows that item's image and name, and a tap runs the row's TapCommand with that item.
 */
using FFImageLoading.Forms;
using Solritra.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    public partial class WikiSearchPage : BasePage
    {
        DataTemplate CreateCropTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(0, 0),
                    ColumnSpacing = 1
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star weights 33, 34 and 33 add up to 100, so the middle column gets 34% of the
                // width, e.g. about 102 of 300 units, before column spacing.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });

                grid.Children.Add(CreateResultTile("Item1", 0));
                grid.Children.Add(CreateResultTile("Item2", 1));
                grid.Children.Add(CreateResultTile("Item3", 2));

                return new ViewCell
                {
                    Height = 130,
                    View = grid
                };
            });
        }

        View CreateResultTile(string item, int column)
        {
            var tile = new StackLayout
            {
                Padding = new Thickness(0, 10)
            };
            Grid.SetColumn(tile, column);
            tile.SetDynamicResource(VisualElement.BackgroundColorProperty, "SilverBackground");

            var tap = new TapGestureRecognizer();
            // The path resolves against the row's binding context, so TapCommand must sit on the
            // row object, not on each item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
            // The path is just the item name, so tapping the "Item2" tile passes the row's second
            // result itself.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, item);
            tile.GestureRecognizers.Add(tap);

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center
            };

            var image = new CachedImage
            {
                WidthRequest = 100,
                HeightRequest = 80,
                Aspect = Aspect.AspectFill
            };
            // Builds paths such as "Item1.image.src".
            image.SetBinding(CachedImage.SourceProperty, item + ".image.src");
            content.Children.Add(image);

            var name = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center
            };
            name.SetBinding(Label.TextProperty, item + ".name");
            content.Children.Add(name);

            tile.Children.Add(content);
            return tile;
        }
    }
}
