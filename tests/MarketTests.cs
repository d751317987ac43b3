/*
 * UI tests for the market section: home, category pages, product lists, product details and the
 * quantity popup. They run on a test host whose `Host.Run` and `Host.WaitFor` drive the app, and
 * against a test server whose data (`State`) the tests read for expected values and edit to set up
 * cases. The helpers read list `ItemsSource` values as two- or three-column rows. They fire taps
 * by building a cell from the list's own template, and stand in for scrolling by sending
 * `CellAppearing` for the last row. Several tests shorten the banner interval so carousels turn
 * within a wait, and `Dispose` puts it back. `BreakProductLists` makes product list requests fail
 * until its returned action is called.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Rg.Plugins.Popup.Services;
using Solritra;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The class names `System.IDisposable` again in its base list, so by interface
    /// re-implementation the public `Dispose` below is the one called on disposal, even though it
    /// hides the base method rather than overriding it.
    /// </summary>
    public class MarketTests : AppTest, System.IDisposable
    {
        /// <summary>Each test ends with the banner interval the app ships with.</summary>
        public new void Dispose()
        {
            // Several tests set 200 ms so carousels turn quickly; this resets the shared static,
            // so a later test that never sets it still gets the 4000 ms value.
            Config.BannerRotateInterval = 4000;
            base.Dispose();
        }

        /// <summary>The app started in English, the market home loaded.</summary>
        BuyPage Home()
        {
            Start("en");
            var home = WaitForPage<BuyPage>();
            // Waiting for at least one latest product means later reads of that list do not race
            // its first load.
            Assert.True(Host.WaitFor(() => Products(home, "latestProductListView").Count > 0));
            return home;
        }

        /// <summary>Logs the seed customer in, as LoginPage and ProfilePage do; with a quantity, the customer's
        /// cart holds that many of product 3.</summary>
        void LogIn(int inCart = 0)
        {
            base.LogIn();
            var http = new HttpClient();
            // The bearer token is whatever `Config.AccessToken` holds after `base.LogIn`; the same
            // client makes both requests, and `.Result` blocks until each completes.
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Config.AccessToken);
            // Takes element 0 of the `customers` array from `/api/customers/me` on the first
            // server URL and stores it in the static `BasePage.currentUser`.
            BasePage.currentUser = JObject.Parse(http.GetStringAsync($"{server.Urls.First()}/api/customers/me").Result)["customers"][0].ToObject<Customer>();
            // The doubled braces in the interpolated string produce literal JSON braces, e.g.
            // inCart 2 gives {"shopping_cart_item":{"product_id":3,"quantity":2}}.
            // `EnsureSuccessStatusCode` throws on a non-2xx reply, so a failed setup fails the
            // test here.
            if (inCart > 0)
                http.PostAsync($"{server.Urls.First()}/api/shopping_cart_items",
                    new StringContent($"{{\"shopping_cart_item\":{{\"product_id\":3,\"quantity\":{inCart}}}}}")).Result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Flattens each two-column row into `Item1` and `Item2`, then drops entries whose id is
        /// null, such as the empty half of an odd last row: 7 products give 4 rows, 8 entries and 7
        /// results. A null `ItemsSource` gives an empty list through `?.` and `??`.
        /// </summary>
        static List<Product> Products(Page page, string list) => Host.Run(() =>
            ((IEnumerable)Find<ListView>(page, list).ItemsSource)?.Cast<TwoColumnList<Product>.ModelPair>()
                .SelectMany(p => new[] { p.Item1, p.Item2 }).Where(p => p.id != null).ToList() ?? new List<Product>());

        /// <summary>Taps the tile in the given column of the list's row, built from the list's own template.</summary>
        static void TapTile(ListView list, object row, int column) => Host.Run(() =>
        {
            // A cell created from the list's template and bound to the row carries the same
            // gesture recognizers a shown row would have, so no rendered cell is needed.
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = row;
            // The tile is the grid child in the requested column; the first recognizer on it is
            // cast to a tap recognizer, so a tile whose first recognizer is of another kind would
            // throw.
            var tile = ((Grid)cell.View).Children.First(c => Grid.GetColumn(c) == column);
            ((TapGestureRecognizer)tile.GestureRecognizers[0]).SendTapped(tile);
        });

        static void TapProduct(Page page, string list, string id)
        {
            // The rows are copied to a list inside `Host.Run`, so they are searched outside the UI
            // call.
            var rows = Host.Run(() => ((IEnumerable)Find<ListView>(page, list).ItemsSource).Cast<TwoColumnList<Product>.ModelPair>().ToList());
            // `First` throws if no row holds the id, which fails a test that expects the product
            // to be shown.
            var row = rows.First(r => r.Item1.id == id || r.Item2.id == id);
            // The column is 0 when the id is in `Item1`, otherwise 1.
            TapTile(Find<ListView>(page, list), row, row.Item1.id == id ? 0 : 1);
        }

        /// <summary>The user scrolls the list to its last row.</summary>
        static void ScrollToEnd(Page page, string name) => Host.Run(() =>
        {
            var list = Find<InfiniteListView>(page, name);
            var cell = (Cell)list.ItemTemplate.CreateContent();
            // The last entry of `ItemsSource`, read as an `IList`, becomes the cell's binding
            // context; an empty source would give index -1 and throw.
            cell.BindingContext = ((IList)list.ItemsSource)[((IList)list.ItemsSource).Count - 1];
            // This is the event a list raises as a row comes into view; the tests below expect the
            // next batch of products after it.
            list.SendCellAppearing(cell);
        });

        static string Badge(Page page) => Host.Run(() =>
        {
            var label = Find<NavigationBarWithShoppingCart>(page, "customNavigationBar").FindByName<Label>("cartCountLabel");
            // A hidden label yields "", so a wait for "2" keeps failing until the badge is shown
            // with that text.
            return label.IsVisible ? label.Text : "";
        });

        [Fact]
        public void HomeShowsCategoriesBannersDiscountsAndBadge()
        {
            // Logging in with 2 in the cart before the app starts lets the badge check at the end
            // expect "2".
            LogIn(2);
            Config.BannerRotateInterval = 200;
            var home = Home();

            var groups = Host.Run(() => ((IEnumerable<CategoryList>)Find<ListView>(home, "mallCategoryListView").ItemsSource).ToList());
            // The category list holds a single group. Four categories in three columns make two
            // rows, so the last two cells are null fillers.
            Assert.Equal(new[] { "Fertilizers", "Pesticides", "Seeds", "Lab tests", null, null },
                groups.Single().SelectMany(r => new[] { r.Item1.name, r.Item2.name, r.Item3.name }));
            var top = Find<CarouselViewControl>(home, "topCarousel");
            Assert.Equal(new[] { 1, 2 }, Host.Run(() => ((IEnumerable<JsonImage>)top.ItemsSource).Select(b => b.id)));
            var middle = Find<CarouselViewControl>(home, "bottomCarousel");
            Assert.Equal(new[] { 3, 4 }, Host.Run(() => ((IEnumerable<JsonImage>)middle.ItemsSource).Select(b => b.id)));
            // Each carousel has two banners, so at 200 ms it moves to 1 and then wraps back to 0;
            // both waits must pass.
            Assert.True(Host.WaitFor(() => top.Position == 1 && middle.Position == 1) && Host.WaitFor(() => top.Position == 0 && middle.Position == 0));

            // The latest list shows discounted products, so the expected size comes from the
            // server's published products with a discount above 0.
            var discounted = Published(p => (decimal)p["discount_percent"] > 0).Count();
            Assert.Equal(4, Products(home, "latestProductListView").Count);
            ScrollToEnd(home, "latestProductListView");
            // After the scroll the list holds at most 8; with fewer discounted products, e.g. 5,
            // it holds all 5.
            Assert.True(Host.WaitFor(() => Products(home, "latestProductListView").Count == System.Math.Min(8, discounted)));
            Assert.All(Products(home, "latestProductListView"), p => Assert.NotNull(p.price_with_discount));
            // Rows are the product count halved and rounded up, e.g. 7 products give (7 + 1) / 2 =
            // 4 rows.
            Assert.Equal((Products(home, "latestProductListView").Count + 1) / 2, Host.Run(() => ((IList)Find<ListView>(home, "latestProductListView").ItemsSource).Count));
            Assert.True(Host.WaitFor(() => Badge(home) == "2"));
        }

        /// <summary>
        /// Unlike `Products`, null names of filler cells are kept, so tests can assert where the
        /// fillers sit.
        /// </summary>
        static List<string> Names(Page page, string list) => Host.Run(() =>
            ((IEnumerable)Find<ListView>(page, list).ItemsSource).Cast<ThreeColumnList<Category>.ModelPair>()
                .SelectMany(r => new[] { r.Item1.name, r.Item2.name, r.Item3.name }).ToList());

        /// <summary>Taps the category named in a three-column grid.</summary>
        static void TapCategory(Page page, string list, string name)
        {
            // The home category list's source holds groups of rows, while a sub-category list
            // holds rows; each item is flattened if it is a group, or wrapped as a one-row array
            // if it is a row.
            var rows = Host.Run(() => ((IEnumerable)Find<ListView>(page, list).ItemsSource).Cast<object>()
                .SelectMany(g => g as IEnumerable<ThreeColumnList<Category>.ModelPair> ?? new[] { (ThreeColumnList<Category>.ModelPair)g }).ToList());
            var row = rows.First(r => new[] { r.Item1, r.Item2, r.Item3 }.Any(c => c.name == name));
            // `FindIndex` over the three cells gives the column to tap: 0, 1 or 2.
            TapTile(Find<ListView>(page, list), row, new[] { row.Item1, row.Item2, row.Item3 }.ToList().FindIndex(c => c.name == name));
        }

        static T WaitForNew<T>(Page old) where T : Page
        {
            // A different instance is required, so a second `BuySubCategoryPage` pushed over the
            // first is told apart from the one already shown.
            Assert.True(Host.WaitFor(() => Host.CurrentPage is T && Host.CurrentPage != old), $"expected a new {typeof(T).Name}");
            return (T)Host.Run(() => Host.CurrentPage);
        }

        /// <summary>Market → Fertilizers → Compound fertilizer: the list of that category.</summary>
        ProductListingPage CompoundList(Page home)
        {
            // The tests below count this list against the server's products in category 21.
            TapCategory(home, "mallCategoryListView", "Fertilizers");
            var fertilizers = WaitForPage<BuySubCategoryPage>();
            Assert.True(Host.WaitFor(() => Find<ListView>(fertilizers, "subCategoryListView").ItemsSource != null));
            TapCategory(fertilizers, "subCategoryListView", "Compound fertilizer");
            var list = WaitForPage<ProductListingPage>();
            Assert.True(Host.WaitFor(() => Products(list, "productListView").Count > 0));
            return list;
        }

        /// <summary>
        /// Only published products are counted; the filter is applied after that check.
        /// </summary>
        IEnumerable<JObject> Published(System.Func<JObject, bool> filter) => State.All("products").Where(p => (bool)p["published"] && filter(p));

        /// <summary>The server fails (500) on product lists until the returned action undoes it: it cannot read
        /// the products' discounts.</summary>
        System.Action BreakProductLists()
        {
            // Each product object is mapped to its original `discount_percent` token, so the
            // restore action can put back each value on the same object.
            var saved = OnServer(s => s.All("products").ToDictionary(p => p, p => p["discount_percent"]));
            // The edits are made under `lock (State)`, the same lock the tests take elsewhere
            // while changing server data.
            lock (State)
                foreach (var p in saved.Keys)
                    p["discount_percent"] = "unreadable";
            // The returned action writes the saved values back. A test that breaks the lists again
            // calls `BreakProductLists` anew and uses the new action.
            return () =>
            {
                lock (State)
                    foreach (var p in saved)
                        p.Key["discount_percent"] = p.Value;
            };
        }

        /// <summary>Another page shows over this one and goes.</summary>
        static void LeaveAndComeBack(Page page)
        {
            // Pushing a blank page and popping it makes this page disappear and appear again,
            // which the retry tests rely on to trigger a reload.
            Host.Run(() => page.Navigation.PushAsync(new ContentPage()));
            Host.Run(() => page.Navigation.PopAsync());
        }

        [Fact]
        public void AFailedFirstDiscountPageLoadsWhenTheHomeShowsAgain()
        {
            Config.BannerRotateInterval = 200;
            // The lists are broken before `Start`, so the home's first discount load fails and
            // raises the error alert.
            var restore = BreakProductLists();
            Start("en");
            var home = WaitForPage<BuyPage>();
            WaitForAlert("Error");
            restore();

            LeaveAndComeBack(home);
            // After the server is restored, appearing again must load the first 4 products, and
            // the banners must still turn.
            Assert.True(Host.WaitFor(() => Products(home, "latestProductListView").Count == 4));
            Assert.True(Host.WaitFor(() => Find<CarouselViewControl>(home, "topCarousel").Position == 1));
        }

        /// <summary>A failed batch shows the error: the first is asked for again when the list shows again, a
        /// later one at the next scroll to the end.</summary>
        [Fact]
        public void AFailedProductBatchIsAskedForAgain()
        {
            var home = Home();
            var restore = BreakProductLists();
            TapCategory(home, "mallCategoryListView", "Fertilizers");
            var fertilizers = WaitForPage<BuySubCategoryPage>();
            Assert.True(Host.WaitFor(() => Find<ListView>(fertilizers, "subCategoryListView").ItemsSource != null));
            TapCategory(fertilizers, "subCategoryListView", "Compound fertilizer");
            var list = WaitForPage<ProductListingPage>();
            // The first batch of the list fails, so the retry below comes from the page appearing
            // again rather than from a scroll.
            WaitForAlert("Error");
            restore();
            LeaveAndComeBack(list);
            // 8 is the size of one batch.
            Assert.True(Host.WaitFor(() => Products(list, "productListView").Count == 8));

            restore = BreakProductLists();
            ScrollToEnd(list, "productListView");
            // Recorded dialogs persist, so the second failure makes the count of "Error" dialogs
            // reach 2.
            Assert.True(Host.WaitFor(() => Host.Dialogs.Count(d => d.Title == "Error") == 2));
            restore();
            ScrollToEnd(list, "productListView");
            // After restore, another scroll must load the rest, up to every published product in
            // category 21.
            Assert.True(Host.WaitFor(() => Products(list, "productListView").Count == Published(p => p["category_ids"].Any(c => (int)c == 21)).Count()));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void BackOnAWebPageWithNoHistoryReturns()
        {
            var home = Home();
            Click(home, "fabBtn");
            var web = WaitForPage<WebviewPage>();

            // The back button on the web page, with no pages of web history, must return to the
            // home without recording errors.
            Host.Run(() => web.SendBackButtonPressed());
            Assert.True(Host.WaitFor(() => Current == home));
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void CategoryTilesOpenChildrenAndALeafOpensItsProductList()
        {
            var home = Home();
            TapCategory(home, "mallCategoryListView", "Fertilizers");
            var fertilizers = WaitForPage<BuySubCategoryPage>();
            Assert.True(Host.WaitFor(() => Find<CarouselViewControl>(fertilizers, "bottomCarousel").ItemsSource != null));
            // Two sub-categories in three columns leave one null filler.
            Assert.Equal(new[] { "Compound fertilizer", "Organic fertilizer", null }, Names(fertilizers, "subCategoryListView"));
            Assert.Equal(new[] { 3, 4 }, Host.Run(() => ((IEnumerable<JsonImage>)Find<CarouselViewControl>(fertilizers, "bottomCarousel").ItemsSource).Select(b => b.id)));

            TapCategory(fertilizers, "subCategoryListView", "Organic fertilizer");
            // `WaitForNew` is needed because the current page is already a `BuySubCategoryPage`.
            var organic = WaitForNew<BuySubCategoryPage>(fertilizers);
            Assert.True(Host.WaitFor(() => Find<ListView>(organic, "subCategoryListView").ItemsSource != null));
            Assert.Equal(new[] { "Compost", "Manure", null }, Names(organic, "subCategoryListView"));

            TapCategory(organic, "subCategoryListView", "Compost");
            var list = WaitForPage<ProductListingPage>();
            Assert.Equal("Compost", Host.Run(() => list.Title));
            // Compost holds a single product, id 11.
            Assert.True(Host.WaitFor(() => Products(list, "productListView").Select(p => p.id).SequenceEqual(new[] { "11" })));
            // The stack shows both sub-category pages kept under the listing.
            Assert.True(Host.WaitFor(() => Host.MainPage.Navigation.NavigationStack.Select(p => p.GetType().Name)
                .SequenceEqual(new[] { "BuyPage", "BuySubCategoryPage", "BuySubCategoryPage", "ProductListingPage" })));
            Assert.Equal(Config.Tabs.Market, Footer.SelectedTab);
        }

        /// <summary>Whether the carousel moves within a second, once a tick sent before may have landed.</summary>
        static bool Turns(Page page, string carousel)
        {
            // The 300 ms pause lets a tick already sent at 200 ms land before the position is
            // read; a carousel still turning then moves again within the 1 s wait.
            System.Threading.Thread.Sleep(300);
            var control = Find<CarouselViewControl>(page, carousel);
            var at = Host.Run(() => control.Position);
            return Host.WaitFor(() => control.Position != at, System.TimeSpan.FromSeconds(1));
        }

        /// <summary>Of several sub-category pages only the one shown turns its ads; a leaf that forwards turns none.</summary>
        [Fact]
        public void OnlyTheSubCategoryPageShownTurnsItsAds()
        {
            Config.BannerRotateInterval = 200;
            var home = Home();
            var pushed = new List<Page>();
            // The handler records each pushed page, including one that never becomes current, such
            // as the page the leaf tap pushes on its way to the listing.
            Host.Run(() => ((NavigationPage)Host.MainPage).Pushed += (s, e) => pushed.Add(e.Page));
            TapCategory(home, "mallCategoryListView", "Fertilizers");
            var fertilizers = WaitForPage<BuySubCategoryPage>();
            Assert.True(Host.WaitFor(() => Find<CarouselViewControl>(fertilizers, "bottomCarousel").ItemsSource != null));
            TapCategory(fertilizers, "subCategoryListView", "Organic fertilizer");
            var organic = WaitForNew<BuySubCategoryPage>(fertilizers);
            Assert.True(Host.WaitFor(() => Find<CarouselViewControl>(organic, "bottomCarousel").ItemsSource != null));

            Host.Run(() => organic.Navigation.PopAsync());
            Assert.True(Host.WaitFor(() => Current == fertilizers));
            // The page shown again must turn its ads, while the popped page must not.
            Assert.True(Turns(fertilizers, "bottomCarousel"));
            Assert.False(Turns(organic, "bottomCarousel"));

            TapCategory(fertilizers, "subCategoryListView", "Compound fertilizer");
            WaitForPage<ProductListingPage>();
            // The last `BuySubCategoryPage` recorded is the leaf's page; `Last` throws if none was
            // pushed.
            Assert.False(Turns(Host.Run(() => pushed.OfType<BuySubCategoryPage>().Last()), "bottomCarousel"));
        }

        /// <summary>From a product tile, or opened by the product's id (loaded on each appearance).</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ProductPhotosTurnOnlyWhileTheProductPageShows(bool byId)
        {
            Config.BannerRotateInterval = 200;
            var home = Home();
            // By id, the page loads the product itself; otherwise it is opened from the latest
            // list's tile.
            if (byId)
                Host.Run(() => home.Navigation.PushAsync(new ProductDetailsPage(1)));
            else
                TapProduct(home, "latestProductListView", "1");
            var page = WaitForPage<ProductDetailsPage>();
            Assert.True(Host.WaitFor(() => page.Title == "NPK 15-15-15 Compound 25 kg"));
            Assert.True(Turns(page, "productImageCarousel"));

            TapIn(Find<CarouselViewControl>(page, "productImageCarousel"));
            var photos = WaitForPage<ProductImagePage>();
            // With the photo page over it, the details carousel must stop, and it must resume once
            // the details page shows again.
            Assert.False(Turns(page, "productImageCarousel"));
            Host.Run(() => photos.Navigation.PopAsync());
            Assert.True(Host.WaitFor(() => Current == page));
            Assert.True(Turns(page, "productImageCarousel"));

            Host.Run(() => page.Navigation.PopAsync());
            Assert.True(Host.WaitFor(() => Current == home));
            // After the details page is popped off, its carousel must not turn.
            Assert.False(Turns(page, "productImageCarousel"));
        }

        [Fact]
        public void CategoryListShowsEightThenMoreAndResortsByPrice()
        {
            // One item in the cart makes the listing's badge read "1".
            LogIn(1);
            var list = CompoundList(Home());
            var all = Published(p => p["category_ids"].Any(c => (int)c == 21)).Count();

            Assert.Equal(8, Products(list, "productListView").Count);
            ScrollToEnd(list, "productListView");
            Assert.True(Host.WaitFor(() => Products(list, "productListView").Count == all));
            Assert.True(Host.WaitFor(() => Badge(list) == "1"));

            // Checking the price box re-sorts the list; the wait on `IsLoading` lets that reload
            // finish before the list is read.
            Host.Run(() => Find<AsNum.XFControls.CheckBox>(list, "priceCheckbox").Checked = true);
            Assert.True(Host.WaitFor(() => !((RecordedUserDialogs)UserDialogs.Instance).IsLoading));
            // A re-sort starts again from the first batch of 8.
            Assert.Equal(8, Products(list, "productListView").Count);
            // Prices come from the server's data by product id, not from the shown text.
            var prices = Products(list, "productListView").Select(p => (decimal)State.Find("products", p.id)["price"]).ToList();
            Assert.Equal(prices.OrderBy(x => x), prices);
            // Checking price must leave the position box unchecked.
            Assert.False(Host.Run(() => Find<AsNum.XFControls.CheckBox>(list, "positionCheckbox").Checked));
        }

        /// <summary>Each box's taps (Price once: above), and the order the list then shows.</summary>
        [Theory]
        [InlineData("positionCheckbox", 1, "featured", true)]
        [InlineData("priceCheckbox", 2, "price", true)]
        [InlineData("dateCheckbox", 1, "created_on_utc", false)]
        [InlineData("dateCheckbox", 2, "created_on_utc", true)]
        public void SortBoxesOrderTheListFromTheStart(string box, int taps, string key, bool descending)
        {
            var list = CompoundList(Home());
            for (var i = 0; i < taps; i++)
            {
                // Each tap flips the box, so two taps on the date box check it and then uncheck
                // it, and the expected order switches from ascending to descending.
                Host.Run(() => Find<AsNum.XFControls.CheckBox>(list, box).Checked = !Find<AsNum.XFControls.CheckBox>(list, box).Checked);
                Assert.True(Host.WaitFor(() => !((RecordedUserDialogs)UserDialogs.Instance).IsLoading));
            }

            // For "featured", the key is a tuple compared first on 0 for featured and 1 for
            // others, then on `display_order`. Other keys use the raw JSON value as an object,
            // compared by the default comparer.
            System.Func<JObject, object> sortKey = key == "featured" ? p => ((bool)p["featured"] ? 0 : 1, (int)p["display_order"]) : p => p[key].ToObject<object>();
            var inCategory = Published(p => p["category_ids"].Any(c => (int)c == 21));
            // Ties are broken by numeric id, and only the first 8 ids are expected, matching one
            // batch.
            var ids = (descending ? inCategory.OrderByDescending(sortKey) : inCategory.OrderBy(sortKey)).ThenBy(p => (int)p["id"]).Select(p => (string)p["id"]).Take(8);
            Assert.True(Host.WaitFor(() => Products(list, "productListView").Select(p => p.id).SequenceEqual(ids)),
                string.Join(",", Products(list, "productListView").Select(p => p.id)));
        }

        [Fact]
        public void ProductTileOpensItsPage()
        {
            var home = Home();
            TapProduct(home, "latestProductListView", "1");
            var page = WaitForPage<ProductDetailsPage>();
            var product = Host.Run(() => (Product)page.BindingContext);

            Assert.Equal("NPK 15-15-15 Compound 25 kg", Host.Run(() => page.Title));
            Assert.Equal(3, Host.Run(() => ((IEnumerable<JsonImage>)Find<CarouselViewControl>(page, "productImageCarousel").ItemsSource).Count()));
            // The shown discounted price is read from the bound `Product`, not from a label.
            Assert.Equal("RM40.50", product.price_with_discount);
            Assert.True(product.HasDiscount);
            Assert.Equal("Official Store", product.vendor_name);
            Assert.Equal("Selangor", product.vendor_state);
            var labels = Host.Run(() => Descendants(page).OfType<Label>().Select(l => l.Text).ToList());
            Assert.Contains(product.PriceFormatted, labels);
            Assert.Contains($"{AppResources.MinOrder}: 1bag", labels);
            Assert.Contains("1 - 10000bag", labels);
            Assert.Contains("Product type", Host.Run(() => ((IEnumerable<ProductSpecificationAttribute>)Find<ListView>(page, "specAttributeListView").ItemsSource).Select(s => s.specification_attribute_name)));
        }

        /// <summary>Only the official store's products with the buy button on get Add to cart and Buy now.</summary>
        [Theory]
        [InlineData(8, 1, false, false)]
        [InlineData(8, 1, true, true)]
        [InlineData(4, 2, false, true)]
        public void BottomBarFollowsVendorAndBuyButton(int id, int vendor, bool disabled, bool whatsApp)
        {
            // Server data is edited before the list loads, so the details page reads the new
            // vendor and buy-button flag.
            State.Find("products", id)["vendor_id"] = vendor;
            State.Find("products", id)["disable_buy_button"] = disabled;
            var list = CompoundList(Home());
            TapProduct(list, "productListView", id.ToString());
            var page = WaitForPage<ProductDetailsPage>();

            // WhatsApp is expected for vendor 2 or a disabled buy button; otherwise both cart
            // layouts are expected and WhatsApp is hidden.
            Assert.Equal(whatsApp, Host.Run(() => Find<View>(page, "smsLayout").IsVisible));
            Assert.Equal(!whatsApp, Host.Run(() => Find<View>(page, "addToCartLayout").IsVisible && Find<View>(page, "orderNowLayout").IsVisible));
        }

        [Fact]
        public void PhotoOpensFullScreenAndAThumbnailShowsThatPhoto()
        {
            var home = Home();
            TapProduct(home, "latestProductListView", "1");
            var product = WaitForPage<ProductDetailsPage>();
            TapIn(Find<CarouselViewControl>(product, "productImageCarousel"));
            var photos = WaitForPage<ProductImagePage>();

            // The thumbnails are the `Image` descendants of the gallery; there is one for each of
            // the product's 3 photos.
            var thumbnails = Host.Run(() => Descendants(Find<ImageGallery>(photos, "productImageGallery")).OfType<Image>().ToList());
            Assert.Equal(3, thumbnails.Count);
            TapIn(thumbnails[2]);
            var carousel = Find<CarouselViewControl>(photos, "productImageCarousel");
            // Tapping the third thumbnail must move the full-screen carousel to index 2.
            Assert.True(Host.WaitFor(() => carousel.Position == 2));
            // The first `Image` in the carousel must then load that photo's URL, with the server
            // base put in place of {base}.
            Assert.Equal("{base}/images/152.png".Replace("{base}", State.BaseUrl), Host.Run(() => ((Image)Descendants(carousel).OfType<Image>().First()).Source is UriImageSource u ? u.Uri.ToString() : null));
        }

        /// <summary>The seller's number as the WhatsApp address: a leading 0 becomes +60.</summary>
        [Theory]
        [InlineData("0198765432", "whatsapp://send?phone=+60198765432")]
        [InlineData("+60198765432", "whatsapp://send?phone=+60198765432")]
        public void WhatsAppOpensTheSellersChat(string phone, string uri)
        {
            // A logged-in user is needed; a guest is sent to log in instead, as the next test
            // shows.
            LogIn();
            State.Find("vendors", 2, "Id")["PhoneNumber"] = phone;
            var list = CompoundList(Home());
            TapProduct(list, "productListView", "4");
            var page = WaitForPage<ProductDetailsPage>();
            TapIn(Find<View>(page, "smsLayout"));

            Assert.True(Host.WaitFor(() => Host.OpenedUris.Any()));
            Assert.Equal(uri, Host.OpenedUris.Single().OriginalString);
        }

        [Fact]
        public void WhatsAppSendsAGuestToLogIn()
        {
            var list = CompoundList(Home());
            TapProduct(list, "productListView", "4");
            TapIn(Find<View>(WaitForPage<ProductDetailsPage>(), "smsLayout"));

            WaitForPage<LoginPage>();
            // The pause gives a late open time to happen, so an empty `OpenedUris` means no chat
            // was started.
            System.Threading.Thread.Sleep(300);
            Assert.Empty(Host.OpenedUris);
        }

        static SelectQuantityPopup Popup()
        {
            // Waits until the top of the popup stack is the quantity popup.
            Assert.True(Host.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SelectQuantityPopup));
            return (SelectQuantityPopup)PopupNavigation.Instance.PopupStack.Last();
        }

        /// <summary>Taps the label with this text, or what holds it when the label takes no taps itself.</summary>
        static void TapText(Element root, string text) => Host.Run(() =>
        {
            // `First` throws if no label has this text.
            Element target = Descendants(root).OfType<Label>().First(l => l.Text == text);
            // Climbs `Parent` until a view with a recognizer is found; the first recognizer is
            // tapped as a tap gesture.
            while (!((View)target).GestureRecognizers.Any())
                target = target.Parent;
            ((TapGestureRecognizer)((View)target).GestureRecognizers[0]).SendTapped((View)target);
        });

        /// <summary>
        /// Returns the first server cart line for the product id, or null when there is none.
        /// </summary>
        JObject CartLine(string id) => OnServer(s => s.All("cart_items").FirstOrDefault(l => (string)l["product_id"] == id));

        [Fact]
        public void AddToCartTakesQuantityAndChoiceThenLeavesWithTheBadge()
        {
            LogIn();
            var home = Home();
            TapProduct(home, "latestProductListView", "1");
            var page = WaitForPage<ProductDetailsPage>();
            TapIn(Find<View>(page, "addToCartLayout"));
            var popup = Popup();

            // Before a choice is made, the popup shows a stock of 100.
            Assert.Equal("100", Host.Run(() => Find<Label>(popup, "stockLabel").Text));
            Tap(popup, "fa-minus");
            Tap(popup, "fa-plus");
            TapText(popup, "Coarse");
            // Choosing "Coarse" changes the shown stock to 3; after one minus and one plus, the
            // quantity reads 2.
            Assert.True(Host.WaitFor(() => Find<Label>(popup, "stockLabel").Text == "3"));
            Assert.Equal("2", Host.Run(() => Find<Entry>(popup, "quantityEntry").Text));
            TapText(popup, AppResources.Confirm);

            // Confirm must close the popup, show the added toast and go back to the home.
            Assert.True(Host.WaitFor(() => Host.CurrentPage == home));
            Assert.Contains(AppResources.ProductAdded, ((RecordedUserDialogs)UserDialogs.Instance).Toasts);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Equal(2, (int)CartLine("1")["quantity"]);
            // The single saved attribute holds the value "2".
            Assert.Equal("2", (string)CartLine("1")["product_attributes"].Single()["value"]);
            Assert.True(Host.WaitFor(() => Badge(home) == "2"));
        }

        [Fact]
        public void BuyNowWithAnAllowedQuantityOpensTheCart()
        {
            LogIn();
            var list = CompoundList(Home());
            TapProduct(list, "productListView", "2");
            TapIn(Find<View>(WaitForPage<ProductDetailsPage>(), "orderNowLayout"));
            var popup = Popup();

            // Product 2 hides the typed quantity and offers a picker, so the quantity is chosen
            // there.
            Assert.False(Host.Run(() => Find<View>(popup, "quantityLayout").IsVisible));
            Host.Run(() => Find<Picker>(popup, "quantityPicker").SelectedItem = "5");
            TapText(popup, AppResources.Confirm);

            WaitForPage<ShoppingCartPage>();
            Assert.Equal(5, (int)CartLine("2")["quantity"]);
        }

        /// <summary>Confirm asks again for a quantity it cannot read; a product whose attribute list is null
        /// goes to the cart and shows there.</summary>
        [Fact]
        public void ConfirmAsksForAReadableQuantityAndTakesAProductWithNoAttributeList()
        {
            LogIn();
            // The lock guards the edit of the server's data while the server may be reading it.
            lock (State)
                State.Find("products", 3)["attributes"] = null;
            var home = Home();
            TapProduct(home, "latestProductListView", "3");
            TapIn(Find<View>(WaitForPage<ProductDetailsPage>(), "orderNowLayout"));
            var popup = Popup();

            // An empty quantity cannot be read, so Confirm must show the "please enter quantity"
            // alert and leave the popup open for a second try.
            Type(popup, "quantityEntry", "");
            TapText(popup, AppResources.Confirm);
            WaitForAlert($"{AppResources.PleaseEnter} {AppResources.Quantity}");
            Type(popup, "quantityEntry", "2");
            TapText(popup, AppResources.Confirm);

            var cart = WaitForPage<ShoppingCartPage>();
            // The cart page must show the quantity 2 for a product with a null attribute list.
            Assert.True(Host.WaitFor(() => Text(cart, "totalQuantityLabel") == $"{AppResources.Quantity}: 2"));
            Assert.Equal(2, (int)CartLine("3")["quantity"]);
            Assert.Empty(Host.Errors);
        }

        /// <summary>A banner goes where its link says; the round button opens the user guide.</summary>
        [Theory]
        [InlineData("topCarousel", 0, "fb://page/examplefarmstore")]
        [InlineData("topCarousel", 1, "vendor 1")]
        [InlineData("bottomCarousel", 1, "{base}/promo/lab-tests")]
        [InlineData("fabBtn", 0, "guide")]
        public void BannersAndGuideGoWhereTheirLinksSay(string control, int position, string target)
        {
            var home = Home();
            if (control == "fabBtn")
                Click(home, control);
            else
            {
                // The position is set first, so the tap hits that banner.
                Host.Run(() => Find<CarouselViewControl>(home, control).Position = position);
                TapIn(Find<CarouselViewControl>(home, control));
            }

            if (target.StartsWith("fb:"))
                Assert.True(Host.WaitFor(() => Host.OpenedUris.Any(u => u.OriginalString == target)));
            else if (target == "vendor 1")
            {
                var list = WaitForPage<ProductListingPage>();
                Assert.True(Host.WaitFor(() => Products(list, "productListView").Count == 8));
                // The vendor banner opens a listing of 8 products, all from vendor 1.
                Assert.All(Products(list, "productListView"), p => Assert.Equal(1, p.vendor_id));
            }
            else
            {
                var web = WaitForPage<WebviewPage>();
                // The guide URL comes from `Helper` for English; banner targets have {base}
                // replaced by the server base.
                var url = target == "guide" ? Helper.GetUserGuideURL("en") : target.Replace("{base}", State.BaseUrl);
                Assert.Equal(url, Host.Run(() => ((UrlWebViewSource)Find<WebView>(web, "commonWebView").Source).Url));
            }
        }

        /// <summary>The lists the knowledge base opens: by active ingredient (paged by page number), by
        /// manufacturer, and a list handed in, which is shown as given and never fetched.</summary>
        [Theory]
        [InlineData("active ingredient")]
        [InlineData("manufacturer")]
        [InlineData("handed in")]
        public void OtherListsShowTheirProductsEightAtATime(string kind)
        {
            var home = Home();
            // Expected ids come from server data: published products with specification option 12,
            // or published products of manufacturer 1, or products 5, 8 and 10 as handed in.
            var expected = (kind == "active ingredient" ? Published(p => p["specs"].Any(o => (int)o["specification_option_id"] == 12))
                : kind == "manufacturer" ? Published(p => p["manufacturer_ids"].Any(m => (int)m == 1))
                : new[] { 5, 8, 10 }.Select(id => State.Find("products", id))).Select(p => (string)p["id"]).ToList();
            // The handed-in list carries only ids, so the page must show those products without
            // asking the server for the list.
            Host.Run(() => home.Navigation.PushAsync(kind == "active ingredient" ? new ProductListingPage(new List<int> { 12 })
                : kind == "manufacturer" ? new ProductListingPage(new Manufacturer { Id = 1, Name = "AgroChem Industries" })
                : new ProductListingPage(new System.Collections.ObjectModel.ObservableCollection<Product>(expected.Select(id => new Product { id = id })))));
            var list = WaitForPage<ProductListingPage>();

            // The first batch holds at most 8, e.g. 3 for the handed-in list.
            Assert.True(Host.WaitFor(() => Products(list, "productListView").Count == System.Math.Min(8, expected.Count)));
            ScrollToEnd(list, "productListView");
            // After the scroll, all expected ids must be shown; both sides are sorted, so only the
            // set of ids is compared, not their order.
            Assert.True(Host.WaitFor(() => Products(list, "productListView").Select(p => p.id).OrderBy(x => x).SequenceEqual(expected.OrderBy(x => x))));
            // Rows must be the expected count halved and rounded up, e.g. 3 products give 2 rows.
            Assert.Equal((expected.Count + 1) / 2, Host.Run(() => ((IList)Find<ListView>(list, "productListView").ItemsSource).Count));
        }
    }
}
