/*
 * Tests for the knowledge-base tab, run against the seeded test server from the base class's
 * harness. Each test logs in, starts the app in English and opens the tab from the market page. It
 * then drives the tab's catalogue sub-tabs, crop tiles, topic rows, article pages and keyword
 * search as a user would. Assertions read list contents straight from each ListView's ItemsSource:
 * Rows flattens grid rows (tuples of items plus padding) into columns, and Name turns each model
 * object into the text a user sees. Some tests first add records to the server state under its
 * lock, or stop the server to make loads fail.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using PhoneHost;
using Solritra;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using Xamarin.Forms;
using Xunit;
using Segments = SegmentedControl.FormsPlugin.Abstractions.SegmentedControl;

namespace Tests
{
    public class KbTests : AppTest
    {
        /// <summary>The app started in English by a customer (the KB tab asks for the user), the KB tab opened
        /// from the tab bar.</summary>
        WikiSearchPage Kb()
        {
            // Logging in first puts the token into settings before the App is constructed in
            // Start.
            LogIn();
            Start("en");
            // The app opens on the market tab, so the footer to tap is on BuyPage; Tap matches the
            // visible button by its localized label.
            Tap(WaitForPage<BuyPage>(), AppResources.KnowledgeBase);
            return WaitForPage<WikiSearchPage>();
        }

        /// <summary>A control by x:Name, or by field name on the page built in code.</summary>
        static T Get<T>(Page page, string name) where T : Element => Find<T>(page, name)
            ?? Host.Run(() => (T)page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page));

        /// <summary>
        /// Anything not listed maps to null, including null itself, since type patterns never match
        /// null. Names drops these and CatalogueRowsArePaddedToWholeRows counts them as padding.
        /// </summary>
        static string Name(object item) => item switch
        {
            Category c => c.name, WikiCategory w => w.Name, Article a => a.Title, Product p => p.name,
            SpecificationAttributeOption o => o.Name, Manufacturer m => m.Name, SelectListItem f => f.Name, _ => null
        };

        /// <summary>The list's rows, each with its columns (padding included).</summary>
        static List<List<object>> Rows(Page page, string list) => Host.Run(() =>
            (((IEnumerable)Get<ListView>(page, list).ItemsSource)?.Cast<object>() ?? new object[0])
                .Select(r => r is ITuple t ? Enumerable.Range(0, t.Length).Select(i => t[i]).ToList() : new List<object> { r }).ToList());

        /// <summary>What the list shows: its items' names, padding left out.</summary>
        static string Names(Page page, string list) =>
            string.Join(",", Rows(page, list).SelectMany(r => r).Select(Name).Where(n => !string.IsNullOrEmpty(n)));

        /// <summary>
        /// The comparison is on the exact comma-joined string, so order matters, and "" means the
        /// list is empty or holds only padding.
        /// </summary>
        static void WaitForNames(Page page, string list, string names) =>
            Assert.True(Host.WaitFor(() => Names(page, list) == names), $"{list}: expected {names}, saw {Names(page, list)}");

        /// <summary>Taps the tile of the named item, in a cell built from the list's own template.</summary>
        static void TapTile(Page page, string list, string name) => Host.Run(() =>
        {
            // A row of a grid list is a tuple of several items, so the tile has to be found inside
            // that row's cell.
            var view = Get<ListView>(page, list);
            // A fresh cell from the list's own ItemTemplate carries the same gesture recognizers
            // and bindings that the row on screen would have.
            var cell = (ViewCell)view.ItemTemplate.CreateContent();
            // Rows keeps ItemsSource order, so the index of the row holding the name picks the
            // same row object as binding context. With no such row, FindIndex gives -1 and
            // ElementAt throws.
            cell.BindingContext = ((IEnumerable)view.ItemsSource).Cast<object>().ElementAt(Rows(page, list).FindIndex(r => r.Any(i => Name(i) == name)));
            // Every column of the row has a tap gesture; the one whose bound CommandParameter is
            // the named item is that item's tile. The binding resolves only because BindingContext
            // was set on the line before.
            var tile = Descendants(cell.View).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => Name(g.CommandParameter) == name));
            tile.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(tile);
        });

        /// <summary>Taps the row of the named item in a plain list.</summary>
        static void TapRow(Page page, string list, string name) => Host.Run(() =>
            Get<ListView>(page, list).NotifyRowTapped(Rows(page, list).FindIndex(r => Name(r[0]) == name), null));

        /// <summary>
        /// Setting SelectedSegment on the UI thread stands in for a tap on that segment.
        /// </summary>
        static void Select(Segments control, int segment) => Host.Run(() => control.SelectedSegment = segment);

        /// <summary>The Catalog tab, on the given sub-tab, once its list has loaded.</summary>
        WikiSearchPage Catalog(int subTab, string list)
        {
            // Segment 1 of the top bar is the catalogue, which opens on the crop sub-tab.
            var kb = Kb();
            Select(Get<Segments>(kb, "tab"), 1);
            // The crop list must have loaded before another sub-tab is chosen, so that each load
            // is waited for separately.
            Assert.True(Host.WaitFor(() => Rows(kb, "cropListView").Any()));
            Select(Get<Segments>(kb, "subTab"), subTab);
            // Returns only once the chosen sub-tab's list has rows; a sub-tab with an empty list
            // would fail here.
            Assert.True(Host.WaitFor(() => Rows(kb, list).Any()));
            return kb;
        }

        /// <summary>
        /// Opens a crop that leads straight to its topics, without a sub-category page in between.
        /// </summary>
        WikiPage Topics(string crop)
        {
            TapTile(Catalog(0, "cropListView"), "cropListView", crop);
            var topics = WaitForPage<WikiPage>();
            // Five topic rows, as listed in the first test below.
            Assert.True(Host.WaitFor(() => Rows(topics, "categoryListView").Count == 5));
            return topics;
        }

        /// <summary>
        /// The filter tile is tapped before the keyword is typed, and the Search button is found by
        /// its localized text.
        /// </summary>
        WikiSearchResultPage Search(WikiSearchPage kb, string filter, string keyword)
        {
            TapTile(kb, "searchFilterListView", filter);
            Host.Run(() => Get<SearchBar>(kb, "mainSearchBar").Text = keyword);
            Tap(kb, AppResources.Search);
            return WaitForPage<WikiSearchResultPage>();
        }

        /// <summary>
        /// Get falls back to a private field, so this also works on pages built in code.
        /// </summary>
        static bool Shown(Page page, string name) => Host.Run(() => Get<View>(page, name).IsVisible);

        [Fact]
        public void CropTileLeadsThroughSubcategoriesToTopicsAndArticles()
        {
            var kb = Catalog(0, "cropListView");
            // Crops appear in alphabetical order.
            WaitForNames(kb, "cropListView", "Durian,Oil palm,Paddy,Vegetables");

            // Vegetables has sub-categories, so it opens BuySubCategoryPage first; Durian in
            // Topics goes straight to WikiPage.
            TapTile(kb, "cropListView", "Vegetables");
            var sub = WaitForPage<BuySubCategoryPage>();
            WaitForNames(sub, "subCategoryListView", "Chilli");
            TapTile(sub, "subCategoryListView", "Chilli");
            var topics = WaitForPage<WikiPage>();
            WaitForNames(topics, "categoryListView", "Pests,Diseases,Nutrients,Weeds,Good practices");
            // The expected colours repeat every three rows: the fourth and fifth rows repeat the
            // first and second.
            Assert.Equal(new[] { "#0261A5", "#037F85", "#DBDCE0", "#0261A5", "#037F85" },
                Rows(topics, "categoryListView").Select(r => ((WikiCategory)r[0]).BackgroundColor));

            TapRow(topics, "categoryListView", "Pests");
            var articles = WaitForPage<ArticleListPage>();
            WaitForNames(articles, "articleListView", "Thrips");
            // The total label is the article count followed by the localized "articles found"
            // text.
            Assert.Equal($"1 {AppResources.ArticlesFound}", Host.Run(() => Find<Label>(articles, "totalLabel").Text));
        }

        [Fact]
        public void ArticleShowsSolutionsAndOpensProductsOfAnIngredient()
        {
            var topics = Topics("Durian");
            TapRow(topics, "categoryListView", "Pests");
            var articles = WaitForPage<ArticleListPage>();
            WaitForNames(articles, "articleListView", "Fruit borer,Durian psyllid");
            TapTile(articles, "articleListView", "Fruit borer");

            var page = WaitForPage<ArticlePage>();
            var web = Find<WebView>(page, "contentWebView");
            // The article's tab bar is built only after it loads, so the test waits for it before
            // reading Children[0].
            Assert.True(Host.WaitFor(() => Host.Run(() => Find<StackLayout>(page, "tabLayout").Children.Any())));
            Assert.Equal("Fruit borer", Host.Run(() => page.Title));
            Assert.EndsWith("/images/a1.png", Host.Run(() => ((UriImageSource)Find<Image>(page, "categoryImage").Source).Uri.AbsolutePath));
            Assert.Contains("Larvae bore", Host.Run(() => ((HtmlWebViewSource)web.Source).Html));
            var tabs = Host.Run(() => (Segments)Find<StackLayout>(page, "tabLayout").Children[0]);

            // Segment 0 is Details; segments 1 and 2 are the solution types the article has.
            Select(tabs, 1);
            WaitForNames(page, "activeIngredientListView", "Cypermethrin");
            Assert.True(Shown(page, "contentWebView") && Shown(page, "subTabLayout"));
            Assert.Contains("Spray at fruit set", Host.Run(() => ((HtmlWebViewSource)web.Source).Html));
            Select(tabs, 2);
            // Cultural control lists no active ingredients, so the list empties and the sub-tab
            // bar hides.
            WaitForNames(page, "activeIngredientListView", "");
            Assert.Contains("Wrap the young fruit", Host.Run(() => ((HtmlWebViewSource)web.Source).Html));
            Assert.False(Shown(page, "subTabLayout"));

            // Returns to the chemical tab so the ingredient list is filled again before its row is
            // tapped.
            Select(tabs, 1);
            TapRow(page, "activeIngredientListView", "Cypermethrin");
            var products = WaitForPage<ProductListingPage>();
            WaitForNames(products, "productListView", "Cypermethrin 5.5% Insecticide 1 L");
        }

        [Fact]
        public void SecondParentTabReachesItsOwnSubTabs()
        {
            // Locked because the app's requests may be reading the server state at the same time.
            lock (State)
            {
                // Adds a child type under ParentId 5 and a solution of that type for article 10,
                // before the app fetches either.
                State.A("solution_types").Add(new JObject { ["Id"] = 6, ["Name"] = "Pruning", ["ParentId"] = 5 });
                State.A("wiki_solutions").Add(new JObject { ["Id"] = 15, ["ArticleId"] = 10, ["TypeId"] = 6,
                    ["Description"] = "<p>Cut out the infected twigs.</p>", ["ActiveIngredientIds"] = new JArray() });
            }
            // Sub-tab 2 lists the disease articles, Anthracnose among them.
            TapTile(Catalog(2, "articleListView"), "articleListView", "Anthracnose");
            var page = WaitForPage<ArticlePage>();
            // Waits for the sub-tab bar, which is filled after the article's solutions arrive.
            Assert.True(Host.WaitFor(() => Host.Run(() => Find<StackLayout>(page, "subTabLayout").Children.Any())));
            var tabs = Host.Run(() => (Segments)Find<StackLayout>(page, "tabLayout").Children[0]);
            var subTabs = Host.Run(() => (Segments)Find<StackLayout>(page, "subTabLayout").Children[0]);
            string Html() => Host.Run(() => ((HtmlWebViewSource)Find<WebView>(page, "contentWebView").Source).Html);

            Select(tabs, 2);
            Assert.True(Shown(page, "subTabLayout"));
            // The sub-tab shown selected under tab 2 is the added Pruning type, not one belonging
            // to tab 1's parent.
            Assert.Equal("Pruning", Host.Run(() => subTabs.Children[subTabs.SelectedSegment].Text));
            Assert.Contains("Cut out the infected twigs", Html());

            // Going back to tab 1 must show its own content and ingredient again, not what tab 2
            // left behind.
            Select(tabs, 1);
            Assert.True(Shown(page, "subTabLayout"));
            Assert.Contains("Spray the fruit and leaves weekly", Html());
            WaitForNames(page, "activeIngredientListView", "Mancozeb");
        }

        [Theory]
        [InlineData("Crop", "durian")]
        [InlineData("Product", "20")]
        public void ThreeProductsOfferViewAll(string filter, string keyword)
        {
            var results = Search(Kb(), filter, keyword);

            // Split on "" yields one element, so a length of 3 needs exactly three product names.
            Assert.True(Host.WaitFor(() => Names(results, "productListView").Split(',').Length == 3));
            Assert.True(Host.WaitFor(() => Shown(results, "viewAllProductLabel")));
            // The label's handler is invoked with a null sender, so it must not depend on it.
            Host.Run(() => Find<Label>(results, "viewAllProductLabel").GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(null));
            var list = WaitForPage<ProductListingPage>();
            // The view-all listing shows the same three products.
            Assert.True(Host.WaitFor(() => Names(list, "productListView").Split(',').Length == 3));
        }

        [Fact]
        public void CatalogueLoadFailuresAreShownAndTheFilterBarStillWorks()
        {
            var kb = Kb();
            Select(Get<Segments>(kb, "tab"), 1);
            Assert.True(Host.WaitFor(() => Rows(kb, "cropListView").Any()));
            // Stopping the server after the crop list has loaded makes every later sub-tab load
            // fail.
            server.StopAsync().Wait();

            var failures = 0;
            foreach (var (subTab, list) in new[] { (1, "articleListView"), (3, "activeIngredientListView"), (4, "productListView"), (5, "registrantListView") })
            {
                Select(Get<Segments>(kb, "subTab"), subTab);
                // Each sub-tab switch must add exactly one Error alert. The count is checked
                // against a running total, so a missing or repeated alert fails.
                failures++;
                Assert.True(Host.WaitFor(() => Host.Dialogs.Count(d => d.Title == "Error") == failures), $"sub-tab {subTab}: {string.Join("; ", Host.Dialogs)}");
                // Typing into the filter bar over a list that failed to load must leave it empty,
                // not throw.
                Host.Run(() => Get<SearchBar>(kb, "subSearchBar").Text = "a");
                WaitForNames(kb, list, "");
            }
            // No unhandled exceptions reached the host during the failures.
            Assert.Empty(Host.Errors);
        }

        [Fact]
        public void SearchOpensResultsAndViewMore()
        {
            var kb = Kb();
            // An empty keyword is rejected with an alert before any search page opens.
            Tap(kb, AppResources.Search);
            WaitForAlert($"{AppResources.PleaseEnter} {AppResources.Keyword}");

            var results = Search(kb, AppResources.Symptoms, "leaves");
            WaitForNames(results, "pestListView", "Durian psyllid,Bagworm,Rhinoceros beetle");
            // Only the pest section offers view-all here; the disease section's link stays hidden.
            Assert.True(Shown(results, "viewAllPestLabel"));
            Assert.False(Shown(results, "viewAllDiseaseLabel"));
            Host.Run(() => Find<Label>(results, "viewAllPestLabel").GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(null));
            var detail = WaitForPage<WikiSearchDetailPage>();
            // The detail page lists all matching articles, beyond the three shown in the results
            // section.
            WaitForNames(detail, "articleListView", "Durian psyllid,Bagworm,Rhinoceros beetle,Brown planthopper,Thrips");

            // Pops back to the search page so the second search starts from the root.
            Host.Run(() => detail.Navigation.PopToRootAsync());
            results = Search(WaitForPage<WikiSearchPage>(), AppResources.Product, "compound");
            Assert.True(Host.WaitFor(() => Shown(results, "viewAllProductLabel")));
            Host.Run(() => Find<Label>(results, "viewAllProductLabel").GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(null));
            var list = WaitForPage<ProductListingPage>();
            // More than three products means view-all is not limited to the results section's
            // rows.
            Assert.True(Host.WaitFor(() => Names(list, "productListView").Split(',').Length > 3));
            Assert.All(Names(list, "productListView").Split(','), n => Assert.Contains("Compound", n));
        }

        [Fact]
        public void CatalogueLoadsEachSubTabFiltersAndOpensATile()
        {
            var kb = Catalog(1, "articleListView");
            WaitForNames(kb, "articleListView", "Bagworm,Brown planthopper,Durian psyllid,Fruit borer,Rhinoceros beetle,Thrips");
            Select(Get<Segments>(kb, "subTab"), 2);
            WaitForNames(kb, "articleListView", "Anthracnose,Basal stem rot,Patch canker,Rice blast");
            Select(Get<Segments>(kb, "subTab"), 3);
            WaitForNames(kb, "activeIngredientListView", "Glyphosate,Mancozeb,Cypermethrin,Imidacloprid");
            Select(Get<Segments>(kb, "subTab"), 4);
            // The product sub-tab shows one tile per published product in the server state.
            Assert.True(Host.WaitFor(() => Names(kb, "productListView").Split(',').Length == State.All("products").Count(p => (bool)p["published"])));
            Select(Get<Segments>(kb, "subTab"), 5);
            WaitForNames(kb, "registrantListView", "AgroChem Industries,CropCare Laboratories");

            // "care" matching "CropCare Laboratories" shows the filter ignores case and matches
            // inside names.
            Host.Run(() => Get<SearchBar>(kb, "subSearchBar").Text = "care");
            WaitForNames(kb, "registrantListView", "CropCare Laboratories");
            TapTile(kb, "registrantListView", "CropCare Laboratories");
            var products = WaitForPage<ProductListingPage>();
            // Tapping a registrant lists only the products it registers.
            WaitForNames(products, "productListView", "Mancozeb 80% Fungicide,Cypermethrin 5.5% Insecticide 1 L");
        }

        [Theory]
        [InlineData("Durian", "Diseases", "Patch canker,Anthracnose", "2 articles found")]
        [InlineData("Durian", "Weeds", "", "No articles found")]
        [InlineData("Durian", "Nutrients", null, null)]
        public void NutrientTopicOpensNutrientsAnyOtherItsArticles(string crop, string topic, string articles, string total)
        {
            TapRow(Topics(crop), "categoryListView", topic);

            // A null article list marks the Nutrients case, which opens NutrientPage instead of an
            // article list.
            if (articles == null)
            {
                WaitForPage<NutrientPage>();
                return;
            }
            var page = WaitForPage<ArticleListPage>();
            // The total label is waited for, since it is set once the articles arrive.
            Assert.True(Host.WaitFor(() => Host.Run(() => Find<Label>(page, "totalLabel").Text) == total));
            Assert.Equal(articles, Names(page, "articleListView"));
        }

        [Theory]
        [InlineData("", "Crop")]
        [InlineData("Pest", "Pest")]
        [InlineData("Pest,Registrant", "Registrant")]
        [InlineData("Disease,", "Disease")]
        public void OneFilterIsCheckedAtATime(string taps, string checkedName)
        {
            var kb = Kb();

            foreach (var tile in taps.Split(','))
                TapTile(kb, "searchFilterListView", tile);

            // All eight filter tiles are SelectListItem entries with no padding; exactly one must
            // be checked.
            var filters = Rows(kb, "searchFilterListView").SelectMany(r => r).Cast<SelectListItem>().ToList();
            Assert.Equal(8, filters.Count);
            Assert.Equal(checkedName, filters.Single(f => f.IsChecked).Name);
            // The checked tile's text turns white, and every unchecked tile keeps a white
            // background.
            Assert.Equal("White", filters.Single(f => f.IsChecked).ForegroundColor);
            Assert.All(filters.Where(f => !f.IsChecked), f => Assert.Equal("White", f.BackgroundColor));
        }

        [Theory]
        [InlineData(0, "cropListView", 2, 3, 2)]
        [InlineData(1, "articleListView", 2, 3, 0)]
        [InlineData(2, "articleListView", 2, 3, 2)]
        [InlineData(3, "activeIngredientListView", 2, 3, 2)]
        [InlineData(5, "registrantListView", 1, 3, 1)]
        public void CatalogueRowsArePaddedToWholeRows(int subTab, string list, int rows, int columns, int padding)
        {
            // Lists are laid out three to a row and the last row is padded. For example, four
            // crops fill 2 rows of 3 cells, leaving 2 padding cells; six pest articles fill 2 rows
            // exactly; two registrants leave 1 padding cell in a single row.
            var kb = Catalog(subTab, list);

            var shown = Rows(kb, list);
            Assert.Equal(rows, shown.Count);
            Assert.All(shown, r => Assert.Equal(columns, r.Count));
            // Padding is any cell Name does not recognize.
            Assert.Equal(padding, shown.SelectMany(r => r).Count(i => Name(i) == null));
        }

        /// <summary>Sections: crop | pest | disease | active ingredient | product | registrant; "-" is hidden.</summary>
        [Theory]
        [InlineData("Crop", "durian", "Durian|Fruit borer,Durian psyllid|Patch canker,Anthracnose,Anthracnose|Mancozeb,Cypermethrin,Imidacloprid|Mancozeb 80% Fungicide,Cypermethrin 5.5% Insecticide 1 L,Imidacloprid 20% Insecticide 500 ml|AgroChem Industries,CropCare Laboratories")]
        [InlineData("Symptoms", "leaves", "-|Durian psyllid,Bagworm,Rhinoceros beetle|Basal stem rot|-|-|-")]
        [InlineData("Pest", "beetle", "-|Rhinoceros beetle|-|Cypermethrin|Cypermethrin 5.5% Insecticide 1 L|CropCare Laboratories")]
        [InlineData("Disease", "blast", "-|-|Rice blast|Mancozeb|Mancozeb 80% Fungicide|CropCare Laboratories")]
        [InlineData("Active Ingredient", "imida", "-|-|-|Imidacloprid|Imidacloprid 20% Insecticide 500 ml|AgroChem Industries")]
        [InlineData("Product", "organic", "-|-|-|-|Rich Compost 25 kg|")]
        [InlineData("Registrant", "care", "-|-|-|-|-|CropCare Laboratories")]
        public void EachFilterFillsItsSections(string filter, string keyword, string sections)
        {
            // Each filter shows or hides the six result sections on its own.
            var results = Search(Kb(), filter, keyword);

            string Shows() => string.Join("|", new[] { "categoryListView", "pestListView", "diseaseListView", "activeIngredientListView", "productListView", "registrantListView" }
                .Select(l => Shown(results, l) ? Names(results, l) : "-"));
            // Waits without asserting so that the Assert.Equal below reports any difference.
            Host.WaitFor(() => Shows() == sections);
            Assert.Equal(sections, Shows());
        }

        [Theory]
        [InlineData(1, "Fruit borer", "Details,Chemical control,Cultural control", "Chemical control/Insecticide")]
        [InlineData(2, "Anthracnose", "Details,Chemical control", "Chemical control/Fungicide,Chemical control/Insecticide")]
        [InlineData(2, "Basal stem rot", "Details,Cultural control", "")]
        public void SolutionTypesMakeTabsAndSubTabs(int subTab, string article, string tabs, string subTabs)
        {
            // Sub-tab 1 holds pests and sub-tab 2 holds diseases.
            TapTile(Catalog(subTab, "articleListView"), "articleListView", article);
            var page = WaitForPage<ArticlePage>();

            Assert.True(Host.WaitFor(() => Host.Run(() => Find<StackLayout>(page, "tabLayout").Children.Any())));
            // Sub-tab options carry their parent tab's name in ClassId and are written as
            // "parent/name"; top-level tabs have no ClassId.
            string Options(string layout) => Host.Run(() => string.Join(",", Find<StackLayout>(page, layout).Children.OfType<Segments>()
                .SelectMany(c => c.Children).Select(o => o.ClassId == null ? o.Text : $"{o.ClassId}/{o.Text}")));
            // Details is always the first tab, followed by one tab per solution type the article
            // has.
            Assert.Equal(tabs, Options("tabLayout"));
            Assert.Equal(subTabs, Options("subTabLayout"));
        }

        [Theory]
        [InlineData(1, " B", "Bagworm,Brown planthopper,Fruit borer,Rhinoceros beetle", typeof(ArticlePage))]
        [InlineData(3, "man", "Mancozeb", typeof(ProductListingPage))]
        [InlineData(4, "insecticide", "Cypermethrin 5.5% Insecticide 1 L,Imidacloprid 20% Insecticide 500 ml", typeof(ProductDetailsPage))]
        public void FilterBarNarrowsTheListAndATileOpensItsPage(int subTab, string text, string names, System.Type opens)
        {
            // Maps the sub-tab index to its list; index 0 is never used by these cases.
            var list = new[] { "", "articleListView", "articleListView", "activeIngredientListView", "productListView" }[subTab];
            var kb = Catalog(subTab, list);

            Host.Run(() => Get<SearchBar>(kb, "subSearchBar").Text = text);

            WaitForNames(kb, list, names);
            // Opening the first filtered tile shows the filtered list's tiles still work.
            TapTile(kb, list, names.Split(',')[0]);
            // Pest articles open an article page, ingredients open a product listing, and products
            // open their details page.
            Assert.True(Host.WaitFor(() => opens.IsInstanceOfType(Host.CurrentPage)));
        }
    }
}
