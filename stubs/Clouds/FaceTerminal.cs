// Stand-in for a face terminal's own HTTP interface on :8090 (Machines.IP = 127.0.0.1), as BLL.velvaRo.MacOpenCtronl
// calls it: POST /setConfig, form pass (the device password) and config (JSON settings, e.g. {"switchMode":1}).
// It keeps the settings it is set to; GET /stub/face/config shows them.
using System.Text.Json.Nodes;

public static class FaceTerminal
{
    const string Pass = "YOUR_DEVICE_PASSWORD";
    static readonly JsonObject Config = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/setConfig", async (HttpRequest r) =>
        {
            var f = await r.ReadFormAsync();
            if (f["pass"] != Pass) return Results.Json(new { code = "LAN_EXP-1001", msg = "密码错误", result = 1, success = false });
            JsonObject c = null;
            try { c = JsonNode.Parse(f["config"].ToString()) as JsonObject; } catch (Exception) { }
            if (c == null) return Results.Json(new { code = "LAN_EXP-1002", msg = "config不合法", result = 1, success = false });
            lock (Config) foreach (var kv in c) Config[kv.Key] = kv.Value?.DeepClone();
            return Results.Json(new { code = "LAN_SUS-0", msg = "设置成功", result = 1, success = true });
        }).RequireHost("*:8090");
        app.MapGet("/stub/face/config", () => { lock (Config) return Results.Text(Config.ToJsonString(), "application/json"); }).RequireHost("*:8090");
    }
}
