/*
 * Builds the page's view tree in code: a two-option tab, a hidden horizontally scrolling
 * six-option sub-tab, a search area, and lists that all start hidden, then a footer below.
 */
using SegmentedControl.FormsPlugin.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Solritra.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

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

        /// <summary>
        /// Resolves a localization key by calling the markup extension directly with no service
        /// provider.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Searching by button or keyboard both go through OnSearch.
        /// </summary>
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
            subTabLayout = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = subTabContent, IsVisible = false };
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
            searchFilterListView.ItemTemplate = LoadFilterTemplate();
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
                ItemTemplate = CreateCropTemplate(),
                Footer = new Label { HeightRequest = 0, BackgroundColor = Color.White }
            };
            contentLayout.Children.Add(cropListView);

            subSearchBarFrame = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["GreenButton"],
                Padding = new Thickness(1),
                IsVisible = false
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
                ItemTemplate = new DataTemplate(new ArticleItemTemplate().LoadDataTemplate),
                Footer = new Label { BackgroundColor = Color.Transparent, HeightRequest = 0 }
            };
            contentLayout.Children.Add(articleListView);

            activeIngredientListView = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false,
                ItemTemplate = CreateActiveIngredientTemplate(),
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
                ItemTemplate = new DataTemplate(new ProductItemTemplate().LoadDataTemplate),
                Footer = noProductLabel
            };
            contentLayout.Children.Add(productListView);

            registrantListView = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false,
                ItemTemplate = new DataTemplate(CreateRegistrantCell),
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
    }
}
