/*
 * Builds the item template for a list that shows two products side by side, one in each half of a
 * two-column grid. The cell's binding context must expose TapCommand, Item1 and Item2: the left
 * half binds to Item1 and the right half to Item2. Bind attaches one binding and returns the view,
 * so controls can be built inline inside Children initializers. Tapping either half runs the same
 * TapCommand, with that half's product as the parameter.
 */
using FFImageLoading.Forms;
using Solritra.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    public partial class WikiSearchResultPage : BasePage
    {
        /// <summary>
        /// Returns the same view it was given, with its static type kept, so a CachedImage or Label
        /// can be bound and added in one expression.
        /// </summary>
        static T Bind<T>(T view, BindableProperty property, string path) where T : BindableObject
        {
            view.SetBinding(property, path);
            return view;
        }

        DataTemplate LoadProductTemplate()
        {
            // The factory lambda runs for each cell the list creates, so every row gets its own
            // grid, labels and tap recognizers, and nothing is shared between rows.
            return new DataTemplate(() => 
            {
                var grid = new Grid();
                grid.Padding = new Thickness(0, 0);
                grid.ColumnSpacing = 1;
                // The single Auto row grows to fit the taller of the two panels.
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto"),
                });
                // Two equal "50*" columns split the width evenly: a 400-unit row with
                // ColumnSpacing 1 gives each half (400 - 1) / 2 = 199.5.
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("50*"),
                });
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("50*"),
                });

                // Both bindings resolve against the cell's binding context, so a tap calls the
                // context's TapCommand with the left product itself as the parameter.
                var leftTap = new TapGestureRecognizer();
                leftTap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
                leftTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item1");

                // The background colour is read from the application resources under this key each
                // time a cell is built.
                var leftPanel = new StackLayout
                {
                    BackgroundColor = (Color)Application.Current.Resources["SilverBackground"],
                    Padding = new Thickness(10),
                    GestureRecognizers =
                    {
                        leftTap
                    }
                };
                var leftPanel2 = new StackLayout();
                var leftPanelContent = new StackLayout();
                // The image source comes from the nested path Item1.Image.src, and AspectFill
                // crops the image to fill the fixed 100 by 140 box.
                leftPanelContent.Children.Add(Bind(new CachedImage
                {
                    WidthRequest = 100,
                    HeightRequest = 140,
                    Aspect = Aspect.AspectFill
                }, CachedImage.SourceProperty, "Item1.Image.src"));
                leftPanel2.Children.Add(leftPanelContent);

                // Product name first, then the formatted price in red, then the quantity range in
                // small text coloured from the GreenButton resource.
                leftPanel2.Children.Add(Bind(new Label(), Label.TextProperty, "Item1.name"));
                leftPanel2.Children.Add(Bind(new Label
                {
                    TextColor = Color.Red
                }, Label.TextProperty, "Item1.PriceFormatted"));
                leftPanel2.Children.Add(Bind(new Label
                {
                    TextColor = (Color)Application.Current.Resources["GreenButton"],
                    FontSize = 10
                }, Label.TextProperty, "Item1.MinMaxQuantity"));

                // The badge image is visible only when Item1.Verified is true, and it sits on the
                // same line as the vendor name.
                leftPanel2.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                     {
                        Bind(new CachedImage
                        {
                            Source = "verified",
                            WidthRequest = 20,
                            HeightRequest = 20
                        }, VisualElement.IsVisibleProperty, "Item1.Verified"),
                        Bind(new Label
                        {
                            TextColor = Color.Gray
                        }, Label.TextProperty, "Item1.vendor_name"),
                    },
                });
                leftPanel2.Children.Add(Bind(new Label
                {
                    TextColor = Color.Gray,
                }, Label.TextProperty, "Item1.vendor_state"));

                leftPanel.Children.Add(leftPanel2);


                // The right half repeats the left half line for line, but every path reads Item2,
                // so a change to one side must be copied to the other.
                var rightTap = new TapGestureRecognizer();
                rightTap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
                rightTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item2");

                var rightPanel = new StackLayout
                {
                    BackgroundColor = (Color)Application.Current.Resources["SilverBackground"],
                    Padding = new Thickness(10),
                    GestureRecognizers =
                    {
                         rightTap
                     }
                };
                var rightPanel2 = new StackLayout();
                var rightPanelContent = new StackLayout();
                rightPanelContent.Children.Add(Bind(new CachedImage
                {
                    WidthRequest = 100,
                    HeightRequest = 140,
                    Aspect = Aspect.AspectFill
                }, CachedImage.SourceProperty, "Item2.Image.src"));
                rightPanel2.Children.Add(rightPanelContent);

                rightPanel2.Children.Add(Bind(new Label(), Label.TextProperty, "Item2.name"));
                rightPanel2.Children.Add(Bind(new Label
                {
                    TextColor = Color.Red
                }, Label.TextProperty, "Item2.PriceFormatted"));
                rightPanel2.Children.Add(Bind(new Label
                {
                    TextColor = (Color)Application.Current.Resources["GreenButton"],
                    FontSize = 10
                }, Label.TextProperty, "Item2.MinMaxQuantity"));
                rightPanel2.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                     {
                        Bind(new CachedImage
                        {
                            Source = "verified",
                            WidthRequest = 20,
                            HeightRequest = 20
                        }, VisualElement.IsVisibleProperty, "Item2.Verified"),
                        Bind(new Label
                        {
                            TextColor = Color.Gray
                        }, Label.TextProperty, "Item2.vendor_name"),
                    },
                });
                rightPanel2.Children.Add(Bind(new Label
                {
                    TextColor = Color.Gray,
                }, Label.TextProperty, "Item2.vendor_state"));
                rightPanel.Children.Add(rightPanel2);
                // A child added without coordinates lands in column 0, row 0, and Add(view, 1, 0)
                // places the right panel in column 1 of that same row.
                grid.Children.Add(leftPanel);
                grid.Children.Add(rightPanel, 1, 0);
                // The template must produce a Cell, so the grid becomes the View of a ViewCell.
                return new ViewCell
                {
                    View = grid
                };
            });
        }
    }
}
