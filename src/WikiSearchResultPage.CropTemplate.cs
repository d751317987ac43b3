/*
 * Builds, in code, a list row for category results: a ViewCell holding a one-row, three-column
 * grid. Each column shows the image and name of one of the row object's Item1, Item2 and Item3,
 * and sends that item to the row's TapCommand when tapped. The three columns are built the same
 * way and differ only in the bound item and the grid column.
 */
using Solritra.Common;
using Xamarin.Forms;
using FFImageLoading.Forms;
namespace Solritra
{
	public partial class WikiSearchResultPage : BasePage
	{
		object LoadCategoryTemplate()
		{
			// Looks in the page's own resources first and falls back to the application's. The
			// fallback indexer throws if neither defines the key, and the cast throws if the value
			// is not a Color.
			Color SilverBackground()
			{
				if (Resources != null && Resources.TryGetValue("SilverBackground", out var value))
					return (Color)value;
				return (Color)Application.Current.Resources["SilverBackground"];
			}
			// A ColumnSpacing of 1 leaves a one-unit gap between neighbouring silver tiles.
			var grid = new Grid {
			Padding = new Thickness(0, 0),		ColumnSpacing = 1
			};
			grid.RowDefinitions.Add(new RowDefinition {		Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")});
			// Star widths split the row by proportion: 33*, 34* and 33* give the middle column 34
			// of every 100 units left after spacing, and each outer column 33.
			grid.ColumnDefinitions.Add(new ColumnDefinition {		Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("33*")});
			grid.ColumnDefinitions.Add(new ColumnDefinition {		Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("34*")});
			grid.ColumnDefinitions.Add(new ColumnDefinition {		Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("33*")});
			var stack = new StackLayout {
			BackgroundColor = SilverBackground(),	Padding = new Thickness(0, 10)
			};
			var tapGestureRecognizer = new TapGestureRecognizer();
			// Both bindings resolve against the cell's binding context, so the row object must
			// expose TapCommand and Item1; each tile passes its own item as the command parameter.
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapCommand"));
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Item1"));
			stack.GestureRecognizers.Add(tapGestureRecognizer);
			var innerStack = new StackLayout {
			HorizontalOptions = LayoutOptions.Center
			};
			var image = new CachedImage {
			WidthRequest = 100,	HeightRequest = 80,	Aspect = Aspect.AspectFill
			};
			// The path reads the item's image member and then its src, so the item type needs
			// those exact member names for a picture to appear.
			image.SetBinding(CachedImage.SourceProperty, new Binding("Item1.image.src"));
			innerStack.Children.Add(image);
			var label = new Label {
			TextColor = Color.Black,	HorizontalOptions = LayoutOptions.Center,	HorizontalTextAlignment = TextAlignment.Center
			};
			label.SetBinding(Label.TextProperty, new Binding("Item1.name"));
			innerStack.Children.Add(label);
			stack.Children.Add(innerStack);
			// Column 0, row 0: this first tile fills the left third.
			grid.Children.Add(stack,0,0);
			var stack1 = new StackLayout {
			BackgroundColor = SilverBackground(),	Padding = new Thickness(0, 10)
			};
			var tapGestureRecognizer1 = new TapGestureRecognizer();
			tapGestureRecognizer1.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapCommand"));
			tapGestureRecognizer1.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Item2"));
			stack1.GestureRecognizers.Add(tapGestureRecognizer1);
			var innerStack1 = new StackLayout {
			HorizontalOptions = LayoutOptions.Center
			};
			var image1 = new CachedImage {
			WidthRequest = 100,	HeightRequest = 80,	Aspect = Aspect.AspectFill
			};
			image1.SetBinding(CachedImage.SourceProperty, new Binding("Item2.image.src"));
			innerStack1.Children.Add(image1);
			var label1 = new Label {
			TextColor = Color.Black,	HorizontalOptions = LayoutOptions.Center,	HorizontalTextAlignment = TextAlignment.Center
			};
			label1.SetBinding(Label.TextProperty, new Binding("Item2.name"));
			innerStack1.Children.Add(label1);
			stack1.Children.Add(innerStack1);
			grid.Children.Add(stack1,1,0);
			var stack2 = new StackLayout {
			BackgroundColor = SilverBackground(),	Padding = new Thickness(0, 10)
			};
			var tapGestureRecognizer2 = new TapGestureRecognizer();
			tapGestureRecognizer2.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapCommand"));
			tapGestureRecognizer2.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Item3"));
			stack2.GestureRecognizers.Add(tapGestureRecognizer2);
			var innerStack2 = new StackLayout {
			HorizontalOptions = LayoutOptions.Center
			};
			var image2 = new CachedImage {
			WidthRequest = 100,	HeightRequest = 80,	Aspect = Aspect.AspectFill
			};
			image2.SetBinding(CachedImage.SourceProperty, new Binding("Item3.image.src"));
			innerStack2.Children.Add(image2);
			var label2 = new Label {
			TextColor = Color.Black,	HorizontalOptions = LayoutOptions.Center,	HorizontalTextAlignment = TextAlignment.Center
			};
			label2.SetBinding(Label.TextProperty, new Binding("Item3.name"));
			innerStack2.Children.Add(label2);
			stack2.Children.Add(innerStack2);
			grid.Children.Add(stack2,2,0);
			// Wrapping the grid in a ViewCell makes it usable as a list row; each call builds a
			// new cell with new controls and recognizers.
			var cell = new ViewCell();
			cell.View = grid;
			return cell;
		}
	}
}
