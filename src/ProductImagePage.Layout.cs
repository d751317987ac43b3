/*
 * Lays out the product image page: a grid with a large carousel row on top and an 80-unit
 * thumbnail gallery row below. InitializeComponent first checks whether XAML for the page can be
 * supplied at run time and, if so, loads it and looks the two named controls up; otherwise it
 * builds the same tree in code. Each carousel item is a pinch-and-pan container around an image
 * bound to src, and each thumbnail is an image bound to src with its ClassId bound to id. Tapping
 * a thumbnail calls the page's Handle_Tapped, which reads that ClassId to move the carousel.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Solritra.Common;
using CarouselView.FormsPlugin.Abstractions;

namespace Solritra {
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute ("Market\\ProductImagePage.xaml")]
	public partial class ProductImagePage: global::Xamarin.Forms.ContentPage {
		
		/// <summary>
		/// Set by either build path before the constructor that called InitializeComponent goes on
		/// to fill it.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::CarouselView.FormsPlugin.Abstractions.CarouselViewControl productImageCarousel;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private global::Solritra.Common.ImageGallery productImageGallery;
		
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private void InitializeComponent () {
			// A resource provider that returns XAML for this resource name makes the page load it
			// at run time instead of using the tree built below.
			if (global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider != null && global::Xamarin.Forms.Internals.ResourceLoader.ResourceProvider (typeof(ProductImagePage).Assembly.GetName(), "Solritra.Droid.Market.ProductImagePage.xaml") != null) {
				__InitComponentRuntime ();
				return;
			}
			// The second check covers a XAML file provider for this type; either provider being
			// present but returning null falls through to the code-built tree.
			if (global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && global::Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider (GetType ()) != null) {
				__InitComponentRuntime ();
				return;
			}
			// Every element is created first and wired afterwards, so the order of these creations
			// does not matter.
			global::Xamarin.Forms.RowDefinition __fieldInitRowDefinition1 = new global::Xamarin.Forms.RowDefinition ();
			global::Xamarin.Forms.RowDefinition __fieldInitRowDefinition0 = new global::Xamarin.Forms.RowDefinition ();
			global::Xamarin.Forms.DataTemplate __fieldInitDataTemplate0 = new global::Xamarin.Forms.DataTemplate ();
			global::CarouselView.FormsPlugin.Abstractions.CarouselViewControl __fieldInitCarouselViewControl0 = new global::CarouselView.FormsPlugin.Abstractions.CarouselViewControl ();
			global::Xamarin.Forms.ScrollView __fieldInitScrollView0 = new global::Xamarin.Forms.ScrollView ();
			global::Xamarin.Forms.DataTemplate __fieldInitDataTemplate1 = new global::Xamarin.Forms.DataTemplate ();
			global::Solritra.Common.ImageGallery __fieldInitImageGallery0 = new global::Solritra.Common.ImageGallery ();
			global::Xamarin.Forms.Grid __fieldInitGrid0 = new global::Xamarin.Forms.Grid ();
			global::Solritra.ProductImagePage NameScopeRoot = this;
			// All page-level elements share one scope, under which the page itself and the two
			// controls are registered so FindByName can find them by their names.
			global::Xamarin.Forms.Internals.NameScope __namescope = new global::Xamarin.Forms.Internals.NameScope ();
			global::Xamarin.Forms.Internals.NameScope.SetNameScope (NameScopeRoot, __namescope);
			((global::Xamarin.Forms.Internals.INameScope)__namescope).RegisterName ("productImagePage", NameScopeRoot);
			global::Xamarin.Forms.Internals.NameScope.SetNameScope (__fieldInitGrid0, __namescope);
			global::Xamarin.Forms.Internals.NameScope.SetNameScope (__fieldInitRowDefinition1, __namescope);
			global::Xamarin.Forms.Internals.NameScope.SetNameScope (__fieldInitRowDefinition0, __namescope);
			global::Xamarin.Forms.Internals.NameScope.SetNameScope (__fieldInitScrollView0, __namescope);
			global::Xamarin.Forms.Internals.NameScope.SetNameScope (__fieldInitCarouselViewControl0, __namescope);
			((global::Xamarin.Forms.Internals.INameScope)__namescope).RegisterName ("productImageCarousel", __fieldInitCarouselViewControl0);
			global::Xamarin.Forms.Internals.NameScope.SetNameScope (__fieldInitImageGallery0, __namescope);
			((global::Xamarin.Forms.Internals.INameScope)__namescope).RegisterName ("productImageGallery", __fieldInitImageGallery0);
			// The fields get the same instances just registered, so field access and name lookup
			// return the same controls.
			productImageCarousel = __fieldInitCarouselViewControl0;
			productImageGallery = __fieldInitImageGallery0;
			// Twenty units of top padding keep the grid off the top edge of the page.
			__fieldInitGrid0.SetValue (global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness (0, 20, 0, 0));
			// The star row is added first and becomes row 0, so the carousel fills all the height
			// left after the 80-unit gallery row 1; swapping the two Add calls would swap the row
			// sizes.
			__fieldInitRowDefinition1.SetValue (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString ("*"));
			__fieldInitGrid0.RowDefinitions.Add (__fieldInitRowDefinition1);
			__fieldInitRowDefinition0.SetValue (global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString ("80"));
			__fieldInitGrid0.RowDefinitions.Add (__fieldInitRowDefinition0);
			var __fieldInitDataTemplateHolder0 = __fieldInitDataTemplate0;
			// The captured root is the page, which is how every thumbnail reaches the page's tap
			// handler.
			var __ctx7 = new {root = NameScopeRoot, parentValues = new object[]{ __fieldInitDataTemplate0, __fieldInitCarouselViewControl0, __fieldInitScrollView0, __fieldInitGrid0, NameScopeRoot }};
			((global::Xamarin.Forms.Internals.IDataTemplate)__fieldInitDataTemplateHolder0).LoadTemplate = () => {
				var root = __ctx7.root;
				var parentValues = __ctx7.parentValues;
				var __binding0 = new global::Xamarin.Forms.Xaml.BindingExtension {Path = "src"};
				global::Xamarin.Forms.Image __field0 = new global::Xamarin.Forms.Image ();
				// The image is wrapped in the pinch-and-pan container so each carousel item can be
				// zoomed and moved.
				global::Solritra.Common.PinchAndPanContainer __fieldInitImage1 = new global::Solritra.Common.PinchAndPanContainer ();
				global::Xamarin.Forms.Internals.NameScope __namescope1 = new global::Xamarin.Forms.Internals.NameScope ();
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (__fieldInitImage1, __namescope1);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (__field0, __namescope1);
				var valueFromBinding = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding0).ProvideValue (null);
				__field0.SetBinding (global::Xamarin.Forms.Image.SourceProperty, valueFromBinding);
				__fieldInitImage1.SetValue (global::Xamarin.Forms.ContentView.ContentProperty, __field0);
				return __fieldInitImage1;
			}
			;
			// The ScrollView holding the carousel gets no row, so it sits in row 0.
			__fieldInitCarouselViewControl0.SetValue (global::CarouselView.FormsPlugin.Abstractions.CarouselViewControl.ItemTemplateProperty, __fieldInitDataTemplate0);
			__fieldInitScrollView0.Content = __fieldInitCarouselViewControl0;
			__fieldInitGrid0.Children.Add (__fieldInitScrollView0);
			// The gallery goes to row 1, the fixed 80-unit strip.
			__fieldInitImageGallery0.SetValue (global::Xamarin.Forms.Grid.RowProperty, 1);
			var __fieldInitDataTemplateHolder1 = __fieldInitDataTemplate1;
			var __ctx6 = new {root = NameScopeRoot, parentValues = new object[]{ __fieldInitDataTemplate1, __fieldInitImageGallery0, __fieldInitGrid0, NameScopeRoot }};
			((global::Xamarin.Forms.Internals.IDataTemplate)__fieldInitDataTemplateHolder1).LoadTemplate = () => {
				var root = __ctx6.root;
				var parentValues = __ctx6.parentValues;
				// The id binding fills ClassId, the string that Handle_Tapped parses to find the
				// tapped image.
				var __binding1 = new global::Xamarin.Forms.Xaml.BindingExtension {Path = "id"};
				var __binding0 = new global::Xamarin.Forms.Xaml.BindingExtension {Path = "src"};
				global::Xamarin.Forms.TapGestureRecognizer __fieldInitTapGestureRecognizer0 = new global::Xamarin.Forms.TapGestureRecognizer ();
				global::Xamarin.Forms.Image __field0;
				__field0 = new global::Xamarin.Forms.Image {Aspect = global::Xamarin.Forms.Aspect.AspectFit};
				global::Xamarin.Forms.Internals.NameScope __namescope2 = new global::Xamarin.Forms.Internals.NameScope ();
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (__field0, __namescope2);
				global::Xamarin.Forms.Internals.NameScope.SetNameScope (__fieldInitTapGestureRecognizer0, __namescope2);
				var valueFromBinding = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding1).ProvideValue (null);
				__field0.SetBinding (global::Xamarin.Forms.Element.ClassIdProperty, valueFromBinding);
				var valueFromBinding1 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)__binding0).ProvideValue (null);
				__field0.SetBinding (global::Xamarin.Forms.Image.SourceProperty, valueFromBinding1);
				// Each thumbnail gets its own tap recognizer, all routed to the one page handler.
				__fieldInitTapGestureRecognizer0.Tapped += new global::System.EventHandler (root.Handle_Tapped);
				__field0.GestureRecognizers.Add (__fieldInitTapGestureRecognizer0);
				return __field0;
			}
			;
			__fieldInitImageGallery0.ItemTemplate = __fieldInitDataTemplate1;
			__fieldInitGrid0.Children.Add (__fieldInitImageGallery0);
			// The grid becomes the page content only after both rows and their children are in
			// place.
			NameScopeRoot.SetValue (global::Xamarin.Forms.ContentPage.ContentProperty, __fieldInitGrid0);
		}
		
		/// <summary>
		/// Loads the XAML and assigns the fields by name; if the XAML lacks a name, its field stays
		/// null.
		/// </summary>
		private void __InitComponentRuntime () {
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(ProductImagePage));
			productImageCarousel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::CarouselView.FormsPlugin.Abstractions.CarouselViewControl> (this, "productImageCarousel");
			productImageGallery = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Solritra.Common.ImageGallery> (this, "productImageGallery");
		}

	}
}
