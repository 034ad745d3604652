/*
 * Checks the components' network, parsing, storage, image, navigation and helper calls inside the
 * phone runtime that PhoneRun sets up, judging each by what it returns, raises, stores or
 * requests. Requests go through the Proxy class, which replaces WebRequest.DefaultWebProxy for the
 * length of a using block. It records every URI it is asked about, so tests can count fetches, and
 * it sends the listed hosts to a port with nothing listening, so their requests fail. Asynchronous
 * calls are started on the UI loop through PhoneRun.Do and waited on by Await, which turns a
 * completion callback into a return value; Get builds on Await for NetHelper requests. The
 * constructor touches PhoneRun.App so the application exists before any test body runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using AlviRo.Components;
using AlviRo.Components.CloudDisk;
using AlviRo.MainApp.Controls;
using AlviRo.MainApp.ViewModel;
using AlviRo.Model;
using Microsoft.Phone.Info;
using WindowsPhone.StandIn;
using Xunit;
using Pairs = System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>;

namespace AlviRo.Tests
{
    /// <summary>The components' jobs (library calls) against the store stand-in.</summary>
    public class ComponentTests
    {
        /// <summary>Records each web request; sends the dead hosts' to a closed port, loopback ones direct, the rest to the store.</summary>
        sealed class Proxy : IWebProxy, IDisposable
        {
            /// <summary>
            /// Field initializers run before the constructor body, so this holds the proxy that was
            /// installed before this one replaced it; GetProxy passes other hosts to it and Dispose
            /// puts it back.
            /// </summary>
            readonly IWebProxy _store = WebRequest.DefaultWebProxy;
            /// <summary>
            /// Host names whose requests must fail, compared with uri.Host by plain string
            /// equality.
            /// </summary>
            readonly string[] _dead;
            /// <summary>
            /// Every URI that GetProxy is asked about is queued here; Count and the tests' path
            /// checks read it.
            /// </summary>
            public readonly ConcurrentQueue<Uri> Seen = new ConcurrentQueue<Uri>();
            /// <summary>
            /// Installing itself as the process-wide default affects every WebRequest made until
            /// Dispose, which is why tests hold it in a using scope.
            /// </summary>
            public Proxy(params string[] dead) { _dead = dead; WebRequest.DefaultWebProxy = this; }
            /// <summary>
            /// A dead host is given a proxy address on a port that FreePort has just released, so
            /// nothing answers and the request fails instead of reaching the host.
            /// </summary>
            public Uri GetProxy(Uri uri) { Seen.Enqueue(uri); return _dead.Contains(uri.Host) ? new Uri("http://127.0.0.1:" + FreePort()) : _store.GetProxy(uri); }
            /// <summary>
            /// Loopback addresses bypass the proxy, so the test's own HttpListener and the
            /// unanswered ports are reached directly.
            /// </summary>
            public bool IsBypassed(Uri host) => host.IsLoopback;
            public ICredentials Credentials { get; set; }
            /// <summary>
            /// Compares AbsolutePath only, so queries and fragments are ignored; "/pic/a.png#x" and
            /// "/pic/a.png" count as the same path.
            /// </summary>
            public int Count(string path) => Seen.Count(u => u.AbsolutePath == path);
            public void Dispose() => WebRequest.DefaultWebProxy = _store;
        }

        public ComponentTests() => _ = PhoneRun.App;

        /// <summary>
        /// Binding to port 0 makes the system choose an unused port; the listener is then stopped,
        /// so the returned port has nothing listening on it. Tests use this both for the local HTTP
        /// server and for addresses that must fail.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// The stop condition is always false, so the loop runs for the whole second; tests call
        /// this before asserting that something did not happen.
        /// </summary>
        static void Pump() => Phone.UiLoop.Run(() => false, TimeSpan.FromSeconds(1));

        /// <summary>Starts the call on the UI loop and waits for what its completion hands on.</summary>
        static T Await<T>(Action<Action<T>> start, string what) where T : class
        {
            // Null means "not finished yet", which is why T is limited to classes; a completion
            // that passes null leaves WaitFor waiting until it gives up with the label in what.
            T got = null;
            // The start action runs on the UI loop, and its completion stores the result that
            // WaitFor polls for.
            PhoneRun.Do(() => start(r => got = r));
            PhoneRun.WaitFor(() => got != null, what);
            return got;
        }

        static string Get(NetHelper net, string url, Pairs query = null, CookieCollection cookies = null) => Await<string>(done =>
        {
            // The handler reads net.Result at the moment CallBack is raised, so the value returned
            // is whatever NetHelper has stored at completion.
            net.CallBack += (s, e) => done(net.Result);
            net.BeginRequest(url, query, cookies);
        }, url);

        /// <summary>The query is built onto the URL, the reply is the result, cookies (passed or set) go with the next request.</summary>
        [Fact]
        public void NetHelperBuildsQueryAndKeepsCookies()
        {
            // HttpListener prefixes must end with a slash.
            var prefix = "http://127.0.0.1:" + FreePort() + "/";
            var listener = new HttpListener { Prefixes = { prefix } };
            listener.Start();
            // Each request gets a cookie sid=s1 and a body of its Cookie header, a bar and its raw
            // URL, so the test sees exactly what the client sent.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var c = await listener.GetContextAsync();
                    c.Response.AppendCookie(new Cookie("sid", "s1"));
                    c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(c.Request.Headers["Cookie"] + "|" + c.Request.RawUrl));
                    c.Response.Close();
                }
            });
            // No dead hosts: loopback requests go directly to the listener, and everything is
            // recorded.
            using var proxy = new Proxy();
            try
            {
                var net = new NetHelper();
                // The pair k="v 1" is appended to a URL that has no query as "?&k=v+1", with the
                // space encoded as a plus, and the passed cookie is sent as "pre=p1".
                Assert.Equal("pre=p1|/a?&k=v+1", Get(net, prefix + "a", new Pairs { new("k", "v 1") }, new CookieCollection { new Cookie("pre", "p1") }));
                // The cookie that the reply sets is kept in SuccessCookies.
                Assert.Equal("s1", net.SuccessCookies["sid"].Value);
                // The URL already has "?x=1", so only "&k=2" is appended. Both the passed cookie
                // and the received one go with this second request, in either order, hence the
                // alternation.
                Assert.Matches(@"^(pre=p1; sid=s1|sid=s1; pre=p1)\|/b\?x=1&k=2$", Get(net, prefix + "b?x=1", new Pairs { new("k", "2") }));
                // Nothing listens on this port, and the failed request hands on an empty string.
                Assert.Equal("", Get(net, "http://127.0.0.1:" + FreePort() + "/"));
            }
            finally { listener.Stop(); }
        }

        /// <summary>A posted form is read by the server (comment stored: 1; two posts at once each send their own), a failed post hands on ""; a fire-and-forget GET arrives.</summary>
        [Fact]
        public void PostAndFireAndForgetReachTheServer()
        {
            // The helper's CallBack passes the reply text as its sender.
            var post = new MsgPostHelper();
            var replies = new ConcurrentQueue<string>();
            post.CallBack += (s, e) => replies.Enqueue((string)s);
            // Both posts start in one UI-loop step, so they are in flight together on the same
            // helper.
            PhoneRun.Do(() =>
            {
                // A fresh GUID keeps each posted comment distinct.
                post.PostMsg("http://wp.appmarket.example/api/AppComment.aspx", new Pairs { new("a", "post"), new("id", "209"), new("content", "表单 " + Guid.NewGuid()) });
                post.PostMsg("http://wp.appmarket.example/api/AppComment.aspx", new Pairs { new("a", "post"), new("id", "207"), new("content", "表单 " + Guid.NewGuid()) });
            });
            PhoneRun.WaitFor(() => replies.Count == 2, "the posts' replies");
            // Each reply is the server's "1"; two replies for two posts show that neither
            // overwrote the other.
            Assert.Equal(new[] { "1", "1" }, replies);
            // The post goes to an unanswered port and must still complete, handing on "".
            post.PostMsg("http://127.0.0.1:" + FreePort() + "/", new Pairs());
            PhoneRun.WaitFor(() => replies.Count == 3, "the failed post's reply");
            Assert.Equal("", replies.Last());

            // Request raises no completion, so a unique marker in the query is looked for among
            // the device reports that the server has received.
            var dc = "dc=rp" + Guid.NewGuid().ToString("N");
            PhoneRun.Do(() => RequestProcesser.Request("http://portal.example/api/UserData.aspx?a=add&" + dc));
            // The reports are searched through an array snapshot.
            PhoneRun.WaitFor(() => PhoneRun.Store.DeviceReports.ToArray().Any(r => r.Contains(dc)), "the device report");
        }

        /// <summary>Categories and subjects are read from the server's replies; empty input gives null.</summary>
        [Fact]
        public void XmlParserReadsCategoriesAndSubjects()
        {
            // One category from the parsed list is checked field by field.
            Assert.Contains(XMLParser.ParseCategoryInfo(Get(new NetHelper(), "http://wp.appstore.example/api/categorylist.aspx")), c => c.CategoryId == "11"
                && c.CategoryName == "工具" && c.CategoryAbbr == "gongju" && c.CategoryEnAbbr == "tools" && c.CategoryGenre == "soft");
            var subjects = XMLParser.ParseSubject(Get(new NetHelper(), "http://wp.appstore.example/api/subjectlist.aspx?page=1"));
            // Each subject's icon path is built from its id. For id 5 it is
            // "/pic/subject_5_200x200.png#5_subject.png". The fragment has the same shape as the
            // stored-icon names used below. Page 1 must yield ten such subjects with views.
            Assert.Equal(10, subjects.Count(s => s.SubjectIconPath == "/pic/subject_" + s.SubjectId + "_200x200.png#" + s.SubjectId + "_subject.png" && s.ViewCount > 0));
            // Both empty and null input give null rather than an empty list.
            Assert.True(XMLParser.ParseCategoryInfo("") == null && XMLParser.ParseSubject(null) == null);
        }

        /// <summary>Filters go into the URL (a new sort restarts at page 1); pages follow while ExistNextPage; an error gives an empty list.</summary>
        [Fact]
        public void AppListDownloaderFiltersAndPages()
        {
            var list = new ApplicationInfoListDownloader { CategoryEnAbbr = "game", Sort = "hot" };
            // A single event subscription serves every load; handOn is replaced before each load
            // so the event completes the current Await.
            Action<List<ApplicationInfo>> handOn = null;
            list.OnDataDownloaded += (s, e) => handOn((List<ApplicationInfo>)s);
            List<ApplicationInfo> Load() => Await<List<ApplicationInfo>>(done => { handOn = done; list.DownloadApplicationInfoListAsync(); }, "app list page " + list.Page);
            using (var proxy = new Proxy())
            {
                var ids = new List<string>();
                // Page is incremented after each page until ExistNextPage reports no more.
                for (List<ApplicationInfo> page; ; list.Page++)
                {
                    ids.AddRange((page = Load()).Select(a => a.AppId));
                    if (!list.ExistNextPage())
                        break;
                    // Every page before the last must be full at ten items.
                    Assert.Equal(10, page.Count);
                }
                // More than one page came, the count exceeds the full pages, and no app id repeats
                // across pages.
                Assert.True(list.Page > 1 && ids.Count > 10 * (list.Page - 1) && ids.Distinct().Count() == ids.Count);
                (list.KeyWords, list.AppPrice, list.AppLanguage, list.Sort) = ("忍者", "0", "中文", "hot");
                Assert.Contains(Load(), a => a.AppName.Contains("忍者"));
                // The recorded queries are unescaped and filtered to the second page of the first
                // run and the filtered request. Empty filters still appear as "s=&p=&l=".
                Assert.Equal(new[] { "?c=game&s=&p=&l=&o=hot&page=2", "?c=game&s=忍者&p=0&l=中文&o=hot&page=1" },
                    proxy.Seen.Select(u => Uri.UnescapeDataString(u.Query)).Where(q => q.EndsWith("hot&page=2") || q.Contains("忍者")));
            }
            // The report count is taken first, so a new report can be told apart from earlier
            // ones.
            var reports = PhoneRun.Store.ErrorReports.Count;
            // With the store host dead, the load hands on an empty list rather than failing, and
            // an error report is sent.
            using (new Proxy("wp.appstore.example"))
                Assert.Empty(Load());
            PhoneRun.WaitFor(() => PhoneRun.Store.ErrorReports.Count > reports, "the error report");
        }

        /// <summary>Comments come page by page; a next page is reported after a page with comments, none after an empty one.</summary>
        [Fact]
        public void CommentDownloaderPagesWhileCommentsCome()
        {
            var comments = new CommentDownloader("101");
            Action<List<Comment>> handOn = null;
            comments.OnDataDownloaded += (s, e) => handOn((List<Comment>)s);
            var pages = new List<List<Comment>>();
            for (; ; comments.Page++)
            {
                // Each page's completion is waited on before Page moves on.
                pages.Add(Await<List<Comment>>(done => { handOn = done; comments.DownloadCommentListAsync(); }, "comments page " + comments.Page));
                if (!comments.ExistNextPage())
                    break;
            }
            var sizes = string.Join(",", pages.Select(p => p.Count));
            // There are at least three pages, the first holds ten, and every page but the last is
            // non-empty. The empty last page is what ends the loop.
            Assert.True(pages.Count >= 3 && pages[0].Count == 10 && pages.Last().Count == 0 && pages.SkipLast(1).All(p => p.Count > 0), "pages: " + sizes);
            var all = pages.SelectMany(p => p).ToList();
            // Every comment belongs to app "101" and no comment id repeats.
            Assert.True(all.All(c => c.AppId == "101") && all.Select(c => c.CommentId).Distinct().Count() == all.Count);
        }

        /// <summary>The icon queues store icons in isolated storage and read them from there next time; nothing is fetched while LoadAppIcon is false.</summary>
        [Fact]
        public void IconQueuesStoreIconsAndReadThemBack()
        {
            string Path(string id) => "/pic/cmp_" + id + "_48x48.png";
            void Load(ApplicationIconLoaderInstance apps, SubjectIconDownloaderInstance topics, params string[] ids)
            {
                // The first character of an id picks the queue: "a" ids go to the app icon queue
                // and "s" ids to the subject queue.
                apps.AddNeedDownload(ids.Where(id => id[0] == 'a').Select(id => new ApplicationInfo { AppId = id, AppIconPath = Path(id) }).ToList());
                topics.AddNeedDownload(ids.Where(id => id[0] == 's').Select(id => new Subject { SubjectId = id, SubjectIconPath = Path(id) }).ToList());
            }
            // A stored icon's file name is its path without the leading slash, "#", the id and a
            // suffix by kind. For example "a1" becomes "pic/cmp_a1_48x48.png#a1_app.png".
            int Stored(params string[] ids) => ids.Count(id => IsolatedStorageFileHelper.FileExists(Path(id).Substring(1) + "#" + id + (id[0] == 'a' ? "_app.png" : "_subject.png")));
            // The setting's prior value is kept so the finally block can restore it or remove it.
            var before = IsolatedStorageSettingsHelper.GetValue("LoadAppIcon");
            // These instances are created up front so the items queued while loading is off can
            // later be started through them.
            var (heldApps, heldTopics) = (new ApplicationIconLoaderInstance(), new SubjectIconDownloaderInstance());
            using var proxy = new Proxy();
            // The first round with fresh queues downloads and stores all three icons.
            PhoneRun.Do(() => Load(new ApplicationIconLoaderInstance(), new SubjectIconDownloaderInstance(), "a1", "a2", "s1"));
            PhoneRun.WaitFor(() => Stored("a1", "a2", "s1") == 3, "the icons stored");
            try
            {
                PhoneRun.Do(() =>
                {
                    // Repeating the same ids now comes from storage, so their fetch counts stay at
                    // one. Loading is then switched off before a3 and s2 are queued.
                    Load(new ApplicationIconLoaderInstance(), new SubjectIconDownloaderInstance(), "a1", "a2", "s1");
                    IsolatedStorageSettingsHelper.SetValue("LoadAppIcon", false);
                    Load(heldApps, heldTopics, "a3", "s2");
                });
                // One second gives any fetch of a3 or s2 the chance to show up.
                Pump();
                // Fetch counts per path: one each for the first three, none for the two queued
                // while LoadAppIcon was false.
                Assert.Equal(new[] { 1, 1, 1, 0, 0 }, new[] { "a1", "a2", "s1", "a3", "s2" }.Select(id => proxy.Count(Path(id))));
                Assert.Equal(0, Stored("a3", "s2"));
            }
            finally { if (before == null) IsolatedStorageSettingsHelper.ClearSetting("LoadAppIcon"); else IsolatedStorageSettingsHelper.SetValue("LoadAppIcon", before); }
            // No new ids are given; adding empty lists to the held queues makes them download a3
            // and s2, which were queued earlier.
            PhoneRun.Do(() => Load(heldApps, heldTopics));
            PhoneRun.WaitFor(() => Stored("a3", "s2") == 2, "the held icons stored");
        }

        /// <summary>An image shows the placeholder, then the downloaded picture; icons stored by ImageDownloader or by the loader come from the cache.</summary>
        [Fact]
        public void LowProfileImageLoaderShowsPlaceholderThenPicture()
        {
            using var proxy = new Proxy();
            var image = new Image();
            PhoneRun.Do(() =>
            {
                LowProfileImageLoader.SetUriSource(image, new Uri("http://wp.appstore.example/pic/cmp_lp_64x32.png#lp1_app.png"));
                // Right after SetUriSource, still on the UI loop, the image shows the placeholder.
                Assert.Equal("/ApplicationIcon.png", ((BitmapImage)image.Source).UriSource.OriginalString);
            });
            // The expected pixel size matches the size in the file name, which tells the
            // downloaded picture apart from the placeholder.
            PhoneRun.WaitFor(() => image.Source is BitmapImage { PixelWidth: 64, PixelHeight: 32 }, "the picture");

            var app = new ApplicationInfo { AppId = "lp2", AppIconPath = "http://wp.appstore.example/pic/cmp_lp_24x12.png" };
            var stored = new ImageDownloader(app);
            // Once ImageDownloader has stored the icon, the loader is pointed at it by a URI whose
            // fragment names the stored file, lp2_app.png.
            stored.ImageDownloaded += (s, e) => LowProfileImageLoader.SetUriSource(image, new Uri("http://wp.appstore.example/pic/cmp_lp_24x12.png#lp2_app.png"));
            PhoneRun.Do(stored.ProcessDownload);
            PhoneRun.WaitFor(() => image.Source is BitmapImage { PixelWidth: 24 }, "the cached picture");
            // A second downloader for the same app requests nothing, so the path count is still
            // one when checked right after.
            PhoneRun.Do(new ImageDownloader(app).ProcessDownload);
            Assert.Equal(1, proxy.Count("/pic/cmp_lp_24x12.png"));

            // Absolute store, relative with a fragment, twice each: the second comes from the cache; no fragment still loads.
            foreach (var (uri, width) in new[] { ("http://wp.appstore.example/pic/cmp_lp_64x32.png#lp1_app.png", 64), ("/pic/cmp_lp_32x16.png#lp3", 32),
                ("/pic/cmp_lp_32x16.png#lp3", 32), ("http://wp.appstore.example/pic/cmp_lp_16x8.png", 16) })
            {
                // Each case uses a new Image, so a shown size can only come from that URI's load.
                var shown = new Image();
                PhoneRun.Do(() => LowProfileImageLoader.SetUriSource(shown, new Uri(uri, UriKind.RelativeOrAbsolute)));
                PhoneRun.WaitFor(() => shown.Source is BitmapImage { PixelWidth: var w } && w == width, uri);
            }
            // Each of these two paths was requested twice above but fetched only once; the second
            // time was served from the cache.
            Assert.Equal(new[] { 1, 1 }, new[] { "/pic/cmp_lp_64x32.png", "/pic/cmp_lp_32x16.png" }.Select(proxy.Count));
        }

        /// <summary>Banner pictures are downloaded one after another onto their items, then completion is raised.</summary>
        [Fact]
        public void MarqueeDownloaderLoadsPicturesInTurn()
        {
            // The "missing" item has no picture; the items after it must still load.
            var items = new[] { "48x10", "missing", "24x10", "12x10" }.Select(w => new Marquee { picPath = "/pic/cmp_banner_" + w + ".png" }).ToList();
            using var proxy = new Proxy();
            Await<object>(done =>
            {
                var marquee = new MarqueeDownloader();
                // Completion hands on the event args, which Await needs to be non-null.
                marquee.DownloadCompleted += (s, e) => done(e);
                marquee.ProcessDownload(items);
            }, "the banner pictures");
            // The missing item ends without a BitmapImage and counts as width 0; the others get
            // their sizes.
            Assert.Equal(new[] { 48, 0, 24, 12 }, items.Select(m => (m.Pic as BitmapImage)?.PixelWidth ?? 0));
            // The banner requests come in the same order as the items, one after another.
            Assert.Equal(items.Select(m => m.picPath), proxy.Seen.Select(u => u.AbsolutePath).Where(p => p.StartsWith("/pic/cmp_banner_")));
        }

        /// <summary>A 115 share link is resolved (page, then JSON) to the direct address; a cancelled one stays silent.</summary>
        [Fact]
        public void OneFiveResolvesShareLink()
        {
            using var proxy = new Proxy();
            var (share, cancelled) = (new OneFive(), new OneFive());
            var resolved = 0;
            share.Success += (s, e) => resolved++;
            cancelled.Success += (s, e) => resolved++;
            // Process is called directly, not through PhoneRun.Do.
            share.Process("http://115.com/file/k7x2m9");
            PhoneRun.WaitFor(() => resolved == 1, "the download address");
            Assert.Matches(@"^http://wp\.appstore\.example/file/101_[\w.]+\.xap$", share.DownloadUrl);

            cancelled.Process("http://115.com/file/k7x2m9");
            // Cancellation is set after Process returns but before the resolution has finished.
            cancelled.Cancle = true;
            Pump();
            Assert.True(resolved == 1 && cancelled.DownloadUrl == null);
            // Both instances fetched the share page, but only the uncancelled one went on to the
            // request with path "/", so cancelling stops between the two steps.
            Assert.Equal(new[] { 2, 1 }, new[] { "/file/k7x2m9", "/" }.Select(proxy.Count));
        }

        /// <summary>An exception is reported to the server; a network error's message is shown once.</summary>
        [Fact]
        public void ExceptionHelperReportsAndShowsNetworkErrorOnce()
        {
            // The private static flag webErrorHandled is reset through reflection so the once-only
            // network message can appear in this test no matter which tests ran before.
            typeof(ExceptionHelper).GetField("webErrorHandled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            var errors = new[] { "网络错误 a&b " + Guid.NewGuid(), "second " + Guid.NewGuid() };
            PhoneRun.Do(() => ExceptionHelper.ProcessException(new WebException(errors[0])));
            Assert.Equal("无法连接到网络，请稍候再试!", Screen.Last("message"));
            // Another message is shown so that any later message would replace it as the last one.
            PhoneRun.Do(() => MessageBox.Show("seen"));
            PhoneRun.Do(() => ExceptionHelper.ProcessException(new WebException(errors[1])));
            // The second network error adds no message, so "seen" is still the last.
            Assert.Equal("seen", Screen.Last("message"));
            // Both exceptions are still reported to the server, even though only the first showed
            // a message.
            PhoneRun.WaitFor(() => errors.All(PhoneRun.Store.ErrorReports.ToArray().Contains), "the error reports");
        }

        /// <summary>The pure helpers' rules.</summary>
        [Fact]
        public void HelpersFollowTheirRules()
        {
            Assert.True(UtilityHelper.VersionCompare("1.2.0.0", new AppConfigMgr()["Version"]) && UtilityHelper.VersionCompare("1.10", "1.9") && UtilityHelper.VersionCompare("1.3", "1.2.5"));
            // Equal versions and older ones both give false.
            Assert.False(UtilityHelper.VersionCompare("1.1.0.3", "1.1.0.3") || UtilityHelper.VersionCompare("1.1.0.3", "1.2.0.0") || UtilityHelper.VersionCompare("1.2.5", "1.3"));
            // A key missing from the configuration throws instead of giving null.
            Assert.Throws<KeyNotFoundException>(() => new AppConfigMgr()["Nothing"]);

            // The given group of every match is returned, across lines. Here group 2 of "(\w)(\d)"
            // yields the digits.
            Assert.Equal(new[] { "1", "2", "3" }, RegHelper.GetMatch("a1 b2\nc3", @"(\w)(\d)", 2));
            // The dot crosses the newline, so the captured text keeps it.
            Assert.Equal(new[] { "x\ny" }, RegHelper.GetMatch("<p>x\ny</p>", "<p>(.*)</p>", 1));
            // When the asked group does not exist in the pattern, each match gives an empty
            // string.
            Assert.Equal(new[] { "" }, RegHelper.GetMatch("ab", "a", 1));

            // Letters, "-", "_", "." and "~" are kept, a space becomes %20, "/" becomes %2F, é
            // becomes its UTF-8 bytes %C3%A9, and null becomes "".
            Assert.Equal(new[] { "a%20b-_.~%2F%C3%A9", "" }, new[] { "a b-_.~/é", null }.Select(ExceptionHelper.UrlEncode));

            // A marketplace address without an app id shows a message instead of an empty marketplace page.
            ApplicationDownloadHandler.ProcessZuneDownload("");
            Assert.Equal("没有取得zune下载地址信息", Screen.Last("message"));

            var bv = new BoolToVisiableConverter();
            Assert.Equal(new object[] { Visibility.Visible, Visibility.Collapsed, true, false }, new[] { bv.Convert(true, null, null, null),
                bv.Convert(false, null, null, null), bv.ConvertBack(Visibility.Visible, null, null, null), bv.ConvertBack(Visibility.Collapsed, null, null, null) });

            // The unique id is every byte written as three zero-padded digits and joined; the user
            // id adds nothing to the joined string, so it is empty or null.
            var id = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            Assert.Equal(string.Concat(id.Select(b => b.ToString("000"))) + "|", UserDeviceInfo.GetDeviceUniqueId() + "|" + UserDeviceInfo.GetUserID());

            // Each PublicGrouping wraps one group from GroupBy.
            var groups = new[] { ("a", 1), ("b", 2), ("a", 3) }.GroupBy(x => x.Item1, x => x.Item2).Select(g => new PublicGrouping<string, int>(g)).ToList();
            var otherA = new PublicGrouping<string, int>(new[] { 9 }.GroupBy(_ => "a").Single());
            Assert.Equal(new[] { 1, 3 }, groups[0].ToArray());
            // Equality and hash code follow the key alone: a group for "a" with other elements
            // equals groups[0], and the "b" group does not.
            Assert.True(groups[0].Equals(otherA) && groups[0].GetHashCode() == otherA.GetHashCode() && !groups[0].Equals(groups[1]));
        }

        /// <summary>Settings are added, replaced, read (null when missing), cleared; folders and files are made in isolated storage.</summary>
        [Fact]
        public void SettingsAndFileHelpersKeepValues()
        {
            const string key = "ComponentTests.Setting", file = "CmpTest/a/file.txt";
            Assert.Null(IsolatedStorageSettingsHelper.GetValue(key));
            IsolatedStorageSettingsHelper.SetValue(key, 1);
            // Setting an existing key replaces its value, even with one of another type.
            IsolatedStorageSettingsHelper.SetValue(key, "two");
            Assert.Equal("two", IsolatedStorageSettingsHelper.GetValue(key));
            IsolatedStorageSettingsHelper.ClearSetting(key);
            // Clearing a key that is already gone does not throw.
            IsolatedStorageSettingsHelper.ClearSetting(key);
            Assert.Null(IsolatedStorageSettingsHelper.GetValue(key));

            // Given a file path and true, only the folders are made; a second call does not fail
            // and no file appears.
            IsolatedStorageFileHelper.CreateDirectory(file, true);
            IsolatedStorageFileHelper.CreateDirectory(file, true);
            Assert.False(IsolatedStorageFileHelper.FileExists(file));
            IsolatedStorageFileHelper.CreateFile(file).Dispose();
            Assert.True(IsolatedStorageFileHelper.FileExists(file));
            // The file is deleted directly; the folders are left in storage.
            IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(file);
        }

        /// <summary>Navigate and GoBack go through the root frame; RemoveUntil leaves the given back-stack depth, also with a NavigationService on the same journal.</summary>
        [Fact]
        public void NavigationHelperMovesOnTheFrame()
        {
            // Each navigation is waited on until the frame's current source is the target page.
            void Go(Action<Uri> navigate, string page)
            {
                PhoneRun.Do(() => navigate(new Uri(page, UriKind.Relative)));
                PhoneRun.WaitFor(() => Phone.Frame.CurrentSource.OriginalString == page, page);
            }
            // The test starts from the home page, whose instance is kept to check GoBack later.
            PhoneRun.Home();
            var home = Phone.Page;
            Go(NavigationHelper.Navigate, "/Views/Setting/SettingAboutView.xaml");
            Go(NavigationHelper.Navigation, "/Views/Other/Search.xaml");
            // Both helper entry points navigated, leaving home and the about page on the back
            // stack.
            Assert.Equal(2, Phone.Frame.BackStack.Count());
            NavigationHelper.NavigationService = Phone.Page.NavigationService;
            // RemoveUntil runs with the page's own NavigationService on the same journal; Clear in
            // finally removes that service even if it throws.
            try { PhoneRun.Do(() => NavigationHelper.RemoveUntil(1)); }
            finally { NavigationHelper.Clear(); }
            // Depth 1 keeps only the oldest entry, the main page.
            Assert.Equal("/Views/MainPage/MainPageView.xaml", Phone.Frame.BackStack.Single().Source.OriginalString);
            PhoneRun.Do(NavigationHelper.GoBack);
            // GoBack returns to the same page instance, not a new one.
            Assert.Same(home, Phone.Page);
        }

        /// <summary>ElementHelper collects a type's elements depth first; VisualTreeAdapter gives children and parent.</summary>
        [Fact]
        public void TreeWalksFindElements()
        {
            var (inner, panel, last, root) = (new Button(), new StackPanel(), new Button(), new Grid());
            panel.Children.Add(inner);
            root.Children.Add(panel);
            root.Children.Add(last);
            // The search is depth first: the button nested in the panel comes before the later
            // sibling.
            Assert.Equal(new[] { inner, last }, ElementHelper.GetVisualChildCollection<Button>(root));
            // Something that is not an element gives an empty collection rather than an error.
            Assert.Empty(ElementHelper.GetVisualChildCollection<Button>("not an element"));
            // Children lists only direct children, in order.
            Assert.Equal(new DependencyObject[] { panel, last }, new VisualTreeAdapter(root).Children());
            Assert.Same(panel, new VisualTreeAdapter(inner).Parent);
            // A ListBox that was never shown is searched through its template, and its vertical
            // ScrollBar is found.
            Assert.Contains(ElementHelper.GetVisualChildCollection<ScrollBar>(new ListBox()), b => b.Orientation == Orientation.Vertical);
        }
    }
}
