namespace Solritra.Model
{
    /// <summary>
    /// A crop's baseline for one element (kg, or MinBaseline to Baseline). The row with Element
    /// "Size" holds the plant spacing instead. FormattedBaseline and BackgroundColor are set by the
    /// page.
    /// </summary>
    public class Nutrient
    {
        public ElementId ElementId { get; set; }
        public string Element { get; set; }
        public decimal Baseline { get; set; }
        public decimal? MinBaseline { get; set; }
        public int DisplayOrder { get; set; }
        public string FormattedBaseline { get; set; }
        public string BackgroundColor { get; set; }
    }

    /// <summary>
    /// Only boron is referred to; the server sends its id as 7 (or the name "B").
    /// </summary>
    public enum ElementId
    {
        B = 7
    }

    public class FertilizerSolution
    {
        public decimal Baseline { get; set; }
        public string FertilizerLabel { get; set; }
    }
}
