// Stand-in for the app's server: the shell and account paths (token, the current customer,
// register, profile and addresses, password recovery, roles, customer attributes, states, the app
// version) and the plain web pages the app's web view opens (blog, terms, guide, contact us,
// logout, reseller registration, ...).
using System.Net;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Shell
    {
        public static void MapArea(WebApplication app)
        {
            // LoginPage: form fields username, password, grant_type, LanguageID.
            app.On("POST", "/api/token", c =>
            {
                var user = c.S.All("customers").FirstOrDefault(u => (string)u["username"] == c.Q("username"));
                if (user == null || (string)user["password"] != c.Q("password"))
                    throw new ApiError(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = "The user name or password is incorrect." });
                var token = Guid.NewGuid().ToString("N");
                c.S.Tokens[token] = (int)user["id"];
                return new JObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 1209599 };
            });

            app.On("GET", "/api/customers/me", c => Customers(c.S, c.Me));
            app.On("GET", "/api/customers/{id:int}", c => Customers(c.S, c.Own()));

            // RegisterPage: {"customer":{username, email, first_name, password, role_ids, addresses, custom_attributes}}.
            app.On("POST", "/api/customers", c =>
            {
                var given = c.Body?["customer"] as JObject ?? throw Server.Fail(400, "customer", "No customer given.");
                var username = (string)given["username"];
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace((string)given["password"]))
                    throw Server.Fail(400, "customer", "The phone number and the password are required.");
                if (c.S.All("customers").Any(u => (string)u["username"] == username))
                    throw Server.Fail(400, "username", "The phone number is already registered.");
                var customer = new JObject
                {
                    ["id"] = c.S.NextId("customers"), ["username"] = username, ["email"] = "", ["first_name"] = "", ["last_name"] = "",
                    ["role_ids"] = new JArray(), ["custom_attributes"] = new JArray(), ["addresses"] = new JArray(),
                    ["vendor_id"] = 0, ["created_on_utc"] = DateTime.UtcNow
                };
                c.S.A("customers").Add(customer);
                Update(c.S, customer, given);
                return Customers(c.S, customer);
            });

            // EditProfilePage and EditAddressPage: {"customer":{...}}; addresses are added (Id 0 or
            // empty) or updated by Id, the others kept.
            app.On("PUT", "/api/customers/{id:int}", c =>
            {
                var me = c.Own();
                Update(c.S, me, c.Body?["customer"] as JObject ?? throw Server.Fail(400, "customer", "No customer given."));
                return Customers(c.S, me);
            });

            app.On("DELETE", "/api/customers/address/{id:int}", c =>
            {
                var address = c.Me["addresses"].FirstOrDefault(a => (int)a["Id"] == c.Id()) ?? throw Server.Fail(404, "address", "No such address.");
                address.Remove();
                return new JObject();
            });

            app.On("POST", "/api/customers/recoverpassword", c =>
            {
                var email = c.Q("email") ?? "";
                var known = c.S.All("customers").Any(u => string.Equals((string)u["email"], email.Trim(), StringComparison.OrdinalIgnoreCase));
                return new JObject { ["msg"] = known ? "Email with instructions has been sent to you." : "Email not found." };
            });

            app.On("GET", "/api/config/appversion/{platform}", c =>
                c.S.Data["app_versions"]?[(string)c.Http.Request.RouteValues["platform"]] ?? throw Server.Fail(404, "platform", "Unknown platform."));
            app.On("GET", "/api/config/customer/customattribute/{id:int}", c =>
                c.S.Find("customer_attributes", c.Id(), "Id") ?? throw Server.Fail(404, "attribute", "No such attribute."));
            // Roles that are not system roles: ids up to 14 are fields, above 14 crops.
            app.On("GET", "/api/config/nonsystemroles", c => new JObject
            {
                ["Roles"] = new JArray(c.S.All("roles").Where(r => !(bool)r["system"]).Select(r => new JObject { ["id"] = r["id"], ["name"] = r["name"] }))
            });
            app.On("GET", "/api/config/states/{id:int}", c =>
                new JArray(c.S.All("states").Where(s => (int)s["country_id"] == c.Id()).Select(s => new JObject { ["id"] = s["id"], ["name"] = s["name"] })));

            // Any other address: /api gives 404; a page that names a returnUrl sends the browser
            // there; anything else is a plain page named after its path.
            app.MapFallback("{*path}", async ctx =>
            {
                var path = ctx.Request.Path.Value ?? "/";
                if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.ContentType = "application/json";
                    await ctx.Response.WriteAsync(Server.Error("path", "No such path: " + path).ToString(Newtonsoft.Json.Formatting.None));
                    return;
                }
                string back = ctx.Request.Query["returnUrl"];
                if (string.IsNullOrEmpty(back) && ctx.Request.HasFormContentType)
                    back = (await ctx.Request.ReadFormAsync())["returnUrl"];
                if (!string.IsNullOrEmpty(back))
                {
                    ctx.Response.Redirect(back);
                    return;
                }
                var title = WebUtility.HtmlEncode(path.Trim('/').Replace('/', ' '));
                ctx.Response.ContentType = "text/html";
                await ctx.Response.WriteAsync($"<html><head><title>{title}</title></head><body><h1>{title}</h1><p>Page of the server stand-in.</p></body></html>");
            });
        }

        static JObject Customers(ServerState s, JObject customer) => new JObject { ["customers"] = new JArray(s.CustomerView(customer)) };

        /// <summary>Copies what the app sends onto the customer: names, email, password, roles,
        /// attributes, a new photo (image.attachment, base64) and addresses.</summary>
        static void Update(ServerState s, JObject customer, JObject given)
        {
            foreach (var key in new[] { "email", "first_name", "last_name", "password", "role_ids", "custom_attributes" })
                if (given[key] != null && given[key].Type != JTokenType.Null)
                    customer[key] = given[key];
            if (given["image"]?["attachment"] is JValue { Type: JTokenType.String } attachment)
                customer["image"] = s.SavePicture((string)attachment, 0);
            var addresses = (JArray)customer["addresses"];
            foreach (var address in (given["addresses"] as JArray ?? new JArray()).OfType<JObject>())
            {
                int.TryParse((string)address["Id"], out var id);
                address.Remove("Id");
                address.Remove("State");
                var old = addresses.OfType<JObject>().FirstOrDefault(a => id > 0 && (int)a["Id"] == id);
                if (old != null)
                    old.Merge(address);
                else
                {
                    address["Id"] = s.NextId("addresses");
                    address["CreatedOnUtc"] ??= DateTime.UtcNow;
                    addresses.Add(address);
                }
            }
        }
    }
}
