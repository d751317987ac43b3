using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Solritra
{
    /// <summary>
    /// A product as the server sends it (snake_case). Image, PriceFormatted, HasDiscount, MinOrder,
    /// MinMaxQuantity, QuantityFormatted and Verified are display values set by
    /// BasePage.PrepareProductModel / FormatPrice, not by the server.
    /// </summary>
    public class Product
    {
        public string id { get; set; }
        public string name { get; set; }
        public string short_description { get; set; }
        public string full_description { get; set; }
        public decimal? price { get; set; }
        public string price_with_discount { get; set; }
        public List<int> category_ids { get; set; }
        public int? vendor_id { get; set; }
        public string vendor_name { get; set; }
        public string vendor_phone { get; set; }
        public string vendor_state { get; set; }
        public string vendor_address { get; set; }
        public int? weight_measure_id { get; set; }
        public string weight_unit { get; set; }
        public int? order_minimum_quantity { get; set; }
        public int? order_maximum_quantity { get; set; }
        public string allowed_quantities { get; set; }
        public int? stock_quantity { get; set; }
        public bool is_free_shipping { get; set; }
        public bool is_ship_enabled { get; set; }
        public bool? allow_customer_reviews { get; set; }
        public bool? disable_buy_button { get; set; }
        [JsonProperty("store_ids")]
        public List<int> StoreIds { get; set; }
        [JsonProperty("manufacturer_ids")]
        public List<int> ManufacturerIds { get; set; }
        public List<JsonImage> images { get; set; }
        public List<ProductSpecificationAttribute> specs { get; set; }
        public List<ProductAttributeMapping> attributes { get; set; }

        public JsonImage Image { get; set; }
        public string PriceFormatted { get; set; }
        public bool HasDiscount { get; set; }
        public string MinOrder { get; set; }
        public string MinMaxQuantity { get; set; }
        public string QuantityFormatted { get; set; }
        public bool Verified { get; set; }
        /// <summary>
        /// The cart's quantity picker choices, from allowed_quantities ("1,5,10"), as numbers so the
        /// picker's SelectedItem matches the item's quantity.
        /// </summary>
        [JsonIgnore]
        public List<int> AllowedQuantity => allowed_quantities?.Split(',').Select(int.Parse).ToList();
    }

    /// <summary>
    /// One attribute of a product (e.g. Size) with the values a buyer picks from.
    /// </summary>
    public class ProductAttributeMapping
    {
        public int id { get; set; }
        public string product_attribute_name { get; set; }
        public List<ProductAttributeValue> attribute_values { get; set; }
    }

    public class ProductSpecificationAttribute
    {
        public int id { get; set; }
        public int product_id { get; set; }
        public int attribute_type_id { get; set; }
        public int specification_option_id { get; set; }
        public bool allow_filtering { get; set; }
        public bool show_on_product_page { get; set; }
        public string specification_attribute_name { get; set; }
        public string specification_attribute_option_name { get; set; }
    }
}
