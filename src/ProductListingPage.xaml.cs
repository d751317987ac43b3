/*
 * Shows products in a two-column, endlessly scrolling list, fetched in batches from the store API.
 * The source is whichever one the constructor set: a category, a name search, specification
 * options, a vendor, a manufacturer, or a list handed in ready-made. Each appearance runs
 * InitData, which builds, binds and fills the list only when none exists, then refreshes the cart
 * badge for a signed-in user. Later batches come through the list's load-more command, and
 * GetProducts advances skip and page after each batch so the next request carries on from there.
 * Picking a sort checkbox drops the list and reloads it from the start.
 */
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductListingPage : BasePage
    {
        /// <summary>
        /// Batch number starting at 1, sent only on the specification-option request; every other
        /// request pages by the skip offset instead.
        /// </summary>
        int page = 1;   
        Category category;
        TwoColumnList<Product> twoColumnList;
        int skip;
        string sortBy = "position";
        string searchString = string.Empty;
        /// <summary>
        /// Makes Sorting return at once while an earlier sort is still reloading.
        /// </summary>
        bool canExecuteCheckboxCommand = true;
        List<int> specOptionIds;
        /// <summary>
        /// Zero means no vendor filter, because GetProducts tests it against 0.
        /// </summary>
        int vendorId;
        Manufacturer manufacturer;

        public ProductListingPage (Category category)
		{
			InitializeComponent ();
			// Set before InitUI because InitUI copies Title into the custom navigation bar.
			Title = category.name;
			InitUI();
			this.category = category;
		}

        public ProductListingPage(string searchString)
        {
            InitializeComponent();
            Title = AppResources.Search + " " + AppResources.Result;
            InitUI();
            this.searchString = searchString;
        }

        public ProductListingPage(List<int> specOptionIds)
        {
            InitializeComponent();
            Title = AppResources.Search + " " + AppResources.Result;
            InitUI();
            this.specOptionIds = specOptionIds;
        }

        public ProductListingPage(int vendorId, string vendorName)
        {
            InitializeComponent();
            Title = vendorName;
            InitUI();
            this.vendorId = vendorId;
            // Assigned after InitUI, so these smaller heights replace the 240/280 default that
            // InitUI set.
            productListView.RowHeight = Device.RuntimePlatform == "Android" ? 200 : 240;
        }

        public ProductListingPage(Manufacturer manufacturer)
        {
            InitializeComponent();
            Title = manufacturer.Name;
            InitUI();
            this.manufacturer = manufacturer;
            productListView.RowHeight = Device.RuntimePlatform == "Android" ? 200 : 240;
        }

        public ProductListingPage(ObservableCollection<Product> productList)
        {
            InitializeComponent();
            
            InitUI();

            // The list is filled here, so InitData finds twoColumnList already set and never
            // fetches or binds a load-more command.
            twoColumnList = new TwoColumnList<Product>(productList);
            twoColumnList.CreateModelPairs(0);
            productListView.ItemsSource = twoColumnList.ModelPairs;

            // Sorting discards twoColumnList and refetches, so with the controls hidden this list
            // stays as it was given.
            sortingGrid.IsVisible = false;
        }

        void InitUI()
        {
            customNavigationBar.Title = Title ?? "";

            // Each checkbox change re-sorts by its column, and Sorting turns the checkbox's
            // checked state into the direction.
            positionCheckbox.CheckChangedCmd = new Command(async () => await Sorting("position"));
            priceCheckbox.CheckChangedCmd = new Command(async () => await Sorting("price"));
            dateCheckbox.CheckChangedCmd = new Command(async () => await Sorting("createdon"));
            productListView.RowHeight = Device.RuntimePlatform == "Android" ? 240 : 280;
        }
        		
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited; InitData catches its own exceptions and reports them through
            // HandleException.
            InitData();
        }

        async Task InitData()
        {
            try
            {
                // The list is null on first appearance, after a failed first batch or after a new
                // sort; otherwise returning to the page keeps the products already loaded.
                if (twoColumnList == null)
                {
                    UserDialogs.Instance.ShowLoading();

                    // Reset so a rebuilt list starts again at the first batch.
                    skip = 0;
                    page = 1;

                    twoColumnList = new TwoColumnList<Product> (new ObservableCollection<Product>()) {
                        LoadMoreItemsCommand = new Command(async () =>
                        {
                            try
                            {
                                await GetProducts();
                            }
                            catch (Exception e)
                            {
                                // The next scroll to the end asks for the same batch again.
                                productListView.IsBusy = false;
                                HandleException(e, "Error");
                            }
                        })
                    };
                    
                    productListView.BindingContext = twoColumnList;
                    // Binds to the BindingContext set above, so reaching the end of the list runs
                    // LoadMoreItemsCommand and fetches the next batch.
                    productListView.SetBinding(InfiniteListView.LoadMoreCommandProperty, "LoadMoreItemsCommand");
                    productListView.ItemsSource = twoColumnList.ModelPairs;
                    await GetProducts();
                }

                if (currentUser != null)
                {
                    // Runs on every appearance, even when products are not reloaded, so the badge
                    // is refreshed each time.
                    await GetShoppingCart();
                }
            }
            catch (Exception e)
            {
                // A first batch that failed leaves the list busy; it is asked for again on the next
                // appearance.
                if (productListView.IsBusy && skip == 0)
                {
                    twoColumnList = null;
                }
                // A failed cart request leaves IsBusy false, so the products already loaded are
                // kept.
                HandleException(e, "Error");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        async Task GetProducts()
        {
            // Stays true if the request throws; the callers' catch blocks then reset it or discard
            // the list.
            productListView.IsBusy = true;

            Url url = (BaseUrl + "/api/").AppendPathSegment("products");

            // Sources are checked in a fixed order and only the first one set filters; for
            // example, the search constructor leaves all the others unset and falls through to the
            // name query.
            if (category != null)
            {
                url.SetQueryParams(new
                {
                    category_id = category.id,
                    limit = Config.LISTING_DISPLAY_LIMIT,
                    offset = skip,
                    fields = product_fields,
                    status = "published",
                    sort = sortBy
                });
            }
            else if (specOptionIds != null)
            {
                // Specification options use their own endpoint, are paged by page number instead
                // of offset and have no published-status filter.
                url = (BaseUrl + "/api/products").AppendPathSegment("activeingredient");

                url.SetQueryParams(new
                {
                    spec_option_ids = specOptionIds,
                    limit = Config.LISTING_DISPLAY_LIMIT,
                    page = page,
                    fields = product_fields,
                    sort = sortBy
                });
            }
            else if (vendorId != 0)
            {
                url.SetQueryParams(new
                {
                    vendor_id = vendorId,
                    limit = Config.LISTING_DISPLAY_LIMIT,
                    offset = skip,
                    fields = product_fields,
                    status = "published",
                    sort = sortBy
                });
            }
            else if (manufacturer != null)
            {
                url.SetQueryParams(new
                {
                    manufacturer_id = manufacturer.Id,
                    limit = Config.LISTING_DISPLAY_LIMIT,
                    offset = skip,
                    fields = product_fields,
                    status = "published",
                    sort = sortBy
                });
            }
            else
            {
                // Search by name, also used when no other source is set.
                url.SetQueryParams(new
                {
                    limit = Config.LISTING_DISPLAY_LIMIT,
                    offset = skip,
                    fields = product_fields,
                    status = "published",
                    name = searchString,
                    sort = sortBy
                });
            }

            var json = await url.WithOAuthBearerToken(Config.AccessToken).GetStringAsync();
            var res = JsonConvert.DeserializeObject<JObject>(json);

            // Without a products key nothing is appended and skip and page stay put, so the next
            // load-more sends the same request.
            if (res["products"] != null)
            {
                var products = JsonConvert.DeserializeObject<ObservableCollection<Product>> (res["products"].ToString());

                foreach (var p in products)
                {
                    twoColumnList.AllModels.Add(PrepareProductModel(p));
                }
                
                // Passes the offset where the new batch begins, before skip moves on; the
                // ready-made constructor passes 0.
                twoColumnList.CreateModelPairs(skip);
                // Must match the limit. After two batches skip is 16 and page is 3.
                skip += Config.LISTING_DISPLAY_LIMIT;
                page++;
            }

            // Sizes the view to its rows plus 60: for example, 5 pairs at a row height of 240 give
            // 1200 + 60 = 1260.
            var gridHeight = twoColumnList.ModelPairs.Count * productListView.RowHeight;
            gridHeight += 60;
            productListView.HeightRequest = gridHeight;
            
            productListView.IsBusy = false;
        }

        async Task GetShoppingCart()
        {
            var json = await (BaseUrl + "/api/").AppendPathSegment("shopping_cart_items")
                                                .AppendPathSegment(currentUser.id)
                                                .WithOAuthBearerToken(Config.AccessToken)
                                                .GetStringAsync();

            var res = JsonConvert.DeserializeObject<JObject>(json);

            if (res["shopping_carts"] != null)
            {
                // Replaces cartItems; when the key is missing, the previous items and badge count
                // remain.
                cartItems = JsonConvert.DeserializeObject<ObservableCollection<ShoppingCartItem>>(res["shopping_carts"].ToString());

                customNavigationBar.SetCount(cartItems.ToList());
            }
        }

        void OnShoppingCart(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ShoppingCartPage());
        }

        async Task Sorting(string column)
        {
            // Calls that arrive while another sort is reloading are dropped, not queued.
            if (!canExecuteCheckboxCommand)
                return;

            canExecuteCheckboxCommand = false;

            sortBy = column;

            // Direction comes from the checked state after the change: position gives "position"
            // when checked and "positiondesc" when unchecked; price gives "priceasc" and "price";
            // date gives "createdonasc" and "createdon".
            switch (sortBy)
            {
                case "position":
                    if (!positionCheckbox.Checked)
                        sortBy += "desc";

                    // Unchecking the other two leaves at most one sort checkbox checked.
                    priceCheckbox.Checked = false;
                    dateCheckbox.Checked = false;
                    break;

                case "price":
                    if (priceCheckbox.Checked)
                        sortBy += "asc";

                    positionCheckbox.Checked = false;
                    dateCheckbox.Checked = false;
                    break;

                case "createdon":
                    if (dateCheckbox.Checked)
                        sortBy += "asc";

                    positionCheckbox.Checked = false;
                    priceCheckbox.Checked = false;
                    break;

                default:
                    sortBy = "position";
                    break;
            }

            // With the list dropped, InitData rebuilds it from offset 0 and page 1 using the new
            // sortBy.
            twoColumnList = null;
            await InitData();

            // InitData catches its own exceptions, so this line is always reached and the
            // checkboxes respond again.
            canExecuteCheckboxCommand = true;
        }
	}
}
