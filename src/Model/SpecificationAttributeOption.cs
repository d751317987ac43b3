namespace Solritra.Model
{
    /// <summary>
    /// An option of a specification attribute; the knowledge base uses them as active
    /// ingredients.
    /// </summary>
    public class SpecificationAttributeOption
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A manufacturer (a product's registrant); Src is its image address.
    /// </summary>
    public class Manufacturer
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Src { get; set; }
    }
}
