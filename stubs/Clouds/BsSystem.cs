// Stand-in for the management system (BSUrl in Web.config) that BLL.RsEmpPhoto.AddPhoto hands a new person's face to:
// POST /Api/EmpImageAdd.ashx?apikey=..&ecode=.. {"empid":"..","facebase64":".."} keeps the face per empid
// (refused when the base64 does not decode); GET /stub/bs/faces lists what it got (empid -> ecode and size).
// Any other GET answers the file at that path under the management system's folder, BSPath (data/bs of the project
// root, where the site writes and reads photos by BSUrl + path), or 404 where there is none.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

public static class BsSystem
{
    static readonly ConcurrentDictionary<string, (string ecode, byte[] face)> Faces = new();
    static readonly string Folder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../data/bs"));
    static readonly FileExtensionContentTypeProvider Types = new();

    public static void Map(WebApplication app)
    {
        app.MapPost("/Api/EmpImageAdd.ashx", async (HttpRequest r) =>
        {
            var b = JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
            string emp = b["empid"]?.ToString() ?? "";
            byte[] face;
            try { face = Convert.FromBase64String(b["facebase64"]?.ToString() ?? ""); } catch (FormatException) { face = Array.Empty<byte>(); }
            if (emp == "" || face.Length == 0) return Results.Json(new { code = 1, msg = "人员或照片无效" });
            Faces[emp] = (r.Query["ecode"].ToString(), face);
            return Results.Json(new { code = 0, msg = "" });
        });
        app.MapGet("/stub/bs/faces", () => Results.Json(Faces.ToDictionary(f => f.Key, f => new { f.Value.ecode, size = f.Value.face.Length })));
        app.MapGet("/{**path}", (string path) =>
        {
            string file = Path.Combine(Folder, path.TrimStart('/'));
            return File.Exists(file) ? Results.File(file, Types.TryGetContentType(file, out var t) ? t : "application/octet-stream") : Results.NotFound();
        });
    }
}
