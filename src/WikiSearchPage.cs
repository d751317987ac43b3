/*
 * Drives the wiki start page, which has two modes chosen by the top segmented tab: a keyword
 * search limited to one category, and a catalogue browsed through a second sub-tab control.
 * Category filter chips live in searchFilters, with one checked at a time; SetSelectedFilter moves
 * the check. OnSearch turns the checked chip and the trimmed keyword into a WikiSearchModel for
 * the result page. Each catalogue tab fetches its list from the API with the current language id
 * and access token, keeps it in a field and shows it as column rows. SubSearchBar_TextChanged then
 * filters those cached lists locally without calling the API again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SegmentedControl.FormsPlugin.Abstractions;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Flurl;
using Flurl.Http;

using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;

using ValueChangedEventArgs = SegmentedControl.FormsPlugin.Abstractions.ValueChangedEventArgs;
using Microsoft.Azure.Mobile.Analytics;

namespace Solritra
{
	public partial class WikiSearchPage : BasePage
	{
		/// <summary>
		/// Shared by the pest and disease tabs, so it holds whichever of the two was loaded last;
		/// the text filter only ever sees that set.
		/// </summary>
		List<Article> articles = new List<Article>();
		List<SpecificationAttributeOption> activeIngredients = new List<SpecificationAttributeOption>();
		ObservableCollection<Product> products = new ObservableCollection<Product>();
		List<Manufacturer> registrants = new List<Manufacturer>();
		List<SelectListItem> searchFilters;
		/// <summary>
		/// SelectListItem takes its colours as strings. bgColor and filterSelectedColor swap
		/// between background and foreground when a chip is checked or unchecked.
		/// </summary>
		string bgColor = "White";
		string selectedColor = "#327515";
		string filterSelectedColor = "#1f490d";
		public WikiSearchPage()
		{
			InitializeComponent();
			mainSearchBar.Placeholder = $"{AppResources.Search} {AppResources.Here}";

			tab.ValueChanged += OnTabChanged;
			subTab.ValueChanged += OnSubTabChanged;

			BackgroundColor = Color.FromHex(bgColor);
			tab.BackgroundColor = Color.FromHex(bgColor);
			tab.TintColor = Color.FromHex(selectedColor);
			tab.SelectedTextColor = Color.White;
			subTab.BackgroundColor = Color.FromHex(bgColor);
			subTab.TintColor = Color.FromHex(selectedColor);
			subTab.SelectedTextColor = Color.White;

			searchFilters = new List<SelectListItem>();

			// Crop starts checked, so OnSearch finds a checked filter before the user has picked
			// one. Its first background is selectedColor, while SetSelectedFilter later uses
			// filterSelectedColor for a checked chip.
			searchFilters.Add(new SelectListItem { Name = AppResources.Crop, Description = "search_crop", BackgroundColor = selectedColor, ForegroundColor = bgColor, IsChecked = true });
			searchFilters.Add(new SelectListItem { Name = AppResources.Symptoms, Description = "search_symptoms", BackgroundColor = bgColor, ForegroundColor = filterSelectedColor });
			searchFilters.Add(new SelectListItem { Name = AppResources.Pest, Description = "search_pest", BackgroundColor = bgColor, ForegroundColor = filterSelectedColor });
			searchFilters.Add(new SelectListItem { Name = AppResources.Disease, Description = "search_disease", BackgroundColor = bgColor, ForegroundColor = filterSelectedColor });
			searchFilters.Add(new SelectListItem { Name = AppResources.ActiveIngredient, Description = "search_ai", BackgroundColor = bgColor, ForegroundColor = filterSelectedColor });
			searchFilters.Add(new SelectListItem { Name = AppResources.Product, Description = "search_product", BackgroundColor = bgColor, ForegroundColor = filterSelectedColor });
			searchFilters.Add(new SelectListItem { Name = AppResources.Registrant, Description = "search_registrant", BackgroundColor = bgColor, ForegroundColor = filterSelectedColor });
			// The blank entry has an empty Name, which SetSelectedFilter ignores, so it fills out
			// the filter grid without ever becoming selectable.
			searchFilters.Add(new SelectListItem { Name = "", Description = "", BackgroundColor = bgColor, ForegroundColor = filterSelectedColor });

			FourColumnList<SelectListItem> allFilters = new FourColumnList<SelectListItem>(searchFilters);

			searchFilterListView.ItemsSource = allFilters.ModelPairs;
		}

		/// <summary>
		/// The current user is fetched only while the static BasePage.currentUser is still null, so
		/// pages reading that field share one fetch. Failures go to HandleException, and the
		/// finally block hides the loading overlay on every path.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			try
			{
				UserDialogs.Instance.ShowLoading(null, null);

				if (currentUser == null)
				{
					BasePage.currentUser = await GetCurrentUser();
				}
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

		void OnSearch(object sender, EventArgs e)
		{
			try
			{
				var model = new WikiSearchModel();
				model.Keyword = mainSearchBar.Text?.Trim();

				// Each category flag below is true when the checked filter's localised Name equals
				// that category's resource text.
				string category = searchFilters.Find(s => s.IsChecked).Name;

				model.SearchCrop = category.Equals(AppResources.Crop);
				model.SearchSymptom = category.Equals(AppResources.Symptoms);
				model.SearchPest = category.Equals(AppResources.Pest);
				model.SearchDisease = category.Equals(AppResources.Disease);
				model.SearchActiveIngredients = category.Equals(AppResources.ActiveIngredient);
				model.SearchProduct = category.Equals(AppResources.Product);
				model.SearchRegistrant = category.Equals(AppResources.Registrant);

				// A keyword that is null, empty or only spaces has already been trimmed to null or
				// empty, so it stops the search with an alert.
				if (string.IsNullOrEmpty(model.Keyword))
				{
					DisplayAlert("", $"{AppResources.PleaseEnter} {AppResources.Keyword}", "OK");
					return;
				}

				// This second alert covers a checked filter whose name matches none of the seven
				// category resources.
				if (!model.SearchCrop && !model.SearchPest && !model.SearchDisease &&
					!model.SearchActiveIngredients && !model.SearchRegistrant && !model.SearchProduct
				   && !model.SearchSymptom)
				{
					DisplayAlert("", $"{AppResources.PleaseSelect} {AppResources.Category}", "OK");
					return;
				}

				//Track search event
				string analyticsEvent = "KB Search";
				// The event records the category as the localised name shown on the chip, together
				// with the trimmed keyword.
				Dictionary<string, string> analyticsProps = new Dictionary<string, string>();
				analyticsProps.Add("Category", category);
				analyticsProps.Add("Keyword", model.Keyword);
				Analytics.TrackEvent(analyticsEvent, analyticsProps);

				// The model is handed to WikiSearchResultPage; no search request is made from this
				// page.
				Navigation.PushAsync(new WikiSearchResultPage(model));
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}

		/// <summary>
		/// Every panel and list is hidden first so that only the chosen mode's views end up
		/// visible. Segment 1 opens the catalogue, and any other value shows the keyword search.
		/// </summary>
		async void OnTabChanged(object sender, EventArgs e)
		{
			var tab = sender as SegmentedControl.FormsPlugin.Abstractions.SegmentedControl;
			searchLayout.IsVisible = false;
			subTabLayout.IsVisible = false;
			subSearchBarFrame.IsVisible = false;

			cropListView.IsVisible = false;
			articleListView.IsVisible = false;
			activeIngredientListView.IsVisible = false;
			productListView.IsVisible = false;
			registrantListView.IsVisible = false;

			int selectedSegment = tab.SelectedSegment;

			switch (selectedSegment)
			{
				default:
					searchLayout.IsVisible = true;
					break;
				case 1:
					// The sub-tab is reset while subTabLayout is still hidden, so any ValueChanged
					// this raises returns early in OnSubTabChanged. Crops are then loaded here
					// directly, which also covers a sub-tab that was already at 0 and so does not
					// change.
					this.subTab.SelectedSegment = 0;
					subTabLayout.IsVisible = true;

					await GetCrops();
					cropListView.IsVisible = true;
					break;
			}

		}

		async void OnSubTabChanged(object sender, EventArgs e)
		{
			// Guard so that sub-tab changes while the catalogue is hidden, such as the reset in
			// OnTabChanged, load nothing.
			if (!subTabLayout.IsVisible)
				return;
			
			var segmentControl = sender as SegmentedControl.FormsPlugin.Abstractions.SegmentedControl;
			cropListView.IsVisible = false;
			articleListView.IsVisible = false;
			productListView.IsVisible = false;
			activeIngredientListView.IsVisible = false;
			registrantListView.IsVisible = false;

			subSearchBarFrame.IsVisible = true;
			// Clearing the filter text raises TextChanged with an empty value, which shows the
			// cached list unfiltered until the newly loaded catalogue replaces it.
			subSearchBar.Text = "";

			string selectedTabName = "";
			switch (segmentControl.SelectedSegment)
			{
				case 0:
					selectedTabName = "Crop";
					// Crops have no text filter (SubSearchBar_TextChanged has no case 0), so the
					// filter bar shown above is hidden again.
					subSearchBarFrame.IsVisible = false;
					// Each list is made visible before its load is awaited, so it shows what it
					// last held until the new items are bound.
					cropListView.IsVisible = true;
					await GetCrops();
					break;
				case 1:
					selectedTabName = "Pest";
					articleListView.IsVisible = true;
					// Pest and disease share articleListView and the articles cache and differ
					// only in the wiki category id sent.
					await GetArticles(Config.KB_CATEGORY_PEST);
					break;
				case 2:
					selectedTabName = "Disease";
					articleListView.IsVisible = true;
					await GetArticles(Config.KB_CATEGORY_DISEASE);
					break;
				case 3:
					selectedTabName = "AI";
					activeIngredientListView.IsVisible = true;
					await GetActiveIngredients();
					break;
				case 4:
					selectedTabName = "Products";

					productListView.IsVisible = true;
					await GetProducts();
					break;
				case 5:
					selectedTabName = "Registrant";
					registrantListView.IsVisible = true;
					await GetRegistrants();
					break;
			}
			// Segment 0 (crops) is not tracked as a catalogue view; the other tabs report a fixed
			// English tab name rather than the localised label.
			if(segmentControl.SelectedSegment > 0)
			{
				string analyticsEvent = "KB View Catalogue";
				Dictionary<string, string> analyticsProps = new Dictionary<string, string>();
				analyticsProps.Add("Tab", selectedTabName);
				Analytics.TrackEvent(analyticsEvent, analyticsProps);
			}
		}

		void Handle_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			// Clearing the selection drops the row highlight so that no row stays selected.
			// Setting null raises ItemSelected once more, and that call only clears again.
			var lv = (ListView)sender;
			lv.SelectedItem = null;
		}

		/// <summary>
		/// Moves the check from the current filter to the given one and swaps the colours on both.
		/// Choosing the filter that is already checked unchecks it and then checks it again, so it
		/// ends selected with the checked colours.
		/// </summary>
		public void SetSelectedFilter(SelectListItem selectedFilter)
		{
			if (string.IsNullOrEmpty(selectedFilter.Name))
				return;
			
			SelectListItem currentlySelected = searchFilters.Find(s => s.IsChecked);
			currentlySelected.IsChecked = false;
			currentlySelected.BackgroundColor = bgColor;
			currentlySelected.ForegroundColor = filterSelectedColor;

			selectedFilter.IsChecked = true;
			selectedFilter.BackgroundColor = filterSelectedColor;
			selectedFilter.ForegroundColor = bgColor;

		}

		private async Task GetCrops()
		{
			try
			{
				UserDialogs.Instance.ShowLoading(null, null);
				// Requests page 1 of published categories. The array is read from the response's
				// categories property. When that property is missing or the array is empty,
				// cropListView keeps whatever it showed before. Crops are not stored in a field,
				// so they cannot be filtered.
				var json = await $"{Config.baseUrl}/api/".AppendPathSegment("categories")
					 .SetQueryParams(new
					 {
						 page = 1,
						 published = "published",
						 faq_provider = "",
						 translation_id = Config.LanguageID
					 }, Flurl.NullValueHandling.Remove)
					 .WithOAuthBearerToken(Config.AccessToken)
					 .GetStringAsync();
				JObject jsonResponse = JsonConvert.DeserializeObject<JObject>(json);

				if (jsonResponse["categories"] != null)
				{
					var lists = JsonConvert.DeserializeObject<List<Category>>(jsonResponse["categories"].ToString());

					if (lists.Count > 0)
					{
						ThreeColumnList<Category> threeColumn = new ThreeColumnList<Category>(lists);

						cropListView.ItemsSource = threeColumn.ModelPairs;

					}
				}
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

		private async Task GetArticles(int wikiCategoryId)
		{
			try
			{
				UserDialogs.Instance.ShowLoading(null, null);
				// The list and its cache are cleared first so that a failed or empty load does not
				// leave the other wiki category's articles on screen or in the filter.
				articleListView.ItemsSource = null;
				articles = new List<Article>();
				var json = await $"{Config.baseUrl}/api/wiki/".AppendPathSegment("articles")
					 .SetQueryParams(new
					 {
						 loadBodyInResponse = true,
						 translation_id = Config.LanguageID,
						 word = "",
						 sortExpression = ProductSortingEnum.NameAsc,
						 wikicategory_id = wikiCategoryId
					 }, Flurl.NullValueHandling.Remove)
					 .WithOAuthBearerToken(Config.AccessToken)
					 .GetStringAsync();
				// The response body is a bare JSON array of articles, unlike crops and products,
				// which come wrapped in an object.
				articles = JsonConvert.DeserializeObject<List<Article>>(json);

				if (articles.Count > 0)
				{
					ThreeColumnList<Article> threeColumn = new ThreeColumnList<Article>(articles);

					articleListView.ItemsSource = threeColumn.ModelPairs;
				}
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

		private async Task GetActiveIngredients()
		{
			try
			{
				UserDialogs.Instance.ShowLoading(null, null);

				// Unlike GetArticles, nothing is cleared first. On a failed request both the view
				// and activeIngredients keep the previous load. On an empty result the cache
				// becomes empty while the view still shows the old rows.
				var json = await $"{Config.baseUrl}/api/".AppendPathSegment("activeingredient")
					 .SetQueryParams(new
					 {
						 translation_id = Config.LanguageID
					 }, Flurl.NullValueHandling.Remove)
					 .WithOAuthBearerToken(Config.AccessToken)
					 .GetStringAsync();
				activeIngredients = JsonConvert.DeserializeObject<List<SpecificationAttributeOption>>(json);

				if (activeIngredients.Count > 0)
				{
					ThreeColumnList<SpecificationAttributeOption> threeColumn = new ThreeColumnList<SpecificationAttributeOption>(activeIngredients);

					activeIngredientListView.ItemsSource = threeColumn.ModelPairs;
				}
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

		private async Task GetProducts()
		{
			try
			{
				UserDialogs.Instance.ShowLoading(null, null);

				var json = await $"{Config.baseUrl}/api/".AppendPathSegment("products")
					 .SetQueryParams(new
					 {
						 page = 1,
						 published = "published",
						 translation_id = Config.LanguageID
					 })
					 .WithOAuthBearerToken(Config.AccessToken)
					 .GetStringAsync();
				JObject jsonResponse = JsonConvert.DeserializeObject<JObject>(json);

				// Products are read from the "products" property of the response object, so a
				// response without it throws here; the error is shown to the user.
				products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(jsonResponse["products"].ToString());


				if (products.Count > 0)
				{
					// Each product passes through PrepareProductModel before it is bound, and the
					// products field keeps these prepared objects for the text filter.
					foreach (var product in products)
					{
						PrepareProductModel(product);
					}

					TwoColumnList<Product> twoColumn = new TwoColumnList<Product>(products);

					productListView.ItemsSource = twoColumn.ModelPairs;

					// The label is hidden, and given zero height so that it also gives up its
					// space in the layout, only when products were found.
					noProductLabel.IsVisible = false;
					noProductLabel.HeightRequest = 0;
				}
			}
			catch (Exception ex)
			{

				Console.WriteLine("Wiki Search Page Error:");
				Console.WriteLine(ex.Message);
				HandleException(ex);
			}
			finally
			{
				UserDialogs.Instance.HideLoading();
			}

		}

		private async Task GetRegistrants()
		{
			try
			{
				UserDialogs.Instance.ShowLoading(null, null);

				// AppendPathSegment adds the slash between "config" and the segment, giving
				// .../api/config/manufacturers.
				var json = await $"{Config.baseUrl}/api/config".AppendPathSegment("manufacturers")
					 .SetQueryParams(new
					 {
						 translation_id = Config.LanguageID,
					 }, Flurl.NullValueHandling.Remove)
					 .WithOAuthBearerToken(Config.AccessToken)
					 .GetStringAsync();
				// The manufacturers come back as a bare array. They are cached in registrants,
				// which SubSearchBar_TextChanged filters for segment 5.
				registrants = JsonConvert.DeserializeObject<List<Manufacturer>>(json);

				if (registrants.Count > 0)
				{
					ThreeColumnList<Manufacturer> threeColumn = new ThreeColumnList<Manufacturer>(registrants);

					registrantListView.ItemsSource = threeColumn.ModelPairs;
				}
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

		void SubSearchBar_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// An empty filter matches every item, so deleting the text restores the full list.
			if (e.NewTextValue == null)
				return;

			// Filters the cached list of the current sub-tab by a case-insensitive substring match
			// on its title or name, with the typed text trimmed; for example, " rust" matches an
			// article titled "Leaf Rust". Segment 0 (crops) has no case, so nothing is filtered
			// there. Each change rebuilds the column rows from the matching items, and the source
			// is set to null first so the old rows are released before the new ones are bound.
			switch (subTab.SelectedSegment)
			{
				case 1:
				case 2:
					articleListView.ItemsSource = null;
					// Pest and disease both filter the single articles cache by Title, so only the
					// category loaded last can match.
					IEnumerable<Article> articleList = articles.Where(c => c.Title.ToLower().Contains(e.NewTextValue.ToLower().Trim()));
					articleListView.ItemsSource = new ThreeColumnList<Article>(articleList.ToList()).ModelPairs;
					break;
				case 3:
					activeIngredientListView.ItemsSource = null;
					IEnumerable<Model.SpecificationAttributeOption> activeIngredientList = activeIngredients.Where(c => c.Name.ToLower().Contains(e.NewTextValue.ToLower().Trim()));
					activeIngredientListView.ItemsSource = new ThreeColumnList<Model.SpecificationAttributeOption>(activeIngredientList.ToList()).ModelPairs;
					break;
				case 4:
					productListView.ItemsSource = null;
					// Products match on their lowercase name property. The matches are wrapped in
					// a new ObservableCollection, the same type GetProducts passes to
					// TwoColumnList.
					IEnumerable<Product> productList = products.Where(c => c.name.ToLower().Contains(e.NewTextValue.ToLower().Trim()));
					ObservableCollection<Product> p = new ObservableCollection<Product>(productList);
					productListView.ItemsSource = new TwoColumnList<Product>(p).ModelPairs;
					break;
				case 5:
					registrantListView.ItemsSource = null;
					// Registrants match on Name and are shown again with three per row, like the
					// unfiltered list.
					IEnumerable<Model.Manufacturer> registrantList = registrants.Where(c => c.Name.ToLower().Contains(e.NewTextValue.ToLower().Trim()));
					registrantListView.ItemsSource = new ThreeColumnList<Model.Manufacturer>(registrantList.ToList()).ModelPairs;
					break;
			}
		}
	}
}
