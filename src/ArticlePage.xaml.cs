/*
 * Shows a wiki article with tabs for its solutions. The constructor stores the article and sets
 * the title. Each time the page appears, ShowArticle loads the article HTML and image, fetches the
 * solution mappings from a web API, and builds a row of top tabs plus an optional row of sub-tabs.
 * The tab handlers swap the web view HTML and the active ingredient list, using two dictionaries
 * keyed by solution name that are filled during loading. Tapping an ingredient opens a product
 * listing for that ingredient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solritra.Common;
using Solritra.Model;
using Solritra.Translation;
using SegmentedControl.FormsPlugin.Abstractions;
using Microsoft.Azure.Mobile.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;

namespace Solritra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlePage : BasePage
    {
        Article article;
        /// <summary>
        /// Maps each solution type name to its active ingredients. It stays null until a load
        /// assigns it, and ShowArticle uses that to skip loading on later appearances.
        /// </summary>
        Dictionary<string, List<SpecificationAttributeOption>> activeIngredientList;
        /// <summary>
        /// Maps each solution type name to its description HTML. Add throws on a duplicate name,
        /// and the catch in ShowArticle handles that.
        /// </summary>
        Dictionary<string, string> solutionDescriptionList = new Dictionary<string, string>();
        SegmentedControl.FormsPlugin.Abstractions.SegmentedControl solutionSegmentControl;
        SegmentedControl.FormsPlugin.Abstractions.SegmentedControl subSolutionSegmentControl;

        public ArticlePage(Article article, string title = "")
        {
            InitializeComponent();

            // An empty title shows the article's own title and keeps the category image. Any other
            // title replaces it and hides the image.
            if (title == "")
            {
                this.Title = article.Title;
            }
            else
            {
                this.categoryImage.IsVisible = false;
                this.Title = title;
            }

            this.article = article;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            ShowArticle();
        }

        /// <summary>
        /// This is async void, so exceptions cannot reach a caller; the try/catch here handles them
        /// all.
        /// </summary>
        async void ShowArticle()
        {
            try
            {
                // The loading indicator is shown before the guard because the finally block hides
                // it on every exit, including the early return.
                UserDialogs.Instance.ShowLoading();

                if (activeIngredientList != null)
                    return;

                var htmlSource = new HtmlWebViewSource();
                htmlSource.Html = article.Content;
                contentWebView.Source = htmlSource;

                categoryImage.Source = article.Image.src;

                var json = await "https://api.agri.example/api/wiki/article"
                                        .AppendPathSegment("solutions")
                                        .SetQueryParams(new { id = article.Id, lid = Config.LanguageID })
                                        .GetStringAsync();

                var mappings = JsonConvert.DeserializeObject<List<ArticleSolutionMappings>>(json);

                activeIngredientList = new Dictionary<string, List<SpecificationAttributeOption>>();
                solutionSegmentControl = new SegmentedControl.FormsPlugin.Abstractions.SegmentedControl();
                subSolutionSegmentControl = new SegmentedControl.FormsPlugin.Abstractions.SegmentedControl();

                // Segment 0 is always Details, which is why both handlers treat index 0 as the
                // article content.
                solutionSegmentControl.Children.Add(new SegmentedControlOption() { Text = AppResources.Details });

                foreach (var mapping in mappings)
                {
                    // A mapping with a parent adds its parent as a top tab only once, and adds
                    // itself as a sub-tab whose ClassId holds the parent name. For example,
                    // mappings A and B under parent P give one top tab P and two sub-tabs, A and
                    // B.
                    if (mapping.SolutionType.ParentSolutionType !=null)
                    {
                        if ( solutionSegmentControl.Children.FirstOrDefault(s => s.Text == mapping.SolutionType.ParentSolutionType.Name) == null)
                        {
                            solutionSegmentControl.Children.Add(new SegmentedControlOption() { Text = mapping.SolutionType.ParentSolutionType.Name });
                        }

                        subSolutionSegmentControl.Children.Add(new SegmentedControlOption() { ClassId = mapping.SolutionType.ParentSolutionType.Name, Text = mapping.SolutionType.Name });
                    }
                    else
                    {
                        solutionSegmentControl.Children.Add(new SegmentedControlOption() { Text = mapping.SolutionType.Name });
                    }

                    // Both dictionaries are keyed by the mapping's own name, so a parent-only tab
                    // such as P has no entry in either.
                    activeIngredientList.Add(mapping.SolutionType.Name, mapping.SolutionActiveIngredients);
                    solutionDescriptionList.Add(mapping.SolutionType.Name, mapping.Description);
                }

                solutionSegmentControl.ValueChanged += SolutionTab_ValueChanged;
                tabLayout.Children.Add(solutionSegmentControl);

                // The sub-tab row is attached only when at least one mapping had a parent.
                if (subSolutionSegmentControl.Children.Count > 0)
                {
                    subSolutionSegmentControl.ValueChanged += SubSolutionTab_ValueChanged;
                    subTabLayout.Children.Add(subSolutionSegmentControl);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, "Error");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        private void SolutionTab_ValueChanged(object sender, EventArgs e)
        {
            // The defaults here suit a solution tab; the Details branch below overrides them.
            categoryImage.IsVisible = false;
            recommendedSolutionsLabel.IsVisible = true;
            activeIngredientListView.IsVisible = true;
            subTabLayout.IsVisible = true;

            if (solutionSegmentControl.SelectedSegment == 0)
            {
                categoryImage.IsVisible = true;
                contentWebView.IsVisible = true;
                // The article HTML is reloaded because solution tabs replace the web view source.
                contentWebView.Source = new HtmlWebViewSource { Html = article.Content };
                activeIngredientListView.IsVisible = false;
                recommendedSolutionsLabel.IsVisible = false;
                subTabLayout.IsVisible = false;
            }
            else if (solutionDescriptionList.ContainsKey(solutionSegmentControl.Children[solutionSegmentControl.SelectedSegment].Text))
            {
                // Only mappings without a parent reach this branch. Parent tabs fail the
                // ContainsKey check and get their content from the sub-tab call below.
                contentWebView.Source = new HtmlWebViewSource { Html = solutionDescriptionList[solutionSegmentControl.Children[solutionSegmentControl.SelectedSegment].Text] };
                activeIngredientListView.ItemsSource = activeIngredientList[solutionSegmentControl.Children[solutionSegmentControl.SelectedSegment].Text];
            }

            // This re-checks the selected sub-tab against the newly selected parent, so a sub-tab
            // of that parent is selected, or the row is hidden when the parent has none.
            if (subSolutionSegmentControl.Children.Count > 0)
            {
                SubSolutionTab_ValueChanged(subSolutionSegmentControl, null);
            }
        }

        private void SubSolutionTab_ValueChanged(object sender, EventArgs e)
        {
            // When Details is selected, sub-tabs have no content to show.
            if (solutionSegmentControl.SelectedSegment == 0)
            {
                return;
            }

            SegmentedControl.FormsPlugin.Abstractions.SegmentedControl control = sender as SegmentedControl.FormsPlugin.Abstractions.SegmentedControl;
            // This is the sub-tab currently selected, which may still belong to the previously
            // chosen parent.
            SegmentedControlOption segment = control.Children[control.SelectedSegment];

            // If the selected sub-tab belongs to another parent, the parent's first sub-tab is
            // selected instead; the whole row is hidden only when the parent has no sub-tab.
            if (segment.ClassId != solutionSegmentControl.Children[solutionSegmentControl.SelectedSegment].Text)
            {
                segment = control.Children.FirstOrDefault(s => s.ClassId == solutionSegmentControl.Children[solutionSegmentControl.SelectedSegment].Text);
                if (segment == null)
                {
                    subTabLayout.IsVisible = false;
                    return;
                }
                // Setting SelectedSegment may itself raise ValueChanged; the handler then finds a
                // matching ClassId and simply loads the same content.
                control.SelectedSegment = control.Children.IndexOf(segment);
            }

            // The sub-tab text is the mapping name, so it keys both dictionaries filled in
            // ShowArticle.
            contentWebView.Source = new HtmlWebViewSource { Html = solutionDescriptionList[segment.Text] };
            activeIngredientListView.ItemsSource = activeIngredientList[segment.Text];
        }

        void AI_Tapped(object sender, ItemTappedEventArgs e)
        {
            var ai = e.Item as SpecificationAttributeOption;

            // An ingredient with Id 0 opens nothing.
            if (ai.Id == 0)
            {
                return;
            }

            Analytics.TrackEvent("AI Clicked", new Dictionary<string, string>() { { "Name", ai.Name} });
            // The listing page receives a single-item list holding this ingredient's Id.
            Navigation.PushAsync(new ProductListingPage(new List<int>() { ai.Id }));
        }
    }

    /// <summary>
    /// Holds the article data this page reads: the Title, the Content HTML, Image.src for the
    /// category image, and the Id that is sent as the id query parameter.
    /// </summary>
    public class Article
    {
        public int Id {get;set;}
        public int WikiCategoryId {get;set;}
        public string Title {get;set;}
        public string Content {get;set;}
        public JsonImage Image {get;set;}
        public bool Published { get; set; }
        public DateTime CreatedOnUtc {get; set;}
        public List<ArticleCropMapping> CropMappings {get;set;}
        public string Crop { get; set; }
    }
}
