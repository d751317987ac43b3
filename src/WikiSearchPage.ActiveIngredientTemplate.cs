/*
 * Builds the list-row template for active ingredient results: a three-column grid whose cells show
 * the Name of Item1, Item2 and Item3 from the row's binding context and send taps to its
 * TapCommand.
 */
using Solritra.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    public partial class WikiSearchPage : BasePage
    {
        #region Templates

        private DataTemplate CreateActiveIngredientTemplate()
        {
            // The factory runs for every cell the list creates, so each row gets its own grid and
            // bindings rather than sharing views.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(0, 0),
                    ColumnSpacing = 1
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star weights 33, 34 and 33 add up to 100, so each column takes about a third of
                // the width and the middle one is slightly wider.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });

                grid.Children.Add(CreateItemCell("Item1", 0));
                grid.Children.Add(CreateItemCell("Item2", 1));
                grid.Children.Add(CreateItemCell("Item3", 2));

                return new ViewCell { View = grid };
            });
        }

        private StackLayout CreateItemCell(string itemPath, int column)
        {
            var cell = new StackLayout
            {
                BackgroundColor = FindColorResource("SilverBackground"),
                Padding = new Thickness(0, 10)
            };
            Grid.SetColumn(cell, column);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
            // Binding the parameter to the item path passes the cell's own item object, not its
            // name, to the command.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, itemPath);
            cell.GestureRecognizers.Add(tap);

            var label = new Label
            {
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, itemPath + ".Name");
            cell.Children.Add(label);

            return cell;
        }

        private Color FindColorResource(string key)
        {
            object value;
            // Page resources are checked first, so a page entry overrides an application entry
            // with the same key.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }

        #endregion
    }
}
