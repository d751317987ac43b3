// Stand-in for the app's server: the knowledge-base paths (wiki topics, articles with their crop
// mappings and tags, article solutions with their types and active ingredients, active
// ingredients, registrants) and the crop search that /api/categories hands on (Market.cs).
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Wiki
    {
        public static void MapArea(WebApplication app)
        {
            app.On("GET", "/api/wiki/categories", c => new JArray(c.S.All("wiki_categories")));

            // ArticleListPage: product_category_id (topic) and parent_id (crop); the catalogue:
            // wikicategory_id, word, sortExpression; the search: typeId, keyword (isSearchTag: tags
            // too) or categoryId (crop ids, comma-joined).
            app.On("GET", "/api/wiki/articles", c =>
            {
                var list = c.S.All("wiki_articles").Where(a => (bool?)a["Published"] != false);
                if ((c.Q("product_category_id") ?? c.Q("wikicategory_id") ?? c.Q("typeId")) is string topic)
                    list = list.Where(a => (string)a["WikiCategoryId"] == topic);
                if (new[] { "parent_id", "categoryId" }.FirstOrDefault(k => c.Q(k) != null) is string crops)
                    list = list.Where(a => a["Crops"].Any(x => Ids(c, crops).Contains((string)x)));
                var keyword = c.Q("keyword") ?? c.Q("word") ?? "";
                list = list.Where(a => Has((string)a["Title"], keyword) || c.Q("isSearchTag") == "True" && a["Tags"].Any(t => Has((string)t, keyword)));
                list = c.Q("sortExpression") == "NameAsc" ? list.OrderBy(a => (string)a["Title"]) : list.OrderBy(a => (int)a["Id"]);
                return new JArray(list.Select(a => ArticleView(c.S, a)));
            });

            // ArticlePage: id; the search: ids, comma-joined or repeated.
            app.On("GET", "/api/wiki/article/solutions", c =>
            {
                var ids = c.Q("id") != null ? new HashSet<string> { c.Q("id") } : Ids(c, "ids");
                return new JArray(c.S.All("wiki_solutions").Where(s => ids.Contains((string)s["ArticleId"])).Select(s => new JObject
                {
                    ["ArticleId"] = s["ArticleId"], ["SolutionId"] = s["Id"], ["Description"] = s["Description"],
                    ["SolutionType"] = SolutionType(c.S, s["TypeId"]),
                    ["SolutionActiveIngredients"] = new JArray(ActiveIngredients(c.S).Where(o => s["ActiveIngredientIds"].Any(x => (string)x == (string)o["Id"])))
                }));
            });

            // The options of the "Active ingredient" specification attribute.
            app.On("GET", "/api/activeingredient", c => new JArray(Pick(c, ActiveIngredients(c.S))));

            app.On("GET", "/api/config/manufacturers", c =>
                new JArray(Pick(c, c.S.All("manufacturers")).Select(m => new JObject(m) { ["Src"] = m["Src"] ?? $"{c.S.BaseUrl}/images/m{m["Id"]}.png" })));
        }

        /// <summary>The search by crop (isWikiArticle): crops that articles are mapped to, by keyword.</summary>
        public static IEnumerable<JObject> Crops(Call c) => c.S.All("categories").Where(k =>
            Has((string)k["name"], c.Q("keyword") ?? "") && c.S.All("wiki_articles").Any(a => a["Crops"].Any(x => (string)x == (string)k["id"])));

        /// <summary>The product search's keyword: the name, or with isSearchTag also a specification option's name.</summary>
        public static bool ProductMatches(ServerState s, JObject p, string keyword, bool tags) =>
            Has((string)p["name"], keyword) || tags && s.ProductView(p)["specs"].Any(x => Has((string)x["specification_attribute_option_name"], keyword));

        static bool Has(string text, string keyword) => (text ?? "").Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>Ids given comma-joined (ids=1,2) or repeated (ids=1&amp;ids=2).</summary>
        static HashSet<string> Ids(Call c, string key) => c.Http.Request.Query[key].SelectMany(v => v.Split(',', StringSplitOptions.RemoveEmptyEntries)).ToHashSet();

        /// <summary>A keyword picks by name; else ids, when the key is sent, pick by id; else all.</summary>
        static IEnumerable<JObject> Pick(Call c, IEnumerable<JObject> list) =>
            !string.IsNullOrEmpty(c.Q("keyword")) ? list.Where(x => Has((string)x["Name"], c.Q("keyword")))
            : c.Http.Request.Query.ContainsKey("ids") ? list.Where(x => Ids(c, "ids").Contains((string)x["Id"])) : list;

        static IEnumerable<JObject> ActiveIngredients(ServerState s) =>
            s.All("specification_attributes").Where(a => (string)a["name"] == "Active ingredient").SelectMany(a => a["options"]).OfType<JObject>();

        static JObject SolutionType(ServerState s, JToken id) =>
            s.Find("solution_types", id, "Id") is JObject t ? new JObject { ["Id"] = t["Id"], ["Name"] = t["Name"], ["ParentSolutionType"] = SolutionType(s, t["ParentId"]) } : null;

        /// <summary>An article with its crop mappings (each crop as a category) and the crops' names.</summary>
        static JObject ArticleView(ServerState s, JObject a)
        {
            var v = (JObject)a.DeepClone();
            var crops = a["Crops"].Select(x => s.Find("categories", x)).Where(k => k != null).ToList();
            v["CropMappings"] = new JArray(crops.Select(k => new JObject { ["Image"] = a["Image"], ["Crop"] = k, ["Remarks"] = "" }));
            v["Crop"] = string.Join(", ", crops.Select(k => (string)k["name"]));
            v["Published"] ??= true;
            return v;
        }
    }
}
