// Stand-in for the WO face cloud (http://wo-api.uni-ubi.com/v1/{appId}/..., host written in BLL.WO.WOBLL, reached
// through Web.config's defaultProxy). It holds one app account (the yf_AppId/yf_AppKey/yf_AppSecret of Web.config),
// issues a token on GET auth when sign = md5(appKey + timestamp + appSecret), and keeps the devices, persons, faces,
// authorisations, webhooks and device actions (restart, interactive open, record retry) it is sent; GET /stub/wo shows them.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

/// <summary>
/// Emulates the WO cloud. GET auth must come first, and every other /v1/{appId} route passes a
/// filter that needs the fixed app id in the path and an issued token in the token header. Devices
/// must be registered by the recType POST before they can be updated, enabled, bound to persons or
/// given actions. Persons are created with a new guid, take at most three faces whose base64 must
/// decode to some bytes, and are bound to devices. The authorization list pages a device's bound
/// persons with a 1-based index, so index 2 with length 10 skips 10.
/// </summary>
public static class WoCloud
{
    const string AppId = "T14-APP", AppKey = "T14-KEY", AppSecret = "T14-SECRET";
    public class Dev { public string deviceKey, name, tag; public int recType, state; public HashSet<string> persons = new(); }
    public class Face { public string guid, personGuid, faceUrl; public int type = 1; }
    public class Person { public string guid, name, cardNo, idCardNo, phone, tag; public List<Face> faces = new(); }
    static readonly ConcurrentDictionary<string, Dev> Devs = new();
    static readonly ConcurrentDictionary<string, Person> Persons = new();
    static readonly ConcurrentDictionary<string, string> Webhooks = new();
    static readonly ConcurrentBag<string> Tokens = new(), Actions = new();

    static IResult Ok(object data = null) => Results.Json(new { result = 1, code = "WO_SUS1000", msg = "success", data }, new System.Text.Json.JsonSerializerOptions { IncludeFields = true });
    static IResult Err(string code, string msg) => Results.Json(new { result = 0, code, msg, data = (object)null });
    static async Task<JsonObject> Body(HttpRequest r) { try { return JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject ?? new(); } catch (Exception) { return new(); } }
    static string S(JsonObject b, string k) => b[k]?.ToString() ?? "";

    public static void Map(WebApplication app)
    {
        app.MapGet("/stub/wo", () => Results.Json(new { devices = Devs.Values, persons = Persons.Values, webhooks = Webhooks, actions = Actions }, new System.Text.Json.JsonSerializerOptions { IncludeFields = true }));
        app.MapGet("/v1/{appId}/auth", (string appId, HttpRequest r) =>
        {
            string sign = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(AppKey + r.Headers["timestamp"] + AppSecret))).ToLower();
            if (appId != AppId || r.Headers["appKey"] != AppKey || r.Headers["sign"] != sign) return Err("WO_EXP-1", "sign illegal");
            string t = Guid.NewGuid().ToString("N");
            Tokens.Add(t);
            return Ok(t);
        }).RequireHost("wo-api.uni-ubi.com");
        var g = app.MapGroup("/v1/{appId}").RequireHost("wo-api.uni-ubi.com").AddEndpointFilter(async (c, next) =>
            (string)c.HttpContext.Request.RouteValues["appId"] == AppId && Tokens.Contains(c.HttpContext.Request.Headers["token"].ToString())
                ? await next(c) : Err("WO_EXP-2", "token illegal"));

        g.MapPost("/device/{sn}/recType/{t}", async (string sn, int t, HttpRequest r) =>
        {
            var b = await Body(r);
            var d = new Dev { deviceKey = sn, name = S(b, "name"), tag = S(b, "tag"), recType = t };
            return Devs.TryAdd(sn, d) ? Ok(d) : Err("WO_EXP-103", "device exists");
        });
        g.MapPut("/device/{sn}", async (string sn, HttpRequest r) =>
        {
            if (!Devs.TryGetValue(sn, out var d)) return Err("WO_EXP-100", "device not exist");
            var b = await Body(r);
            d.name = S(b, "name"); d.tag = S(b, "tag"); d.recType = int.TryParse(S(b, "recType"), out int t) ? t : d.recType;
            return Ok(d);
        });
        g.MapDelete("/device/{sn}", (string sn) => Devs.TryRemove(sn, out var d) ? Ok(d) : Err("WO_EXP-100", "device not exist"));
        g.MapPut("/device/{sn}/{act:regex(^(enable|disable)$)}", (string sn, string act) =>
        {
            if (!Devs.TryGetValue(sn, out var d)) return act == "disable" ? Ok() : Err("WO_EXP-100", "device not exist");
            if (act == "enable" && d.state == 1) return Err("WO_EXP-105", "device already enabled");
            d.state = act == "enable" ? 1 : 0;
            return Ok(d);
        });
        g.MapGet("/device/onlineState", (string deviceKeys) =>
            Ok(deviceKeys.Split(',').Select(k => new { deviceKey = k, online = Devs.TryGetValue(k, out var d) && d.state == 1 })));
        g.MapPut("/device/{sn}/restart", (string sn) => Act(sn, "restart"));
        g.MapPost("/device/{sn}/interactive", async (string sn, HttpRequest r) => Act(sn, "interactive " + (await Body(r)).ToJsonString()));
        g.MapPost("/recognition/retry", async (HttpRequest r) => { var b = await Body(r); return Act(S(b, "deviceKey"), "retry " + b.ToJsonString()); });
        g.MapPut("/webhook/{type}", async (string type, HttpRequest r) => { Webhooks[type] = S(await Body(r), "url"); return Ok(); });

        g.MapPost("/person", async (HttpRequest r) =>
        {
            var b = await Body(r);
            if (S(b, "name") == "") return Err("WO_EXP-401", "name is empty");
            var p = new Person { guid = Guid.NewGuid().ToString("N"), name = S(b, "name"), cardNo = S(b, "cardNo"), idCardNo = S(b, "idCardNo"), phone = S(b, "phone"), tag = S(b, "tag") };
            Persons[p.guid] = p;
            return Ok(p);
        });
        g.MapPut("/person/{guid}", async (string guid, HttpRequest r) =>
        {
            if (!Persons.TryGetValue(guid, out var p)) return Err("WO_EXP-400", "person not exist");
            var b = await Body(r);
            p.name = S(b, "name"); p.cardNo = S(b, "cardNo"); p.idCardNo = S(b, "idCardNo"); p.phone = S(b, "phone"); p.tag = S(b, "tag");
            return Ok(p);
        });
        g.MapGet("/person/{guid}", (string guid) => Persons.TryGetValue(guid, out var p) ? Ok(p) : Err("WO_EXP-400", "person not exist"));
        g.MapDelete("/person", (string personGuids) =>
        {
            var gs = personGuids.Split(',');
            if (gs.Any(x => !Persons.ContainsKey(x))) return Err("WO_EXP-400", "person not exist");
            foreach (var x in gs) { Persons.TryRemove(x, out _); foreach (var d in Devs.Values) d.persons.Remove(x); }
            return Ok();
        });
        g.MapPost("/face", async (HttpRequest r) =>
        {
            var b = await Body(r);
            if (!Persons.TryGetValue(S(b, "personGuid"), out var p)) return Err("WO_EXP-400", "person not exist");
            try { if (Convert.FromBase64String(S(b, "base64")).Length == 0) throw new FormatException(); } catch (FormatException) { return Err("WO_EXP-3002", "image illegal"); }
            if (p.faces.Count >= 3) return Err("PP_EXP-3029", "more than 3 face for a admit");
            var f = new Face { guid = Guid.NewGuid().ToString("N"), personGuid = p.guid };
            f.faceUrl = "http://wo-api.uni-ubi.com/face/" + f.guid + ".jpg";
            p.faces.Add(f);
            return Ok(f);
        });
        g.MapDelete("/face/{fg}", (string fg, string personGuid) =>
            Persons.TryGetValue(personGuid ?? "", out var p) && p.faces.RemoveAll(f => f.guid == fg) > 0 ? Ok() : Err("WO_EXP-300", "face not exist"));

        g.MapPut("/device/{sn}/person/{guid}/type/{t}", (string sn, string guid) =>
        {
            if (!Persons.ContainsKey(guid)) return Err("WO_EXP-400", "person not exist");
            if (!Devs.TryGetValue(sn, out var d)) return Err("WO_EXP-100", "device not exist");
            d.persons.Add(guid);
            return Ok();
        });
        g.MapDelete("/device/{sn}/person/{guid}/type/{t}", (string sn, string guid) =>
            Devs.TryGetValue(sn, out var d) ? (d.persons.Remove(guid) ? Ok() : Err("WO_EXP-400", "person not exist")) : Err("WO_EXP-100", "device not exist"));
        g.MapDelete("/device/{sn}/person/type/{t}", (string sn) => { if (!Devs.TryGetValue(sn, out var d)) return Err("WO_EXP-100", "device not exist"); d.persons.Clear(); return Ok(); });
        g.MapGet("/person/authorization", (string deviceKey, int index, int length) =>
        {
            if (!Devs.TryGetValue(deviceKey ?? "", out var d)) return Err("WO_EXP-100", "device not exist");
            var all = d.persons.Where(Persons.ContainsKey).Select(x => Persons[x]).ToList();
            var content = all.Skip((index - 1) * length).Take(length).Select(p => new
            {
                personName = p.name, personGuid = p.guid, deviceName = d.name, deviceKey = d.deviceKey, deviceType = 1, recType = d.recType, type = 1, state = 1,
                faceOutputs = p.faces.Select(f => new { personGuid = p.guid, faceGuid = f.guid, f.faceUrl, state = 2, msg = "" })
            });
            return Ok(new { total = all.Count, content, index, length, size = (all.Count + length - 1) / length });
        });
    }

    static IResult Act(string sn, string what)
    {
        if (!Devs.ContainsKey(sn)) return Err("WO_EXP-100", "device not exist");
        Actions.Add(sn + " " + what);
        return Ok();
    }
}
