// Stand-in for the store's servers (written from the app's callers): answers every URL the app requests,
// for the store hosts and 115.com, computed per request from data.xml beside the assembly.
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;

namespace AppStoreServer;

public static class AppStoreServerHost
{
    /// <summary>Builds the server with its routes (not started). <paramref name="args"/> as on the command line, e.g. --urls.</summary>
    public static WebApplication Build(string[] args)
    {
        var dir = Path.GetDirectoryName(typeof(AppStoreServerHost).Assembly.Location);
        var b = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args, ContentRootPath = dir, ApplicationName = typeof(AppStoreServerHost).Assembly.GetName().Name
        });
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        if (string.IsNullOrEmpty(b.Configuration["urls"])) b.WebHost.UseUrls("http://127.0.0.1:5099");
        var store = new Store(Path.Combine(dir, "data.xml"));
        b.Services.AddSingleton(store);
        var app = b.Build();
        app.Use(async (ctx, next) =>
        {
            try { await next(); }
            catch (Exception e) { ctx.Response.StatusCode = 500; Console.WriteLine(e); }
            var r = ctx.Request;
            store.Requests.Enqueue($"{r.Host}{r.Path}{r.QueryString}");
            Console.WriteLine($"{r.Method} {r.Host} {r.Path}{r.QueryString} {ctx.Response.StatusCode}");
        });
        app.Run(store.Handle);
        return app;
    }

    /// <summary>Starts the server on <paramref name="url"/> (port 0 = a free port) and returns it running;
    /// <c>app.Urls</c> then holds the bound address, <c>app.Services.GetRequiredService&lt;Store&gt;()</c> its state.</summary>
    public static WebApplication Start(string url = "http://127.0.0.1:0")
    {
        var app = Build(new[] { "--urls", url });
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }
}

/// <summary>The store's data and the replies computed from it. Posted comments are kept in memory.</summary>
public sealed class Store
{
    static readonly string[] ListFields = { "AppId", "AppName", "AppEnName", "AppIconPath", "CategoryId", "CategoryName", "AppRating",
        "AppPrice", "AppSize", "EditTime", "AddTime", "DownCount", "ZuneUrl" };
    static readonly string[] ViewFields = { "AppId", "AppName", "AppEnName", "AppIconPath", "CategoryId", "CategoryName", "CategoryEnAbbr",
        "AppTags", "AppDescription", "AppUpdateInfo", "AppRating", "AppLanguage", "AppPrice", "AppOS", "AppSize", "AppVersion", "PublisherId",
        "PublisherName", "AppGenre", "AppState", "RelatedKeyword", "VideoUrl", "ZuneUrl", "FavouriteCount", "CommendCount", "UncommendCount",
        "CommentCount", "DownCount", "ViewCount", "VendorId", "SortNumber", "EditTime", "AddTime" };
    static readonly string[] SubjectFields = { "SubjectId", "SubjectIconPath", "SubjectName", "SubjectInfo", "ViewCount", "PostTime" };
    static readonly string[] VersionFields = { "VersionId", "VersionName", "VersionDescription", "UpdateTime" };
    static readonly string[] StoreHosts = { "wp.appstore.example", "wp.appmarket.example", "portal.example", "app-portal.example", "127.0.0.1", "localhost" };
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
    const StringComparison NoCase = StringComparison.OrdinalIgnoreCase;

    readonly XElement db;

    /// <summary>Every request answered, as host, path and query.</summary>
    public System.Collections.Concurrent.ConcurrentQueue<string> Requests { get; } = new();
    /// <summary>Device reports received by UserData.aspx (their parameters as k=v&amp;…).</summary>
    public List<string> DeviceReports { get; } = new();
    /// <summary>Error messages received by ErrorMessage.aspx (decoded).</summary>
    public List<string> ErrorReports { get; } = new();

    public Store(string dataFile) => db = XElement.Load(dataFile);

    record Reply(int Status, string Type, byte[] Body);

    public async Task Handle(HttpContext ctx)
    {
        var q = await Params(ctx.Request);
        var host = ctx.Request.Host.Host.ToLowerInvariant();
        var path = ctx.Request.Path.Value ?? "/";
        Reply r;
        lock (db) r = host == "115.com" ? OneFive(path, q) : StoreHosts.Contains(host) ? Route(path, q) : NotFound;
        ctx.Response.StatusCode = r.Status;
        ctx.Response.ContentType = r.Type;
        ctx.Response.ContentLength = r.Body.Length;
        await ctx.Response.Body.WriteAsync(r.Body);
    }

    Reply Route(string path, Dictionary<string, string> q)
    {
        var p = path.ToLowerInvariant();
        var m = Regex.Match(p, @"^/pic/[\w.-]*_(\d{1,4})x(\d{1,4})\.png$");
        if (m.Success) return Png(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), p);
        return p.Substring(p.LastIndexOf('/') + 1) switch
        {
            "applist.aspx" => AppList(q),
            "adview.aspx" => AdView(),
            "categorylist.aspx" => CategoryList(),
            "subjectlist.aspx" => SubjectList(q),
            "subjectview.aspx" => SubjectView(q),
            "appview.aspx" => AppView(q),
            "downloadlist.aspx" => DownloadList(q),
            "commentlist.aspx" => CommentList(q),
            "appcomment.aspx" => PostComment(q),
            "userdata.aspx" => UserData(q),
            "errormessage.aspx" => ErrorMessage(q),
            _ => NotFound
        };
    }

    // applist.aspx?c=category abbreviation or game/soft&s=keyword&p=price&l=language&o=""|hot|commend|zune&page=n
    Reply AppList(Dictionary<string, string> q)
    {
        string c = Q(q, "c"), s = Q(q, "s"), p = Q(q, "p"), l = Q(q, "l"), o = Q(q, "o").ToLowerInvariant();
        var apps = Apps
            .Where(a => c == "" || Category(a) is { } k && new[] { "CategoryEnAbbr", "CategoryAbbr", "CategoryGenre", "CategoryId" }.Any(n => A(k, n).Equals(c, NoCase)))
            .Where(a => s == "" || A(a, "AppName").Contains(s, NoCase) || A(a, "AppEnName").Contains(s, NoCase))
            .Where(a => !decimal.TryParse(p, NumberStyles.Number, Inv, out var price) || Price(a) == price)
            .Where(a => l == "" || A(a, "AppLanguage").Equals(l, NoCase))
            .Where(a => o != "zune" || A(a, "ZuneUrl") != "" && Price(a) == 0);
        apps = o switch
        {
            "hot" => apps.OrderByDescending(a => N(a, "DownCount")),
            "commend" => apps.OrderByDescending(a => N(a, "CommendCount")),
            _ => apps.OrderByDescending(a => A(a, "AddTime"), StringComparer.Ordinal)
        };
        var all = apps.ToList();
        return Xml(new XElement("AppList", new XElement("RowNumber", all.Count), Page(all, q).Select(ListItem)));
    }

    Reply AdView() => Xml(new XElement("AdView",
        new XElement("IndexAppList", Apps.Where(a => N(a, "SortNumber") > 0).OrderBy(a => N(a, "SortNumber")).Select(ListItem)),
        new XElement("IndexMarquee", db.Elements("Banner").Where(b => App(A(b, "AppId")) != null)
            .Select(b => new XElement("Item", new XElement("AppId", A(b, "AppId")), new XElement("PicPath", A(b, "PicPath"))))),
        new XElement("HotKeywords", string.Join("|", db.Elements("HotKeyword").Select(k => k.Value))),
        new XElement("ClientVersion", A(db, "ClientVersion"))));

    Reply CategoryList() => Xml(new XElement("CategoryList", db.Elements("Category").Select(c => new XElement("Item",
        c.Attributes().Where(x => x.Name != "AppType").Select(x => new XElement(x.Name, x.Value)),
        new XElement("AppCount", Apps.Count(a => A(a, "CategoryId") == A(c, "CategoryId")))))));

    Reply SubjectList(Dictionary<string, string> q) => Xml(new XElement("SubjectList",
        Page(db.Elements("Subject").OrderByDescending(s => A(s, "PostTime"), StringComparer.Ordinal), q).Select(s => Fields("Item", s, SubjectFields))));

    Reply SubjectView(Dictionary<string, string> q)
    {
        var s = db.Elements("Subject").FirstOrDefault(x => A(x, "SubjectId") == Q(q, "id"));
        if (s == null) return NotFound;
        return Xml(Fields("Subject", s, SubjectFields, s.Elements("Group").Select(g => new XElement("Group",
            new XElement("GroupId", A(g, "GroupId")), new XElement("GroupName", A(g, "GroupName")),
            g.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(App).Where(a => a != null).Select(ListItem)))));
    }

    Reply AppView(Dictionary<string, string> q)
    {
        var a = App(Q(q, "id"));
        if (a == null) return NotFound;
        return Xml(new XElement("App", ViewFields.Select(n => new XElement(n, Field(a, n))),
            new XElement("ScreenList", a.Elements("Shot").Select(s => new XElement("ScreenPath", s.Value))),
            new XElement("Version", a.Elements("Version").Reverse().Select(v => Fields("Item", v, VersionFields)))));
    }

    Reply DownloadList(Dictionary<string, string> q)
    {
        var v = Apps.Elements("Version").FirstOrDefault(x => A(x, "VersionId") == Q(q, "vid"));
        return Xml(new XElement("DownloadList", (v?.Elements("Download") ?? Enumerable.Empty<XElement>())
            .Select(d => Fields("Item", d, new[] { "DownloadId", "DownloadName", "DownloadUrl" }, new XElement("VersionId", A(v, "VersionId"))))));
    }

    Reply CommentList(Dictionary<string, string> q)
    {
        var a = App(Q(q, "id"));
        var comments = (a?.Elements("Comment") ?? Enumerable.Empty<XElement>())
            .OrderByDescending(c => A(c, "PostTime"), StringComparer.Ordinal).ThenByDescending(c => N(c, "CommentId"));
        return Xml(new XElement("CommentList", Page(comments, q).Select(c => new XElement("Item",
            new XElement("CommentContent", c.Value), new XElement("AppId", A(a, "AppId")), c.Attributes().Select(x => new XElement(x.Name, x.Value))))));
    }

    // AppComment.aspx?c=&a=post&f=client&ename=&pass=&id=&content= → 1 stored, -1 too soon after the app's last comment, 0 otherwise
    Reply PostComment(Dictionary<string, string> q)
    {
        var a = App(Q(q, "id"));
        var content = Q(q, "content");
        if (Q(q, "a") != "post" || a == null || content == "") return Text("0");
        var now = DateTime.Now;
        var last = a.Elements("Comment").Select(c => DateTime.TryParseExact(A(c, "PostTime"), TimeFormat, Inv, DateTimeStyles.None, out var t) ? t : DateTime.MinValue)
            .DefaultIfEmpty(DateTime.MinValue).Max();
        if (now - last < TimeSpan.FromSeconds(30)) return Text("-1");
        a.Add(new XElement("Comment",
            new XAttribute("CommentId", Apps.Elements("Comment").Select(c => N(c, "CommentId")).DefaultIfEmpty(0).Max() + 1),
            new XAttribute("MemberId", "0"), new XAttribute("MemberName", Q(q, "ename") is { Length: > 0 } n ? n : "游客"),
            new XAttribute("PostTime", now.ToString(TimeFormat, Inv)), new XAttribute("ReplyContent", ""), new XAttribute("ReplyTime", ""), content));
        return Text("1");
    }

    // UserData.aspx?a=add&cc&av&uc&dc&dn&dv&bn&rv&os&imei&mn&f → 1 when a device id (dc) came
    Reply UserData(Dictionary<string, string> q)
    {
        DeviceReports.Add(string.Join("&", q.Select(kv => kv.Key + "=" + kv.Value)));
        return Text(Q(q, "dc") != "" ? "1" : "0");
    }

    // ErrorMessage.aspx?a=add&f=client&em=(percent-encoded message + stack)&dc
    Reply ErrorMessage(Dictionary<string, string> q)
    {
        ErrorReports.Add(Uri.UnescapeDataString(Q(q, "em")));
        return Text("1");
    }

    // 115.com/file/{code}: share page whose script names the JSON address; /?ct=pickcode&pickcode={code}: JSON with the direct URL
    Reply OneFive(string path, Dictionary<string, string> q)
    {
        var m = Regex.Match(path, @"^/file/(\w+)/?$");
        var code = m.Success ? m.Groups[1].Value : Q(q, "pickcode");
        var d = code == "" ? null : Apps.Descendants("Download").FirstOrDefault(x => A(x, "DownloadUrl").EndsWith("115.com/file/" + code, NoCase));
        if (d == null) return NotFound;
        var file = $"{A(d.Parent.Parent, "AppId")}_{A(d.Parent, "VersionName")}.xap";
        if (m.Success)
            return Text($"<html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(A(d.Parent.Parent, "AppName"))} {file} - 115网盘</title></head>"
                + $"<body><p>{file}</p>\n<script type=\"text/javascript\">\n$.ajax({{type: \"GET\", url: \"/?ct=pickcode&ac=download&pickcode={code}\", "
                + "dataType: \"json\", success: function (r) { location.href = r.url; }});\n</script></body></html>", "text/html");
        if (path == "/" && Q(q, "ct") == "pickcode")
            return Text($"{{\"state\":true,\"file_name\":\"{file}\",\"url\":\"http:\\/\\/wp.appstore.example\\/file\\/{file}\"}}", "application/json");
        return NotFound;
    }

    IEnumerable<XElement> Apps => db.Elements("App");
    XElement App(string id) => Apps.FirstOrDefault(a => A(a, "AppId") == id);
    XElement Category(XElement a) => db.Elements("Category").FirstOrDefault(c => A(c, "CategoryId") == A(a, "CategoryId"));
    XElement ListItem(XElement a) => new("Item", ListFields.Select(n => new XElement(n, Field(a, n))));

    string Field(XElement a, string n) => n switch
    {
        "CategoryName" or "CategoryEnAbbr" => A(Category(a), n),
        "AppGenre" => A(Category(a), "AppType") == "GAME" ? "游戏" : "软件",
        "CommentCount" => a.Elements("Comment").Count().ToString(Inv),
        "AppDescription" or "AppUpdateInfo" => (string)a.Element(n) ?? "",
        _ => A(a, n)
    };

    static XElement Fields(string name, XElement src, string[] fields, params object[] more) =>
        new(name, fields.Select(n => new XElement(n, A(src, n))), more);
    static string A(XElement e, string n) => (string)e?.Attribute(n) ?? "";
    static int N(XElement e, string n) => int.TryParse(A(e, n), out var v) ? v : 0;
    static decimal Price(XElement a) => decimal.TryParse(A(a, "AppPrice"), NumberStyles.Number, Inv, out var v) ? v : 0;
    static string Q(Dictionary<string, string> q, string k) => q.TryGetValue(k, out var v) ? v.Trim() : "";
    static IEnumerable<T> Page<T>(IEnumerable<T> items, Dictionary<string, string> q) =>
        items.Skip((Math.Clamp(int.TryParse(Q(q, "page"), out var n) ? n : 1, 1, 100000) - 1) * 10).Take(10);

    /// <summary>Query parameters, plus a posted form's (MsgPostHelper writes its form as UTF-16).</summary>
    static async Task<Dictionary<string, string>> Params(HttpRequest r)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var kv in r.Query) d[kv.Key] = kv.Value.ToString();
        if (HttpMethods.IsPost(r.Method))
        {
            var ms = new MemoryStream();
            await r.Body.CopyToAsync(ms);
            var b = ms.ToArray();
            var text = new StreamReader(new MemoryStream(b), b.Length > 1 && b[1] == 0 ? Encoding.Unicode : Encoding.UTF8, true).ReadToEnd();
            foreach (var kv in QueryHelpers.ParseQuery(text)) d[kv.Key] = kv.Value.ToString();
        }
        return d;
    }

    static readonly Reply NotFound = new(404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("not found"));
    static Reply Text(string s, string type = "text/plain") => new(200, type + "; charset=utf-8", Encoding.UTF8.GetBytes(s));
    static Reply Xml(XElement root) => Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + root, "text/xml");

    /// <summary>A blank w×h PNG (8-bit RGB) in one colour derived from <paramref name="key"/>.</summary>
    static Reply Png(int w, int h, string key)
    {
        w = Math.Clamp(w, 1, 2048); h = Math.Clamp(h, 1, 2048);
        uint hash = 2166136261;
        foreach (var ch in key) hash = (hash ^ ch) * 16777619;
        var row = new byte[w * 3 + 1];
        for (int x = 0; x < w; x++) { row[1 + x * 3] = (byte)(hash >> 16); row[2 + x * 3] = (byte)(hash >> 8); row[3 + x * 3] = (byte)hash; }
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
            for (int y = 0; y < h; y++) zs.Write(row);
        var ihdr = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
        ihdr[8] = 8; ihdr[9] = 2; // bit depth 8, colour type RGB
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return new(200, "image/png", png.ToArray());
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var buf = new byte[data.Length + 12];
        BinaryPrimitives.WriteInt32BigEndian(buf, data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
        data.CopyTo(buf, 8);
        BinaryPrimitives.WriteUInt32BigEndian(buf.AsSpan(data.Length + 8), Crc(buf.AsSpan(4, data.Length + 4)));
        s.Write(buf);
    }

    static uint Crc(ReadOnlySpan<byte> bytes)
    {
        uint c = ~0u;
        foreach (var b in bytes)
        {
            c ^= b;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        }
        return ~c;
    }
}
