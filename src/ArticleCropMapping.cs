/*
 * Mutable record pairing an Article with a JsonImage, a Category and free-text remarks.
 */
using Newtonsoft.Json;

namespace Solritra
{
    public class ArticleCropMapping
    {
        public Article Article { get; set; }
        public JsonImage Image { get; set; }
        public string Remarks { get; set; }
        public Category Crop { get; set; }
    }
}
