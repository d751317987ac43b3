/*
 * Builds in code the row template for the search result list: a one-row, three-column grid whose
 * cells all come from CreateResultCell. Cells bind against the row's binding context by path, so
 * each row object must expose Item1, Item2 and Item3 (each with Src and Name) and a TapCommand.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Solritra.Common;
using Solritra.Model;
using Xamarin.Forms.Internals;
using System.Runtime.CompilerServices;
using FFImageLoading.Forms;

namespace Solritra
{
    public partial class WikiSearchResultPage : BasePage
    {
        // Row of three results; each cell shows the item's image and name and fires TapCommand with the item.
        DataTemplate CreateRegistrantTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // grid, gesture recognizers and bindings.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(0, 0),
                    ColumnSpacing = 1
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star weights 33/34/33 give the middle column a slightly larger share: of 298
                // usable units (300 less two spacings), about 98.3, 101.3 and 98.3.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });

                grid.Children.Add(CreateResultCell(0, "Item1"));
                grid.Children.Add(CreateResultCell(1, "Item2"));
                grid.Children.Add(CreateResultCell(2, "Item3"));

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// column places the cell in the grid, and itemPath prefixes every binding: column 1 with
        /// "Item2" binds Item2.Src and Item2.Name.
        /// </summary>
        static StackLayout CreateResultCell(int column, string itemPath)
        {
            var stack = new StackLayout
            {
                Padding = new Thickness(0, 10),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(stack, column);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
            // The parameter binds to the item itself, so the row's command receives that item
            // rather than the row.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, itemPath);
            stack.GestureRecognizers.Add(tap);

            // A fixed 100 by 100 box with AspectFit keeps the whole image visible, scaled to fit.
            var image = new CachedImage
            {
                WidthRequest = 100,
                HeightRequest = 100,
                Aspect = Aspect.AspectFit
            };
            image.SetBinding(CachedImage.SourceProperty, itemPath + ".Src");
            stack.Children.Add(image);

            var label = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, itemPath + ".Name");
            stack.Children.Add(label);

            return stack;
        }
    }
}
