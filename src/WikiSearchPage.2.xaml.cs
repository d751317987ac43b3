using AsNum.XFControls;
using FFImageLoading.Forms;
using Plugin.CurrentActivity;
using Plugin.Settings;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SegmentedControl.FormsPlugin.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Solritra.Models;
using Solritra.Service;
using Solritra.Common;
using Solritra.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Solritra.Common.ImageButton;

namespace Solritra
{
    public partial class WikiSearchPage : BasePage
    {
        private CustomSegmentedControl tab;
        private ScrollView subTabLayout;
        private CustomSegmentedControl subTab;
        private StackLayout searchLayout;
        private SearchBar mainSearchBar;
        private ListView searchFilterListView;
        private ListView cropListView;
        private Frame subSearchBarFrame;
        private SearchBar subSearchBar;
        private ListView articleListView;
        private ListView activeIngredientListView;
        private ListView productListView;
        private Label noProductLabel;
        private ListView registrantListView;
        private Footer footer;

        public void Trainingpage()
        {
            Navigation.PushAsync(new Trainer.EDTrainerListPage());
        }

        public LastSearchItem selectedLastSearch;
        public KnowledgeEntry selectedResult;
        public WikiSearchPage(string pSearch = null, LastSearchItem selectedLastSearch = null)
        {

            InitializeComponent();
            // Result views start hidden until a search selects the one to show.
            subSearchBarFrame.IsVisible =
                        articleListView.IsVisible =
                        activeIngredientListView.IsVisible =
                        productListView.IsVisible =
                        registrantListView.IsVisible = false;
            this.selectedLastSearch = selectedLastSearch;
            // Templates are cleared here and assigned per search type once results are filtered.
            articleListView.ItemTemplate =
                activeIngredientListView.ItemTemplate =
                productListView.ItemTemplate =
                registrantListView.ItemTemplate = null;
            // pSearch may be null. In that case the last search is restored as it stands.
            RestoreLastSearch(pSearch);
        }

        /// <summary>
        /// Resolves a translation key in code through the same extension XAML uses.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void InitializeComponent()
        {
            Title = Translate("KnowledgeBase");
            NavigationPage.SetBackButtonTitle(this, "");

            var pageLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(0)
            };

            var contentLayout = new StackLayout
            {
                Style = (Style)Application.Current.Resources["PageStyle"],
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            tab = new CustomSegmentedControl();
            tab.Children.Add(new SegmentedControlOption { Text = Translate("Search") });
            tab.Children.Add(new SegmentedControlOption { Text = Translate("Catalog") });
            contentLayout.Children.Add(tab);

            subTab = new CustomSegmentedControl { WidthRequest = 800 };
            subTab.Children.Add(new SegmentedControlOption { Text = Translate("Crop") });
            subTab.Children.Add(new SegmentedControlOption { Text = Translate("Pest") });
            subTab.Children.Add(new SegmentedControlOption { Text = Translate("Disease") });
            subTab.Children.Add(new SegmentedControlOption { Text = Translate("ActiveIngredient") });
            subTab.Children.Add(new SegmentedControlOption { Text = Translate("Product") });
            subTab.Children.Add(new SegmentedControlOption { Text = Translate("Registrant") });

            var subTabContent = new StackLayout();
            subTabContent.Children.Add(subTab);
            subTabContent.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 6 });
            subTabLayout = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = subTabContent };
            contentLayout.Children.Add(subTabLayout);

            searchLayout = new StackLayout();

            mainSearchBar = new SearchBar { Text = "", BackgroundColor = Color.White, HeightRequest = 44 };
            mainSearchBar.SearchButtonPressed += OnSearch;
            searchLayout.Children.Add(new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["GreenButton"],
                Padding = new Thickness(1),
                HasShadow = true,
                Content = mainSearchBar
            });

            searchLayout.Children.Add(new Label { Text = Translate("SearchIn") });

            searchFilterListView = new ListView
            {
                RowHeight = 120,
                SeparatorVisibility = SeparatorVisibility.None
            };
            searchFilterListView.ItemSelected += Handle_ItemSelected;
            searchFilterListView.ItemTemplate = new DataTemplate(new SearchFilterItemTemplate { root = this }.LoadDataTemplate);
            searchFilterListView.Footer = new Label { HeightRequest = 0, BackgroundColor = Color.Transparent };
            searchLayout.Children.Add(searchFilterListView);

            var searchButton = new CustomButton
            {
                Style = (Style)Application.Current.Resources["SubmitButton"],
                Text = Translate("Search")
            };
            searchButton.Clicked += OnSearch;
            searchButton.BorderWidth = 0;
            searchLayout.Children.Add(searchButton);
            contentLayout.Children.Add(searchLayout);

            cropListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                IsVisible = false,
                ItemTemplate = new DataTemplate(new CropItemTemplate { root = this }.LoadDataTemplate),
                Footer = new Label { HeightRequest = 0, BackgroundColor = Color.White }
            };
            contentLayout.Children.Add(cropListView);

            subSearchBarFrame = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["GreenButton"],
                Padding = new Thickness(1)
            };
            subSearchBar = new SearchBar { Placeholder = Translate("Search"), Text = "" };
            subSearchBar.TextChanged += SubSearchBar_TextChanged;
            subSearchBar.BackgroundColor = Color.White;
            subSearchBarFrame.Content = subSearchBar;
            contentLayout.Children.Add(subSearchBarFrame);

            articleListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                ItemTemplate = new DataTemplate(new ArticleItemTemplate { root = this }.LoadDataTemplate),
                Footer = new Label { BackgroundColor = Color.Transparent, HeightRequest = 0 }
            };
            contentLayout.Children.Add(articleListView);

            activeIngredientListView = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false,
                ItemTemplate = new DataTemplate(new ActiveIngredientItemTemplate { root = this }.LoadDataTemplate),
                Footer = new Label { BackgroundColor = Color.Transparent, HeightRequest = 0 }
            };
            contentLayout.Children.Add(activeIngredientListView);

            noProductLabel = new Label { Text = Translate("NoResultFound") };
            productListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 290,
                IsVisible = false,
                ItemTemplate = new DataTemplate(new ProductItemTemplate { root = this }.LoadDataTemplate),
                Footer = noProductLabel
            };
            contentLayout.Children.Add(productListView);

            registrantListView = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false,
                ItemTemplate = new DataTemplate(new RegistrantItemTemplate { root = this }.LoadDataTemplate),
                Footer = new Label { BackgroundColor = Color.Transparent, HeightRequest = 0 }
            };
            contentLayout.Children.Add(registrantListView);

            pageLayout.Children.Add(contentLayout);

            footer = new Footer();
            var footerLayout = new StackLayout { IsClippedToBounds = true };
            footerLayout.Children.Add(footer);
            pageLayout.Children.Add(footerLayout);

            Content = pageLayout;
        }

        protected override void OnAppearing()
        {
            LanguageManager.Language = language;
            UserManager.LoadUser();
            NavigationPage.SetHasNavigationBar(masterpage, false);
            MessagingCenter.Send(this, "LoginStatusChanged");
            // The pest download starts only when a value for NoOfPests is already stored in
            // settings.
            if (CrossSettings.Current.GetValueOrDefault(Constants.NoOfPests, null) != null)
            {
                var result = CrossSettings.Current.GetValueOrDefault(Constants.NoOfPests, null);
                // The download is not awaited, so OnAppearing returns before it finishes.
                _=DownloaderServices.DownloadStringWKATranslateAndPopulateAsync(result, Constants.DownloadStringWKACallback);
            }
        }

        private void OnSearch(object sender, EventArgs e)
        {
            RestoreLastSearch();
        }

        public void OnAddLastSearch(string sender, EventArgs value = null)
        {
            // The online fetch runs first, but the history entry below is added whether or not a
            // connection exists.
            Addendum_OnAddLastSearch(sender, value);

            // An empty or null sender falls back to the main search bar text.
            string text = !string.IsNullOrEmpty(sender) ? sender : mainSearchBar.Text;
            LastSearchManager.AddSearchHistory(text);
        }

        /// <summary>
        /// If the user does not have internet connection, then it will not allow him to do
        /// searches.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="value"></param>
        void Addendum_OnAddLastSearch(string sender, EventArgs value = null)
        {

            // The current-activity plugin is initialised before its AppContext is passed to the
            // connectivity check.
            CrossCurrentActivity.Current.Init();
            if (DependencyService.Get<IInternetAccess>().InternetAccessAvailable(CrossCurrentActivity.Current.AppContext))
            {
                // The loading frame is shown only when online. Offline searches start no download
                // and show nothing.
                MoveToChildById("loadingFrame", true);

                string text = !string.IsNullOrEmpty(sender) ? sender : mainSearchBar.Text;

                // The task is discarded, so results arrive only through the callback.
                _ = DownloaderServices.DownloadString(
                    Constants.DownloadStringCallback,
                    text,
                    SplatService.Instance.Services.GetService<IUakariProviderEndPoints>().NO_OF_PESTS,
                    SplatService.Instance.Services.GetService<IUakariProviderEndPoints>().URL);
            }
        }
    

        void SubSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A change between two single spaces carries no new filter text, so the list is left
            // as it is.
            if (e.OldTextValue == " " && e.NewTextValue == " ")
                return;
            // The text is trimmed and lowercased, and each name is lowercased too, so matching
            // ignores case: "ure" matches "Urea".
            var text = subSearchBar.Text.Trim().ToLower();
            bool isEnglish = LanguageManager.Language == Solritra.Language.English;
            var result = new List<KnowledgeEntry>();

            //If the target list is not null/empty, it means the search result was there from
            //prior..
            if (this.targetList != null)
            {
                foreach (var item in this.targetList)
                {
                    // Null entries are skipped so that reading Name below does not fail.
                    if (item == null)
                    {
                        continue;

                    }
                    var name = item.Name.ToLower();

                    //filter only if:
                    // 1) the search is empty. all categores match.
                    if (text == null || text == "")
                        result.Add(item);
                    // 2) the search text matches the name of the material.
                    else if (name.Contains(text))
                        result.Add(item);
                }

                // Only English results are sorted by name. Other languages keep the order of
                // targetList.
                if (isEnglish)
                    result = result.OrderBy(s => s.Name).ToList();

                // The template is chosen once for the current searchType. A type not listed in the
                // switch leaves every list view unchanged.
                ItemTemplateLoader dataTemplate = EntryItems.GetListViewTemplate(this.searchType, isDownload: true);


                switch (this.searchType)
                {
                    case Constants.ARTICLES:
                        articleListView.ItemTemplate = dataTemplate;
                        articleListView.ItemsSource = result;
                        // Height is 120 per row, so 5 results give 600 and no results give 0,
                        // which collapses the list.
                        articleListView.HeightRequest = result.Count * 120;
                        break;
                    case Constants.ACTIVEINGREDIENTS:
                        activeIngredientListView.ItemTemplate = dataTemplate;
                        activeIngredientListView.ItemsSource = result;
                        activeIngredientListView.HeightRequest = result.Count * 120;
                        break;
                    case Constants.PRODUCTS:
                        productListView.ItemTemplate = dataTemplate;
                        productListView.ItemsSource = result;
                        productListView.HeightRequest = result.Count * 120;
                        break;
                    case Constants.REGISTRANTS:
                        registrantListView.ItemTemplate = dataTemplate;
                        registrantListView.ItemsSource = result;
                        registrantListView.HeightRequest = result.Count * 120;
                        break;
                }
            }

        }

        void FilterClicked(object sender, EventArgs e)
        {
            (sender as Frame).BackgroundColor = Color.FromHex("#57880C");

            var currIndex = searchFilterListView.SelectedItem;
            var category = "All";
            // The selected filter is mapped to a category constant. Anything unmatched stays
            // "All".
            if (currIndex == "Article")
                category = Constants.ARTICLES;
            if (currIndex == "Trends")
                category = Constants.TRENDS;
            else if (currIndex == "Product")
                category = Constants.PRODUCTS;
            else if (currIndex == "ActiveIngredient")
                category = Constants.ACTIVEINGREDIENTS;
            else if (currIndex == "Registrant")
                category = Constants.REGISTRANTS;

            // The category is stored in settings before RestoreLastSearch runs.
            CrossSettings.Current.AddOrUpdateValue(Constants.SearchType, category);
            // All result views are hidden first, so only the view restored for the new category
            // becomes visible.
            subSearchBarFrame.IsVisible =
                        articleListView.IsVisible =
                        activeIngredientListView.IsVisible =
                        productListView.IsVisible =
                        registrantListView.IsVisible = false;
            // The filter list stays visible only while searchLayout has more than two children.
            searchFilterListView.IsVisible = searchLayout.Children.Count > 2;
            RestoreLastSearch(mainSearchBar.Text);
        }
    }
}
