/*
 * Two product kinds, valued five and ten; zero names neither.
 */
namespace Solritra
{
    public enum ProductType
    {
        SimpleProduct = 5,
        GroupedProduct = 10
    }
}
