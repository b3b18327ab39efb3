// Stand-in for an AI box's web API at the caller's ip (BLL.BRINEZA.personlib/Person; here 127.0.0.1:18080):
// login admin / md5("123456") gives a token (sent back raw in Authorization), then face libraries
// (GET/POST /api/v1/lib; lib_type 2 = whitelist) and their persons (add, update, query, delete by person_id).
// It keeps what it is sent; GET /stub/aibox shows the libraries.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

public static class AiBox
{
    public class Lib { public int lib_id; public JsonObject info; public List<JsonObject> persons = new(); }
    static readonly ConcurrentDictionary<int, Lib> Libs = new();
    static readonly ConcurrentBag<string> Tokens = new();
    static int ids;

    static IResult Ok(object data = null) => Results.Json(new { code = 200, msg = "success", data });
    static IResult Err(int code, string msg) => Results.Json(new { code, msg });
    static async Task<JsonObject> Body(HttpRequest r) { try { return JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject ?? new(); } catch (Exception) { return new(); } }
    static string S(JsonNode n) => n?.ToString() ?? "";

    public static void Map(WebApplication app)
    {
        app.MapPost("/api/v1/user/login", async (HttpRequest r) =>
        {
            var b = await Body(r);
            if (S(b["name"]) != "admin" || S(b["pwd"]) != Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("123456"))).ToLower()) return Err(401, "用户名或密码错误");
            string t = Guid.NewGuid().ToString("N"); Tokens.Add(t);
            return Ok(new { token = t, role = 1, expires = 3600 });
        });
        var g = app.MapGroup("/api/v1").AddEndpointFilter(async (c, next) => Tokens.Contains(c.HttpContext.Request.Headers.Authorization.ToString()) ? await next(c) : Err(401, "未登录"));
        g.MapGet("/lib", () => Ok(Libs.Values.OrderBy(l => l.lib_id).Select(l => { var o = (JsonObject)l.info.DeepClone(); o["lib_id"] = l.lib_id; return o; })));
        g.MapPost("/lib", async (HttpRequest r) =>
        {
            var b = await Body(r);
            if (S(b["name"]) == "") return Err(400, "库名称不能为空");
            var l = new Lib { lib_id = Interlocked.Increment(ref ids), info = b };
            Libs[l.lib_id] = l;
            return Ok(new { l.lib_id });
        });
        g.MapPost("/lib/{id:int}/person", async (int id, HttpRequest r) =>
        {
            var b = await Body(r);
            if (!Libs.TryGetValue(id, out var l)) return Err(404, "人脸库不存在");
            if (S(b["name"]) == "") return Err(400, "姓名不能为空");
            b["person_id"] = Interlocked.Increment(ref ids);
            lock (l) l.persons.Add(b);
            return Ok(new { person_id = (int)b["person_id"], lib_id = id });
        });
        g.MapPut("/lib/{id:int}/person", async (int id, HttpRequest r) =>
        {
            var b = await Body(r);
            if (!Libs.TryGetValue(id, out var l)) return Err(404, "人脸库不存在");
            lock (l)
            {
                var p = l.persons.FirstOrDefault(x => S(x["person_id"]) == S(b["person_id"]));
                if (p == null) return Err(404, "人员不存在");
                foreach (var kv in b.ToList()) p[kv.Key] = kv.Value?.DeepClone();
                return Ok(new { person_id = (int)p["person_id"], lib_id = id });
            }
        });
        g.MapPost("/lib/{id:int}/person/query", async (int id, HttpRequest r) =>
        {
            var b = await Body(r);
            if (!Libs.TryGetValue(id, out var l)) return Err(404, "人脸库不存在");
            int page = Math.Max(1, (int?)b["page"] ?? 1), size = Math.Max(1, (int?)b["size"] ?? 100);
            lock (l) return Ok(new { total = l.persons.Count, page, size, list = l.persons.Skip((page - 1) * size).Take(size).Select(p => p.DeepClone()).ToList() });
        });
        g.MapDelete("/person", async (HttpRequest r) =>
        {
            string id = S((await Body(r))["person_id"]);
            int n = 0;
            foreach (var l in Libs.Values) lock (l) n += l.persons.RemoveAll(p => S(p["person_id"]) == id);
            return n > 0 ? Ok() : Err(404, "人员不存在");
        });
        app.MapGet("/stub/aibox", () => Results.Json(Libs.Values, new System.Text.Json.JsonSerializerOptions { IncludeFields = true }));
    }
}
