/*
 * Shows the results of a wiki search in one of four list views, picked by the model's selected
 * search type. The constructor hides every list, then reveals only the one for that type and binds
 * it to the model's matching collection, wrapped in a ThreeColumnList whose ModelPairs become the
 * items.
 */
using Solritra.Common;
using Solritra.Model;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Solritra
{
    public partial class WikiSearchDetailPage : BasePage
    {
        public WikiSearchDetailPage (WikiSearchModel model)
        {
            // The list views come from the XAML, so this call must come before any of them is
            // touched.
            InitializeComponent();
            // Hiding all four first means each case only needs to reveal its own list, and Product
            // or any unmatched type leaves none visible.
            categoryListView.IsVisible = false;
            articleListView.IsVisible = false;
            activeIngredientListView.IsVisible = false;
            registrantListView.IsVisible = false;

            switch (model.SelectedType)
            {
                case WikiSearchModel.SearchType.Crop:
                    categoryListView.IsVisible = true;
                    categoryListView.ItemsSource = new ThreeColumnList<Category>(model.Categories).ModelPairs;
                    break;
                // Pest and Disease share articleListView and differ only in which collection feeds
                // it.
                case WikiSearchModel.SearchType.Pest:
                    articleListView.IsVisible = true;
                    articleListView.ItemsSource = new ThreeColumnList<Article>(model.Pests).ModelPairs;
                    break;
                case WikiSearchModel.SearchType.Disease:
                    articleListView.IsVisible = true;
                    articleListView.ItemsSource = new ThreeColumnList<Article>(model.Diseases).ModelPairs;
                    break;
                case WikiSearchModel.SearchType.ActiveIngredient:
                    activeIngredientListView.IsVisible = true;
                    activeIngredientListView.ItemsSource = new ThreeColumnList<SpecificationAttributeOption>(model.ActiveIngredients).ModelPairs;
                    break;
                case WikiSearchModel.SearchType.Registrant:
                    registrantListView.IsVisible = true;
                    registrantListView.ItemsSource = new ThreeColumnList<Manufacturer>(model.Registrants).ModelPairs;
                    break;
                // Product shows no list.
                case WikiSearchModel.SearchType.Product:
                    break;
                default:
                    break;
            }
        }
    }
}
