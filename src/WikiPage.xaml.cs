/*
 * Each time the page appears, it fetches knowledge-base categories for the current language from a
 * remote API while a loading dialog is shown. It stamps each category with the constructor's
 * product category id, gives it a rotating background color and binds the list to the view.
 * Tapping a category logs an analytics event and opens either a nutrient page or an article list.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;
using Microsoft.Azure.Mobile.Analytics;
using Newtonsoft.Json;
using Flurl;
using Flurl.Http;
using Solritra.Common;

namespace Solritra
{
	public partial class WikiPage : BasePage
	{
        /// <summary>
        /// Product category from the caller; its id is copied onto every wiki category and its name
        /// goes into analytics.
        /// </summary>
        Category category;
		public WikiPage(Category category)
		{
			InitializeComponent();

            this.category = category;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Not awaited and runs on every appearance, so returning to the page refetches; errors
            // are caught inside.
            GetCategories();
        }

        async Task GetCategories()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                var json = await "https://b2b.example/api/wiki/".AppendPathSegment("categories")
                                                           .SetQueryParams(new { fromProduct = true, Config.LanguageID })
                                                               .GetStringAsync();

                var result = JsonConvert.DeserializeObject<List<WikiCategory>>(json);

                for (int i = 0; i < result.Count; i++)
                {
                    result[i].ProductCategoryId = category.id;

                    // Color follows the previous item's: first gets #0261A5, then #037F85, then
                    // #DBDCE0, which falls to default, so four items get #0261A5, #037F85,
                    // #DBDCE0, #0261A5.
                    switch (i > 0 ? result[i - 1].BackgroundColor : string.Empty)
                    {
                        case "#0261A5":
                            result[i].BackgroundColor = "#037F85";
                            break;

                        case "#037F85":
                            result[i].BackgroundColor = "#DBDCE0";
                            break;

                        default:
                            result[i].BackgroundColor = "#0261A5";
                            break;
                    }
                }

                // An empty response keeps the previous ItemsSource.
                if (result.Count > 0)
                    categoryListView.ItemsSource = result;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                // Runs on success or failure, so the dialog always closes.
                UserDialogs.Instance.HideLoading();
            }
        }

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            WikiCategory wikiCategory = e.Item as WikiCategory;

            // Items with Id 0 do nothing when tapped.
            if (wikiCategory.Id == 0) return;

            Analytics.TrackEvent("KB View Catalogue", new System.Collections.Generic.Dictionary<string, string>
            {
                { "Tab", "Crop" },
                { "Crop", category.name },
                { "Crop KB Category", wikiCategory.Name }
			});

            wikiCategory.ProductCategoryId = category.id;

            // Id 3 opens nutrients for the product category rather than the tapped category's
            // articles.
            if (wikiCategory.Id == 3)
                Navigation.PushAsync(new NutrientPage(category));
            else
                Navigation.PushAsync(new ArticleListPage(wikiCategory));
        }
	}
}
