// Stand-in for the bot store's API (sign-in, catalogue, add-on packages and icons, keys, trials,
// orders, payments), served from Data/store/store.json, which it keeps in memory. Its licence side
// always refuses: only free add-ons are owned, packages of other add-ons are refused, trials cannot
// be started, keycodes are never activated, and payments leave orders unpaid.
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace StoreServer;

public static class StoreApi
{
    public static void Map(WebApplication app)
    {
        string root = Path.Combine(app.Environment.ContentRootPath, "Data", "store");
        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(root, "store.json"))).AsObject();
        var api = app.MapGroup("/api");

        JsonObject User(HttpContext ctx)
        {
            if (!AuthenticationHeaderValue.TryParse(ctx.Request.Headers.Authorization, out var auth) || auth.Scheme != "Basic")
                return null;
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Parameter ?? "")).Split(':');
            return data["users"].AsArray().Select(p => p.AsObject())
                .FirstOrDefault(p => pair.Length == 2 && (string)p["id"] == pair[0] && (string)p["secret"] == pair[1]);
        }
        // Every route but sign-in needs the credentials it hands out.
        api.AddEndpointFilter(async (ctx, next) =>
            ctx.HttpContext.Request.Path.Value == "/api/login" || User(ctx.HttpContext) != null ? await next(ctx) : Results.Unauthorized());

        IEnumerable<JsonObject> List(string name) => data[name].AsArray().Select(p => p.AsObject());
        JsonObject Addon(string uuid, bool beta = false) => List(beta ? "betaAddons" : "addons").FirstOrDefault(p => (string)p["addonUUid"] == uuid);
        JsonObject Order(int id) => List("orders").FirstOrDefault(p => (int)p["header"]["orderId"] == id);
        bool Owned(JsonObject addon) => (int)addon["isFree"] == 1;
        IResult Refuse(int status, string message) => Results.Text(message, statusCode: status);
        JsonArray Addons(string list) => new(List(list).Select(p =>
        {
            var a = p.DeepClone().AsObject();
            a["owned"] = Owned(p);
            // 2: not owned, but in one of the user's orders awaiting payment.
            if (!Owned(p) && List("orders").Any(o => (string)o["header"]["currentPaymentStatus"] == "PAYMENT_PENDING" && o["items"].AsArray().Any(i => (string)i["productId"] == (string)p["addonUUid"])))
                a["onSale"] = 2;
            return (JsonNode)a;
        }).ToArray());

        api.MapPost("/login", (JsonObject body) =>
        {
            var user = List("users").FirstOrDefault(p => (string)p["username"] == (string)body["username"] && (string)p["password"] == (string)body["password"]);
            return user == null
                ? Results.Json(new { result = "invalid" }, statusCode: 401)
                : Results.Json(new { result = "ok", id = (string)user["id"], sig = (string)user["sig"], secret = (string)user["secret"] });
        });

        api.MapGet("/products", () => data["products"]);
        api.MapGet("/products/updates", () => List("products").Select(p => new { productId = (int)p["id"], version = (string)p["version"] }));
        api.MapGet("/products/{id:int}/icon", (int id) =>
            List("products").FirstOrDefault(p => (int)p["id"] == id) is { } p ? Results.File(Path.Combine(root, "icons", (string)p["icon"]), "image/png") : Results.NotFound());

        api.MapGet("/addons", () => Addons("addons"));
        api.MapGet("/addons/beta", () => Addons("betaAddons"));
        api.MapGet("/addons/disabled", () => data["disabled"]);
        api.MapGet("/tags", () => data["tags"]);
        api.MapGet("/addons/{uuid}/icon", (string uuid) =>
            Addon(uuid) is { } a ? Results.File(Path.Combine(root, "icons", (string)a["icon"]), "image/png") : Results.NotFound());
        api.MapGet("/addons/{uuid}/releasenotes", (string uuid) => Addon(uuid) is { } a ? Results.Json(a["releaseNotes"]) : Results.NotFound());
        api.MapGet("/addons/{uuid}/content", (string uuid, bool beta, bool trial) =>
        {
            var addon = Addon(uuid, beta);
            if (addon == null)
                return Results.NotFound();
            // No trial can be running (they cannot be started), so only free add-ons are served.
            if (!Owned(addon))
                return Refuse(403, trial ? "No running trial for this add-on" : "Add-on not owned");
            return Results.File(Path.Combine(root, "paf", (string)addon["paf"]), "application/octet-stream");
        });

        api.MapGet("/trials", () => data["trials"]);
        api.MapPost("/trials/{uuid}", (string uuid) => Refuse(403, "Trials cannot be started"));

        api.MapGet("/keys", () => List("keys").Select(k => new
        {
            keycode = (string)k["keycode"],
            game = (string)k["game"],
            expirationDate = (DateTime)k["expirationDate"],
            isExpired = (DateTime)k["expirationDate"] < DateTime.Now
        }));
        api.MapGet("/keys/unactivated", () => data["unactivatedKeys"]);
        api.MapGet("/keys/checksum", () => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join(";", List("keys").Select(k => (string)k["keycode"]))))));
        // 421 already activated, 422 locked (every key the user could still activate), 423 unknown.
        api.MapPost("/keys/activate", (JsonObject body) =>
        {
            var keycode = (string)body["keycode"];
            if (List("keys").Any(k => (string)k["keycode"] == keycode))
                return Refuse(421, "Key already activated");
            if (List("unactivatedKeys").Any(k => (string)k["key"] == keycode))
                return Refuse(422, "Key activation is locked");
            return Refuse(423, "Key not found");
        });
        api.MapGet("/productkeys", () => List("productKeys").Select(k =>
        {
            var key = k.DeepClone().AsObject();
            var icon = (string)List("products").First(p => (int)p["id"] == (int)k["productId"])["icon"];
            key["icon"] = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(root, "icons", icon)));
            return key;
        }));

        api.MapGet("/orders", () => data["orders"]);
        api.MapGet("/orders/{id:int}", (int id) => Order(id) is { } o ? Results.Json(o) : Refuse(404, "Order not found"));
        api.MapPost("/orders", (JsonObject body) =>
        {
            var items = new JsonArray();
            foreach (var item in body["orderItems"]?.AsArray() ?? [])
            {
                string id = (string)item["productId"];
                var addon = (string)item["productType"] == "addon" ? Addon(id) : null;
                var key = addon == null ? List("productKeys").FirstOrDefault(p => (string)p["id"] == id) : null;
                if (addon == null && key == null)
                    return Refuse(400, $"Unknown item {id}");
                if (addon != null && Owned(addon))
                    return Refuse(409, $"{addon["name"]} is already owned");
                int count = (int?)item["count"] ?? 1;
                items.Add(new JsonObject
                {
                    ["productType"] = (string)item["productType"],
                    ["productId"] = id,
                    ["name"] = addon != null ? (string)addon["name"] : $"{key["product"]} {key["description"]}",
                    ["count"] = count,
                    ["price"] = (decimal)(addon ?? key)["price"] * count
                });
            }
            if (items.Count == 0)
                return Refuse(400, "Empty order");
            var order = new JsonObject
            {
                ["header"] = new JsonObject
                {
                    ["orderId"] = List("orders").Select(o => (int)o["header"]["orderId"]).DefaultIfEmpty(1000).Max() + 1,
                    ["orderDate"] = DateTime.Now,
                    ["total"] = items.Sum(i => (decimal)i["price"]),
                    ["currentPaymentStatus"] = "PAYMENT_PENDING"
                },
                ["items"] = items,
                ["keys"] = new JsonArray()
            };
            data["orders"].AsArray().Add(order);
            return Results.Json(order);
        });
        api.MapPost("/orders/{id:int}/pay", (int id, JsonObject payment, HttpContext ctx) =>
        {
            var order = Order(id);
            if (order == null)
                return Refuse(404, "Order not found");
            if ((string)order["header"]["currentPaymentStatus"] != "PAYMENT_PENDING")
                return Refuse(409, "Order is not awaiting payment");
            if ((int)payment["paymentProvider"] is < 1 or > 3)
                return Refuse(400, "Unknown payment provider");
            // The payment page never confirms, so the order stays pending.
            payment["redirectUrl"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/pay/{id}";
            return Results.Json(new { payment });
        });
        api.MapPost("/orders/{id:int}/cancel", (int id) =>
        {
            var order = Order(id);
            if (order == null)
                return Refuse(404, "Order not found");
            if ((string)order["header"]["currentPaymentStatus"] != "PAYMENT_PENDING")
                return Refuse(409, "Only pending orders can be cancelled");
            order["header"]["currentPaymentStatus"] = "PAYMENT_CANCELED";
            return Results.Json(new { orderId = id, orderItems = order["items"] });
        });
        api.MapGet("/orders/{id:int}/keys", (int id) => Order(id) is { } o ? Results.Json(o["keys"]) : Refuse(404, "Order not found"));
    }
}
