// Stand-in for the outside servers the site calls: health-code platforms, parking clouds, the WO cloud,
// the lock cloud, AI boxes, face terminals' HTTP interface and the remote canteen server. They cannot be had
// here; each is one file of this folder holding a static class with `public static void Map(WebApplication app)`
// that maps its routes and keeps what it is sent. Host names written into the site's code reach this
// process through Web.config's defaultProxy.
// Usage: Clouds <port> [<port> ...]   (18080: the platforms; 8090: face terminals)
using System.Reflection;

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls(args.Select(p => "http://127.0.0.1:" + p).ToArray());
var app = builder.Build();
foreach (var t in typeof(Program).Assembly.GetTypes())
    t.GetMethod("Map", BindingFlags.Public | BindingFlags.Static, new[] { typeof(WebApplication) })?.Invoke(null, new object[] { app });
app.Run();
