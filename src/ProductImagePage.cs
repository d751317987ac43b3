/*
 * Shows a product's images in a zoomable carousel with a thumbnail strip below; tapping a
 * thumbnail moves the carousel to the image with the same id.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Solritra.Common;
using CarouselView.FormsPlugin.Abstractions;

namespace Solritra
{
    public partial class ProductImagePage : ContentPage
    {
		int index;

        public ProductImagePage(Product product)
        {
            InitializeComponent();

            BindingContext = product;

            Title = product.name;
            productImageGallery.ItemsSource = product.images;
            productImageCarousel.ItemsSource = product.images;
        }

        /// <summary>
        /// For images with ids 7, 9 and 12, tapping 9 gives index 1, so the carousel shows the
        /// second image.
        /// </summary>
        void Handle_Tapped(object sender, System.EventArgs e)
        {
            var imageId = Convert.ToInt32(((Image)sender).ClassId);
            var product = this.BindingContext as Product;
            var image = product.images.Find(x => x.id == imageId);
            index = product.images.IndexOf(image);
            productImageCarousel.Position = index;
        }
    }
}
