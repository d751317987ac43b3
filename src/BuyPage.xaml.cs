/*
 * Builds the market tab's home page: categories in rows of three, two banner carousels, and a
 * paged list of discounted products. On each appearance, InitData loads the categories, the
 * banners and the first product page only while twoColumnList is null, then creates the timer that
 * turns both carousels. The shopping cart count is reloaded on every appearance when a user is
 * signed in. Further product pages are fetched four at a time by GetLatestProduct through the
 * list's load-more command. The timer is paused while the page is hidden, and banner taps open a
 * Facebook page, a product listing or a web view.
 */
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using Flurl;
using Flurl.Http;
using FormsPlugin.Iconize;
using Microsoft.Azure.Mobile.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Threading.Tasks;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuyPage : BasePage
    {
        /// <summary>
        /// Height of one row of three categories; with the header height it sizes
        /// mallCategoryListView.
        /// </summary>
        const int ROW_HEIGHT = 128;
        const int GROUP_HEADER_HEIGHT = 40;
        /// <summary>
        /// Page size of each products request; also the step by which latestProductSkip advances.
        /// </summary>
        const int LATEST_PRODUCT_LIMIT = 4;

        Timer _timer;

        TwoColumnList<Product> twoColumnList;
        /// <summary>
        /// Offset sent as skip on the next products request: 0 for the first page, then 4, 8 and so
        /// on.
        /// </summary>
        int latestProductSkip;

        List<JsonImage> topBanners;
        List<JsonImage> ads;
        string officialStoreName;

        public BuyPage()
        {
            // Set before InitializeComponent, so the value is already in place while the XAML
            // content is built.
            Footer.SelectedTab = Config.Tabs.Market;

            InitializeComponent();

            header.SetSelectedTab(this);
        }

        /// <summary>
        /// The timer is only re-enabled here; it is first created inside InitData after the first
        /// product page loads.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_timer != null)
                _timer.Enabled = true;

            // Not awaited; InitData catches and reports its own failures, so OnAppearing returns
            // at once.
            InitData();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stops the banner rotation while the page is hidden; OnAppearing turns it back on.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Enabled = false;
            }
        }

        private async Task InitData()
        {
            try
            {
                if (twoColumnList == null)
                {
                    // Only load the site data once.
                    UserDialogs.Instance.ShowLoading();

                    // Load Mall Categories.
                    string jsonResult;
                    // Flurl's NullValueHandling.Remove leaves any parameter with a null value out
                    // of the query string.
                    jsonResult = await Config.BaseURL
                        .AppendPathSegment("api/")
                        .AppendPathSegment("categories")
                        .SetQueryParams(new
                        {
                            published = "published",
                            language_id = Config.LanguageID,
                            fields = "id,name,image,store_ids"
                        }, Flurl.NullValueHandling.Remove)
                        .WithOAuthBearerToken(Config.AccessToken)
                        .GetStringAsync();
                    JObject jsonResponse = JsonConvert.DeserializeObject<JObject>(jsonResult);

                    // Without a "categories" key the mall list is not filled and categoryListView
                    // keeps its visibility.
                    if (jsonResponse["categories"] != null)
                    {
                        List<Category> categories = JsonConvert.DeserializeObject<List<Category>>(jsonResponse["categories"].ToString());

                        // Create list for home page.
                        List<CategoryList> homePageCategories = new List<CategoryList>();

                        // Build categories.
                        CategoryList mainCategoryPage = new CategoryList
                        {
                            MainCategoryName = AppResources.Category,
                        };
                        ThreeColumnList<Category> mainCategoryList = new ThreeColumnList<Category>(categories);
                        foreach (ThreeColumnList<Category>.ModelPair pair in mainCategoryList.ModelPairs)
                        {
                            // Each of the three cells in a row gets the same white background and
                            // black text; the first also gets a transparent outer background.
                            string itemBackground = "White";
                            string fontColor = "Black";
                            pair.Item1.MainBackgroundColor = "Transparent";
                            pair.Item1.BackgroundColor = itemBackground;
                            pair.Item2.BackgroundColor = itemBackground;
                            pair.Item3.BackgroundColor = itemBackground;
                            pair.Item1.FontColor = fontColor;
                            pair.Item2.FontColor = fontColor;
                            pair.Item3.FontColor = fontColor;

                            mainCategoryPage.Add(pair);
                        }
                        homePageCategories.Add(mainCategoryPage);
                        mallCategoryListView.ItemsSource = homePageCategories;
                        // Each pair added is one row, so three rows give 3 * 128 + 40 = 424.
                        mallCategoryListView.HeightRequest = mainCategoryPage.Count * ROW_HEIGHT + GROUP_HEADER_HEIGHT;

                        categoryListView.IsVisible = false;
                    }

                    // Load banners.
                    jsonResult = await Config.BaseURL
                        .AppendPathSegment("api/")
                        .AppendPathSegment("config")
                        .AppendPathSegment("slider")
                        .SetQueryParams(new
                        {
                            language_id = Config.LanguageID
                        }, Flurl.NullValueHandling.Remove)
                        .GetStringAsync();
                    // Position 0 marks a top banner and position 1 an ad; images with any other
                    // position are not shown.
                    List<JsonImage> images = JsonConvert.DeserializeObject<List<JsonImage>>(jsonResult);

                    // Top banner list
                    topBanners = images.Where(b => b.position == 0).ToList();
                    topCarousel.ItemsSource = topBanners;
                    // Hidden here so the spinner goes away before the products load; the finally
                    // block hides it again on every path.
                    UserDialogs.Instance.HideLoading();

                    // Ad image list
                    ads = images.Where(b => b.position == 1).ToList();
                    bottomCarousel.ItemsSource = ads;

                    // Init 2-column list.
                    latestProductSkip = 0;
                    // twoColumnList doubles as the "already loaded" flag checked above. It is
                    // assigned only after the categories and banners have loaded, so a failure
                    // before this point makes the next appearance retry everything; a failure of
                    // the first page undoes it in the handler below.
                    twoColumnList = new TwoColumnList<Product>(new ObservableCollection<Product>())
                    {
                        LoadMoreItemsCommand = new Command(async () =>
                        {
                            // InitData's handler does not cover later pages, so this one reports
                            // the failure, and the next scroll to the end asks again.
                            try
                            {
                                await GetLatestProduct();
                            }
                            catch (Exception ex)
                            {
                                latestProductListView.IsBusy = false;
                                HandleException(ex);
                            }
                        }),
                    };
                    // The first page is awaited before the list is bound, so the view starts with
                    // data and the command only asks for later pages.
                    await GetLatestProduct(true); // Trigger the first try.

                    latestProductListView.BindingContext = twoColumnList;
                    // The binding resolves against twoColumnList, set as BindingContext just
                    // above, so scrolling to the end runs LoadMoreItemsCommand.
                    latestProductListView.SetBinding(InfiniteListView.LoadMoreCommandProperty, "LoadMoreItemsCommand");
                    latestProductListView.ItemsSource = twoColumnList.ModelPairs;

                    // Reference: https://forums.xamarin.com/discussion/108494/timer-settting-for-background-task
                    _timer = new System.Timers.Timer(Config.BannerRotateInterval);
                    // Elapsed runs on a thread-pool thread, which is why _timer_Elapsed moves the
                    // position changes onto the main thread.
                    _timer.Elapsed += _timer_Elapsed;
                    _timer.Enabled = true;
                }

                // Load cart items
                if (currentUser != null)
                {
                    // Runs on every appearance, not only the first, so the cart count shown in the
                    // navigation bar is refreshed.
                    string jsonResult;
                    jsonResult = await Config.BaseURL
                        .AppendPathSegment("api/")
                        .AppendPathSegment("shopping_cart_items")
                        .AppendPathSegment(currentUser.id)
                        .WithOAuthBearerToken(Config.AccessToken)
                        .GetStringAsync();
                    JObject jsonResponse = JsonConvert.DeserializeObject<JObject>(jsonResult);
                    // The response is read through its "shopping_carts" key.
                    cartItems = JsonConvert.DeserializeObject<ObservableCollection<ShoppingCartItem>>(jsonResponse["shopping_carts"].ToString());

                    customNavigationBar.SetCount(cartItems.ToList());
                }
            }
            catch (Exception ex)
            {
                // The timer is made once the first page is shown; without it the load is retried
                // on the next appearance.
                if (_timer == null)
                    twoColumnList = null;
                HandleException(ex);
	        }
	        finally
	        {
	            UserDialogs.Instance.HideLoading();
	        }
        }

        /// <summary>
        /// Shared by the first load and every later page; callers must handle exceptions, as
        /// InitData and the load-more command do.
        /// </summary>
        private async Task GetLatestProduct(bool firstTime = false)
        {
            // Marks the list busy while the request runs; on success it is cleared at the end of
            // this method.
            latestProductListView.IsBusy = true;

            string jsonResult = string.Empty;

            jsonResult = await Config.BaseURL
               .AppendPathSegment("api/")
               .AppendPathSegment("products")
               .SetQueryParams(new
               {
                   limit = LATEST_PRODUCT_LIMIT,
                   skip = latestProductSkip,
                   fields = product_fields,
                   published = "published",
                   has_discount = 1,
                   languageId = Config.LanguageID
               }, Flurl.NullValueHandling.Remove)
               .WithOAuthBearerToken(Config.AccessToken)
               .GetStringAsync();

            JObject jsonResponse = JsonConvert.DeserializeObject<JObject>(jsonResult);

            if (jsonResponse["products"] != null)
            {
                List<Product> products = JsonConvert.DeserializeObject<List<Product>>(jsonResponse["products"].ToString());

                foreach (Product product in products)
                {
                    // New products are appended to AllModels; pairing them into two-column rows is
                    // left to CreateModelPairs.
                    twoColumnList.AllModels.Add(PrepareProductModel(product));
                }

                if (firstTime)
                {
                    // First time
                    twoColumnList.CreateModelPairs(0);
                }
                else
                {
                    // Passes this page's skip offset, for example 4 on the second call; on the
                    // first call both branches pass 0.
                    twoColumnList.CreateModelPairs(latestProductSkip);
                }
                // Advances by the full page size whenever the key is present, even if fewer than
                // four products came back: after the third call the skip goes from 8 to 12.
                latestProductSkip += LATEST_PRODUCT_LIMIT;
            }

            // Adjust the size of the last 2 list views dynamically.
            var heightRequest = categoryListView.HeightRequest;
            // Each model pair is one row of two products: with 5 pairs at row height 200 and a
            // base of 0, the request is 1000 + 60 = 1060.
            heightRequest += (twoColumnList.ModelPairs.Count * latestProductListView.RowHeight);
            heightRequest += 60; // Footer.
            latestProductListView.HeightRequest = heightRequest;

            latestProductListView.IsBusy = false;
        }

        private void GoToSubCategoryPage(Category category)
        {
            BuySubCategoryPage buySubCategoryPage = new BuySubCategoryPage(category);
            Navigation.PushAsync(buySubCategoryPage);
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Guards the timer callback against a page whose carousel is not set.
            if (topCarousel == null)
                return;

            var bannerCount = topBanners.Count;
            var pos = topCarousel.Position;
            // Moves to the next banner and wraps: with 3 banners, position 2 becomes 0 and
            // position 0 becomes 1.
            pos = ++pos >= bannerCount ? 0 : pos;
            // The middle banners (the ads) turn the same way.
            var adPos = bottomCarousel.Position + 1 >= ads.Count ? 0 : bottomCarousel.Position + 1;
            // Carousel positions are UI state, so they are set on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                topCarousel.Position = pos;
                bottomCarousel.Position = adPos;
            });
        }

        private void TopCarousel_Tapped(object sender, EventArgs e)
        {
            System.Console.WriteLine("Carousel position is " + topCarousel.Position);
            // The carousel position indexes into topBanners, the same list bound as its
            // ItemsSource.
            JsonImage img = topBanners[topCarousel.Position];
            Analytics.TrackEvent("Top Banner Clicked", new Dictionary<string, string> { { "Link", img.attachment } });
            HandleCarouselTapped(img);
        }

        private void BottomCarousel_Tapped(object sender, EventArgs e)
        {
            JsonImage img = ads[bottomCarousel.Position];
            Analytics.TrackEvent("Middle Banner Clicked", new Dictionary<string, string> { { "Link", img.attachment } });
            HandleCarouselTapped(img);
        }

        private void HandleCarouselTapped(JsonImage img)
        {
            if (img.attachment.Contains("facebook.com"))
            {
                // Open the link in FB app
                var link = img.attachment.Replace("https://www.facebook.com/", "fb://page/");
                try
                {
                    Device.OpenUri(new Uri(link));
                }
                catch
                {
                    // If the rewritten link cannot be opened and throws, the plain web address is
                    // opened instead.
                    Device.OpenUri(new Uri(img.attachment));
                }
                // Returns here so that a Facebook link never also opens a page in the app.
                return;
            }
            else if (img.attachment.Contains("solritra://"))
            {
                // A link with the custom scheme opens the product listing in the app.
                Navigation.PushAsync(new ProductListingPage(1, officialStoreName));
            }
            else
            {
                // Open the link in webview
                WebviewPage webviewPage = new WebviewPage(img.attachment, img.title, false, true);
                Navigation.PushAsync(webviewPage);
            }
        }

        void Handle_FabClicked(object sender, System.EventArgs e)
        {
            Analytics.TrackEvent("Guide Clicked", new Dictionary<string, string> { { "Source", "Home Page" } });

            // The guide address depends on the current language.
            var url = Helper.GetUserGuideURL(Config.Language);
            WebviewPage webviewPage = new WebviewPage(url, AppResources.Guide, false, true);
            Navigation.PushAsync(webviewPage);
        }

        private void OnShoppingCart(object sender, EventArgs e)
        {
            Analytics.TrackEvent("Shopping Cart", new Dictionary<string, string> { { "Source", "Home Page" } });

            Navigation.PushAsync(new ShoppingCartPage());
        }

        private void ViewMore_Tapped(object sender, EventArgs e)
        {
            Analytics.TrackEvent("View More Clicked", new Dictionary<string, string> { { "Source", "Home Page" } });
            // Opens the same listing that custom-scheme banners open.
            Navigation.PushAsync(new ProductListingPage(1, officialStoreName));
        }
    }
}
