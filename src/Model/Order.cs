using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Solritra.Model
{
    /// <summary>
    /// An order. OrderNumber, OrderDate, OrderTotalFormatted and OrderStatusColor are display
    /// values set by the page that shows it.
    /// </summary>
    public class Order
    {
        public string Id { get; set; }
        public string CustomOrderNumber { get; set; }
        public int CustomerId { get; set; }
        public Address BillingAddress { get; set; }
        public Address ShippingAddress { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public string ShippingMethod { get; set; }
        public string ShippingRateComputationMethodSystemName { get; set; }
        public string AuthorizationTransactionId { get; set; }
        public string AuthorizationTransactionCode { get; set; }
        public string AuthorizationTransactionResult { get; set; }
        public DateTime? CreatedOnUtc { get; set; }
        public decimal OrderTotal { get; set; }
        public string OrderStatus { get; set; }
        public string PaymentStatus { get; set; }
        public List<OrderItem> OrderItems { get; set; }

        public string OrderNumber { get; set; }
        public string OrderDate { get; set; }
        public string OrderTotalFormatted { get; set; }
        [JsonIgnore]
        public Color OrderStatusColor { get; set; }
    }

    /// <summary>
    /// A line of an order; QuantityFormatted and SubTotalFormatted are set for display.
    /// </summary>
    public class OrderItem
    {
        public Product Product { get; set; }
        public int Quantity { get; set; }
        public decimal PriceInclTax { get; set; }
        public string AttributeDescription { get; set; }
        public string QuantityFormatted { get; set; }
        public string SubTotalFormatted { get; set; }
    }

    public class OrderNote
    {
        public int OrderId { get; set; }
        public string Note { get; set; }
        public bool NotifyAdmin { get; set; }
    }

    public class CheckoutShippingMethodModel
    {
        public List<string> Warnings { get; set; }
        public List<ShippingMethodModel> ShippingMethods { get; set; }

        /// <summary>
        /// Fee is the price as display text; Rate is the number added to the total.
        /// </summary>
        public class ShippingMethodModel
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string FormattedName { get; set; }
            public string Fee { get; set; }
            public decimal Rate { get; set; }
            public string ShippingRateComputationMethodSystemName { get; set; }
        }
    }
}
