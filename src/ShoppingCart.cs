/*
 * Plain data classes model a cart line, its customer's addresses and product attribute values.
 * Enum-backed fields are exposed as name strings. ShoppingCartItem raises PropertyChanged for
 * quantity, IsChecked and IsEditMode so a bound view can refresh. The RequiresShipping extension
 * scans a sequence of items for any shippable product.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solritra
{
    public class ShoppingCartItem : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the cart type as a ShoppingCartType integer; shopping_cart_type converts it to and
        /// from the member name.
        /// </summary>
        private int? _shoppingCartTypeId;
        private List<ProductItemAttribute> _attributes;
        private int? _quantity;
        private bool _isEditMode;
        private bool _isChecked;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string id { set; get; }
        /// <summary>
        /// Assigning this list raises no change notification, and neither do edits made inside it.
        /// </summary>
        public List<ProductItemAttribute> product_attributes { get { return _attributes; } set { _attributes = value; } }
        public decimal? customer_entered_price { set; get; }
        public int? quantity { get { return _quantity; } set { _quantity = value; OnPropertyChanged("quantity"); } }
        public DateTime? rental_start_date_utc { set; get; }
        public DateTime? rental_end_date_utc { set; get; }
        public DateTime? created_on_utc { set; get; }
        public DateTime? updated_on_utc { set; get; }

        public string shopping_cart_type
        {
            // Returns the enum member name for the stored integer. An integer that matches no
            // defined member comes back as its digits, for example "7".
            get { if (_shoppingCartTypeId != null) return ((ShoppingCartType)_shoppingCartTypeId).ToString(); return null; }
            set
            {
                ShoppingCartType type;
                // Parsing ignores case, so "cart" and "Cart" both match. A null or unrecognised
                // string clears the id to null. A numeric string such as "2" is also accepted by
                // TryParse.
                if (Enum.TryParse<ShoppingCartType>(value, true, out type))
                    _shoppingCartTypeId = (int)type;
                else _shoppingCartTypeId = null;
            }
        }

        public int? product_id { set; get; }
        public Product product { set; get; }
        public int? customer_id { set; get; }
        public CustomerForShoppingCartItem customer { set; get; }
        public decimal? sub_total { set; get; }

        public string picture { set; get; }

        /// <summary>
        /// The explicit names passed by the setters override CallerMemberName.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                // The ?. operator reads the delegate once before invoking it.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                _isEditMode = value;
                OnPropertyChanged("IsEditMode");
            }
        }
        /// <summary>
        /// These two values are filled by outside code and raise no PropertyChanged.
        /// </summary>
        public string SelectedAttributes { get; set; }
        public string QuantityFormatted { get; set; }
        /// <summary>
        /// Computed on each read and never announced, so a view is not told when product changes.
        /// </summary>
        public bool ShowQuantityPicker
        {
            get
            {
                if (product == null)
                    return false;
                return !string.IsNullOrEmpty(product.allowed_quantities);
            }
        }
    }

    /// <summary>
    /// Customer details attached to a cart item.
    /// </summary>
    public class CustomerForShoppingCartItem
    {
        private ICollection<Address> _addresses;

        public Address billing_address { set; get; }
        public Address shipping_address { set; get; }
        public ICollection<Address> addresses { get { return _addresses; } set { _addresses = value; } }
    }

    public class ProductAttributeValue
    {
        public int id { get; set; }

        public string type
        {
            get
            {
                // With no type_id set, the getter returns null.
                if (!type_id.HasValue)
                    return null;
                return ((AttributeValueType)type_id.Value).ToString();
            }
            set
            {
                AttributeValueType type;
                // Unlike shopping_cart_type, this parse is case-sensitive. A failed parse leaves
                // type_id unchanged instead of clearing it.
                if (Enum.TryParse<AttributeValueType>(value, out type))
                    type_id = (int?)type;
            }
        }
        public int? type_id { get; set; }

        public int? associated_product_id { get; set; }
        public string name { get; set; }
        public string color_squares_rgb { get; set; }
        public JsonImage image_squares_image { get; set; }
        public decimal? price_adjustment { get; set; }
        public decimal? weight_adjustment { get; set; }
        public decimal? cost { get; set; }
        public int? quantity { get; set; }
        public bool? is_pre_selected { get; set; }
        public int? display_order { get; set; }
        public int? product_image_id { get; set; }
    }

    /// <summary>
    /// An attribute id paired with its chosen value, as held in
    /// ShoppingCartItem.product_attributes.
    /// </summary>
    public class ProductItemAttribute
    {
        public int id { get; set; }
        public string value { get; set; }
    }

    public static class ShoppingCartExtensions
    {
        /// <summary>
        /// True when any item's product is shipped (is_ship_enabled), so a shipping method is needed.
        /// </summary>
        public static bool RequiresShipping(this IEnumerable<ShoppingCartItem> items)
        {
            // Any returns false for an empty sequence and stops at the first shippable item. Every
            // item it checks must have product set, because product is dereferenced.
            return items.Any(item => item.product.is_ship_enabled);
        }
    }
}
