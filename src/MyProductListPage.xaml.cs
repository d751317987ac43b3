/*
 * Loads the current user's vendor products from the shop API each time the page appears and binds
 * them to a two-column list view. GetProducts sends the vendor id, field list and language as
 * query parameters with the access token as bearer token, reads the "products" array from the
 * reply and prepares each item before binding. An empty result shows a notice header and a close
 * button that pops the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Solritra.Common;
using Solritra.Translation;

using Acr.UserDialogs;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProductListPage : BasePage
    {
        /// <summary>
        /// Replaced on each successful load; without a vendor it keeps what the last load left.
        /// </summary>
        ObservableCollection<Product> products = new ObservableCollection<Product>();

		public MyProductListPage()
        {
            InitializeComponent();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Not awaited, so OnAppearing returns before loading ends; GetProducts catches its own
            // errors.
            GetProducts();
        }

		async Task GetProducts()
		{
            try
            {
                UserDialogs.Instance.ShowLoading();

                if (currentUser.vendor != null)
                {
                    var json = await $"{App.shopURL}/api/".AppendPathSegment("products")
                    .SetQueryParams(new { vendor_id = currentUser.vendor.Id, fields = product_fields, lang = Config.LanguageID })
                    .WithOAuthBearerToken(Config.AccessToken)
                    .GetStringAsync();

                    JObject result = JsonConvert.DeserializeObject<JObject>(json);

                    // If the reply has no "products" key, ToString throws here and the catch
                    // handles it.
                    products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(result["products"].ToString());

                    foreach (var product in products)
                    {
                        PrepareProductModel(product);
                    }
                }

                productListView.ItemsSource = new TwoColumnList<Product>(products).ModelPairs;
                // Reset first so a notice from an earlier empty load does not linger.
                productListView.Header = null;
                closeButton.IsVisible = false;

                // An empty list shows the notice and the close button; otherwise both stay hidden.
                if (products.Count == 0)
                {
                    productListView.Header = AppResources.YouNoProduct;
                    closeButton.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                // Runs on success or failure, so the loading indicator never stays up.
                UserDialogs.Instance.HideLoading();
            }
		}

		void OnClose(object sender, EventArgs e)
		{
            Navigation.PopAsync();
		}
	}
}
