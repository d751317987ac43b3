/*
 * Splits a flat list into rows of three and pads a short last row with new default instances of T.
 * Each row's tap command opens a page chosen by the footer's selected tab and by the exact runtime
 * type of the tapped item. Taps on items whose id is zero (or null for products) are ignored. In
 * the KB tab most branches also log an analytics event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Azure.Mobile.Analytics;
using Solritra.Model;
using Xamarin.Forms;

namespace Solritra
{
    /// <summary>
    /// Arrange the list of models into rows of three.
    /// Each item represents a row with three columns
    /// </summary>
    public class ThreeColumnList<T>
    {
        /// <summary>
        /// The source list, kept by reference and read only once, in the constructor.
        /// </summary>
        public List<T> AllModels { get; set; }
        /// <summary>
        /// Built once in the constructor; later changes to AllModels are not reflected here.
        /// </summary>
        public ObservableCollection<ModelPair> ModelPairs { get; set; }

        public ThreeColumnList(List<T> allModels)
        {
            AllModels = allModels;
            ModelPairs = new ObservableCollection<ModelPair>();
            CreateModelPairs();
        }

        /// <summary>
        /// Example: 7 models give i = 0, 3, 6 and so three rows; the last row holds model 7 plus
        /// two padding instances. An empty list gives no rows.
        /// </summary>
        private void CreateModelPairs()
        {
            for (var i = 0; i < AllModels.Count; i += 3)
            {
                T item1 = AllModels.ElementAt(i);
                // Padding calls Activator.CreateInstance, so T needs a public parameterless
                // constructor or this throws when the count is not a multiple of three.
                T item2 = (i + 1) < AllModels.Count ? AllModels.ElementAt(i + 1) : (T)Activator.CreateInstance(typeof(T));
                T item3 = (i + 2) < AllModels.Count ? AllModels.ElementAt(i + 2) : (T)Activator.CreateInstance(typeof(T));

                ModelPairs.Add(new ModelPair(item1, item2, item3));
            }
        }

        /// <summary>
        /// A tuple of three items that also exposes one command, so each bound cell can pass its
        /// own item as the command parameter.
        /// </summary>
        public class ModelPair : Tuple<T, T, T>
        {
            private readonly ICommand tapCommand;
            public ModelPair(T item1, T item2, T item3) : base(item1, item2, item3)
            {
                tapCommand = new Command(OnTapped);
            }

            public ICommand TapCommand
            {
                get { return tapCommand; }
            }


            /// <summary>
            /// Item types are matched exactly with GetType, so subclasses fall through to the
            /// Category cast. In the KB tab that cast throws for any unlisted type.
            /// </summary>
            private void OnTapped(object item)
            {
                Page page;

                if(Common.Footer.SelectedTab == Config.Tabs.KB )
                {
                    if (item.GetType() == typeof(WikiCategory))
                    {
                        WikiCategory wikiCategory = (WikiCategory)item;
                        // A zero id is taken as a padding or empty cell, so nothing opens.
                        if (wikiCategory.Id == 0)
                            return;
                        page = new ArticleListPage(wikiCategory);
                        Analytics.TrackEvent("KB Category Clicked", new Dictionary<string, string> { { "Name", wikiCategory.Name }});
                    }
                    else if (item.GetType() == typeof(Article))
                    {
                        Article article = (Article)item;
                        if (article.Id == 0)
                            return;
                        page = new ArticlePage(article, "");
                        Analytics.TrackEvent("KB Article Clicked", new Dictionary<string, string> { { "Name", article.Title } , { "Crop", article.Crop } });
                    }
                    else if (item.GetType() == typeof(SpecificationAttributeOption))
                    {
                        SpecificationAttributeOption activeIngredient = (SpecificationAttributeOption)item;
                        if (activeIngredient.Id == 0)
                            return;
                        // The active ingredient's id is passed as a one-element filter list to the
                        // product listing.
                        page = new ProductListingPage(new List<int>() { activeIngredient.Id });
                        Analytics.TrackEvent("AI Clicked", new Dictionary<string, string> { { "Name", activeIngredient.Name } });
                    }
                    else if (item.GetType() == typeof(Manufacturer))
                    {
                        Manufacturer manufacturer = (Manufacturer)item;
                        if (manufacturer.Id == 0)
                            return;
                        page = new ProductListingPage(manufacturer);
                        Analytics.TrackEvent("Registrant Clicked", new Dictionary<string, string> { { "Name", manufacturer.Name } });
                    }
                    else
                    {
                        var buyCategory = (Category)item;
                        if (buyCategory.id == 0)
                            return;

                        page = new BuySubCategoryPage(buyCategory);
                    }
                    // Navigation is not awaited. It is reached only when a branch assigned a page,
                    // because every zero-id case returns first.
                    global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(page);
                }
                else
                {
                    if (item.GetType() == typeof(Product))
                    {
                        Product product = (Product)item;
                        // Products are treated as empty when their id is null rather than zero.
                        if (product.id == null)
                            return;
                        page = new SellPage(product);
                        global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(page);
                    }
                    else
                    {
                        var buyCategory = (Category)item;
                        // Unlike the KB branch, this path tolerates a null category and any id at
                        // or below zero.
                        if (buyCategory != null && buyCategory.id > 0)
                        {
                            page = new BuySubCategoryPage(buyCategory);
                            global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(page);
                        }
                    }

                }
               
            }
        }
    }
}
