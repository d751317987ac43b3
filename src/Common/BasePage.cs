using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using Xamarin.Forms;

namespace Solritra.Common
{
    public class BasePage : ContentPage
    {
        public const string BaseUrl = Config.DOMAIN;

        /// <summary>
        /// The "fields" the product lists ask the server for.
        /// </summary>
        public const string product_fields = "id,name,short_description,full_description,images,price,price_with_discount,weight_unit,weight_measure_id,order_minimum_quantity,order_maximum_quantity,allowed_quantities,stock_quantity,is_free_shipping,is_ship_enabled,disable_buy_button,category_ids,store_ids,manufacturer_ids,specs,attributes,vendor_id,vendor_name,vendor_state,vendor_address,vendor_phone";

        public const string order_fields = "Id,CustomOrderNumber,CustomerId,BillingAddress,ShippingAddress,PaymentMethodSystemName,ShippingMethod,ShippingRateComputationMethodSystemName,AuthorizationTransactionId,AuthorizationTransactionCode,AuthorizationTransactionResult,CreatedOnUtc,OrderTotal,OrderStatus,PaymentStatus,OrderItems";

        /// <summary>
        /// The signed-in customer, shared by every page; null until read or after logout.
        /// </summary>
        public static Customer currentUser { get; set; }

        public static ObservableCollection<ShoppingCartItem> cartItems { get; set; }

        public BasePage()
        {

        }

        IUserDialogs _userDialogs;

        public IUserDialogs Dialogs
        {
            get
            {
                // Resolves the dialog service on first access and reuses it afterwards, so a page
                // that never shows dialogs never resolves it.
                return _userDialogs = _userDialogs ?? UserDialogs.Instance;
            }
        }

        Task loginLeft;
        int loginCalls;

        /// <summary>
        /// With no token, opens the login page and waits until the user leaves it: backed out, it
        /// gives null; logged in, or with a token already, it reads the customer the token
        /// belongs to.
        /// </summary>
        public async Task<Customer> GetCurrentUser()
        {
            if (string.IsNullOrEmpty(Config.AccessToken) || loginLeft != null)
            {
                // The page's return from the login page may start its job again (OnAppearing), so
                // only the last call made while the login page was open goes on.
                var call = ++loginCalls;
                loginLeft = loginLeft ?? OpenLogin();
                await loginLeft;
                if (call != loginCalls)
                {
                    await Task.Delay(Timeout.Infinite);
                }
                loginLeft = null;
                if (string.IsNullOrEmpty(Config.AccessToken))
                {
                    return null;
                }
            }

            var json = await $"{BaseUrl}/api/".AppendPathSegment("customers").AppendPathSegment("me")
                .WithOAuthBearerToken(Config.AccessToken)
                .GetStringAsync();
            return JsonConvert.DeserializeObject<JObject>(json)["customers"][0].ToObject<Customer>();
        }

        /// <summary>
        /// Ends when this page shows again with the login page gone from the stack.
        /// </summary>
        async Task OpenLogin()
        {
            var login = new LoginPage();
            var left = new TaskCompletionSource<bool>();
            EventHandler shown = null;
            shown = (s, e) =>
            {
                if (!Navigation.NavigationStack.Contains(login))
                {
                    Appearing -= shown;
                    left.TrySetResult(true);
                }
            };
            Appearing += shown;
            await Navigation.PushAsync(login);
            await left.Task;
        }

        public void HandleException(Exception ex, string title = "Error")
        {
            DisplayAlert(title, ex.Message, "OK");
        }

        /// <summary>
        /// Clears the session: token, password, customer, cart and the web view's cookies. With
        /// showProfile, the profile tab is opened afresh, signed out.
        /// </summary>
        public void Logout(bool showProfile)
        {
            Config.AccessToken = "";
            Config.Password = "";
            currentUser = null;
            cartItems = null;
            DependencyService.Get<INative>().ClearWebViewCookie();

            if (showProfile)
            {
                Footer.ShowTab(Config.Tabs.Profile);
            }
        }

        /// <summary>
        /// Picks a photo from the gallery; null when picking is not possible or cancelled.
        /// </summary>
        public async Task<MediaFile> TakePhoto()
        {
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await DisplayAlert(AppResources.PhotoNotSupported, AppResources.NoPermissionForPhoto, "OK");
                return null;
            }

            return await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = Config.COMPRESS_PERCENTAGE,
            });
        }

        public async Task<List<State>> GetStates()
        {
            var json = await $"{BaseUrl}/api/".AppendPathSegment("config").AppendPathSegment("states").AppendPathSegment(Config.COUNTRY_ID)
                .WithOAuthBearerToken(Config.AccessToken)
                .GetStringAsync();
            return JsonConvert.DeserializeObject<List<State>>(json);
        }

        /// <summary>
        /// Fills the display members of a product from its data, and returns the same product.
        /// </summary>
        public Product PrepareProductModel(Product product)
        {
            if (product.images != null && product.images.Count > 0)
            {
                product.Image = product.images[0];
            }

            FormatPrice(product);
            product.MinOrder = $"{AppResources.MinOrder}: {product.order_minimum_quantity}{product.weight_unit}";
            product.MinMaxQuantity = $"{product.order_minimum_quantity} - {product.order_maximum_quantity}{product.weight_unit}";
            product.QuantityFormatted = product.MinMaxQuantity;
            // The store's own products (vendor 1, sold with the buy button) carry the verified mark.
            product.Verified = product.vendor_id == 1;
            return product;
        }

        /// <summary>
        /// The price as "RM12.50"; a product with a discounted price shows both.
        /// </summary>
        public void FormatPrice(Product product)
        {
            product.PriceFormatted = $"RM{product.price:0.00}";
            product.HasDiscount = !string.IsNullOrEmpty(product.price_with_discount);
        }

        /// <summary>
        /// The status the customer sees: a paid order the store has not yet taken up counts as
        /// processing.
        /// </summary>
        public string GetCombinedOrderStatus(Order order)
        {
            if (order.OrderStatus == OrderStatus.Pending.ToString() && order.PaymentStatus == "Paid")
            {
                return OrderStatus.Processing.ToString();
            }

            return order.OrderStatus;
        }

        /// <summary>
        /// Opens the product list of the category the server finds by this name.
        /// </summary>
        public async Task ShowProductByCategoryName(string categoryName)
        {
            try
            {
                UserDialogs.Instance.ShowLoading();
                var json = await $"{BaseUrl}/api/".AppendPathSegment("categories")
                    .SetQueryParams(new { name = categoryName, published = "published", language_id = Config.LanguageID })
                    .WithOAuthBearerToken(Config.AccessToken)
                    .GetStringAsync();
                var category = JsonConvert.DeserializeObject<JObject>(json)["categories"].First.ToObject<Category>();
                await Navigation.PushAsync(new ProductListingPage(category));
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
    }
}
