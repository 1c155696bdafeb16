// Stand-in for the CORS proxy and the web services the scripts call: the AI image, description,
// recolour and background-removal models, the avatar store and the sprite store. Everything is
// kept in memory and served on a loopback address. A request arrives as the proxy prefix followed
// by the full service URL, e.g. /https://host/avatar?id=3, and is dispatched on the route after
// the embedded host (and, for predictions, on the fields of the request body).
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

var app = ServicesApp.Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5055");
Console.WriteLine("Services listening on " + string.Join(" ", app.Urls));
app.WaitForShutdown();

public static class ServicesApp
{
    static readonly JsonSerializerOptions JsonOpts = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    const string PngHeader = "data:image/png;base64,";

    /// <summary>Builds and starts the server on the given URL (port 0 picks a free port, then
    /// read app.Urls) and returns it without blocking.</summary>
    public static WebApplication Start(string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.Urls.Clear();
        app.Urls.Add(url);
        var avatars = new Store();
        var sprites = new Store();
        app.Run(ctx => Handle(ctx, avatars, sprites));
        app.StartAsync().Wait();
        return app;
    }

    static async Task Handle(HttpContext ctx, Store avatars, Store sprites)
    {
        var req = ctx.Request;
        // The embedded URL may keep its double slash or arrive with it collapsed to one.
        var m = Regex.Match(req.Path.Value ?? "", "^/https?:/+[^/]+/(.*)$");
        string route = m.Success ? m.Groups[1].Value.TrimEnd('/') : null;
        string method = req.Method, id = req.Query["id"];
        if (route == "predictions" && method == "POST")
        {
            await Predict(ctx);
            return;
        }
        if (route == "avatar" && method == "GET" && avatars.Get(id) is { } a)
        {
            await Json(ctx, new { id, data = a["data"] });
            return;
        }
        if (route == "avatar" && method == "POST")
        {
            var f = await req.ReadFormAsync();
            await Json(ctx, new { id = avatars.Add(new() { ["owner"] = f["owner"], ["data"] = f["data"] }) });
            return;
        }
        if (route == "avatar" && method == "DELETE" && avatars.Remove(id))
            return;
        if (route == "avatar_ids" && method == "GET")
        {
            await Json(ctx, avatars.Ids(null).Select(i => new { id = i }));
            return;
        }
        if (route == "avatar_ids_of" && method == "GET")
        {
            await Json(ctx, avatars.Ids((string)req.Query["owner"] ?? "").Select(i => new { id = i }));
            return;
        }
        if (route == "sprite" && method == "POST")
        {
            var f = await req.ReadFormAsync();
            var fields = new Dictionary<string, string>();
            foreach (var k in new[] { "owner", "data", "isPublic", "width", "height" })
                fields[k] = f[k];
            await Json(ctx, new { id = sprites.Add(fields) });
            return;
        }
        if (route == "sprite" && method == "GET" && sprites.Get(id) is { } s)
        {
            int.TryParse(s["width"], out int w);
            int.TryParse(s["height"], out int h);
            await Json(ctx, new { id, data = s["data"], width = w, height = h });
            return;
        }
        if (route == "sprite_ids" && method == "GET")
        {
            await Json(ctx, sprites.Ids(null).Select(i => new { id = i }));
            return;
        }
        ctx.Response.StatusCode = 404;
    }

    static async Task Predict(HttpContext ctx)
    {
        JsonElement input;
        try
        {
            using var doc = await JsonDocument.ParseAsync(ctx.Request.Body);
            input = doc.RootElement.GetProperty("input").Clone();
        }
        catch (Exception)
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        string Str(string name) => input.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
        int Int(string name) => input.TryGetProperty(name, out var v) && v.TryGetInt32(out int i) ? Math.Clamp(i, 1, 4096) : 64;
        object output;
        if (input.TryGetProperty("prompts", out _))
            output = new { file = new[] { new[] { PngHeader + Convert.ToBase64String(Png(Int("width"), Int("height"), Str("prompts"))) } } };
        else if (input.TryGetProperty("filename", out _))
            output = new { description = string.Join(" ", (Str("adjective") + " " + Str("filename")).Split(' ', StringSplitOptions.RemoveEmptyEntries)) };
        else if (input.TryGetProperty("object", out _))
            output = new { remapped = PngHeader + Convert.ToBase64String(Png(64, 64, Str("adjective"))) };
        else if (input.TryGetProperty("image", out _))
            output = new { remapped = Str("image") };
        else
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        await Json(ctx, new { status = "succeeded", output });
    }

    static Task Json(HttpContext ctx, object value)
    {
        ctx.Response.ContentType = "application/json";
        return ctx.Response.WriteAsync(JsonSerializer.Serialize(value, JsonOpts));
    }

    /// <summary>A solid-colour RGB PNG whose colour is a stable hash (FNV-1a) of the text.</summary>
    public static byte[] Png(int width, int height, string text)
    {
        uint hash = 2166136261;
        foreach (byte b in Encoding.UTF8.GetBytes(text ?? ""))
            hash = (hash ^ b) * 16777619;
        var raw = new byte[(width * 3 + 1) * height];
        for (int y = 0, p = 0; y < height; y++)
        {
            raw[p++] = 0;
            for (int x = 0; x < width; x++, p += 3)
                (raw[p], raw[p + 1], raw[p + 2]) = ((byte)(hash >> 16), (byte)(hash >> 8), (byte)hash);
        }
        var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal))
            z.Write(raw);
        var ihdr = new byte[13];
        WriteUInt(ihdr, 0, (uint)width);
        WriteUInt(ihdr, 4, (uint)height);
        ihdr[8] = 8;
        ihdr[9] = 2;
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var buf = new byte[data.Length + 12];
        WriteUInt(buf, 0, (uint)data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
        data.CopyTo(buf, 8);
        uint crc = 0xFFFFFFFF;
        for (int i = 4; i < data.Length + 8; i++)
        {
            crc ^= buf[i];
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
        }
        WriteUInt(buf, data.Length + 8, ~crc);
        s.Write(buf);
    }

    static void WriteUInt(byte[] buf, int at, uint v)
    {
        for (int i = 0; i < 4; i++)
            buf[at + i] = (byte)(v >> (24 - 8 * i));
    }

    /// <summary>Thread-safe in-memory records of named fields, keyed by increasing ids from "1".</summary>
    class Store
    {
        readonly SortedDictionary<int, Dictionary<string, string>> items = new();
        int last;

        public string Add(Dictionary<string, string> fields)
        {
            lock (items)
            {
                items[++last] = fields;
                return last.ToString();
            }
        }

        public Dictionary<string, string> Get(string id)
        {
            lock (items)
                return int.TryParse(id, out int i) && items.TryGetValue(i, out var f) ? f : null;
        }

        public bool Remove(string id)
        {
            lock (items)
                return int.TryParse(id, out int i) && items.Remove(i);
        }

        public List<string> Ids(string owner)
        {
            lock (items)
                return items.Where(p => owner == null || p.Value["owner"] == owner).Select(p => p.Key.ToString()).ToList();
        }
    }
}
