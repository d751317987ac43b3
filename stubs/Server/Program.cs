// Stand-in for the app's server (the e-commerce API with its web pages that the app calls under
// several placeholder host names): the start, the in-memory state seeded from seed.json, and the
// helpers the area files (Shell.cs, Market.cs, Cart.cs, Sell.cs, ...) map their paths with.
// An area file is a static class with `public static void MapArea(WebApplication app)`; Start
// finds and calls every one, so a new area is a new file plus its entries in seed.json.
using System.Net;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Server
    {
        /// <summary>Starts a fresh server on 127.0.0.1:port (0 picks a free port; the address is
        /// then in <c>app.Urls</c>) with the state read from seedFile (default: seed.json beside
        /// the assembly). The caller disposes the app. The state is
        /// <c>app.Services.GetRequiredService&lt;ServerState&gt;()</c>.</summary>
        public static WebApplication Start(int port, string seedFile = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
            var state = new ServerState();
            builder.Services.AddSingleton(state);
            var app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                await next();
                Console.WriteLine($"server: {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
            });
            foreach (var map in typeof(Server).Assembly.GetTypes().Select(t => t.GetMethod("MapArea")).Where(m => m != null && m.IsStatic))
                map.Invoke(null, new object[] { app });
            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            state.Load(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), address);
            return app;
        }

        /// <summary>Port: `--port N`, else the environment variable SERVER_PORT, else 5080.</summary>
        public static void Main(string[] args)
        {
            var i = Array.IndexOf(args, "--port");
            var port = int.Parse(i >= 0 ? args[i + 1] : Environment.GetEnvironmentVariable("SERVER_PORT") ?? "5080");
            var app = Start(port);
            Console.WriteLine($"server: listening on {app.Urls.First()}");
            app.WaitForShutdown();
        }

        /// <summary>Maps one path: the body (JSON as application/json or text/plain, or a form) is
        /// read first, then the handler runs under the state's lock. Its result is written as JSON,
        /// unless it is an IResult (text, redirects, pages, files).</summary>
        public static void On(this WebApplication app, string method, string pattern, Func<Call, object> handler) =>
            app.MapMethods(pattern, new[] { method }, async ctx =>
            {
                var state = ctx.RequestServices.GetRequiredService<ServerState>();
                var call = new Call { Http = ctx, S = state, Body = await ReadBody(ctx.Request) };
                object result;
                lock (state)
                {
                    try { result = handler(call); }
                    catch (ApiError e) { ctx.Response.StatusCode = e.Status; result = e.Body; }
                    catch (Exception e)
                    {
                        Console.WriteLine($"server: {e}");
                        ctx.Response.StatusCode = 500;
                        result = Error("server", e.Message);
                    }
                    if (result is not IResult)
                        result = Results.Text((result as JToken ?? JToken.FromObject(result ?? new JObject())).ToString(Formatting.None), "application/json");
                }
                await ((IResult)result).ExecuteAsync(ctx);
            });

        static async Task<JToken> ReadBody(HttpRequest r)
        {
            if (r.HasFormContentType)
                return new JObject((await r.ReadFormAsync()).Select(f => new JProperty(f.Key, f.Value.ToString())));
            var text = await new StreamReader(r.Body).ReadToEndAsync();
            try { return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text); }
            catch (JsonException) { return null; }
        }

        /// <summary>The error shape of the API: {"errors":{"key":["message"]}}.</summary>
        public static JObject Error(string key, string message) => new JObject { ["errors"] = new JObject { [key] = new JArray(message) } };
        public static ApiError Fail(int status, string key, string message) => new ApiError(status, Error(key, message));
    }

    public class ApiError : Exception
    {
        public int Status;
        public JToken Body;
        public ApiError(int status, JToken body) : base(body.ToString()) { Status = status; Body = body; }
    }

    /// <summary>One request as a handler sees it.</summary>
    public class Call
    {
        public HttpContext Http;
        public ServerState S;
        public JToken Body;

        /// <summary>A query value, else a form field of the body.</summary>
        public string Q(string key) => Http.Request.Query.TryGetValue(key, out var v) ? v.ToString() : (string)(Body as JObject)?[key];
        public int Int(string key, int otherwise = 0) => int.TryParse(Q(key), out var v) ? v : otherwise;
        public int Id(string key = "id") => int.Parse((string)Http.Request.RouteValues[key]);
        /// <summary>The customer the bearer token names; 401 without one.</summary>
        public JObject Me => S.CustomerOf(Http) ?? throw Server.Fail(401, "authorization", "Please log in.");
        /// <summary>Me, when the path's {id} is me.</summary>
        public JObject Own() => (int)Me["id"] == Id() ? Me : throw Server.Fail(403, "customer", "Not your account.");
    }

    /// <summary>The server's data: seed.json as a JObject (arrays named as in the file, members
    /// named as the app's models name them), plus tokens and uploaded pictures.</summary>
    public class ServerState
    {
        public JObject Data = new JObject();
        public string BaseUrl;
        public readonly Dictionary<string, int> Tokens = new Dictionary<string, int>();
        public readonly Dictionary<int, byte[]> Pictures = new Dictionary<int, byte[]>();
        readonly Dictionary<string, int> next = new Dictionary<string, int>();

        /// <summary>Members every product has unless the seed or the seller gives them.</summary>
        public static readonly JObject ProductDefaults = JObject.Parse(@"{ name: '', short_description: '', full_description: '',
            price: 0, discount_percent: 0, featured: false, display_order: 0, published: true, category_ids: [],
            manufacturer_ids: [], vendor_id: 1, weight_measure_id: 1, stock_quantity: 100, order_minimum_quantity: 1,
            order_maximum_quantity: 10000, allowed_quantities: null, is_free_shipping: false, is_ship_enabled: true,
            disable_buy_button: false, allow_customer_reviews: false, images: [], specs: [], attributes: [] }");

        /// <summary>Reads the seed; "{base}" in it becomes this server's address.</summary>
        public void Load(string seedFile, string baseUrl)
        {
            BaseUrl = baseUrl;
            Data = JObject.Parse(File.ReadAllText(seedFile).Replace("{base}", baseUrl));
            foreach (var p in A("products").OfType<JObject>().ToList())
                p.Replace(NewProduct(p));
        }

        public JObject NewProduct(JObject given)
        {
            var p = new JObject { ["id"] = given["id"] };
            p.Merge(ProductDefaults);
            p["created_on_utc"] = DateTime.UtcNow;
            p.Merge(given, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            return p;
        }

        public JArray A(string name) => (JArray)(Data[name] ??= new JArray());
        public IEnumerable<JObject> All(string name) => A(name).OfType<JObject>();
        public JObject Find(string name, object id, string key = "id") => All(name).FirstOrDefault(o => (string)o[key] == id?.ToString());
        /// <summary>New ids start above 1000, clear of the seed's.</summary>
        public int NextId(string kind) => next[kind] = (next.TryGetValue(kind, out var n) ? n : 1000) + 1;

        public JObject CustomerOf(HttpContext ctx)
        {
            var h = ctx.Request.Headers.Authorization.ToString();
            return h.StartsWith("Bearer ") && Tokens.TryGetValue(h.Substring(7).Trim(), out var id) ? Find("customers", id) : null;
        }

        /// <summary>Stores an uploaded picture (base64) and gives its JsonImage.</summary>
        public JObject SavePicture(string base64, int position)
        {
            var id = NextId("pictures");
            Pictures[id] = Convert.FromBase64String(base64);
            return new JObject { ["id"] = id, ["src"] = $"{BaseUrl}/images/{id}.png", ["position"] = position };
        }

        /// <summary>Billing stand-in for tests: the order's payment is received.</summary>
        public void MarkOrderPaid(int orderId)
        {
            lock (this)
            {
                var o = Find("orders", orderId, "Id");
                o["PaymentStatus"] = "Paid";
                o["OrderStatus"] = "Processing";
                o["AuthorizationTransactionResult"] = "Success";
                o["AuthorizationTransactionCode"] = "TEST BANK";
                o["PaidDateUtc"] = DateTime.UtcNow;
            }
        }

        /// <summary>A product as the API answers it: the discounted price (as text, only when
        /// there is a discount), the vendor's name,
        /// phone, state and address, the weight unit, and the specifications' names.</summary>
        public JObject ProductView(JObject p)
        {
            var v = (JObject)p.DeepClone();
            if ((decimal)p["discount_percent"] > 0)
                v["price_with_discount"] = $"RM{Price(p):0.00}";
            var vendor = Find("vendors", p["vendor_id"], "Id");
            v["vendor_name"] = vendor?["Name"];
            v["vendor_phone"] = vendor?["PhoneNumber"];
            v["vendor_state"] = vendor?["State"];
            v["vendor_address"] = vendor?["Address"];
            v["weight_unit"] = Find("weights", p["weight_measure_id"], "Id")?["Name"];
            foreach (JObject s in v["specs"])
            {
                var (attribute, option) = All("specification_attributes").SelectMany(a => a["options"].Select(o => (a, o)))
                    .FirstOrDefault(x => (string)x.o["Id"] == (string)s["specification_option_id"]);
                s["product_id"] = p["id"];
                s["attribute_type_id"] ??= 0;
                s["allow_filtering"] ??= true;
                s["show_on_product_page"] ??= true;
                s["specification_attribute_name"] = attribute?["name"];
                s["specification_attribute_option_name"] = option?["Name"];
            }
            return v;
        }

        /// <summary>The price to pay: the price less the product's discount.</summary>
        public static decimal Price(JObject p) => Math.Round((decimal)p["price"] * (100 - (decimal)p["discount_percent"]) / 100, 2, MidpointRounding.AwayFromZero);

        /// <summary>A customer as the API answers it: no password, each address with its state's
        /// name, and the vendor when there is one.</summary>
        public JObject CustomerView(JObject c)
        {
            var v = (JObject)c.DeepClone();
            v.Remove("password");
            foreach (JObject a in v["addresses"])
                a["State"] = Find("states", a["StateProvinceId"])?["name"];
            var vendor = Find("vendors", c["vendor_id"], "Id");
            if (vendor != null)
                v["vendor"] = vendor.DeepClone();
            return v;
        }
    }
}
