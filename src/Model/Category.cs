using System.Collections.Generic;

namespace Solritra
{
    /// <summary>
    /// A product category (also a crop). MainBackgroundColor, BackgroundColor and FontColor are set
    /// by the page that shows it.
    /// </summary>
    public class Category
    {
        public int id { get; set; }
        public string name { get; set; }
        public JsonImage image { get; set; }
        public string MainBackgroundColor { get; set; }
        public string BackgroundColor { get; set; }
        public string FontColor { get; set; }
    }

    /// <summary>
    /// A titled group of category rows for a grouped list.
    /// </summary>
    public class CategoryList : List<ThreeColumnList<Category>.ModelPair>
    {
        public string MainCategoryName { get; set; }
    }

    /// <summary>
    /// A knowledge-base topic. BackgroundColor and ProductCategoryId (the chosen crop) are set by
    /// the page.
    /// </summary>
    public class WikiCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public JsonImage Image { get; set; }
        public string BackgroundColor { get; set; }
        public int ProductCategoryId { get; set; }
    }
}
