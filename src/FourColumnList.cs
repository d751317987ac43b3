/*
 * Groups a flat model list into rows of four for a four-column list view, building the rows once
 * at construction. The last row is padded with new instances of T, so every row holds four items.
 * Each row has its own tap command, which passes the tapped item to the wiki search page's filter
 * while the KB tab is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Solritra.Common;
using Xamarin.Forms;

namespace Solritra
{
    public class FourColumnList<T>
    {
        public List<T> AllModels { get; set; }
        public ObservableCollection<ModelPair> ModelPairs { get; set; }

        public FourColumnList(List<T> allModels)
        {
            AllModels = allModels;
            ModelPairs = new ObservableCollection<ModelPair>();
            CreateModelPairs();
        }

        private void CreateModelPairs()
        {
            // Steps four at a time: six models give two rows, the second holding models four and
            // five plus two padding items.
            for (var i = 0; i < AllModels.Count; i+=4)
            {
                var item1 = AllModels[i];

                // Padding uses Activator.CreateInstance, so T needs a public parameterless
                // constructor or this throws.
                var item2 = (i + 1 < AllModels.Count) ? AllModels[i + 1] : (T)Activator.CreateInstance(typeof(T));

                var item3 = (i + 2 < AllModels.Count) ? AllModels[i + 2] : (T)Activator.CreateInstance(typeof(T));

                var item4 = (i + 3 < AllModels.Count) ? AllModels[i + 3] : (T)Activator.CreateInstance(typeof(T));
                ModelPairs.Add(new ModelPair(item1, item2, item3, item4));
            }
        }

        public class ModelPair : Tuple<T, T, T, T>
        {
            private readonly ICommand tapCommand;
            public ModelPair(T item1, T item2, T item3, T item4) : base(item1, item2, item3, item4)
            {
                tapCommand = new Command(OnTapped);
            }

            public ICommand TapCommand
            {
                get
                {
                    return tapCommand;
                }
            }

            void OnTapped(object selectedItem)
            {
                if(Footer.SelectedTab == Config.Tabs.KB)
                {
                    var wikiSearchPage = ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage as WikiSearchPage;
                    // A command parameter that is not a SelectListItem reaches the filter as null.
                    wikiSearchPage.SetSelectedFilter(selectedItem as SelectListItem);
                }

            }
        }

    }
}
