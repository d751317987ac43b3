/*
 * Fills the search result page's active ingredient, product and registrant sections, and handles
 * two of its "view more" taps. GetActiveIngredients loads ingredient options by id and, if any
 * come back, calls GetProductsByActiveIngredients. That method in turn gathers the products'
 * manufacturer ids and calls GetRegistrant. Each step stores its list on the shared searchModel,
 * binds its list view and hides its "none" label only when results exist. PrepareArticleModel
 * separately flattens articles into one entry per crop mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Flurl.Http;
using Solritra.Model;
using Solritra.Common;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Xaml;
using Microsoft.Azure.Mobile.Analytics;
using Flurl;

namespace Solritra
{
	public partial class WikiSearchResultPage : BasePage
	{
		/// <summary>
		/// Logs the tap and then opens a listing of whatever searchModel.Products last held, which
		/// GetProductsByActiveIngredients sets.
		/// </summary>
		private void OnProduct(object sender, EventArgs e)
		{
			string eventName = "View More Clicked";
			Dictionary<string, string> properties = new Dictionary<string, string>();
			properties.Add("Source", "KB Search Product");
			properties.Add("Keyword", searchModel.Keyword);
			Analytics.TrackEvent(eventName, properties);

			this.Navigation.PushAsync(new ProductListingPage(searchModel.Products));
		}

		private void OnRegistrant(object sender, EventArgs e)
		{
			string eventName = "View More Clicked";
			Dictionary<string, string> properties = new Dictionary<string, string>();
			properties.Add("Source", "KB Search Registrant");
			properties.Add("Keyword", searchModel.Keyword);
			Analytics.TrackEvent(eventName, properties);

			// SelectedType is set on the shared model before it is handed to the detail page, so
			// that page receives the registrant choice with the model.
			searchModel.SelectedType = WikiSearchModel.SearchType.Registrant;
			this.Navigation.PushAsync(new WikiSearchDetailPage(searchModel));
		}

		/// <summary>
		/// Returns one copy per crop mapping, carrying that mapping's image and crop name. For
		/// example, an article with two mappings yields two entries, and an article with no
		/// mappings yields none. Every copy still holds the full CropMappings list.
		/// </summary>
		public static List<Article> PrepareArticleModel(List<Article> articles)
		{
			List<Article> articlesWithImages = new List<Article>();
			foreach (Article article in articles)
			{
				foreach (ArticleCropMapping mapping in article.CropMappings)
				{
					Article copy = new Article();
					copy.Id = article.Id;
					copy.Title = article.Title;
					copy.Content = article.Content;
					copy.Image = mapping.Image;
					copy.Crop = mapping.Crop.name;
					copy.CropMappings = article.CropMappings;
					copy.CreatedOnUtc = article.CreatedOnUtc;
					copy.Published = article.Published;
					articlesWithImages.Add(copy);
				}
			}

			return articlesWithImages;
		}

		private async Task GetActiveIngredients(List<int> activeIngredientIds)
		{
			string ingredientIds = string.Join(",", activeIngredientIds);
			// Ids are sent as one comma-joined string, e.g. [4, 9, 12] becomes "4,9,12";
			// NameOnly keeps a null parameter in the query as a bare "name" rather than dropping
			// it.
			string response = await "https://b2b.shop.example/api/".AppendPathSegment("activeingredient").SetQueryParams(new { language_id = Config.LanguageID, ids = ingredientIds }, Flurl.NullValueHandling.NameOnly).WithOAuthBearerToken(Config.AccessToken).GetStringAsync();
			searchModel.ActiveIngredients = JsonConvert.DeserializeObject<List<SpecificationAttributeOption>>(response);

			// "View all" shows only above three options. The height and bindings change only when
			// something was found, so an empty result leaves the "none" label showing and stops
			// the product and registrant lookups.
			viewAllAiLabel.IsVisible = searchModel.ActiveIngredients.Count > 3;
			if (searchModel.ActiveIngredients.Count > 0)
			{
				activeIngredientListView.HeightRequest = activeIngredientListView.RowHeight + HEADER_HEIGHT;
				activeIngredientListView.ItemsSource = new ThreeColumnList<SpecificationAttributeOption>(searchModel.ActiveIngredients).ModelPairs;
				noAiLabel.IsVisible = false;
				noAiLabel.HeightRequest = 0;
				await GetProductsByActiveIngredients(activeIngredientIds);
			}
		}
		private async Task GetProductsByActiveIngredients(List<int> specOptionIds)
		{
			string ingredientIds = string.Join(",", specOptionIds);
			// Asking for manufacturer_ids in fields is what lets the registrant lookup below read
			// p.ManufacturerIds.
			string response = await "https://b2b.shop.example/api/products".AppendPathSegment("activeingredient").SetQueryParams(new { ids = ingredientIds, fields = product_fields + ",manufacturer_ids", use_specification_attribute_option_id = 1 }, Flurl.NullValueHandling.NameOnly).WithOAuthBearerToken(Config.AccessToken).GetStringAsync();
			JObject productsJsonObject = JsonConvert.DeserializeObject<JObject>(response);
			// The response is an object whose "products" property holds the product array.
			searchModel.Products = JsonConvert.DeserializeObject<ObservableCollection<Product>>(productsJsonObject["products"].ToString());

			// The threshold here is two, not three, matching the two-column list.
			viewAllProductLabel.IsVisible = searchModel.Products.Count > 2;
			if (searchModel.Products.Count > 0)
			{
				productListView.HeightRequest = productListView.RowHeight + HEADER_HEIGHT; 
				foreach (Product p in searchModel.Products)
				{
					PrepareProductModel(p);
				}
				productListView.ItemsSource = new TwoColumnList<Product>(searchModel.Products).ModelPairs;
				noProductLabel.IsVisible = false;
				noProductLabel.HeightRequest = 0;

				// Ids are flattened without removing duplicates, so products with [1, 2] and [2]
				// give [1, 2, 2].
				List<int> manufacturerIds = searchModel.Products.SelectMany(p => p.ManufacturerIds).ToList();
				await GetRegistrant(manufacturerIds);
			}
		}
		private async Task GetRegistrant(List<int> manufacturerIds = null)
		{
			// With ids, keyword is an empty string so the lookup goes by id. Called with no
			// argument, ids stays null and the search uses searchModel.Keyword instead.
			string ids = manufacturerIds != null ? string.Join(",", manufacturerIds) : null;
			string keyword = ids != null ? "" : searchModel.Keyword;
			string response = await "https://b2b.shop.example/api/config".AppendPathSegment("manufacturers").SetQueryParams(new { ids = ids, keyword = keyword, language_id = Config.LanguageID }, Flurl.NullValueHandling.NameOnly).WithOAuthBearerToken(Config.AccessToken).GetStringAsync();
			searchModel.Registrants = JsonConvert.DeserializeObject<List<Manufacturer>>(response);

			// Same rule as the ingredients: "View all" shows above three, and the list appears
			// only when at least one registrant came back.
			viewAllRegistrantLabel.IsVisible = searchModel.Registrants.Count > 3;
			if (searchModel.Registrants.Count > 0)
			{
				registrantListView.HeightRequest = registrantListView.RowHeight + HEADER_HEIGHT;
				registrantListView.ItemsSource = new ThreeColumnList<Manufacturer>(searchModel.Registrants).ModelPairs;
				noRegistrantLabel.IsVisible = false;
				noRegistrantLabel.HeightRequest = 0;
			}
		}
	}
}
