// Stand-in for the app's server: the market paths (categories by parent, banners, product lists
// with their filters, sort keys and paging, one product, products by active ingredient) and the
// pictures.
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Market
    {
        static readonly byte[] TinyPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=");

        public static void MapArea(WebApplication app)
        {
            // BuyPage (no parent: the top level), BuySubCategoryPage (parent_id), SellPage (parentId);
            // name finds a category at any level. published/status=published leaves out unpublished ones.
            app.On("GET", "/api/categories", c =>
            {
                // The knowledge base: faq_provider gives the crops (under category 1), isWikiArticle
                // the crops articles cover, by keyword (Wiki.cs).
                if (c.Q("isWikiArticle") == "True")
                    return new JObject { ["categories"] = new JArray(Wiki.Crops(c)) };
                var parent = c.Q("parent_id") ?? c.Q("parentId") ?? (c.Q("faq_provider") != null ? "1" : "0");
                var name = c.Q("name");
                var published = (c.Q("published") ?? c.Q("status")) == "published";
                var list = c.S.All("categories")
                    .Where(k => string.IsNullOrEmpty(name) ? (string)k["parent_category_id"] == parent : string.Equals((string)k["name"], name, StringComparison.OrdinalIgnoreCase))
                    .Where(k => !published || (bool?)k["published"] != false);
                list = c.Q("orderby") == "name" ? list.OrderBy(k => (string)k["name"]) : list.OrderBy(k => (int?)k["display_order"] ?? 0).ThenBy(k => (int)k["id"]);
                return new JObject { ["categories"] = new JArray(list) };
            });

            app.On("GET", "/api/config/slider", c => c.S.A("sliders"));

            // BuyPage: limit, skip, has_discount=1; ProductListingPage: category_id, vendor_id,
            // manufacturer_id or name, with limit, offset and sort; MyProductListPage: vendor_id.
            app.On("GET", "/api/products", c =>
            {
                var list = c.S.All("products");
                if (c.Q("category_id") is string category)
                    list = list.Where(p => p["category_ids"].Any(x => (string)x == category));
                if (c.Q("vendor_id") is string vendor)
                    list = list.Where(p => (string)p["vendor_id"] == vendor);
                if (c.Q("manufacturer_id") is string manufacturer)
                    list = list.Where(p => p["manufacturer_ids"].Any(x => (string)x == manufacturer));
                if (c.Q("keyword") is string keyword)
                    list = list.Where(p => Wiki.ProductMatches(c.S, p, keyword, c.Q("isSearchTag") == "True"));
                if (c.Q("name") is string name && name != "")
                    list = list.Where(p => ((string)p["name"]).Contains(name, StringComparison.OrdinalIgnoreCase));
                if (c.Q("has_discount") == "1")
                    list = list.Where(p => (decimal)p["discount_percent"] > 0);
                if ((c.Q("status") ?? c.Q("published")) == "published")
                    list = list.Where(p => (bool)p["published"]);
                return Page(c, list);
            });

            // ProductListingPage for specification options: spec_option_ids (repeated), limit, page, sort
            // (ids: the same options as the knowledge base sends them).
            app.On("GET", "/api/products/activeingredient", c =>
            {
                var query = c.Http.Request.Query;
                var ids = query["spec_option_ids"].Concat(query["ids"]).SelectMany(v => v.Split(',')).ToHashSet();
                return Page(c, c.S.All("products").Where(p => (bool)p["published"] && p["specs"].Any(s => ids.Contains((string)s["specification_option_id"]))));
            });

            app.On("GET", "/api/products/{id:int}", c => new JObject
            {
                ["products"] = new JArray(c.S.ProductView(c.S.Find("products", c.Id()) ?? throw Server.Fail(404, "product", "No such product.")))
            });

            // Pictures: an uploaded one by its id, any other a tiny PNG.
            app.On("GET", "/images/{file}", c =>
            {
                int.TryParse(((string)c.Http.Request.RouteValues["file"]).Split('.')[0], out var id);
                return Results.File(c.S.Pictures.TryGetValue(id, out var bytes) ? bytes : TinyPng, "image/png");
            });
        }

        /// <summary>Sorts by the app's keys (position: featured first, then display order;
        /// price; createdon), "asc"/"desc" suffixes as the app sends them (plain price and
        /// createdon are descending), then takes limit items from skip, offset or page.</summary>
        static JObject Page(Call c, IEnumerable<JObject> list)
        {
            var sort = c.Q("sort") ?? "position";
            Func<JObject, object> key = sort.StartsWith("price") ? p => (decimal)p["price"]
                : sort.StartsWith("createdon") ? p => (DateTime)p["created_on_utc"]
                : p => ((bool)p["featured"] ? 0 : 1, (int)p["display_order"]);
            var descending = sort.StartsWith("price") || sort.StartsWith("createdon") ? !sort.EndsWith("asc") : sort.EndsWith("desc");
            var sorted = (descending ? list.OrderByDescending(key) : list.OrderBy(key)).ThenBy(p => (int)p["id"]);
            var limit = c.Int("limit", 50);
            var skip = c.Q("skip") != null ? c.Int("skip") : c.Q("offset") != null ? c.Int("offset") : (c.Int("page", 1) - 1) * limit;
            return new JObject { ["products"] = new JArray(sorted.Skip(skip).Take(limit).Select(c.S.ProductView)) };
        }
    }
}
