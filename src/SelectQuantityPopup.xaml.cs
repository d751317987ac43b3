/*
 * Lets the user pick a quantity and one value per product attribute before the product goes to the
 * cart. The constructor binds a new cart item with quantity 1. It then builds one grid per
 * attribute, holding a label and a radio group, both tagged with the attribute id so later code
 * can find them. A picker replaces the stepper when the product lists allowed quantities. Changing
 * a radio selection posts the item to a stock endpoint and shows the reply; Continue validates the
 * quantity, gathers the selections and hands the item to the product details page.
 */
using Acr.UserDialogs;
using AsNum.XFControls;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectQuantityPopup : Rg.Plugins.Popup.Pages.PopupPage
	{
        /// <summary>
        /// Set at the start of OnContinue so that a second tap while the first is still awaiting
        /// returns at once; each shown exit path clears it.
        /// </summary>
        bool isRunning;
        /// <summary>
        /// Cart item bound as BindingContext; the quantity buttons and both handlers change it, and
        /// Continue passes it on.
        /// </summary>
        ShoppingCartItem item;
        Product product;
        readonly object _lockObject = new object();

        public SelectQuantityPopup(Product product)
        {
            InitializeComponent();

            item = new ShoppingCartItem();
            item.quantity = 1;
            this.BindingContext = item;

            this.product = product;

            weightUnitLabel.Text = product.weight_unit;
            // Leaves the stock text empty when the product has no stock quantity.
            stockLabel.Text = product.stock_quantity.HasValue ? product.stock_quantity.Value.ToString() : "";

            PopulateProductAttributes();
        }

        void PopulateProductAttributes() {
            if (this.product.attributes != null) {
                foreach (var attribute in this.product.attributes)
                {
                    // The grid and its radio group both get the attribute id as ClassId, and both
                    // handlers look them up by that id, so the two tags must stay equal.
                    var grid = new Grid { ClassId = attribute.id.ToString() };
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    // A fixed 70-unit label column, with the radio group taking the remaining
                    // width.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    var label = new Label { Text = attribute.product_attribute_name, VerticalTextAlignment = TextAlignment.Center, InputTransparent = true };
                    grid.Children.Add(label, 0, 0);

                    // Shows each value's name; handlers later cast SelectedItem to
                    // ProductAttributeValue.
                    var radioButtonGroup = new AsNum.XFControls.RadioButtonGroup { ClassId = attribute.id.ToString(), DisplayPath = "name", ItemsSource = attribute.attribute_values, ShowRadio = false, VerticalOptions = LayoutOptions.CenterAndExpand, InputTransparent = false};
                    radioButtonGroup.PropertyChanged += OnRadioButtonPropertyChanged;
                    grid.Children.Add(radioButtonGroup, 1, 0);

                    this.attributeLayout.Children.Add(grid);
                }
            }

            // A comma-separated list such as "6,12,24" becomes three string items in the picker,
            // and the stepper is hidden.
            if (!string.IsNullOrEmpty(this.product.allowed_quantities))
            {
                this.quantityLayout.IsVisible = false;
                this.quantityPicker.IsVisible = true;
                this.quantityPicker.ItemsSource = this.product.allowed_quantities.Split(',');
            }
        }

        void OnQuantityIncrease(object sender, EventArgs e){
            item.quantity++;
        }

        void OnQuantityDecrease(object sender, EventArgs e) {
            // Keeps the quantity at 1 or more.
            if(item.quantity > 1)
                item.quantity--;
        }

        async void OnContinue(object sender, EventArgs e){
            // The lock makes the check and the set of the flag one step; the awaits after it run
            // outside the lock.
            lock (_lockObject){
                if (isRunning)
                    return;   
                isRunning = true;
            }

            // The entry must parse as an integer even when the picker is in use; the picker value
            // then replaces it.
            if (!int.TryParse(this.quantityEntry.Text, out var quantity))
            {
                await DisplayAlert("", $"{Translation.AppResources.PleaseEnter} {Translation.AppResources.Quantity}", "OK");
                isRunning = false;
                return;
            }
            item.quantity = quantity;
            if (!string.IsNullOrEmpty(this.product.allowed_quantities))
            {
                if (this.quantityPicker.SelectedItem == null)
                {
                    await DisplayAlert("", "Please select quantity", "OK");
                    isRunning = false;
                    return;
                }
                else
                    item.quantity = int.Parse(this.quantityPicker.SelectedItem.ToString());
            }

            item.product_id = Convert.ToInt32(product.id);

            item.product_attributes = new List<ProductItemAttribute>();
            // A null attribute list is treated as empty, leaving product_attributes empty.
            foreach (var attribute in this.product.attributes ?? new List<ProductAttributeMapping>()) {
                var grid = (Grid)this.attributeLayout.Children.FirstOrDefault(c => c.ClassId == attribute.id.ToString());
                var radioButtonGroup = (AsNum.XFControls.RadioButtonGroup)grid.Children.FirstOrDefault(c => c.ClassId == attribute.id.ToString());
                // An attribute with no selection is left out of the item.
                if (radioButtonGroup.SelectedItem != null)
                {
                    ProductAttributeValue selectedAttributeValue = (ProductAttributeValue)radioButtonGroup.SelectedItem;
                    var postAttribute = new ProductItemAttribute
                    {
                        id = attribute.id,
                        value = selectedAttributeValue.id.ToString()
                    };
                    item.product_attributes.Add(postAttribute);
                }
            }

            var nav = (NavigationPage)Xamarin.Forms.Application.Current.MainPage;
            // The item is handed on only when the current page's exact type is ProductDetailsPage;
            // otherwise only the flag is reset.
            if(nav.CurrentPage.GetType() == typeof(ProductDetailsPage))
                await ((ProductDetailsPage)nav.CurrentPage).Continue(item);

            isRunning = false;
        }

        async void OnRadioButtonPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes on a radio group are ignored.
            if (e.PropertyName.Equals("SelectedItem"))
            {
                try
                {
                    UserDialogs.Instance.ShowLoading();

                    // Rebuilt from every group, not just the one that changed, so the request
                    // carries all current selections.
                    item.product_attributes = new List<ProductItemAttribute>();
                    foreach (var attribute in this.product.attributes)
                    {
                        var grid = (Grid)this.attributeLayout.Children.FirstOrDefault(c => c.ClassId == attribute.id.ToString());
                        var radioButtonGroup = (AsNum.XFControls.RadioButtonGroup)grid.Children.FirstOrDefault(c => c.ClassId == attribute.id.ToString());
                        if (radioButtonGroup.SelectedItem != null)
                        {
                            ProductAttributeValue selectedAttributeValue = (ProductAttributeValue)radioButtonGroup.SelectedItem;
                            var postAttribute = new ProductItemAttribute
                            {
                                id = attribute.id,
                                value = selectedAttributeValue.id.ToString()
                            };
                            item.product_attributes.Add(postAttribute);
                        }
                    }

                    item.product_id = int.Parse(product.id);
                    // The stock query always sends a quantity of 1 and customer id 0; the entered
                    // quantity is put back once the body is built.
                    var quantity = item.quantity;
                    item.quantity = 1;
                    item.customer_id = 0;
                    item.shopping_cart_type = "shoppingcart";
                    // Wraps the item under shopping_cart_item and omits null properties from the
                    // JSON.
                    var json = JsonConvert.SerializeObject(new { shopping_cart_item = item }, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
                    // Restores the user's quantity right after serializing, so the binding keeps
                    // showing it.
                    item.quantity = quantity;

                    var result = await "https://b2b.marketplace.example/api/"
                            .AppendPathSegment("shopping_cart_items")
                            .AppendPathSegment("stock")
                            .WithOAuthBearerToken(Config.AccessToken)
                            .PostStringAsync(json)
                            .ReceiveString();

                    // The response body is shown as raw text.
                    this.stockLabel.Text = result;
                }
                catch (Exception)
                {
                    // Any failure blanks the stock text, so no stale value stays on screen.
                    this.stockLabel.Text = "";
                }
                finally
                {
                    // Hides the loading indicator whether or not the request succeeded.
                    UserDialogs.Instance.HideLoading();
                }
            }
        }
    }
}
