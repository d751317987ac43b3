using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Solritra.Common;
using Xamarin.Forms;

namespace Solritra
{
    /// <summary>
    /// Arrange the list of models into rows of two.
    /// Each item represents a row with two columns
    /// </summary>
    public class TwoColumnList<T>
    {
        public ObservableCollection<T> AllModels { get; set; }
        public ObservableCollection<ModelPair> ModelPairs { get; set; }
        public ICommand LoadMoreItemsCommand { get; set; }

        public TwoColumnList(ObservableCollection<T> allModels)
        {
            AllModels = allModels;
            ModelPairs = new ObservableCollection<ModelPair>();
            CreateModelPairs(0);
        }

        /// <summary>
        /// Pairs the models from startIndex (even) on, after models were added to AllModels; rows
        /// from that index on are built anew, so a repeated call adds no duplicate rows. An odd
        /// last model is padded with a default-constructed T.
        /// </summary>
        public void CreateModelPairs(int startIndex)
        {
            while (ModelPairs.Count > startIndex / 2)
                ModelPairs.RemoveAt(ModelPairs.Count - 1);

            for (var i = startIndex; i < AllModels.Count; i += 2)
            {
                T item2 = (i + 1) < AllModels.Count ? AllModels[i + 1] : (T)Activator.CreateInstance(typeof(T));
                ModelPairs.Add(new ModelPair(AllModels[i], item2));
            }
        }

        public class ModelPair : Tuple<T, T>
        {
            private readonly ICommand tapCommand;
            public ModelPair(T item1, T item2) : base(item1, item2)
            {
                tapCommand = new Command(OnTapped);
            }

            public ICommand TapCommand
            {
                get { return tapCommand; }
            }

            /// <summary>
            /// Only a product opens a page: under the Profile tab (My products) the seller's
            /// SellPage, under any other tab ProductDetailsPage. Padding products have a null id.
            /// </summary>
            private void OnTapped(object item)
            {
                Product product = item as Product;
                if (product == null || product.id == null)
                    return;

                Page page = Footer.SelectedTab == Config.Tabs.Profile ? (Page)new SellPage(product) : new ProductDetailsPage(product);
                Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(page);
            }
        }
    }
}
