namespace Solritra {
    using Xamarin.Forms;
    using FFImageLoading.Forms;
    
    
    public partial class WikiSearchResultPage : Solritra.Common.BasePage {
        
        private sealed partial class ArticleItemTemplate {
            
            internal object[] parentValues;

            internal object LoadDataTemplate() {
                Grid grid = new Grid {
                    Padding = new Thickness(0, 0),
                    ColumnSpacing = 1
                };

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34, GridUnitType.Star) });

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });

                grid.Children.Add(CreateColumn(0, "Item1"));

                grid.Children.Add(CreateColumn(1, "Item2"));

                grid.Children.Add(CreateColumn(2, "Item3"));

                ViewCell cell = new ViewCell();

                cell.View = grid;

                return cell;
            }

            private StackLayout CreateColumn(int column, string item) {
                StackLayout stack = new StackLayout();

                Grid.SetColumn(stack, column);

                stack.BackgroundColor = FindColor("SilverBackground");

                stack.Padding = new Thickness(0, 10);

                stack.VerticalOptions = LayoutOptions.FillAndExpand;

                TapGestureRecognizer tap = new TapGestureRecognizer();

                tap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");

                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, item);

                stack.GestureRecognizers.Add(tap);

                CachedImage image = new CachedImage {
                    WidthRequest = 100d,
                    HeightRequest = 80d,
                    Aspect = Aspect.AspectFill
                };

                image.SetBinding(CachedImage.SourceProperty, item + ".Image.src");

                stack.Children.Add(image);

                stack.Children.Add(CreateLabel(item + ".Title"));

                stack.Children.Add(CreateLabel(item + ".Crop"));

                return stack;
            }

            private static Label CreateLabel(string path) {
                Label label = new Label {
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                label.SetBinding(Label.TextProperty, path);

                return label;
            }

            private Color FindColor(string key) {
                if (parentValues != null) {
                    foreach (object parent in parentValues) {
                        VisualElement element = parent as VisualElement;
                        object value;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value)) {
                            return (Color)value;
                        }
                    }
                }

                return (Color)Application.Current.Resources[key];
            }
        }
    }
}
