/*
 * Shows the articles of one wiki category. Each time the page appears, it requests the category's
 * articles from a web API, deserializes the JSON list, and fills a count label and a list view. A
 * loading dialog covers the request, and any error goes to the base page's HandleException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Solritra.Common;
using Solritra.Translation;
using Xamarin.Forms;

namespace Solritra
{
    public partial class ArticleListPage : BasePage
    {
        /// <summary>
        /// Set by the constructor and read by GetArticles to build the request's query.
        /// </summary>
        private WikiCategory wikiCategory;

        public ArticleListPage(WikiCategory wikiCategory)
        {
            InitializeComponent();
            Title = wikiCategory.Name;
            this.wikiCategory = wikiCategory;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so OnAppearing returns while the request is still running. Errors are
            // caught inside GetArticles itself.
            GetArticles();
        }

        private async Task GetArticles()
        {
            try
            {
                UserDialogs.Instance.ShowLoading();

                var result = await "https://b2b.shop.example/api/wiki/"
                            .AppendPathSegment("articles")
                            .SetQueryParams(new
                            {
                                product_category_id = wikiCategory.Id,
                                parent_id = wikiCategory.ProductCategoryId,
                                language_id = Config.LanguageID
                            })
                            .GetStringAsync();

                var response = JsonConvert.DeserializeObject<List<Article>>(result);
                if (response.Count > 0)
                {
                    totalLabel.Text = $"{response.Count} {AppResources.ArticlesFound}";
                    articleListView.ItemsSource = new ThreeColumnList<Article>(response).ModelPairs;
                }
                else
                {
                    // An empty list leaves articleListView's ItemsSource as it was and only
                    // changes the label.
                    totalLabel.Text = $"{AppResources.ThereIsNo} {AppResources.ArticlesFound}";
                }

            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                // Runs in finally so the loading dialog closes on success and after any caught
                // exception.
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
