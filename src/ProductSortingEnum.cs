/*
 * Sort options with gapped values; ascending and descending pairs differ by one.
 */
namespace Solritra
{
    public enum ProductSortingEnum
    {
        Position = 0,
        NameAsc = 5,
        NameDesc = 6,
        PriceAsc = 10,
        PriceDesc = 11,
        CreatedOn = 15
    }
}
