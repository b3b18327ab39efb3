// Stand-in for the Mitenix cloud parking platform (insideOpen API) that BLL.ElveDor.push_device, whiteCar and
// TaskJob call, and that hosts the photos ElveDor/ParkApi and GarbeNix/ParkApi download. It keeps the devices,
// white list, fees, orders, gate commands and photos it is given; /stub/mitenix/* lets a test seed and read them.
using System.Text.Json.Nodes;

/// <summary>
/// Emulates the parking platform with collections that all share the single lock L; fees and the
/// white list are keyed by "parkingId|plateNumber". Payment needs a fee seeded through
/// /stub/mitenix/fee, then queryFee, which opens order "MO" plus the order count. Then paySuccess
/// must send an amount equal to that fee, which marks the order paid and drops the fee. Device info
/// returns only devices whose parkingId matches.
/// </summary>
public static class Mitenix
{
    static readonly object L = new();
    static readonly Dictionary<string, decimal> Fees = new();          // parkingId|plate -> fee owed
    static readonly Dictionary<string, JsonObject> Orders = new();     // orderId -> order
    static readonly List<JsonNode> Devices = new(), Gates = new();
    static readonly HashSet<string> White = new();                     // parkingId|plate
    static readonly Dictionary<string, byte[]> Pics = new();

    static async Task<JsonObject> Body(HttpRequest r) => JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
    static string S(JsonObject o, string k) => o[k]?.ToString() ?? "";
    static IResult Ret(int code, string msg, JsonNode data = null) => Results.Text(new JsonObject { ["code"] = code, ["msg"] = msg, ["data"] = data }.ToJsonString(), "application/json");

    public static void Map(WebApplication app)
    {
        app.MapPost("/insideOpen/push/device/info", async (HttpRequest r) =>
        {
            var b = await Body(r); var p = S(b, "parkingId");
            lock (L) return Ret(0, "", new JsonArray(Devices.Where(d => d["parkingId"]?.ToString() == p).Select(d => d.DeepClone()).ToArray()));
        });
        app.MapPost("/insideOpen/api/blackWhiteCar/whiteCar/{op}", async (string op, HttpRequest r) =>
        {
            var b = await Body(r); var k = S(b, "parkingId") + "|" + S(b, "plateNumber");
            if (S(b, "plateNumber") == "") return Ret(1, "车牌号不能为空");
            lock (L) return op == "add" ? (White.Add(k) ? Ret(0, "") : Ret(1, "车牌已存在")) : op == "delete" && White.Remove(k) ? Ret(0, "") : Ret(1, "车牌不存在");
        });
        app.MapPost("/insideOpen/api/order/queryFee", async (HttpRequest r) =>
        {
            var b = await Body(r); var k = S(b, "parkingId") + "|" + S(b, "plateNumber");
            lock (L)
            {
                if (!Fees.TryGetValue(k, out var fee)) return Ret(1, "无在场记录");
                var id = "MO" + (Orders.Count + 1);
                Orders[id] = new JsonObject { ["key"] = k, ["laneId"] = S(b, "laneId"), ["totalFee"] = fee, ["paid"] = false };
                return Ret(0, "", new JsonObject { ["orderId"] = id, ["totalFee"] = fee });
            }
        });
        app.MapPost("/insideOpen/api/order/paySuccess", async (HttpRequest r) =>
        {
            var b = await Body(r);
            lock (L)
            {
                if (!Orders.TryGetValue(S(b, "orderId"), out var o)) return Ret(1, "订单不存在");
                if (!decimal.TryParse(S(b, "amount"), out var a) || a != (decimal)o["totalFee"]) return Ret(1, "金额不符");
                o["paid"] = true; Fees.Remove(o["key"].ToString());
                return Ret(0, "");
            }
        });
        app.MapPost("/insideOpen/api/device/gateControl", async (HttpRequest r) =>
        {
            var b = await Body(r);
            lock (L) { Gates.Add(b); return Ret(0, ""); }
        });
        app.MapGet("/mitenix/pic/{name}", (string name) => { lock (L) return Pics.TryGetValue(name, out var p) ? Results.Bytes(p, "image/jpeg") : Results.NotFound(); });

        // seeding and reading for tests
        app.MapPost("/stub/mitenix/fee", async (HttpRequest r) => { var b = await Body(r); lock (L) Fees[S(b, "parkingId") + "|" + S(b, "plateNumber")] = (decimal)b["totalFee"]; return Ret(0, ""); });
        app.MapPost("/stub/mitenix/device", async (HttpRequest r) => { var b = await Body(r); lock (L) Devices.Add(b); return Ret(0, ""); });
        app.MapPost("/stub/mitenix/pic/{name}", async (string name, HttpRequest r) => { var m = new MemoryStream(); await r.Body.CopyToAsync(m); lock (L) Pics[name] = m.ToArray(); return Ret(0, ""); });
        app.MapGet("/stub/mitenix/state", () => { lock (L) return Ret(0, "", new JsonObject { ["white"] = new JsonArray(White.Select(w => (JsonNode)w).ToArray()), ["gates"] = new JsonArray(Gates.Select(g => g.DeepClone()).ToArray()), ["orders"] = new JsonObject(Orders.Select(o => KeyValuePair.Create(o.Key, o.Value.DeepClone()))) }); });
    }
}
