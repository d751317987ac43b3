// Stand-in for the app's server: the seller's paths (weight units, product types, making a
// customer a vendor, creating, updating and deleting the vendor's products, their pictures and
// their specifications).
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Sell
    {
        public static void MapArea(WebApplication app)
        {
            app.On("GET", "/api/config/weights", c => c.S.A("weights"));
            // Options of a specification attribute (1: the product types) as [{Id, Name}].
            app.On("GET", "/api/attribute/specificationoptions/{id:int}", c =>
                c.S.Find("specification_attributes", c.Id())?["options"] ?? throw Server.Fail(404, "attribute", "No such attribute."));

            // SellPage: a customer without a vendor gets one, named after them; the Vendor is answered.
            app.On("PUT", "/api/customers/addtovendor/{id:int}", c =>
            {
                var me = c.Own();
                if (c.S.Find("vendors", me["vendor_id"], "Id") is JObject vendor)
                    return vendor;
                var address = me["addresses"].FirstOrDefault();
                vendor = new JObject
                {
                    ["Id"] = c.S.NextId("vendors"), ["Name"] = me["first_name"], ["Email"] = me["email"], ["PhoneNumber"] = me["username"],
                    ["State"] = c.S.Find("states", address?["StateProvinceId"])?["name"], ["Address"] = address == null ? null : $"{address["Address1"]}, {address["City"]}",
                    ["IsReseller"] = false, ["Active"] = true
                };
                c.S.A("vendors").Add(vendor);
                me["vendor_id"] = vendor["Id"];
                return vendor;
            });

            // SellPage: {"Product":{category_ids, vendor_id, name, price, ..., images:[{id, attachment}], specs:[...]}}.
            app.On("POST", "/api/products", c =>
            {
                var me = c.Me;
                if (c.S.Find("vendors", me["vendor_id"], "Id") == null)
                    throw Server.Fail(400, "vendor", "Only a vendor can list a product.");
                var given = c.Body?["Product"] as JObject ?? throw Server.Fail(400, "product", "No product given.");
                var p = c.S.NewProduct(given);
                p["id"] = c.S.NextId("products");
                p["vendor_id"] = me["vendor_id"];
                p["images"] = new JArray(given["images"]?.Select((image, i) => c.S.SavePicture((string)image["attachment"], i)) ?? new JObject[0]);
                p["specs"] = new JArray();
                foreach (var spec in given["specs"] ?? new JArray())
                    ((JArray)p["specs"]).Add(Spec(c.S, spec));
                c.S.A("products").Add(p);
                return new JObject { ["products"] = new JArray(c.S.ProductView(p)) };
            });

            // SellPage (edit): {"Product": the product as shown}; its pictures and specifications change
            // through their own paths, the rest of its members are copied.
            app.On("PUT", "/api/products/{id:int}", c =>
            {
                var p = MyProduct(c, c.Id());
                var given = c.Body?["Product"] as JObject ?? throw Server.Fail(400, "product", "No product given.");
                foreach (var member in given.Properties())
                    if (ServerState.ProductDefaults.ContainsKey(member.Name) && member.Value.Type != JTokenType.Null
                        && member.Name is not ("images" or "specs" or "attributes" or "vendor_id"))
                        p[member.Name] = member.Value;
                return new JObject { ["products"] = new JArray(c.S.ProductView(p)) };
            });

            // Deleting a product takes it out of every cart too.
            app.On("DELETE", "/api/products/{id:int}", c =>
            {
                var p = MyProduct(c, c.Id());
                foreach (var image in p["images"])
                    c.S.Pictures.Remove((int)image["id"]);
                c.S.All("cart_items").Where(i => (int)i["product_id"] == c.Id()).ToList().ForEach(i => i.Remove());
                p.Remove();
                return new JObject();
            });

            // SellPage (edit): {"Category":{"id": product id, "image":{"attachment": base64}}}; the JsonImage is answered.
            app.On("POST", "/api/products/picture", c =>
            {
                var given = c.Body?["Category"] ?? throw Server.Fail(400, "picture", "No picture given.");
                var images = (JArray)MyProduct(c, (int)given["id"])["images"];
                var image = c.S.SavePicture((string)given["image"]["attachment"], images.Count);
                images.Add(image);
                return image;
            });

            app.On("DELETE", "/api/products/picture/{id:int}", c =>
            {
                var p = c.S.All("products").FirstOrDefault(x => x["images"].Any(i => (int)i["id"] == c.Id())) ?? throw Server.Fail(404, "picture", "No such picture.");
                MyProduct(c, (int)p["id"])["images"].First(i => (int)i["id"] == c.Id()).Remove();
                c.S.Pictures.Remove(c.Id());
                return new JObject();
            });

            // SellPage (edit): {"ProductSpecificationAttribute":{product_id, specification_option_id, ...}}; the spec is answered.
            app.On("POST", "/api/products/spec", c =>
            {
                var given = c.Body?["ProductSpecificationAttribute"] ?? throw Server.Fail(400, "spec", "No specification given.");
                var p = MyProduct(c, (int)given["product_id"]);
                ((JArray)p["specs"]).Add(Spec(c.S, given));
                return c.S.ProductView(p)["specs"].Last;
            });

            app.On("DELETE", "/api/products/spec/{id:int}", c =>
            {
                var p = c.S.All("products").FirstOrDefault(x => x["specs"].Any(s => (int)s["id"] == c.Id())) ?? throw Server.Fail(404, "spec", "No such specification.");
                MyProduct(c, (int)p["id"])["specs"].First(s => (int)s["id"] == c.Id()).Remove();
                return new JObject();
            });
        }

        /// <summary>A product of the signed-in customer's vendor.</summary>
        static JObject MyProduct(Call c, int id)
        {
            var p = c.S.Find("products", id) ?? throw Server.Fail(404, "product", "No such product.");
            return (string)p["vendor_id"] == (string)c.Me["vendor_id"] ? p : throw Server.Fail(403, "product", "Not your product.");
        }

        static JObject Spec(ServerState s, JToken given) => new JObject
        {
            ["id"] = s.NextId("specs"), ["specification_option_id"] = given["specification_option_id"],
            ["attribute_type_id"] = given["attribute_type_id"] ?? 0, ["allow_filtering"] = given["allow_filtering"] ?? true,
            ["show_on_product_page"] = given["show_on_product_page"] ?? true
        };
    }
}
