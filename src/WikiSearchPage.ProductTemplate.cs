using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Solritra {
    public partial class WikiSearchPage : global::Solritra.Common.BasePage {
        private sealed partial class ProductItemTemplate {
            internal object LoadDataTemplate() {
                Grid grid = new Grid {
                    Padding = new Thickness(0, 0),
                    ColumnSpacing = 1,
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

                StackLayout stackLayout_leftitem = new StackLayout { Padding = new Thickness(10) };
                Grid.SetColumn(stackLayout_leftitem, 0);
                stackLayout_leftitem.SetDynamicResource(VisualElement.BackgroundColorProperty, "SilverBackground");
                TapGestureRecognizer tapGesture_leftitem = new TapGestureRecognizer();
                tapGesture_leftitem.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
                tapGesture_leftitem.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item1");
                stackLayout_leftitem.GestureRecognizers.Add(tapGesture_leftitem);

                StackLayout stackLayout_leftitemcontent = new StackLayout();
                CachedImage cachedImage_leftitem = new CachedImage {
                    WidthRequest = 100,
                    HeightRequest = 140,
                    Aspect = Aspect.AspectFill,
                };
                cachedImage_leftitem.SetBinding(CachedImage.SourceProperty, "Item1.Image.src");
                StackLayout stackLayout_leftiteminner = new StackLayout();
                stackLayout_leftiteminner.Children.Add(cachedImage_leftitem);
                stackLayout_leftitemcontent.Children.Add(stackLayout_leftiteminner);

                Label label_leftitem0 = new Label();
                label_leftitem0.SetBinding(Label.TextProperty, "Item1.name");
                stackLayout_leftitemcontent.Children.Add(label_leftitem0);

                Label label_leftitem1 = new Label { TextColor = Color.Red };
                label_leftitem1.SetBinding(Label.TextProperty, "Item1.PriceFormatted");
                stackLayout_leftitemcontent.Children.Add(label_leftitem1);

                Label label_leftitem2 = new Label { FontSize = 10 };
                label_leftitem2.SetBinding(Label.TextProperty, "Item1.MinMaxQuantity");
                label_leftitem2.SetDynamicResource(Label.TextColorProperty, "GreenButton");
                stackLayout_leftitemcontent.Children.Add(label_leftitem2);

                StackLayout stackLayout_leftvendor = new StackLayout { Orientation = StackOrientation.Horizontal };
                CachedImage cachedImage_leftverified = new CachedImage {
                    Source = "verified",
                    WidthRequest = 20,
                    HeightRequest = 20,
                };
                cachedImage_leftverified.SetBinding(VisualElement.IsVisibleProperty, "Item1.Verified");
                stackLayout_leftvendor.Children.Add(cachedImage_leftverified);
                Label label_leftvendorname = new Label { TextColor = Color.Gray };
                label_leftvendorname.SetBinding(Label.TextProperty, "Item1.vendor_name");
                stackLayout_leftvendor.Children.Add(label_leftvendorname);
                stackLayout_leftitemcontent.Children.Add(stackLayout_leftvendor);

                Label label_leftvendorstate = new Label { TextColor = Color.Gray };
                label_leftvendorstate.SetBinding(Label.TextProperty, "Item1.vendor_state");
                stackLayout_leftitemcontent.Children.Add(label_leftvendorstate);

                stackLayout_leftitem.Children.Add(stackLayout_leftitemcontent);
                grid.Children.Add(stackLayout_leftitem);

                StackLayout stackLayout_rightitem = new StackLayout { Padding = new Thickness(10) };
                Grid.SetColumn(stackLayout_rightitem, 1);
                stackLayout_rightitem.SetDynamicResource(VisualElement.BackgroundColorProperty, "SilverBackground");
                TapGestureRecognizer tapGesture_rightitem = new TapGestureRecognizer();
                tapGesture_rightitem.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
                tapGesture_rightitem.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Item2");
                stackLayout_rightitem.GestureRecognizers.Add(tapGesture_rightitem);

                StackLayout stackLayout_rightitemcontent = new StackLayout();
                CachedImage cachedImage_rightitem = new CachedImage {
                    WidthRequest = 100,
                    HeightRequest = 140,
                    Aspect = Aspect.AspectFill,
                };
                cachedImage_rightitem.SetBinding(CachedImage.SourceProperty, "Item2.Image.src");
                StackLayout stackLayout_rightiteminner = new StackLayout();
                stackLayout_rightiteminner.Children.Add(cachedImage_rightitem);
                stackLayout_rightitemcontent.Children.Add(stackLayout_rightiteminner);

                Label label_rightitem0 = new Label();
                label_rightitem0.SetBinding(Label.TextProperty, "Item2.name");
                stackLayout_rightitemcontent.Children.Add(label_rightitem0);

                Label label_rightitem1 = new Label { TextColor = Color.Red };
                label_rightitem1.SetBinding(Label.TextProperty, "Item2.PriceFormatted");
                stackLayout_rightitemcontent.Children.Add(label_rightitem1);

                Label label_rightitem2 = new Label { FontSize = 10 };
                label_rightitem2.SetBinding(Label.TextProperty, "Item2.MinMaxQuantity");
                label_rightitem2.SetDynamicResource(Label.TextColorProperty, "GreenButton");
                stackLayout_rightitemcontent.Children.Add(label_rightitem2);

                StackLayout stackLayout_rightvendor = new StackLayout { Orientation = StackOrientation.Horizontal };
                CachedImage cachedImage_rightverified = new CachedImage {
                    Source = "verified",
                    WidthRequest = 20,
                    HeightRequest = 20,
                };
                cachedImage_rightverified.SetBinding(VisualElement.IsVisibleProperty, "Item2.Verified");
                stackLayout_rightvendor.Children.Add(cachedImage_rightverified);
                Label label_rightvendorname = new Label { TextColor = Color.Gray };
                label_rightvendorname.SetBinding(Label.TextProperty, "Item2.vendor_name");
                stackLayout_rightvendor.Children.Add(label_rightvendorname);
                stackLayout_rightitemcontent.Children.Add(stackLayout_rightvendor);

                Label label_rightvendorstate = new Label { TextColor = Color.Gray };
                label_rightvendorstate.SetBinding(Label.TextProperty, "Item2.vendor_state");
                stackLayout_rightitemcontent.Children.Add(label_rightvendorstate);

                stackLayout_rightitem.Children.Add(stackLayout_rightitemcontent);
                grid.Children.Add(stackLayout_rightitem);

                return new ViewCell { View = grid };
            }
        }
    }
}
