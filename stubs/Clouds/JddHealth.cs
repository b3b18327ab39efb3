// Stand-in for the JDD health-code platform that BLL.velvaRo.E7SM4JDD calls: JDDUrl (/JDD/jkm, health code) and JDDHSUrl
// (/JDD/jkmhs, health code with nucleic acid). The body is Base64 of SM4-ECB/PKCS7 of the JKM_JDD JSON {id,name,sn,photo,qrCode}
// under the shared key (Web.config's JDDKey); the reply is a JKM_JDD_Ret JSON encrypted the same way, answered from the people it
// holds (POST /stub/jdd/person {id,name,qrCode,healthCode,hsjcsj,hsjcjg,hsjcjgmc}), looked up by QR content, else by ID number:
// code 99 and the person's code (1 green, 3 red, 100 orange), the nucleic fields on /jkmhs only; an unknown person gets code 404.
// GET /stub/jdd/requests lists the decrypted requests.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

public static class JddHealth
{
    public record Person(string id, string name, string qrCode, int healthCode, string hsjcsj, string hsjcjg, string hsjcjgmc);
    static readonly ConcurrentDictionary<string, Person> People = new();
    static readonly ConcurrentQueue<string> Requests = new();
    static readonly byte[] Key = Convert.FromBase64String("MDEyMzQ1Njc4OWFiY2RlZg==");

    static byte[] Sm4(bool encrypt, byte[] data)
    {
        var c = new PaddedBufferedBlockCipher(new SM4Engine(), new Pkcs7Padding());
        c.Init(encrypt, new KeyParameter(Key));
        return c.DoFinal(data);
    }

    public static void Map(WebApplication app)
    {
        app.MapPost("/stub/jdd/person", (Person p) => { People[p.id] = p; return Results.Ok(); });
        app.MapGet("/stub/jdd/requests", () => Results.Json(Requests.ToArray()));
        app.MapPost("/JDD/jkm", (HttpRequest r) => Answer(r, false));
        app.MapPost("/JDD/jkmhs", (HttpRequest r) => Answer(r, true));
    }

    static async Task<IResult> Answer(HttpRequest r, bool hs)
    {
        JsonNode q;
        try { q = JsonNode.Parse(Encoding.UTF8.GetString(Sm4(false, Convert.FromBase64String(await new StreamReader(r.Body).ReadToEndAsync())))); }
        catch (Exception) { return Results.BadRequest("解密失败"); }
        Requests.Enqueue(r.Path + " " + q.ToJsonString());
        string qr = (string)q["qrCode"], id = (string)q["id"];
        Person p = People.Values.FirstOrDefault(x => string.IsNullOrEmpty(qr) ? x.id == id : x.qrCode == qr);
        object ret = p == null ? new { code = 404, reason = "未查询到健康码信息", id, name = (string)q["name"] }
            : hs ? new { code = 99, result = "成功", p.healthCode, p.id, p.name, p.hsjcsj, p.hsjcjg, p.hsjcjgmc }
            : new { code = 99, result = "成功", p.healthCode, p.id, p.name };
        return Results.Text(Convert.ToBase64String(Sm4(true, Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(ret)))));
    }
}
