/*
 * Two cart kinds numbered from one, so zero names neither.
 */
namespace Solritra
{
    public enum ShoppingCartType
    {
        //aka Cart
        ShoppingCart = 1,
    	Wishlist = 2
    }
}
