/*
 * Runs a wiki keyword search when the page first appears and fills up to six result sections,
 * choosing one query chain from the flags on the shared WikiSearchModel. Search calls the web API
 * through Flurl, deserializes with Json.NET and stores each result list back on the model before
 * binding it to that section's list view. Some searches chain follow-up requests: categories to
 * articles to solutions to active ingredients, active ingredients to products, or products to
 * registrants. The finishLoading flag stops the requests from running again once a search has
 * completed. The tap handlers log an analytics event, set the model's selected type and push a
 * detail page that receives the same model instance with the lists loaded here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Microsoft.Azure.Mobile.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solritra.Common;
using Solritra.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WikiSearchResultPage : BasePage
    {
        /// <summary>
        /// Search writes each result list onto this object, and every detail page pushed from here
        /// receives this same instance.
        /// </summary>
        WikiSearchModel searchModel;
        /// <summary>
        /// Set only after a search branch completes without throwing. A failed search leaves it
        /// false, so the next OnAppearing tries again. A finished one makes later appearances, such
        /// as returning from a detail page, skip the requests.
        /// </summary>
        bool finishLoading = false;
        public WikiSearchResultPage(WikiSearchModel model)
        {
            InitializeComponent();
            // Each list gets its row layout from the code-built templates; the active
            // ingredient layout is in the XAML.
            categoryListView.ItemTemplate = new DataTemplate(LoadCategoryTemplate);
            // Pest and disease lists share one DataTemplate instance, whose factory is an
            // ArticleItemTemplate holding a reference to this page.
            pestListView.ItemTemplate = diseaseListView.ItemTemplate = new DataTemplate(new ArticleItemTemplate { root = this }.LoadDataTemplate);
            productListView.ItemTemplate = LoadProductTemplate();
            registrantListView.ItemTemplate = CreateRegistrantTemplate();
            searchModel = model;
            // Only the category "view all" label starts visible. The crop branch of Search
            // recomputes it, and every other branch hides the category list itself.
            viewAllCategoryLabel.IsVisible = true;
            viewAllPestLabel.IsVisible = false;
            viewAllDiseaseLabel.IsVisible = false;
            viewAllAiLabel.IsVisible = false;
            viewAllProductLabel.IsVisible = false;
            viewAllRegistrantLabel.IsVisible = false;
        }

        /// <summary>
        /// Runs on every appearance, including the return from a pushed detail page. Search is
        /// started without being awaited, so its exceptions are handled inside it rather than here.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Search();
        }
        /// <summary>
        /// Added to one row's height for each section header; a section with results and a
        /// RowHeight of 100 requests 100 + 20 = 120.
        /// </summary>
        const int HEADER_HEIGHT = 20;

        /// <summary>
        /// Only one branch runs, chosen by the first true flag in this order: crop, symptom, pest,
        /// disease, active ingredient, product, registrant. If no flag is set, nothing is fetched,
        /// but the search still counts as finished.
        /// </summary>
        async Task Search()
        {
            try
            {
                // Shown before the finishLoading check; the early return still passes through
                // finally, so the dialog is hidden again.
                UserDialogs.Instance.ShowLoading();
                if (finishLoading) { return; }
                string content;
                if (searchModel.SearchCrop)
                {
                    // NullValueHandling.Remove drops any null property from the query string, so a
                    // null Keyword sends no keyword parameter at all.
                    content = await $"{Config.WEB_API_URL_V3}/api/".AppendPathSegment("categories").SetQueryParams(new { isWikiArticle = true, lid = Config.LanguageID, keyword = searchModel.Keyword }, Flurl.NullValueHandling.Remove)
                   .WithOAuthBearerToken(Config.AccessToken)
                   .GetStringAsync();
                    // The response is an object wrapping the array. If it has no categories key,
                    // the indexer returns null and ToString throws, and the catch below hands that
                    // to HandleException.
                    var j = JsonConvert.DeserializeObject<JObject>(content);
                    searchModel.Categories = JsonConvert.DeserializeObject<List<Category>>(j["categories"].ToString());
                    // View all appears only above three results: 4 categories show it, 3 do not.
                    viewAllCategoryLabel.IsVisible = searchModel.Categories.Count > 3;
                    if (searchModel.Categories.Count > 0)
                    {
                        // Sized for one row plus header. When nothing matches, this code leaves
                        // the list height and the no-results label unchanged.
                        categoryListView.HeightRequest = categoryListView.RowHeight + HEADER_HEIGHT;
                        // Unlike the article sections, the whole category list is bound rather
                        // than the first three.
                        categoryListView.ItemsSource = new ThreeColumnList<Category>(searchModel.Categories).ModelPairs;
                        noCategoryLabel.IsVisible = false;
                        noCategoryLabel.HeightRequest = 0;

                        // Ids are sent as one comma-joined string: categories 4, 9 and 12 give
                        // categoryId=4,9,12.
                        var categoryIds = String.Join(",", searchModel.Categories.Select(c => c.id));
                        content = await $"{Config.WEB_API_URL_V3}/api/wiki/".AppendPathSegment("articles").SetQueryParams(new { isSearchCategory = true, lid = Config.LanguageID, categoryId = categoryIds }, Flurl.NullValueHandling.Remove)
                      .WithOAuthBearerToken(Config.AccessToken)
                      .GetStringAsync();

                        // One request returns articles of every wiki category, and they are split
                        // below by WikiCategoryId. Articles in neither the pest nor the disease
                        // category are used only for the solutions lookup.
                        var articles = JsonConvert.DeserializeObject<List<Article>>(content);
                        // PrepareArticleModel runs on the filtered list before counting, so the
                        // count and the view-all decision use what it returns.
                        searchModel.Pests = PrepareArticleModel(articles.Where(a => a.WikiCategoryId == Config.KB_CATEGORY_PEST).ToList());
                        viewAllPestLabel.IsVisible = searchModel.Pests.Count > 3;
                        if (searchModel.Pests.Count > 0)
                        {
                            pestListView.HeightRequest = pestListView.RowHeight + HEADER_HEIGHT;
                            // Only the first three are bound; with 5 pests the list shows 3 and
                            // the view-all label is visible.
                            pestListView.ItemsSource = new ThreeColumnList<Article>(searchModel.Pests.Take(3).ToList()).ModelPairs;
                            noPestLabel.IsVisible = false;
                            noPestLabel.HeightRequest = 0;
                        }

                        searchModel.Diseases = PrepareArticleModel(articles.Where(a => a.WikiCategoryId == Config.KB_CATEGORY_DISEASE).ToList());
                        viewAllDiseaseLabel.IsVisible = searchModel.Diseases.Count > 3;
                        if (searchModel.Diseases.Count > 0)
                        {
                            diseaseListView.HeightRequest = diseaseListView.RowHeight + HEADER_HEIGHT;
                            diseaseListView.ItemsSource = new ThreeColumnList<Article>(searchModel.Diseases.Take(3).ToList()).ModelPairs;
                            noDiseaseLabel.IsVisible = false;
                            noDiseaseLabel.HeightRequest = 0;
                        }
                        // Ids of all returned articles go into one solutions request: pests,
                        // diseases and any others.
                        var ids = String.Join(",", articles.Select(p => p.Id));
                        content = await $"{Config.WEB_API_URL_V3}/api/wiki/article".AppendPathSegment("solutions").SetQueryParams(new { ids = ids, lid = Config.LanguageID }, Flurl.NullValueHandling.Remove)
                      .GetStringAsync();
                        var solutions = JsonConvert.DeserializeObject<List<ArticleSolutionMappings>>(content);
                        // Flattens every article's solution active ingredients into one id list;
                        // repeated ids are kept as they come.
                        var aiIds = solutions.SelectMany(m => m.SolutionActiveIngredients).Select(ai => ai.Id).ToList();
                        // Awaited so that its results are in place before finishLoading is set.
                        await GetActiveIngredients(aiIds);
                    }
                }
                else if (searchModel.SearchSymptom)
                {
                    // Symptom search shows only the pest and disease sections and makes no
                    // solutions or active-ingredient request.
                    categoryListView.IsVisible = false;
                    activeIngredientListView.IsVisible = false;
                    productListView.IsVisible = false;
                    registrantListView.IsVisible = false;

                    content = await $"{Config.WEB_API_URL_V3}/api/wiki/".AppendPathSegment("articles").SetQueryParams(new { isSearchArticle = true, lid = Config.LanguageID, keyword = searchModel.Keyword, isSearchTag = true }, Flurl.NullValueHandling.Remove)
                   .WithOAuthBearerToken(Config.AccessToken)
                .GetStringAsync();
                    var articles = JsonConvert.DeserializeObject<List<Article>>(content);

                    searchModel.Pests = PrepareArticleModel(articles.Where(a => a.WikiCategoryId == Config.KB_CATEGORY_PEST).ToList());
                    viewAllPestLabel.IsVisible = searchModel.Pests.Count > 3;
                    if (searchModel.Pests.Count > 0)
                    {
                        pestListView.HeightRequest = pestListView.RowHeight + HEADER_HEIGHT;
                        pestListView.ItemsSource = new ThreeColumnList<Article>(searchModel.Pests.Take(3).ToList()).ModelPairs;
                        noPestLabel.IsVisible = false;
                        noPestLabel.HeightRequest = 0;
                    }

                    searchModel.Diseases = PrepareArticleModel(articles.Where(a => a.WikiCategoryId == Config.KB_CATEGORY_DISEASE).ToList());
                    viewAllDiseaseLabel.IsVisible = searchModel.Diseases.Count > 3;
                    if (searchModel.Diseases.Count > 0)
                    {
                        diseaseListView.HeightRequest = diseaseListView.RowHeight + HEADER_HEIGHT;
                        diseaseListView.ItemsSource = new ThreeColumnList<Article>(searchModel.Diseases.Take(3).ToList()).ModelPairs;
                        noDiseaseLabel.IsVisible = false;
                        noDiseaseLabel.HeightRequest = 0;
                    }
                }
                else if (searchModel.SearchPest)
                {
                    // Pest search hides categories and diseases; active ingredients still load
                    // from the pests' solutions.
                    categoryListView.IsVisible = false;
                    diseaseListView.IsVisible = false;

                    content = await $"{Config.WEB_API_URL_V3}/api/wiki/".AppendPathSegment("articles").SetQueryParams(new { isSearchArticle = true, lid = Config.LanguageID, keyword = searchModel.Keyword, typeId = (int)Config.WikiArticleType.Pest }, Flurl.NullValueHandling.Remove)
                  .WithOAuthBearerToken(Config.AccessToken)
                 .GetStringAsync();
                    // The server filters by type through typeId, so no WikiCategoryId split is
                    // done here. The list is then replaced by what PrepareArticleModel returns.
                    searchModel.Pests = JsonConvert.DeserializeObject<List<Article>>(content);
                    searchModel.Pests = PrepareArticleModel(searchModel.Pests);
                    viewAllPestLabel.IsVisible = searchModel.Pests.Count > 3;
                    if (searchModel.Pests.Count > 0)
                    {
                        pestListView.HeightRequest = pestListView.RowHeight + HEADER_HEIGHT;
                        pestListView.ItemsSource = new ThreeColumnList<Article>(searchModel.Pests.Take(3).ToList()).ModelPairs;
                        noPestLabel.IsVisible = false;
                        noPestLabel.HeightRequest = 0;

                        // Passed as a list rather than a joined string. Flurl writes an enumerable
                        // query value as one ids parameter per element, for example ids=3&ids=8.
                        var ids = searchModel.Pests.Select(p => p.Id).ToList();
                        content = await $"{Config.WEB_API_URL_V3}/api/wiki/article".AppendPathSegment("solutions").SetQueryParams(new { ids = ids, lid = Config.LanguageID }, Flurl.NullValueHandling.Remove)
                        .GetStringAsync();
                        var solutions = JsonConvert.DeserializeObject<List<ArticleSolutionMappings>>(content);
                        var aiIds = solutions.SelectMany(m => m.SolutionActiveIngredients).Select(ai => ai.Id).ToList();
                        await GetActiveIngredients(aiIds);
                    }
                }
                else if (searchModel.SearchDisease)
                {
                    // Mirrors the pest branch, using the disease type and section.
                    categoryListView.IsVisible = false;
                    pestListView.IsVisible = false;

                    content = await $"{Config.WEB_API_URL_V3}/api/wiki/".AppendPathSegment("articles").SetQueryParams(new { isSearchArticle = true, lid = Config.LanguageID, keyword = searchModel.Keyword, typeId = (int)Config.WikiArticleType.Disease }, Flurl.NullValueHandling.Remove)
                  .WithOAuthBearerToken(Config.AccessToken)
                 .GetStringAsync();
                    searchModel.Diseases = JsonConvert.DeserializeObject<List<Article>>(content);
                    searchModel.Diseases = PrepareArticleModel(searchModel.Diseases);
                    viewAllDiseaseLabel.IsVisible = searchModel.Diseases.Count > 3;
                    if (searchModel.Diseases.Count > 0)
                    {
                        diseaseListView.HeightRequest = diseaseListView.RowHeight + HEADER_HEIGHT;
                        diseaseListView.ItemsSource = new ThreeColumnList<Article>(searchModel.Diseases.Take(3).ToList()).ModelPairs;
                        noDiseaseLabel.IsVisible = false;
                        noDiseaseLabel.HeightRequest = 0;

                        var ids = searchModel.Diseases.Select(p => p.Id).ToList();
                        content = await $"{Config.WEB_API_URL_V3}/api/wiki/article".AppendPathSegment("solutions").SetQueryParams(new { ids = ids, lid = Config.LanguageID }, Flurl.NullValueHandling.Remove)
                       .GetStringAsync();
                        var solutions = JsonConvert.DeserializeObject<List<ArticleSolutionMappings>>(content);
                        var aiIds = solutions.SelectMany(m => m.SolutionActiveIngredients).Select(ai => ai.Id).ToList();
                        await GetActiveIngredients(aiIds);
                    }
                }
                else if (searchModel.SearchActiveIngredients)
                {
                    categoryListView.IsVisible = false;
                    pestListView.IsVisible = false;
                    diseaseListView.IsVisible = false;

                    content = await $"{Config.WEB_API_URL_V3}/api/".AppendPathSegment("activeingredient").SetQueryParams(new { lid = Config.LanguageID, keyword = searchModel.Keyword }, Flurl.NullValueHandling.Remove)
                   .WithOAuthBearerToken(Config.AccessToken)
                  .GetStringAsync();

                    // The response here is a bare array, unlike the wrapped category and product
                    // responses.
                    searchModel.ActiveIngredients = JsonConvert.DeserializeObject<List<SpecificationAttributeOption>>(content);
                    viewAllAiLabel.IsVisible = searchModel.ActiveIngredients.Count > 3;
                    if (searchModel.ActiveIngredients.Count > 0)
                    {
                        activeIngredientListView.HeightRequest = activeIngredientListView.RowHeight + HEADER_HEIGHT;
                        // All matched active ingredients are bound, not trimmed to three.
                        activeIngredientListView.ItemsSource = new ThreeColumnList<SpecificationAttributeOption>(searchModel.ActiveIngredients).ModelPairs;
                        noAiLabel.IsVisible = false;
                        noAiLabel.HeightRequest = 0;
                        // The product lookup uses the ids of every matched active ingredient.
                        var ids = searchModel.ActiveIngredients.Select(ai => ai.Id).ToList();
                        await GetProductsByActiveIngredients(ids);
                    }
                }
                else if (searchModel.SearchProduct)
                {
                    categoryListView.IsVisible = false;
                    pestListView.IsVisible = false;
                    diseaseListView.IsVisible = false;
                    activeIngredientListView.IsVisible = false;

                    // Only the first page is requested, with product_fields sent as the fields
                    // parameter.
                    content = await $"{Config.WEB_API_URL_V3}/api/".AppendPathSegment("products").SetQueryParams(new { page = 1, keyword = searchModel.Keyword, isSearchTag = true, lid = Config.LanguageID, fields = product_fields }, Flurl.NullValueHandling.Remove)
                   .WithOAuthBearerToken(Config.AccessToken)
                  .GetStringAsync();
                    var j = JsonConvert.DeserializeObject<JObject>(content);
                    searchModel.Products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(j["products"].ToString());
                    viewAllProductLabel.IsVisible = searchModel.Products.Count > 2;
                    if (searchModel.Products.Count > 0)
                    {
                        productListView.HeightRequest = productListView.RowHeight + HEADER_HEIGHT;
                        foreach (var p in searchModel.Products)
                        {
                            // Each product is prepared before the collection is bound, so the row
                            // template binds to the prepared objects.
                            PrepareProductModel(p);
                        }
                        // Products use two columns, unlike the three used by the other sections, so
                        // "view all" appears above two products.
                        productListView.ItemsSource = new TwoColumnList<Product>(searchModel.Products).ModelPairs;
                        noProductLabel.IsVisible = false;
                        noProductLabel.HeightRequest = 0;

                        // Every manufacturer id of every product feeds the registrant lookup; no
                        // de-duplication is done here.
                        var registrantIds = searchModel.Products.SelectMany(p => p.ManufacturerIds).ToList();
                        await GetRegistrant(registrantIds);
                    }
                }
                else if (searchModel.SearchRegistrant)
                {
                    // Registrant search hides every other section, and the registrant list is then
                    // given the full screen height.
                    categoryListView.IsVisible = false;
                    pestListView.IsVisible = false;
                    diseaseListView.IsVisible = false;
                    activeIngredientListView.IsVisible = false;
                    productListView.IsVisible = false;
                    // Called with null instead of an id list, unlike the product branch, which
                    // passes the products' manufacturer ids.
                    await GetRegistrant(null);
                    registrantListView.HeightRequest = App.ScreenHeight;
                }
                // Reached only when no request or parsing step threw.
                finishLoading = true;
            }
            catch (Exception ex)
            {
                // Errors from any request or parse end up here, and finishLoading stays false.
                HandleException(ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        /// <summary>
        /// Each "view more" handler follows the same steps. It logs the event with its source and
        /// the keyword, sets SelectedType to its section, then pushes a detail page with the shared
        /// model.
        /// </summary>
        void OnCrop(object sender, EventArgs e)
        {
            // Send out to tracker
            var source = "KB Search Crop";
            var eventName = "View More Clicked";
            var properties = new Dictionary<string, string> {
                { "Source", source },
                 { "Keyword", searchModel.Keyword }
           };
            Analytics.TrackEvent(eventName, properties);
            // Written on the shared model, so the value stays set after the detail page is popped.
            searchModel.SelectedType = WikiSearchModel.SearchType.Crop;
            // PushAsync is not awaited, so the handler returns while navigation is still under
            // way.
            Navigation.PushAsync(new WikiSearchDetailPage(searchModel));
        }
        /// <summary>
        /// Same steps as OnCrop, with the pest source and type.
        /// </summary>
        void OnPest(object sender, EventArgs e)
        {
            // Send out to tracker
            var source = "KB Search Pest";
            var eventName = "View More Clicked";
            var properties = new Dictionary<string, string> {
                { "Source", source },
                 { "Keyword", searchModel.Keyword }
           };
            Analytics.TrackEvent(eventName, properties);
            searchModel.SelectedType = WikiSearchModel.SearchType.Pest;
            Navigation.PushAsync(new WikiSearchDetailPage(searchModel));
        }
        /// <summary>
        /// Same steps as OnCrop, with the disease source and type.
        /// </summary>
        void OnDisease(object sender, EventArgs e)
        {
            // Send out to tracker
            var source = "KB Search Disease";
            var eventName = "View More Clicked";
            var properties = new Dictionary<string, string> {
                { "Source", source },
                 { "Keyword", searchModel.Keyword }
           };
            Analytics.TrackEvent(eventName, properties);
            searchModel.SelectedType = WikiSearchModel.SearchType.Disease;
            Navigation.PushAsync(new WikiSearchDetailPage(searchModel));
        }

        /// <summary>
        /// Same steps as OnCrop, with the active-ingredient source and type.
        /// </summary>
        void OnActiveIngredient(object sender, EventArgs e)
        {
            // Send out to tracker
            var source = "KB Search AI";
            var eventName = "View More Clicked";
            var properties = new Dictionary<string, string> {
                { "Source", source },
                 { "Keyword", searchModel.Keyword }
           };
            Analytics.TrackEvent(eventName, properties);
            searchModel.SelectedType = WikiSearchModel.SearchType.ActiveIngredient;
            Navigation.PushAsync(new WikiSearchDetailPage(searchModel));
        }

        /// <summary>
        /// Named by the XAML's placeholder cells, which the constructor replaces with the
        /// code-built templates before any cell is made.
        /// </summary>
        void Handle_BindingContextChanged(object sender, EventArgs e)
        {
        }
    }
}
