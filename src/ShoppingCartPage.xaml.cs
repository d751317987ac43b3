/*
 * Shows the signed-in user's shopping cart, fetched from the store API, and lets the user change
 * quantities, delete items or go on to checkout. InitData loads and formats the items into
 * cartItems and refreshes the totals through UpdateTotal. The visibility of deleteLabel serves as
 * the edit-mode flag shared by every handler. Quantity changes made in edit mode are queued in
 * updateList, and leaving edit mode sends them with UpdateCart before forcing a reload. OnDelete
 * removes checked items on the server one at a time, then leaves edit mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Solritra.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShoppingCartPage : BasePage
    {
        /// <summary>
        /// Built once in the constructor; UpdateTotal adds it to the toolbar or removes it as the
        /// cart fills or empties.
        /// </summary>
        ToolbarItem toolbarItem;

        /// <summary>
        /// Items whose quantity changed in edit mode, waiting to be sent. An item changed several
        /// times is added once per change, so it is sent once per entry.
        /// </summary>
        List<ShoppingCartItem> updateList = new List<ShoppingCartItem>();

        public ShoppingCartPage()
        {
            InitializeComponent();
            toolbarItem = new ToolbarItem
            {
                Command = new Command(EditCommand),
                Text = Translation.AppResources.Edit
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitData();
        }

        async Task InitData(bool forceReload = false)
        {
            try
            {
                UserDialogs.Instance.ShowLoading();
                if (currentUser == null)
                {
                    currentUser = await GetCurrentUser();
                }

                // In edit mode a plain reappearance does not reload, because a reload would
                // replace cartItems and lose quantity edits not yet sent. The finally block still
                // hides the loading dialog.
                if (!forceReload && deleteLabel.IsVisible)
                {
                    return;
                }

                var json = await "https://b2b.store.example/api/"
                     .AppendPathSegment("shopping_cart_items")
                     .AppendPathSegment(currentUser.id)
                     .WithOAuthBearerToken(Config.AccessToken).GetStringAsync();
                JObject jObject = JsonConvert.DeserializeObject<JObject>(json);
                // The item array is read from the response's "shopping_carts" property and
                // replaces the whole collection.
                cartItems = JsonConvert.DeserializeObject<ObservableCollection<ShoppingCartItem>>(jObject["shopping_carts"].ToString());

                foreach (var cart in cartItems)
                {
                    if (cart.product.images != null && cart.product.images.Count > 0)
                        cart.product.Image = cart.product.images[0];
                    FormatPrice(cart.product);
                    // For example, quantity 3 with weight_unit "kg" gives "x 3kg".
                    cart.QuantityFormatted = $"x {cart.quantity}{cart.product.weight_unit}";

                    cart.product.attributes?.ForEach(productAttribute =>
                    {
                        // get customer's seleted attribute value
                        ProductItemAttribute selectedAttribute = cart.product_attributes.FirstOrDefault(pa => pa.id == productAttribute.id);
                        if (selectedAttribute != null)
                        {
                            // The chosen value is stored as an id in text form, which is parsed to
                            // match against the product's attribute_values.
                            int selectedAttributeValueId = Convert.ToInt32(selectedAttribute.value);
                            var selectedAttributeValue = productAttribute.attribute_values.FirstOrDefault(av => av.id == selectedAttributeValueId);

                            // Each matching attribute adds one "name: value" line, e.g. "Size:
                            // L\nColour: Red\n"; a value the product no longer has adds none.
                            if (selectedAttributeValue != null)
                                cart.SelectedAttributes += string.Format("{0}: {1}\n", productAttribute.product_attribute_name, selectedAttributeValue.name);
                        }
                    });
                }

                this.cartListView.ItemsSource = cartItems;
                UpdateTotal();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        void OnClose(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// Toolbar handler that toggles edit mode on and off. OnDelete also calls it, with
        /// updateList already cleared, only to leave edit mode.
        /// </summary>
        async void EditCommand()
        {
            if (updateList.Count > 0)
            {
                // Queued changes are sent first. The reload is forced because deleteLabel is still
                // visible here, and InitData would otherwise return early.
                await UpdateCart();
                await InitData(true);
            }

            toolbarItem.Text = Translation.AppResources.Edit;
            this.checkoutGrid.IsVisible = !this.checkoutGrid.IsVisible;
            this.deleteLabel.IsVisible = !this.deleteLabel.IsVisible;
            // Runs after any reload, so the flag is set on the freshly loaded items.
            foreach (var cart in cartItems)
                cart.IsEditMode = this.deleteLabel.IsVisible;

            if (this.deleteLabel.IsVisible)
                toolbarItem.Text = Translation.AppResources.Done;
        }

        void OnQuantityIncrease(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // Each button's ClassId carries the id of its cart item.
            var cartId = button.ClassId;
            var cart = cartItems.FirstOrDefault(c => c.id == cartId);

            if (cart != null && cart.quantity != null)
            {
                cart.quantity = cart.quantity + 1;
                updateList.Add(cart);
            }
        }

        void OnQuantityDecrease(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var cartId = button.ClassId;
            var cart = cartItems.FirstOrDefault(c => c.id == cartId);

            // A quantity of 1 can go down to 0. At 0 it stays 0 and nothing is queued.
            if (cart != null && cart.quantity != null && cart.quantity > 0)
            {
                cart.quantity = cart.quantity - 1;
                updateList.Add(cart);
            }
        }

        void OnQuantityChanged(object sender, EventArgs e)
        {
            // Outside edit mode the change is neither applied nor queued.
            if (!this.deleteLabel.IsVisible)
                return;

            var picker = (Picker)sender;
            var cartId = picker.ClassId;
            var cart = cartItems.FirstOrDefault(c => c.id == cartId);

            if (cart != null)
            {
                if (cart.quantity != null && picker.SelectedItem != null)
                {
                    // Picker items come from product.AllowedQuantity, so SelectedItem is expected
                    // to hold a whole number.
                    cart.quantity = int.Parse(picker.SelectedItem.ToString());
                    updateList.Add(cart);
                }
            }
        }

        async void OnCheckout(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new CheckoutPage(cartItems));
        }

        async void OnDelete(object sender, EventArgs e)
        {
            try
            {
                var delete = await DisplayAlert("", $"{Translation.AppResources.Confirm} {Translation.AppResources.Delete}?", Translation.AppResources.Confirm, Translation.AppResources.Cancel);
                if (!delete)
                    return;

                UserDialogs.Instance.ShowLoading();
                // Only items the user checked are removed. An empty selection is reported through
                // HandleException as an error.
                var removeList = cartItems.Where(i => i.IsChecked).ToList();

                if (removeList.Count() < 1)
                {
                    throw new Exception(Translation.AppResources.NoProductSelected);
                }

                foreach (var item in removeList)
                {
                    // Each item is deleted in turn and removed locally only after its request
                    // returns. If one request fails, the earlier items stay removed and the rest
                    // stay in the cart.
                    await "https://b2b.store.example/api/"
                     .AppendPathSegment("shopping_cart_items")
                     .AppendPathSegment(item.id)
                     .WithOAuthBearerToken(Config.AccessToken).DeleteAsync();

                    cartItems.Remove(item);
                }

                // Pending quantity edits are dropped so that EditCommand does not send them.
                updateList.Clear();
                EditCommand();
                UpdateTotal();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        async Task UpdateCart()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                foreach (ShoppingCartItem item in updateList)
                {
                    // Each item is wrapped under a "shopping_cart_item" key, and null properties
                    // are left out of the JSON.
                    var cart = new
                    {
                        shopping_cart_item = item
                    };

                    string json = JsonConvert.SerializeObject(cart, Formatting.Indented,
                        new JsonSerializerSettings
                        {
                            NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                        });
                    await "https://b2b.store.example/api/"
                     .AppendPathSegment("shopping_cart_items")
                     .AppendPathSegment(item.id)
                     .WithOAuthBearerToken(Config.AccessToken).PutStringAsync(json);
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                // The queue is cleared even when a request fails, so changes that were not sent
                // are not retried. EditCommand's reload then shows the server's values.
                updateList.Clear();
            }
        }

        void UpdateTotal()
        {
            // For example, sub_totals of 12.5 and 7 give "Total: RM19.50".
            this.totalLabel.Text = $"{Translation.AppResources.Total}: RM{cartItems.Sum(c => c.sub_total):0.00}";
            this.totalQuantityLabel.Text = $"{Translation.AppResources.Quantity}: {cartItems.Sum(c => c.quantity)}";

            this.cartEmptyLayout.IsVisible = cartItems.Count == 0;
            // The empty-cart layout takes 360 units of height only while shown and collapses to 0
            // otherwise.
            this.cartEmptyLayout.HeightRequest = this.cartEmptyLayout.IsVisible ? 360 : 0;
            this.confirmLayout.IsVisible = cartItems.Count > 0;
            // The edit toolbar item is offered only while the cart has items. The count checks
            // keep it from being added twice or removed when absent.
            if (cartItems.Count == 0 && ToolbarItems.Count() > 0)
            {
                ToolbarItems.Remove(toolbarItem);
            }
            else if (cartItems.Count > 0 && ToolbarItems.Count() == 0)
            {
                ToolbarItems.Add(toolbarItem);
            }
        }
    }
}
