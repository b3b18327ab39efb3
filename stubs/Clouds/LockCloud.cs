// Stand-in for the face-lock cloud that BLL.FaceLock.Locks calls at http://{Domain or caller's ip}/... (here 127.0.0.1:18080).
// It holds one client (the BasicToken of Web.config), issues bearer tokens on /auth/oauth/token and keeps, per lock,
// the department it is bound to, its keys (registered, updated, leased, started/stopped, deleted), remote controls,
// attributes and dynamic secrets. GET /stub/lock/{sn} shows a lock; POST /stub/lock/push {url,key,event} encrypts
// event as the cloud does (AES-CBC, key = Base64(key), IV = its first 16 bytes, PKCS7 to 32) and posts it to url.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

/// <summary>
/// Emulates the lock cloud's routes with in-memory state. A caller first posts the fixed Basic
/// credential to the token route, then sends the issued token as "Bearer ..." on every manage and
/// NB-IoT route, which the Auth filter checks. A lock exists only after the manage route binds it
/// to a department, so the key, rent, start/stop, control, attribute and dynamic-secret routes
/// answer 404 until then. Each lock's lists are changed under a lock on that Lock object, and new
/// keys get keyCode values counting up from 1 per lock.
/// </summary>
public static class LockCloud
{
    const string Basic = "Basic VDE1LWNsaWVudDpUMTUtc2VjcmV0"; // T15-client:T15-secret
    public class Lock { public string sn, deptId; public int next = 1; public List<JsonObject> keys = new(), controls = new(), secrets = new(); public JsonObject attributes = new(); }
    static readonly ConcurrentDictionary<string, Lock> Locks = new();
    static readonly ConcurrentBag<string> Tokens = new();
    static int msg;

    static IResult Ok(object data) => Results.Json(new { result = true, code = 0, msg = "成功", data });
    static IResult Err(int code, string m) => Results.Json(new { result = false, code, msg = m, data = (object)null });
    static JsonObject Done(int keyCode = 0) => new() { ["msgId"] = Interlocked.Increment(ref msg).ToString(), ["keySyncId"] = Guid.NewGuid().ToString("N"), ["keyCode"] = keyCode };
    static async Task<JsonObject> Body(HttpRequest r) { try { return JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject ?? new(); } catch (Exception) { return new(); } }
    static string S(JsonNode n) => n?.ToString() ?? "";
    static JsonNode Get(JsonObject o, string k) => o.FirstOrDefault(p => p.Key.Equals(k, StringComparison.OrdinalIgnoreCase)).Value;

    public static void Map(WebApplication app)
    {
        app.MapPost("/auth/oauth/token", (HttpRequest r) =>
        {
            if (r.Headers.Authorization != Basic) return Results.Json(new { error = "unauthorized", error_description = "Bad credentials" }, statusCode: 401);
            string t = Guid.NewGuid().ToString("N"); Tokens.Add(t);
            return Results.Json(new { access_token = t, token_type = "bearer", expires_in = 3600, scope = r.Query["scope"].ToString() });
        });
        var m = app.MapGroup("/devchat-manage").AddEndpointFilter(Auth);
        var n = app.MapGroup("/devchat-nbiot/api/v3/NBIoTLock/{sn}").AddEndpointFilter(Auth).AddEndpointFilter(async (c, next) =>
            Locks.ContainsKey((string)c.HttpContext.Request.RouteValues["sn"]) ? await next(c) : Err(404, "设备未绑定"));
        m.MapPut("/api/v3/manage/devices/{sn}/oAuthServerId", async (string sn, HttpRequest r) =>
        {
            string dept = S((await Body(r))["deptId"]);
            if (dept == "") return Err(400, "deptId不能为空");
            Locks.GetOrAdd(sn, s => new Lock { sn = s }).deptId = dept;
            return Results.Json(new { result = true, code = 0, msg = "成功", data = "" });
        });
        m.MapPost("/device/{sn}/queryDynamicSecret", async (string sn, HttpRequest r) =>
        {
            if (!Locks.TryGetValue(sn, out var l)) return Err(404, "设备未绑定");
            var b = await Body(r);
            lock (l) { b["dynamicSecret"] = RandomNumberGenerator.GetInt32(100000, 1000000).ToString(); b["dynamicSecretHistoryId"] = l.secrets.Count + 1; l.secrets.Add(b); }
            return Ok(new { dynamicSecret = S(b["dynamicSecret"]), dynamicSecretHistoryId = (int)b["dynamicSecretHistoryId"], errorType = "" });
        });
        n.MapPost("/keys", async (string sn, HttpRequest r) =>
        {
            var b = await Body(r); var l = Locks[sn];
            if (S(b["keyInfo"]) == "") return Err(400, "keyInfo不能为空");
            lock (l) { b["keyCode"] = l.next++; l.keys.Add(b); }
            return Ok(Done((int)b["keyCode"]));
        });
        n.MapPut("/keys", async (string sn, HttpRequest r) =>
        {
            var b = await Body(r); var l = Locks[sn];
            lock (l)
            {
                var k = l.keys.FirstOrDefault(x => S(b["keyCode"]) != "" ? S(x["keyCode"]) == S(b["keyCode"]) : S(x["userFlag"]) == S(b["userFlag"]));
                if (k == null) return Err(404, "钥匙不存在");
                foreach (var p in b.ToList()) if (p.Value != null && p.Key != "keyCode") k[p.Key.Equals("KeyLimitDto", StringComparison.OrdinalIgnoreCase) ? "keyLimitDto" : p.Key] = p.Value.DeepClone();
                return Ok(Done((int)k["keyCode"]));
            }
        });
        n.MapDelete("/keys", (string sn, HttpRequest r) =>
        {
            var l = Locks[sn]; string code = r.Query["keyCode"], flag = r.Query["userFlag"];
            lock (l) return l.keys.RemoveAll(x => code == "-1" || (code != null ? S(x["keyCode"]) == code : S(x["userFlag"]) == flag)) > 0 ? Ok(Done()) : Err(404, "钥匙不存在");
        });
        n.MapPost("/rent/batch", async (string sn, HttpRequest r) =>
        {
            var b = await Body(r); var l = Locks[sn]; string flag = S(b["userFlag"]);
            lock (l)
            {
                var ks = l.keys.Where(x => flag == "" || S(x["userFlag"]) == flag).ToList();
                if (ks.Count == 0) return Err(404, "钥匙不存在");
                foreach (var k in ks) k["keyLimitDto"] = Get(b, "KeyLimitDto")?.DeepClone();
                return Ok(Done());
            }
        });
        n.MapPost("/startStop", async (string sn, HttpRequest r) =>
        {
            var b = await Body(r); var l = Locks[sn];
            lock (l)
            {
                var k = l.keys.FirstOrDefault(x => S(x["keyCode"]) == S(b["keyCode"]));
                if (k == null) return Err(404, "钥匙不存在");
                foreach (var p in new[] { "keyStopType", "keyStopStatus", "keyStopTime" }) k[p] = b[p]?.DeepClone();
                return Ok(Done((int)k["keyCode"]));
            }
        });
        n.MapPost("/remoteControl", async (string sn, HttpRequest r) => { var b = await Body(r); var l = Locks[sn]; lock (l) l.controls.Add(b); return Ok(Done()); });
        n.MapPost("/attribute", async (string sn, HttpRequest r) =>
        {
            var b = await Body(r); var l = Locks[sn];
            lock (l) l.attributes[S(b["attributeChannel"])] = b["attributeValue"]?.DeepClone();
            return Ok(Done());
        });
        app.MapGet("/stub/lock/{sn}", (string sn) => Locks.TryGetValue(sn, out var l) ? Results.Json(l, new System.Text.Json.JsonSerializerOptions { IncludeFields = true }) : Results.NotFound());
        app.MapPost("/stub/lock/push", async (HttpRequest r) =>
        {
            var b = await Body(r);
            byte[] key = Convert.FromBase64String(S(b["key"])), json = Encoding.UTF8.GetBytes(S(b["event"])), appid = Encoding.UTF8.GetBytes("T15-app");
            var plain = new List<byte>(RandomNumberGenerator.GetBytes(16));
            plain.AddRange(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(json.Length))); plain.AddRange(json); plain.AddRange(appid);
            int pad = 32 - plain.Count % 32; plain.AddRange(Enumerable.Repeat((byte)pad, pad));
            using var aes = Aes.Create(); aes.Key = key;
            string enc = Convert.ToBase64String(aes.EncryptCbc(plain.ToArray(), key[..16], PaddingMode.None));
            using var http = new HttpClient();
            var res = await http.PostAsync(S(b["url"]), new StringContent(new JsonObject { ["encrypt"] = enc, ["oauthServiceId"] = "T15" }.ToJsonString(), Encoding.UTF8, "application/json"));
            return Results.Text(await res.Content.ReadAsStringAsync(), "application/json");
        });
    }

    static async ValueTask<object> Auth(EndpointFilterInvocationContext c, EndpointFilterDelegate next)
    {
        string a = c.HttpContext.Request.Headers.Authorization;
        return a != null && a.StartsWith("Bearer ") && Tokens.Contains(a[7..]) ? await next(c) : Results.Json(new { result = false, code = 401, msg = "token无效" }, statusCode: 401);
    }
}
