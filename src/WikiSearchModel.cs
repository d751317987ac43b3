using System.Collections.Generic;
using System.Collections.ObjectModel;
using Solritra.Model;

namespace Solritra
{
    public class WikiSearchModel
    {
        public string Keyword { get; set; }

        public bool SearchCrop { get; set; }
        public bool SearchSymptom { get; set; }
        public bool SearchPest { get; set; }
        public bool SearchDisease { get; set; }
        public bool SearchActiveIngredients { get; set; }
        public bool SearchProduct { get; set; }
        public bool SearchRegistrant { get; set; }

        public List<Category> Categories { get; set; }

        public List<Article> Pests { get; set; }

        public List<Article> Diseases { get; set; }

        public List<SpecificationAttributeOption> ActiveIngredients { get; set; }

        /// <summary>
        /// Only Products is observable, so adding or removing products after binding updates the
        /// view; changes to the List properties do not.
        /// </summary>
        public ObservableCollection<Product> Products { get; set; }

        public List<Manufacturer> Registrants { get; set; }

        /// <summary>
        /// Holds which result list is currently shown.
        /// </summary>
        public SearchType SelectedType { get; set; }

        public enum SearchType
        {
            Crop,
            Pest,
            Disease,
            ActiveIngredient,
            Product,
            Registrant
        }
    }
}
