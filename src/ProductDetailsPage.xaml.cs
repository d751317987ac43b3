/*
 * Shows one product's page: its title, an image carousel that advances on a timer, an HTML
 * description, a list of specs, and either cart and order buttons or a WhatsApp contact button. A
 * page built from a Product fills itself at once. A page built from an id stays empty until
 * OnAppearing calls GetProduct, which fetches the product, passes it to PrepareProductModel and
 * then to InitProduct. The order, cart and WhatsApp handlers first load the current user if none
 * is set. The order and cart handlers open a quantity popup and record in proceedToCheckout where
 * the public Continue goes after AddToCart posts the chosen item. The timer is enabled when the
 * page appears and disabled when it disappears.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings;
using Rg.Plugins.Popup.Services;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Device = Xamarin.Forms.Device;
using ListView = Xamarin.Forms.ListView;
using Page = Xamarin.Forms.Page;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductDetailsPage : BasePage
    {
        /// <summary>
        /// The product on show; GetProduct replaces it when the page was opened by id.
        /// </summary>
        Product _product;
        /// <summary>
        /// Stays zero when the page is built from a Product, which makes GetProduct return at once.
        /// </summary>
        int productID;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed off the UI thread, so its handler moves the
        /// carousel update onto the main thread.
        /// </summary>
        Timer _timer;
        /// <summary>
        /// Set true by OnOrder and false by OnAddToCart and OnSMS; Continue reads it to choose the
        /// page shown after a successful add.
        /// </summary>
        bool proceedToCheckout;
        SelectQuantityPopup quantityPopup;


        public ProductDetailsPage(Product product)
        {
            this.InitializeComponent();

            // For zh-Hans the word order is reversed and written without a space between the
            // words.
            this.smsNowLabel.Text = $"WhatsApp {AppResources.Now}";
            this.buyNowLabel.Text = $"{AppResources.Buy} {AppResources.Now}";
            if (Config.Language == "zh-Hans")
            {
                this.smsNowLabel.Text = $"{AppResources.Now}WhatsApp";
                this.buyNowLabel.Text = $"{AppResources.Now}{AppResources.Buy}";
            }

            _product = product;
            // The carousel height is set to the main page's width; the by-id constructor does not
            // set it.
            this.productImageCarousel.HeightRequest = Xamarin.Forms.Application.Current.MainPage.Width;
            this.InitProduct();


        }

        /// <summary>
        /// No content is set here: the page is filled when OnAppearing runs GetProduct, which calls
        /// InitProduct.
        /// </summary>
        public ProductDetailsPage(int productID)
        {
            this.InitializeComponent();

            this.productID = productID;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The photo timer resumes here; a page opened by id makes a new one in GetProduct.
            if (_timer != null)
                _timer.Enabled = true;

            // Not awaited, so OnAppearing returns while the fetch runs; a page opened by id
            // fetches the product again each time it appears.
            this.GetProduct();

            if (BasePage.currentUser != null)
                this.GetShoppingCart();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_timer != null)
                _timer.Enabled = false;
        }

        /// <summary>
        /// Can be called more than once: the old timer is disposed before a new one is made, so
        /// repeated calls from GetProduct leave only one timer firing.
        /// </summary>
        void InitProduct()
        {

            this.Title = _product.name;
            this.customNavigationBar.Title = this.Title ?? "";
            
            this.BindingContext = _product;
            this.productImageCarousel.ItemsSource = _product.images;

            _timer?.Dispose();
            _timer = new Timer(Config.BannerRotateInterval);
            _timer.Elapsed += _timer_Elapsed;
            _timer.Enabled = true;


            // The short description is shown by default and is replaced below when a full
            // description exists.
            descriptionWebView.Source = new HtmlWebViewSource { Html = _product.short_description };

            if (!string.IsNullOrEmpty(_product.full_description))
            {
                var renderContent = System.Net.WebUtility.HtmlDecode(_product.full_description);
                // A base URL is put in front of every image src, so <img src="/img/a.png" becomes
                // <img src="{BaseURLExternal}/img/a.png". Absolute URLs get the prefix too.
                renderContent = renderContent.Replace("<img src=\"", $"<img src=\"{Config.BaseURLExternal}");
                renderContent = "<div class=\"full-description\">" + renderContent;
                renderContent += "</div>";

                HtmlWebViewSource fullDescriptionWebViewSource = new HtmlWebViewSource()
                {
                    BaseUrl = Config.BaseURLExternal,
                };
                fullDescriptionWebViewSource.Html = renderContent;

                descriptionWebView.Source = fullDescriptionWebViewSource;
            }


            if (_product.specs != null)
            {
                // Each row is given 40 units of height, so 5 specs give a list 200 high.
                this.specAttributeListView.HeightRequest = _product.specs.Count * 40;
                this.specAttributeListView.ItemsSource = _product.specs;
            }

            // Buy buttons appear only when vendor_id is 1 and disable_buy_button is null or false.
            // The WhatsApp button is then hidden and add-to-cart spans columns 0 and 1. Otherwise
            // the cart and order buttons are hidden and WhatsApp spans three columns.
            if (_product.vendor_id == 1 && (_product.disable_buy_button == null  || _product.disable_buy_button == false))
            {
                smsLayout.IsVisible = false;
                Grid.SetColumn(addToCartLayout, 0);
                Grid.SetColumnSpan(addToCartLayout, 2);

            }
            else
            {
                addToCartLayout.IsVisible = false;
                orderNowLayout.IsVisible = false;
                Grid.SetColumnSpan(smsLayout, 3);
                
            }

        }

        async Task GetProduct()
        {
            if(productID == 0)
                return;

            try
            {
                UserDialogs.Instance.ShowLoading();

                var url = $"{Config.BaseURLExternal}/api/"
                .AppendPathSegment("products")
                .AppendPathSegment(productID);

                var result = await url.WithOAuthBearerToken(Config.AccessToken).GetStringAsync();

                var root = JsonConvert.DeserializeObject<JObject>(result);

                // Only the first element of the "products" array is used. If the key is missing
                // the page stays as it was; an empty array throws and goes to the catch.
                if (root["products"] !=null)
                {
                    _product = JsonConvert.DeserializeObject<ObservableCollection<Product>>(root["products"].ToString())[0];
                    PrepareProductModel(_product);
                    InitProduct();
                }

            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                // In finally, so the loading indicator is hidden even when the request or parsing
                // fails.
                UserDialogs.Instance.HideLoading();
            }
        }

        async Task GetShoppingCart()
        {
            try
            {
                var result = await $"{Config.BaseURLExternal}/api/"
                .AppendPathSegment("shopping_cart_items")
                .AppendPathSegment(BasePage.currentUser.id)
                .WithOAuthBearerToken(Config.AccessToken).GetStringAsync();


                var root = JsonConvert.DeserializeObject<JObject>(result);

                // Replaces the shared static cart list and refreshes the count on the navigation
                // bar.
                if (root["shopping_carts"] != null)
                {
                    BasePage.cartItems = JsonConvert.DeserializeObject<ObservableCollection<ShoppingCartItem>>(root["shopping_carts"].ToString());
                    this.customNavigationBar.SetCount(BasePage.cartItems.ToList());
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
        }


        void productImageCarousel_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new ProductImagePage(_product));
        }

        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // With three images at position 2 the next index is 3, which is not below 3, so it
            // wraps to 0. With no images it is always 0.
            int total = _product.images?.Count ?? 0;
            int nextIndex = this.productImageCarousel.Position;
            nextIndex = nextIndex + 1;
            if (nextIndex >= total)
                nextIndex = 0;

            Device.BeginInvokeOnMainThread(() =>
            {
                this.productImageCarousel.Position = nextIndex;
            });
        }

        async void OnOrder(object sender, EventArgs e)
        {
            try
            {
                if(BasePage.currentUser == null)
                {
                    // Each handler loads the user lazily, so AddToCart can later read
                    // currentUser.id.
                    BasePage.currentUser = await GetCurrentUser();
                }
                
                this.proceedToCheckout = true;
                this.quantityPopup = new SelectQuantityPopup(_product);
                await this.Navigation.PushPopupAsync(this.quantityPopup);
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
        }

        async void OnAddToCart(object sender, EventArgs e)
        {
            try
            {
                if(BasePage.currentUser == null)
                {
                    BasePage.currentUser = await GetCurrentUser();
                }

                this.proceedToCheckout = false;
                this.quantityPopup = new SelectQuantityPopup(_product);
                await this.Navigation.PushPopupAsync(this.quantityPopup);
            }
            catch(Exception ex)
            {
                HandleException(ex, "Error");
            }
        }

        async void OnSMS(object sender, EventArgs e)
        {
            try
            {

                if(BasePage.currentUser == null)
                {
                    BasePage.currentUser = await GetCurrentUser();
                }

                this.proceedToCheckout = false;
                string phone = _product.vendor_phone;

                // A number with a leading 0 has that 0 replaced: "0123456789" becomes
                // "+60123456789". Other numbers, including null or empty ones, pass through
                // unchanged.
                if (!string.IsNullOrEmpty(phone) && phone.StartsWith("0"))
                {
                    phone = "+60" + phone.Substring(1);
                }
                // Hands the number to the WhatsApp app through its whatsapp: URI scheme.
                Device.OpenUri(new Uri(string.Format("whatsapp://send?phone={0}", phone)));
             
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
        }

        /// <summary>
        /// Runs only after AddToCart reports success; on failure the popup stays open. On success
        /// the top popup closes. The page then goes to the shopping cart for an order, or pops
        /// itself and shows a toast for a plain add.
        /// </summary>
        public async Task Continue(ShoppingCartItem item)
        {
            bool success = await AddToCart(item);

            if(success)
            {
                await PopupNavigation.Instance.PopAsync(true);

                if(this.proceedToCheckout)
                {
                    var page = new ShoppingCartPage();
                    await this.Navigation.PushAsync(page);
                }
                else
                {
                    await this.Navigation.PopAsync();
                    UserDialogs.Instance.Toast(AppResources.ProductAdded);
                }

                
            }
        }

        /// <summary>
        /// Returns true only once the server replies with text that parses as JSON. Any exception
        /// is passed to HandleException, and false is returned.
        /// </summary>
        async Task<bool> AddToCart(ShoppingCartItem item)
        {
            bool success = false;  
            try
            {

                UserDialogs.Instance.ShowLoading();

                // Throws into the catch if currentUser is null or its id is not numeric.
                item.customer_id = Convert.ToInt32(BasePage.currentUser.id);

                item.shopping_cart_type = "shoppingcart";
                // The item is wrapped under a shopping_cart_item key, and null fields are left out
                // of the JSON.
                var postitem = new { shopping_cart_item = item };

                var json = JsonConvert.SerializeObject(postitem, Formatting.Indented,
                new JsonSerializerSettings
                {
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                });


                var result = await $"{Config.BaseURLExternal}/api/"
                .AppendPathSegment("shopping_cart_items")
                .WithOAuthBearerToken(Config.AccessToken)
                .PostStringAsync(json)
                .ReceiveString();


                // The reply is parsed only so that a reply which is not JSON throws and counts as
                // a failure.
                JsonConvert.DeserializeObject<JObject>(result);

                success = true;
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }

            

            return success;
        }

        

    }
}
