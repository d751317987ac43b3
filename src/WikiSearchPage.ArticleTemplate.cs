/*
 * Builds a list cell laid out as one row of three roughly equal columns, each a tappable stack
 * showing an image and two text labels. LoadDataTemplate makes the grid and calls CreateItemColumn
 * once per column, giving each a binding prefix of Item1, Item2 or Item3 on the cell's binding
 * context. Colours are looked up through FindResource, which searches parentValues before
 * application resources.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Solritra
{
	public partial class WikiSearchPage : global::Solritra.Common.BasePage
	{
		
		private sealed partial class ArticleItemTemplate {
			/// <summary>
			/// Elements searched in order by FindResource; it may be null, in which case only
			/// application resources are checked.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate () {
				Grid grid = new Grid {
					Padding = new Thickness (0, 0),
					ColumnSpacing = 1,
				};
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				// Star widths 33/34/33 split the row by weight, so a 300-unit row gives columns of
				// 99, 102 and 99.
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (33, GridUnitType.Star) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (34, GridUnitType.Star) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (33, GridUnitType.Star) });

				grid.Children.Add (CreateItemColumn (0, "Item1"));
				grid.Children.Add (CreateItemColumn (1, "Item2"));
				grid.Children.Add (CreateItemColumn (2, "Item3"));

				ViewCell cell = new ViewCell ();
				cell.View = grid;
				return cell;
			}

			/// <summary>
			/// The item name is used as a binding path prefix, so "Item2" binds the image to
			/// "Item2.Image.src".
			/// </summary>
			private StackLayout CreateItemColumn (int column, string item) {
				StackLayout stack = new StackLayout ();
				Grid.SetColumn (stack, column);
				// The cast throws if the resource found is not a Color.
				stack.BackgroundColor = (Color)FindResource ("SilverBackground");
				stack.Padding = new Thickness (0, 10);
				stack.VerticalOptions = LayoutOptions.Fill;

				TapGestureRecognizer tap = new TapGestureRecognizer ();
				tap.SetBinding (TapGestureRecognizer.CommandProperty, "TapCommand");
				// The parameter binds to the item object itself, so the command receives the
				// tapped column's item.
				tap.SetBinding (TapGestureRecognizer.CommandParameterProperty, item);
				stack.GestureRecognizers.Add (tap);

				CachedImage image = new CachedImage {
					WidthRequest = 100,
					HeightRequest = 80,
					Aspect = Aspect.AspectFill,
				};
				image.SetBinding (CachedImage.SourceProperty, item + ".Image.src");
				stack.Children.Add (image);

				Label title = new Label {
					TextColor = Color.Black,
					HorizontalTextAlignment = TextAlignment.Center,
				};
				title.SetBinding (Label.TextProperty, item + ".Title");
				stack.Children.Add (title);

				Label crop = new Label {
					TextColor = Color.Black,
					HorizontalTextAlignment = TextAlignment.Center,
				};
				crop.SetBinding (Label.TextProperty, item + ".Crop");
				stack.Children.Add (crop);

				return stack;
			}

			private object FindResource (string key) {
				if (parentValues != null) {
					foreach (object parent in parentValues) {
						VisualElement element = parent as VisualElement;
						object resource;
						if (element != null && element.Resources != null && element.Resources.TryGetValue (key, out resource))
							return resource;
					}
				}
				object applicationResource;
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue (key, out applicationResource))
					return applicationResource;
				// Reached only when neither the parent elements nor the application define the
				// key.
				throw new KeyNotFoundException ("StaticResource not found for key " + key);
			}
		}
	}
}
#pragma warning restore 1591
