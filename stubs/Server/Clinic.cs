// Stand-in for the app's server: the clinic paths (a crop's nutrient baselines with its "Size"
// row, the element pH table, a crop's fertilizer solutions) and the mail service's message call,
// which stores each message in the state ("messages") with its fields and attachments.
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Clinic
    {
        public static void MapArea(WebApplication app)
        {
            // NutrientPage, SoilFertilizerResultPage, SoillessResultPage: cropId.
            app.On("GET", "/api/wiki/nutrients", c => new JArray(ForCrop(c, "nutrients")));

            // The seed keeps one line per element with its rates at pH 4.0, 4.2, ... 8.0; the API
            // answers one row per element and pH.
            app.On("GET", "/api/wiki/element/ph", c => new JArray(c.S.All("element_ph").SelectMany(e => e["rates"].Select((r, i) => new JObject
            {
                ["ElementId"] = e["ElementId"],
                ["ElementName"] = e["ElementName"],
                ["PH"] = 4.0m + 0.2m * i,
                ["AbsorptionRate"] = r
            }))));

            app.On("GET", "/api/wiki/fertilizersolutions", c => new JArray(ForCrop(c, "fertilizer_solutions")));

            // The mail service (its own host in the app): basic auth with the user "api", a
            // multipart form; repeated fields (bcc) are kept as arrays, file parts as attachments.
            app.On("POST", "/v3/{domain}/messages", c =>
            {
                var auth = c.Http.Request.Headers.Authorization.ToString();
                if (!auth.StartsWith("Basic ") || !Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).StartsWith("api:"))
                    throw Server.Fail(401, "authorization", "Forbidden");
                var form = c.Http.Request.Form;
                var id = $"<{c.S.NextId("messages")}@{c.Http.Request.RouteValues["domain"]}>";
                var message = new JObject { ["id"] = id };
                foreach (var field in form)
                    message[field.Key] = field.Value.Count == 1 ? field.Value[0] : new JArray(field.Value.ToArray());
                message["attachments"] = new JArray(form.Files.Select(f => new JObject
                {
                    ["name"] = f.Name,
                    ["filename"] = f.FileName,
                    ["size"] = f.Length
                }));
                c.S.A("messages").Add(message);
                return new JObject { ["id"] = id, ["message"] = "Queued. Thank you." };
            });
        }

        static IEnumerable<JToken> ForCrop(Call c, string list) =>
            c.S.All(list).Where(n => (string)n["cropId"] == c.Q("cropId")).Select(n => n.DeepClone());
    }
}
