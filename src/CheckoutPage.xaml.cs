/*
 * The checkout screen lists the cart, records a delivery address, bank and shipping method through
 * its public setters, keeps a running total in RM, and posts the order. Each time it appears,
 * InitData selects the user's first saved address unless one is already set. It then fetches
 * shipping rates and picks the method itself when exactly one is offered with no warnings.
 * OnSubmit checks the selections, asks for confirmation and posts the order. It then swaps this
 * page for a web view that processes payment for the returned order id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Solritra.Common;
using Newtonsoft.Json;
using Plugin.Settings;
using Solritra.Model;
using System.Linq;
using Solritra.Translation;
using Xamarin.Forms;
using Solritra;
using Flurl;
using Flurl.Http;

namespace Solritra
{
    public partial class CheckoutPage : BasePage
    {
        /// <summary>
        /// Cart passed to the constructor; the list view, both total calculations and the shipping
        /// check all read from this field, which hides the base page's member of the same name.
        /// </summary>
        private new ObservableCollection<ShoppingCartItem> cartItems;
        private Address selectedAddress;
        private SelectListItem selectedBank;
        private Model.CheckoutShippingMethodModel.ShippingMethodModel selectedShippingMethod;

        public CheckoutPage(ObservableCollection<ShoppingCartItem> cartItems)
        {
            InitializeComponent();

            pleaseFillAddressLabel.Text = $"{AppResources.PleaseSelect} {AppResources.DeliveryAddress}";
            selectBankLabel.Text = $"{AppResources.PleaseSelect} {AppResources.Bank}";
            selectShippingLabel.Text = $"{AppResources.PleaseSelect} {AppResources.Shipping}";

            this.cartItems = cartItems;

            // Shows the discounted price where one exists by overwriting PriceFormatted on the
            // items passed in, so the change persists on those objects.
            foreach (var item in cartItems)
            {
                item.product.PriceFormatted = String.IsNullOrEmpty(item.product.price_with_discount) ? item.product.PriceFormatted : item.product.price_with_discount;
            }

            cartListView.ItemsSource = cartItems;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // InitData is not awaited, so OnAppearing returns before loading ends; InitData
            // catches its own exceptions.
            InitData();
        }

        async Task InitData()
        {
            try
            {
                // Once an address is selected, later appearances keep the user's choices and skip
                // refetching rates.
                if (selectedAddress != null)
                    return;

                UserDialogs.Instance.ShowLoading();

                // A first address without an email sends the user to edit it; selectedAddress
                // stays null, so InitData runs again when this page reappears.
                if (currentUser.addresses != null && currentUser.addresses.Count > 0 && string.IsNullOrEmpty(currentUser.addresses[0].Email))
                {
                    await DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Email}", "OK");
                    await Navigation.PushAsync(new EditAddressPage(currentUser.addresses[0]));
                    return;
                }

                if (currentUser.addresses != null && currentUser.addresses.Count > 0)
                {
                    SetAddress(currentUser.addresses[0]);
                }

                // Before any method is chosen, subtotals of 10.00 and 5.50 give "RM15.50".
                cartListView.ItemsSource = cartItems;
                // A method already chosen on SelectShippingPage stays chosen, so its rate stays in
                // the total.
                totalLabel.Text = $"{AppResources.Total}: RM{cartItems.Sum(c => c.sub_total) + (selectedShippingMethod?.Rate ?? 0):0.00}";

                // Requests the shipping methods and rates for the current user; a null id is
                // removed from the query rather than sent empty.
                var json = await "https://b2b.marketplace.example/api/".AppendPathSegment("orders")
                    .AppendPathSegment("shippingmethod")
                    .AppendPathSegment("rates")
                    .SetQueryParams(new { id = currentUser.id }, Flurl.NullValueHandling.Remove)
                    .WithOAuthBearerToken(Config.AccessToken)
                    .GetStringAsync();
                var checkoutShippingMethod = JsonConvert.DeserializeObject<Model.CheckoutShippingMethodModel>(json);

                SetShippingVisible(checkoutShippingMethod);
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        void SetShippingVisible(Model.CheckoutShippingMethodModel checkoutShippingMethod)
        {
            // The shipping section appears only when the cart reports that it needs shipping.
            shippingLayout.IsVisible = cartItems.RequiresShipping();

            // Picks a method only when there are no warnings and exactly one method; with zero or
            // several, the choice is left to the user.
            if (shippingLayout.IsVisible && checkoutShippingMethod.Warnings.Count <= 0 && checkoutShippingMethod.ShippingMethods != null && checkoutShippingMethod.ShippingMethods.Count == 1)
            {
                SetShippingMethod(checkoutShippingMethod.ShippingMethods.FirstOrDefault());
            }
        }

        void OnAddressTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MyAddressPage($"{AppResources.Choose} {AppResources.Address}"));
        }

        public void SetAddress(Address address)
        {
            // An address without an email is never stored; the alert is not awaited, so the edit
            // page is pushed while it shows.
            if (string.IsNullOrEmpty(address.Email))
            {
                DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Email}", "OK");
                Navigation.PushAsync(new EditAddressPage(address));
                return;
            }

            selectedAddress = address;

            pleaseFillAddressLabel.Text = AppResources.DeliveryAddress;
            nameLabel.IsVisible = true;
            addressLabel.IsVisible = true;

            nameLabel.Text = $"{selectedAddress.FirstName}   {selectedAddress.PhoneNumber}";
            addressLabel.Text = $"{selectedAddress.Address1} {selectedAddress.Address2} {selectedAddress.ZipPostalCode} {selectedAddress.City}";
        }

        void OnBankTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SelectBankPage());
        }

        /// <summary>
        /// The bank is optional for submission; its Description becomes the order's
        /// AuthorizationTransactionId.
        /// </summary>
        public void SetBank(SelectListItem bank)
        {
            selectedBank = bank;
            selectBankLabel.Text = AppResources.Bank;
            bankLabel.Text = bank.Name;
        }

        void OnShippingTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SelectShippingPage());
        }

        public void SetShippingMethod(Model.CheckoutShippingMethodModel.ShippingMethodModel shippingMethod)
        {
            selectedShippingMethod = shippingMethod;
            selectShippingLabel.Text = AppResources.Shipping;
            shippingLabel.Text = shippingMethod.Name;

            // Shows Fee as returned, while the total below adds Rate, so the two values come from
            // different fields.
            shippingTotalLabel.Text = $"{AppResources.Shipping}: {shippingMethod.Fee}";

            // Recomputed from the cart each call, so switching methods replaces rather than stacks
            // the rate: subtotal 15.50 plus rate 8.00 gives "RM23.50".
            var subtotal = cartItems.Sum(c => c.sub_total);

            subtotal += shippingMethod.Rate;

            totalLabel.Text = $"{AppResources.Total}: RM{subtotal:0.00}"; // must include shipping in total
        }

        async void OnSubmit(object sender, EventArgs e)
        {
            try
            {
                // Checks run in order: address, then shipping when needed, then confirmation; the
                // bank is not checked.
                if (selectedAddress == null)
                {
                    await DisplayAlert("", $"{AppResources.PleaseSelect} {AppResources.DeliveryAddress}", "OK");
                    return;
                }

                if (cartItems.RequiresShipping() && selectedShippingMethod == null)
                {
                    await DisplayAlert("", $"{AppResources.PleaseSelect} {AppResources.Shipping}", "OK");
                    return;
                }

                bool answer = await DisplayAlert("", $"{AppResources.Confirm} {AppResources.Order}?", AppResources.Confirm, AppResources.Cancel);
                if (!answer)
                    return;

                UserDialogs.Instance.ShowLoading();

                // A non-numeric user id throws here, and the catch below handles it.
                var customerId = Convert.ToInt32(currentUser.id);

                // The order is sent wrapped under an "order" key, with the selected address used
                // for both billing and shipping.
                var order = new
                {
                    order = new Model.Order
                    {
                        CustomerId = customerId,
                        BillingAddress = selectedAddress,
                        ShippingAddress = selectedAddress,
                        PaymentMethodSystemName = Config.PAYMENT_METHOD,
                        AuthorizationTransactionId = selectedBank?.Description,
                        ShippingMethod = selectedShippingMethod == null ? null : selectedShippingMethod.Name,
                        ShippingRateComputationMethodSystemName = selectedShippingMethod == null ? null : selectedShippingMethod.ShippingRateComputationMethodSystemName
                    }
                };
                // Ignoring nulls drops the shipping fields when no method is set, and the
                // transaction id when no bank is chosen.
                var orderJson = JsonConvert.SerializeObject(order, Newtonsoft.Json.Formatting.Indented, new JsonSerializerSettings { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore });
                var json = await "https://b2b.marketplace.example/api/".AppendPathSegment("orders")
                    .WithOAuthBearerToken(Config.AccessToken).PostStringAsync(orderJson).ReceiveString();
                var newOrder = JsonConvert.DeserializeObject<Model.Order>(json);

                var source = new HtmlWebViewSource();
                // Builds the payment page for the new order from its id.
                source.Html = Helper.RedirectToShoppingCartWeb("/plugins/ipay88payment/processorder?orderid=" + newOrder.Id);
                await Navigation.PushAsync(new WebviewPage(source, AppResources.Checkout, false));
                // Removing checkout after pushing the web view means going back from payment does
                // not return here, so the same order cannot be resubmitted.
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
