// Stand-in for the app's server: the cart (GET /api/shopping_cart_items/{id} names the customer,
// PUT and DELETE name the cart item), stock, shipping rates, orders made from the cart, orders by
// status, order notes, reorder, and the payment page, which is the billing stand-in: it never takes
// a payment, it sends the browser on to the store's return address with the order unpaid.
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Cart
    {
        public static void MapArea(WebApplication app)
        {
            app.On("GET", "/api/shopping_cart_items/{id:int}", c => Carts(c.S, c.Own()));

            // ProductDetailsPage: {"shopping_cart_item":{product_id, quantity, product_attributes:[{id, value}], ...}}.
            app.On("POST", "/api/shopping_cart_items", c =>
            {
                var me = c.Me;
                var item = Item(c);
                Add(c.S, me, Product(c.S, item["product_id"]), (int?)item["quantity"] ?? 1, item["product_attributes"]);
                return Carts(c.S, me);
            });

            // SelectQuantityPopup: the stock of the chosen attribute values, as plain text.
            app.On("POST", "/api/shopping_cart_items/stock", c =>
            {
                var item = Item(c);
                return Results.Text(Stock(Product(c.S, item["product_id"]), item["product_attributes"]).ToString());
            });

            // ShoppingCartPage: a quantity of 0 or less takes the item out.
            app.On("PUT", "/api/shopping_cart_items/{id:int}", c =>
            {
                var me = c.Me;
                var line = Line(c, me);
                var item = Item(c);
                var quantity = (int?)item["quantity"] ?? (int)line["quantity"];
                if (quantity <= 0)
                    line.Remove();
                else
                {
                    line["quantity"] = quantity;
                    if (item["product_attributes"] is JArray attributes)
                        line["product_attributes"] = attributes;
                    line["updated_on_utc"] = DateTime.UtcNow;
                }
                return Carts(c.S, me);
            });

            app.On("DELETE", "/api/shopping_cart_items/{id:int}", c =>
            {
                Line(c, c.Me).Remove();
                return new JObject();
            });

            // CheckoutPage (?id=) and SelectShippingPage (?customerId=): the signed-in customer's cart.
            app.On("GET", "/api/orders/shippingmethod/rates", c =>
            {
                var lines = Lines(c.S, c.Me).ToList();
                return new JObject
                {
                    ["Warnings"] = new JArray(lines.Count == 0 ? new[] { "Your shopping cart is empty." } : new string[0]),
                    ["ShippingMethods"] = new JArray(lines.Count == 0 ? Enumerable.Empty<JObject>() : c.S.All("shipping_methods").Select(m => Method(c.S, lines, m)))
                };
            });

            // CheckoutPage: {"order":{CustomerId, BillingAddress, ShippingAddress, PaymentMethodSystemName,
            // ShippingMethod, ...}} makes an unpaid order of the cart and empties the cart.
            app.On("POST", "/api/orders", c =>
            {
                var me = c.Me;
                var given = c.Body?["order"] as JObject ?? throw Server.Fail(400, "order", "No order given.");
                var lines = Lines(c.S, me).ToList();
                if (lines.Count == 0)
                    throw Server.Fail(400, "order", "Your shopping cart is empty.");
                var methodName = (string)given["ShippingMethod"];
                var method = methodName == null ? null : c.S.All("shipping_methods").FirstOrDefault(m => (string)m["Name"] == methodName)
                    ?? throw Server.Fail(400, "order", "No such shipping method.");
                var shipping = method == null ? 0 : (decimal)Method(c.S, lines, method)["Rate"];
                var items = lines.Select(line =>
                {
                    var p = c.S.Find("products", line["product_id"]);
                    var unit = UnitPrice(p, line["product_attributes"]);
                    return new JObject
                    {
                        ["Id"] = c.S.NextId("order_items"), ["ProductId"] = p["id"],
                        ["Product"] = new JObject { ["id"] = p["id"], ["name"] = p["name"], ["images"] = p["images"] },
                        ["Quantity"] = line["quantity"], ["UnitPriceInclTax"] = unit, ["PriceInclTax"] = unit * (int)line["quantity"],
                        ["AttributeDescription"] = string.Join("<br />", Chosen(p, line["product_attributes"]).Select(x => $"{x.attribute["product_attribute_name"]}: {x.value["name"]}")),
                        ["product_attributes"] = line["product_attributes"]
                    };
                }).ToList();
                var subtotal = items.Sum(i => (decimal)i["PriceInclTax"]);
                var id = c.S.NextId("orders");
                var order = new JObject
                {
                    ["Id"] = id, ["CustomOrderNumber"] = id.ToString(), ["CustomerId"] = me["id"],
                    ["BillingAddress"] = given["BillingAddress"], ["ShippingAddress"] = given["ShippingAddress"],
                    ["PaymentMethodSystemName"] = given["PaymentMethodSystemName"],
                    ["AuthorizationTransactionId"] = given["AuthorizationTransactionId"] ?? "", ["AuthorizationTransactionCode"] = "",
                    ["AuthorizationTransactionResult"] = "Awaiting payment.",
                    ["ShippingMethod"] = methodName, ["ShippingRateComputationMethodSystemName"] = method?["ShippingRateComputationMethodSystemName"],
                    ["OrderSubtotalInclTax"] = subtotal, ["OrderShippingInclTax"] = shipping, ["OrderTotal"] = subtotal + shipping,
                    ["OrderStatus"] = "Pending", ["PaymentStatus"] = "Pending", ["ShippingStatus"] = method == null ? "ShippingNotRequired" : "NotYetShipped",
                    ["CreatedOnUtc"] = DateTime.UtcNow, ["OrderItems"] = new JArray(items)
                };
                c.S.A("orders").Add(order);
                lines.ForEach(line => line.Remove());
                return order;
            });

            // MyOrderPage: os = Pending, Processing or Complete (the status's name).
            app.On("GET", "/api/orders", c =>
            {
                var os = c.Q("os");
                return new JObject { ["orders"] = new JArray(MyOrders(c).Where(o => os == null || string.Equals((string)o["OrderStatus"], os, StringComparison.OrdinalIgnoreCase))) };
            });
            app.On("GET", "/api/orders/{id:int}", c => new JObject { ["orders"] = new JArray(MyOrders(c).Where(o => (int)o["Id"] == c.Id())) });

            // OrderDetailsPage: a bare OrderNote {Note, OrderId, NotifyAdmin}; the note is answered.
            app.On("POST", "/api/orders/notes", c =>
            {
                var order = MyOrders(c).FirstOrDefault(o => (string)o["Id"] == (string)c.Body?["OrderId"]) ?? throw Server.Fail(404, "order", "No such order.");
                var note = new JObject
                {
                    ["Id"] = c.S.NextId("order_notes"), ["OrderId"] = order["Id"], ["Note"] = c.Body["Note"],
                    ["NotifyAdmin"] = c.Body["NotifyAdmin"] ?? false, ["DisplayToCustomer"] = true, ["CreatedOnUtc"] = DateTime.UtcNow
                };
                c.S.A("order_notes").Add(note);
                return note;
            });

            // OrderDetailsPage: a bare Order; its items go back into the cart.
            app.On("POST", "/api/orders/reorder", c =>
            {
                var me = c.Me;
                var order = MyOrders(c).FirstOrDefault(o => (string)o["Id"] == (string)c.Body?["Id"]) ?? throw Server.Fail(404, "order", "No such order.");
                foreach (var item in order["OrderItems"])
                    if (c.S.Find("products", item["ProductId"]) is JObject p)
                        Add(c.S, me, p, (int)item["Quantity"], item["product_attributes"]);
                return Carts(c.S, me);
            });

            // The payment page (Helper.RedirectToShoppingCartWeb("/plugins/ipay88payment/processorder?orderid=N")):
            // no payment is taken; the browser goes on to the return address, whose last segment is the order id.
            foreach (var method in new[] { "GET", "POST" })
                app.On(method, "/plugins/ipay88payment/processorder", c =>
                {
                    var order = c.S.Find("orders", c.Q("orderid"), "Id");
                    if (order != null && (string)order["PaymentStatus"] != "Paid")
                        order["AuthorizationTransactionResult"] = "No payment received.";
                    return Results.Redirect($"/checkout/completed/{c.Q("orderid")}");
                });
        }

        static JObject Item(Call c) => c.Body?["shopping_cart_item"] as JObject ?? throw Server.Fail(400, "shopping_cart_item", "No item given.");
        static JObject Product(ServerState s, JToken id) => s.Find("products", id) ?? throw Server.Fail(404, "product", "No such product.");
        static IEnumerable<JObject> Lines(ServerState s, JObject me) => s.All("cart_items").Where(i => (string)i["customer_id"] == (string)me["id"]);
        static JObject Line(Call c, JObject me) => Lines(c.S, me).FirstOrDefault(i => (int)i["id"] == c.Id()) ?? throw Server.Fail(404, "shopping_cart_item", "No such item.");
        static IEnumerable<JObject> MyOrders(Call c)
        {
            var me = c.Me;
            return c.S.All("orders").Where(o => (string)o["CustomerId"] == (string)me["id"]).OrderByDescending(o => (int)o["Id"]);
        }

        static JObject Carts(ServerState s, JObject me) => new JObject
        {
            ["shopping_carts"] = new JArray(Lines(s, me).Select(line =>
            {
                var p = s.Find("products", line["product_id"]);
                var v = (JObject)line.DeepClone();
                v["product"] = s.ProductView(p);
                v["sub_total"] = UnitPrice(p, line["product_attributes"]) * (int)line["quantity"];
                v["picture"] = p["images"].FirstOrDefault()?["src"];
                return v;
            }))
        };

        /// <summary>Adds to the customer's cart (the same product with the same attribute values
        /// adds up), within the stock.</summary>
        static void Add(ServerState s, JObject me, JObject p, int quantity, JToken attributes)
        {
            attributes = attributes as JArray ?? new JArray();
            if (quantity < 1)
                throw Server.Fail(400, "quantity", "The quantity must be at least 1.");
            var line = Lines(s, me).FirstOrDefault(i => (string)i["product_id"] == (string)p["id"] && JToken.DeepEquals(i["product_attributes"], attributes));
            var total = quantity + ((int?)line?["quantity"] ?? 0);
            var stock = Stock(p, attributes);
            if (total > stock)
                throw Server.Fail(400, "quantity", $"Only {stock} left in stock.");
            if (line != null)
                line["quantity"] = total;
            else
                s.A("cart_items").Add(new JObject
                {
                    ["id"] = s.NextId("cart_items"), ["customer_id"] = me["id"], ["product_id"] = p["id"], ["quantity"] = quantity,
                    ["product_attributes"] = attributes, ["shopping_cart_type"] = "ShoppingCart", ["created_on_utc"] = DateTime.UtcNow
                });
        }

        /// <summary>The chosen attribute values ([{id: attribute id, value: "value id"}]) found on the product.</summary>
        static IEnumerable<(JToken attribute, JToken value)> Chosen(JObject p, JToken chosen) =>
            (chosen as JArray ?? new JArray())
                .Select(ch => p["attributes"].FirstOrDefault(a => (string)a["id"] == (string)ch["id"]) is JToken a
                    ? (a, a["attribute_values"].FirstOrDefault(v => (string)v["id"] == (string)ch["value"])) : (null, null))
                .Where(x => x.Item2 != null);

        /// <summary>The least stock of the chosen values, else the product's.</summary>
        static int Stock(JObject p, JToken chosen)
        {
            var stocks = Chosen(p, chosen).Where(x => x.value["quantity"] != null).Select(x => (int)x.value["quantity"]).ToList();
            return stocks.Count > 0 ? stocks.Min() : (int)p["stock_quantity"];
        }

        /// <summary>The discounted price (else the price) plus the chosen values' adjustments.</summary>
        static decimal UnitPrice(JObject p, JToken chosen) =>
            ServerState.Price(p) + Chosen(p, chosen).Sum(x => (decimal?)x.value["price_adjustment"] ?? 0);

        /// <summary>A shipping method with its rate for these cart lines: nothing when every item
        /// that ships ships free.</summary>
        static JObject Method(ServerState s, List<JObject> lines, JObject m)
        {
            var free = lines.Select(l => s.Find("products", l["product_id"])).Where(p => (bool)p["is_ship_enabled"]).All(p => (bool)p["is_free_shipping"]);
            var rate = free ? 0 : (decimal)m["Rate"];
            var v = (JObject)m.DeepClone();
            v["Rate"] = rate;
            v["Fee"] = $"RM{rate:0.00}";
            v["FormattedName"] = $"{m["Name"]} (RM{rate:0.00})";
            return v;
        }
    }
}
