using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using AlviRo.Components;
using AlviRo.MainApp.Controls;
using AlviRo.MainApp.ViewModel.AppInfo;
using AlviRo.MainApp.Views.AppInfo;
using AlviRo.MainApp.Views.Controls;
using AlviRo.MainApp.Views.MainPage;
using AlviRo.MainApp.Views.Setting;
using AlviRo.Model;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;
using Xunit;

namespace AlviRo.Tests
{
    /// <summary>Jobs 10, 11, 15, 17: app detail, comment and share, settings, the app-list item menu.</summary>
    public class AppPagesTests
    {
        /// <summary>
        /// Reads PhoneRun.App before every test and discards the value, so whatever that getter
        /// sets up is in place before the first step runs.
        /// </summary>
        public AppPagesTests() => _ = PhoneRun.App;

        /// <summary>
        /// The query goes straight after AppDetailId=, so extra parameters ride along:
        /// "203&amp;type=freedown" opens app 203 with type=freedown. The call returns only once
        /// PanoramaTab is visible, which is when the app's details have arrived.
        /// </summary>
        private static AppInfoView OpenApp(string query)
        {
            var page = PhoneRun.Open<AppInfoView>("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + query);
            PhoneRun.WaitFor(() => Shown("PanoramaTab"), "the app's details");
            return page;
        }

        private static void Do(Action step) => PhoneRun.Do(step);

        private static void Tap(string name) => Do(() => Device.Tap(PhoneRun.Named<FrameworkElement>(name)));

        /// <summary>
        /// Only Visible counts as shown; Collapsed and any other value read as hidden.
        /// </summary>
        private static bool Shown(string name) => PhoneRun.Named<FrameworkElement>(name).Visibility == Visibility.Visible;

        /// <summary>The inner list of one of the page's ExtendedListBoxes, and its items of a type.</summary>
        private static ListBox Inner(string name) => PhoneRun.Named<ListBox>("DataList", PhoneRun.Named<ExtendedListBox>(name));

        /// <summary>
        /// OfType keeps only items of the asked type, so a NoData placeholder at the end of a list
        /// is counted apart from the CommentListItems.
        /// </summary>
        private static T[] Items<T>(string name) => Inner(name).Items.OfType<T>().ToArray();

        /// <summary>
        /// This is the shared address list inside DownloadAddressContainer, not the per-version
        /// DownloadAddressList that each AppDownloadListItem holds.
        /// </summary>
        private static ListBox Addresses() => PhoneRun.Named<ListBox>("DownloadAddressList", PhoneRun.Named<Grid>("DownloadAddressContainer"));

        /// <summary>Runs the step and returns the next line of that kind the phone shows.</summary>
        private static string Next(string kind, Action step)
        {
            // Counting before the step means a repeated line with the same text as an earlier one
            // is still noticed. For example, with 3 "browser" lines already shown, it waits for a
            // 4th and returns it as the last.
            var shown = Screen.Shown(kind).Count();
            Do(step);
            PhoneRun.WaitFor(() => Screen.Shown(kind).Count() > shown, "a " + kind);
            return Screen.Last(kind);
        }

        /// <summary>Chooses the page's first screenshot once loaded; true when the full view was turned.</summary>
        private static bool ChooseShotTurns(AppInfoView page, int pixelHeight)
        {
            // Waits until the first screenshot's image has loaded at the expected pixel height
            // (480 for the landscape app, 800 for the portrait one), so the choice acts on a real
            // bitmap.
            var shot = Items<ImageListItem>("ScreenShotList")[0];
            PhoneRun.WaitFor(() => shot.GetImage() is BitmapImage b && b.PixelHeight == pixelHeight, "the screenshot");
            var turned = false;
            ((Storyboard)page.Resources["RotationSB"]).Completed += (s, e) => turned = true;
            // The Completed handler is attached before the choice, so a rotation that finishes
            // during the step is still caught.
            Do(() => Device.Choose(Inner("ScreenShotList"), shot));
            Assert.True(Shown("ScreenSnipImageContainer"));
            Assert.Same(shot.GetImage(), PhoneRun.Named<Image>("ScreenSnipImage").Source);
            // The result is whether RotationSB completed within one second of the choice.
            return Phone.UiLoop.Run(() => turned, TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void AppDetailShowsTheAppItsScreenshotsVersionsAndComments()
        {
            var page = OpenApp("101");
            Assert.Equal("忍者跑酷", PhoneRun.Named<TextBlock>("AppName").Text);
            Assert.Equal(3, Items<ImageListItem>("ScreenShotList").Length);
            Assert.True(ChooseShotTurns(page, 480));                    // landscape
            Do(Device.Back);
            Assert.False(Shown("ScreenSnipImageContainer"));

            // Each version loads its addresses; an address opens in the browser.
            var versions = Items<AppDownloadListItem>("ExDownloadList");
            // The versions are expected newest first.
            Assert.Equal(new[] { "1012", "1011" }, versions.Select(v => ((AppVersion)v.DataContext).VersionId));
            // Each version item holds its own address list, found inside that item rather than on
            // the page.
            var own = PhoneRun.Named<ListBox>("DownloadAddressList", versions[1]);
            PhoneRun.WaitFor(() => own.Items.Count == 1, "the version's addresses");
            Assert.Equal("http://wp.appstore.example/file/101_1.0.0.xap", Next("browser", () => Device.Choose(own, own.Items[0])));

            // The versions list opens the address container; Back closes it.
            var list = PhoneRun.Named<ListBox>("DownloadList");
            // Choosing in the page's DownloadList opens DownloadAddressContainer with that
            // version's addresses; Back then closes the container rather than the page.
            Do(() => Device.Choose(list, list.Items[0]));
            PhoneRun.WaitFor(() => Shown("DownloadAddressContainer"), "the address container");
            Assert.Equal(new[] { "本地下载", "115网盘" }, Addresses().Items.Cast<VersionAddress>().Select(a => a.DownloadName));
            Do(Device.Back);
            Assert.False(Shown("DownloadAddressContainer"));

            Tap("GoZuneDownload");
            // The marketplace line carries the app's marketplace id.
            Assert.Equal("5a1c2e30-1d0b-4e51-9a6e-101000000001", Screen.Last("marketplace"));
            Tap("GoFreeDownload");
            // GoFreeDownload moves the pivot to its third tab, where the comments start loading.
            Assert.Equal(2, PhoneRun.Named<Pivot>("PanoramaTab").SelectedIndex);
            PhoneRun.WaitFor(() => Items<CommentListItem>("CommentList").Length == 10, "the first comments");
            // With no overlay open, Back leaves the app page and returns to the main page.
            Do(Device.Back);
            Assert.IsType<MainPageView>(Phone.Page);
        }

        /// <summary>The app's data notifies its bindings by the names of the properties it sets.</summary>
        [Fact]
        public void AppDataNotifiesThePropertiesItSets()
        {
            // Uses the view model without a page. Every name it raises in PropertyChanged must be
            // a real property of AppInfoViewModel, so a property rename that leaves its
            // notification string behind fails here.
            var viewModel = new AppInfoViewModel();
            var changed = new System.Collections.Generic.List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            viewModel.OnDataLoaded += (s, e) => changed.Add("loaded");
            Do(() => viewModel.LoadApplicationInfo("101"));
            PhoneRun.WaitFor(() => changed.Contains("loaded"), "the app's data");
            Assert.Contains("AppPublisher", changed);
            Assert.All(changed.Where(n => n != "loaded"), n => Assert.NotNull(typeof(AppInfoViewModel).GetProperty(n)));
        }

        /// <summary>
        /// type=freedown opens on the downloads; a portrait screenshot is not turned; a 115 share address is
        /// resolved to the file's direct address (one that can't be reached ends in a message), and Back while it resolves leaves it silent.
        /// </summary>
        [Fact]
        public void PortraitAppFreeDownloadAndShareLink()
        {
            var page = OpenApp("203&type=freedown");
            Assert.Equal(2, PhoneRun.Named<Pivot>("PanoramaTab").SelectedIndex);
            // A portrait screenshot (800 pixels high) must not trigger the rotation storyboard.
            Assert.False(ChooseShotTurns(page, 800));
            // A drag of zero distance still ends with the finger lifted, and that closes the
            // full-size view.
            Do(() => Device.Drag(PhoneRun.Named<Grid>("ScreenSnipImageContainer"), 0, 0));
            Assert.False(Shown("ScreenSnipImageContainer"));
            // The screenshots and versions do not page: scrolled to their end, nothing more loads.
            Do(() => { Device.ScrollToEnd(Inner("ScreenShotList")); Device.ScrollToEnd(Inner("ExDownloadList")); });

            var list = PhoneRun.Named<ListBox>("DownloadList");
            Do(() => Device.Choose(list, list.Items[0]));
            var addresses = Addresses();
            PhoneRun.WaitFor(() => addresses.Items.Count == 2, "the addresses");
            var share = addresses.Items.Cast<VersionAddress>().Single(a => a.DownloadUrl == "http://115.com/file/p3n8q1");
            Assert.Equal("http://wp.appstore.example/file/203_1.3.3.xap", Next("browser", () => Device.Choose(addresses, share)));
            // The lookup of the share's pickcode must have reached the test's store as a request
            // for 115.com.
            Assert.Contains(PhoneRun.Store.Requests, r => r.StartsWith("115.com/?ct=pickcode&ac=download&pickcode=p3n8q1"));
            // With 115.com unreachable, the lookup fails and ends in a message instead of a
            // browser line.
            using (new DeadHost("115.com"))
                Assert.Equal("无法取得下载地址", Next("message", () => Device.Choose(addresses, share)));

            var browsed = Screen.Shown("browser").Count();
            // The choice and Back happen in one step, so the lookup is still running when the
            // container closes.
            Do(() => { Device.Choose(addresses, share); Device.Back(); });
            // The condition is never true, so this just lets the UI loop run for a full second for
            // any late result to show.
            Phone.UiLoop.Run(() => false, TimeSpan.FromSeconds(1));
            Assert.Equal(browsed, Screen.Shown("browser").Count());
            Assert.False(Shown("DownloadAddressContainer"));
            Assert.IsType<AppInfoView>(Phone.Page);
        }

        /// <summary>Comments page on while pages hold comments; pulled down at the top they reload from the first page.</summary>
        [Fact]
        public void CommentsPageToTheEndAndRefreshFromTheFirstPage()
        {
            OpenApp("101");
            // Only CommentListItems count; the NoData marker is left out.
            string[] Ids() => Items<CommentListItem>("CommentList").Select(c => ((Comment)c.DataContext).CommentId).ToArray();
            PhoneRun.WaitFor(() => Ids().Length == 10, "the first comments");
            var first = Ids();
            // The first scroll to the end loads a second page of comments; the second scroll finds
            // no more and adds the NoData marker.
            Do(() => Device.ScrollToEnd(Inner("CommentList")));
            PhoneRun.WaitFor(() => Ids().Length > 10, "the next comments");
            Do(() => Device.ScrollToEnd(Inner("CommentList")));
            PhoneRun.WaitFor(() => Items<NoData>("CommentList").Length == 1, "the end of the comments");
            Assert.False(PhoneRun.Named<ExtendedListBox>("CommentList").NextPageExist);
            // Back at the top, the person pulls the list down.
            Do(() => Device.Descendants(Inner("CommentList")).OfType<ScrollBar>().First(b => b.Orientation == Orientation.Vertical).Value = 0);
            // A positive y pulls down, here by 300 pixels.
            Do(() => Device.Drag(Inner("CommentList"), 0, 300));
            // A refresh must give exactly the first page's ids again and drop the end-of-list
            // marker.
            PhoneRun.WaitFor(() => Ids().SequenceEqual(first) && Items<NoData>("CommentList").Length == 0, "the first page again");
        }

        /// <summary>Screenshots and comments switched off load neither; without a marketplace address its button is off.</summary>
        [Fact]
        public void SwitchedOffPartsAndAppWithoutMarketplace()
        {
            using (new Settings("LoadAppSnipe", "LoadAppComment"))
            {
                IsolatedStorageSettingsHelper.SetValue("LoadAppSnipe", false);
                IsolatedStorageSettingsHelper.SetValue("LoadAppComment", false);
                OpenApp("105");
                // With screenshots switched off, the list stays empty and the NoSnip placeholder
                // shows.
                Assert.True(Inner("ScreenShotList").Items.Count == 0 && Shown("NoSnip"));
                Assert.Empty(Inner("CommentList").Items);
                // App 105 is expected to have no marketplace address, so its marketplace button is
                // disabled.
                Assert.False(PhoneRun.Named<Button>("GoZuneDownload").IsEnabled);
            }
        }

        /// <summary>Puts the settings back as they were.</summary>
        private sealed class Settings : IDisposable
        {
            private readonly (string Key, object Value)[] _kept;
            /// <summary>
            /// Keeps each key's value as read when the block starts; a null value stands for a key
            /// that was not set.
            /// </summary>
            public Settings(params string[] keys) => _kept = keys.Select(k => (k, IsolatedStorageSettingsHelper.GetValue(k))).ToArray();
            /// <summary>
            /// A key that had no value is cleared rather than set to null, so the setting is as
            /// absent as it was before.
            /// </summary>
            public void Dispose() => Array.ForEach(_kept, k => { if (k.Value == null) IsolatedStorageSettingsHelper.ClearSetting(k.Key); else IsolatedStorageSettingsHelper.SetValue(k.Key, k.Value); });
        }

        /// <summary>Sends one host's requests to a closed port: a network error.</summary>
        private sealed class DeadHost : IWebProxy, IDisposable
        {
            /// <summary>
            /// The default proxy that was in place is kept, so every other host still goes through
            /// it and Dispose can restore it.
            /// </summary>
            private readonly IWebProxy _store = WebRequest.DefaultWebProxy;
            private readonly string _host;
            public DeadHost(string host) { _host = host; WebRequest.DefaultWebProxy = this; }
            public Uri GetProxy(Uri uri)
            {
                if (uri.Host != _host)
                    return _store.GetProxy(uri);
                var closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                closed.Stop();
                return new Uri("http://" + closed.LocalEndpoint);
            }
            public bool IsBypassed(Uri host) => _store.IsBypassed(host);
            public ICredentials Credentials { get; set; }
            public void Dispose() => WebRequest.DefaultWebProxy = _store;
        }

        [Fact]
        public void CommentAndShareFromTheAppDetail()
        {
            OpenApp("208");
            Tap("DoShare");
            PhoneRun.WaitFor(() => Phone.Page is CommentAndShare, "comment and share");
            var panorama = PhoneRun.Named<Panorama>("PagesContainer");
            // Opened for sharing, the page starts on its second panorama item.
            Assert.Same(panorama.Items[1], panorama.DefaultItem);
            const string text = "我发现了一个好玩的应用，你也来试试吧:", link = "http://app-portal.example/app/life/208_Weather Now.html";
            Tap("SMSShare");
            Assert.Equal(text + " " + link, Screen.Last("sms"));
            Tap("MailShare");
            Assert.Equal(text + " " + link, Screen.Last("email"));
            // Both blog shares use the same query, with the text and link encoded by
            // ExceptionHelper.UrlEncode.
            var query = "?title=" + ExceptionHelper.UrlEncode(text) + "&url=" + ExceptionHelper.UrlEncode(link);
            Assert.Equal("http://v.t.qq.com/share/share.php" + query, Next("browser", () => Device.Tap(PhoneRun.Named<Button>("TXBlogShare"))));
            Assert.Equal("http://service.weibo.com/share/share.php" + query, Next("browser", () => Device.Tap(PhoneRun.Named<Button>("SinaBlogShare"))));

            Do(Device.Back);
            Tap("DoCommend");
            // The app's name is encoded with HttpUtility.UrlEncode, and its English name arrives
            // with its space as "+".
            var uri = "/Views/AppInfo/CommentAndShare.xaml?type=DoComment&id=208&name=" + HttpUtility.UrlEncode("天气通") + "&category=life&enName=Weather+Now";
            PhoneRun.WaitFor(() => Phone.Page is CommentAndShare && Screen.Last("navigate") == uri, uri);
            // Opened for commenting, the panorama has no DefaultItem.
            Assert.Null(PhoneRun.Named<Panorama>("PagesContainer").DefaultItem);
            void Post(string content, string message)
            {
                Do(() => Device.Type(PhoneRun.Named<TextBox>("CommentContent"), content));
                Assert.Equal(message, Next("message", () => Device.Tap(PhoneRun.Named<Button>("SubmitComment"))));
            }
            // The Guid makes this run's comment unique, so the server's newest stored item can be
            // matched to this post alone.
            var comment = "好玩 " + Guid.NewGuid();
            Post(comment, "评论发表成功!");
            // Reads the comment list straight from the test server and expects this comment as its
            // first Item.
            var stored = XElement.Parse(new HttpClient().GetStringAsync(PhoneRun.Server.Urls.First() + "/api/commentlist.aspx?id=208").Result);
            Assert.Equal(comment, stored.Element("Item").Element("CommentContent").Value);
            // A second post right after the first is rejected as too fast; an empty one fails;
            // with the portal unreachable the post reports a communication error.
            Post(comment + "!", "你发表评论过快，请30秒后重试!");
            Post("", "评论发表失败，请稍候再试!");
            using (new DeadHost("app-portal.example"))
                Post("断网", "通信过过程中发生错误，请稍候再试!");
        }

        [Fact]
        public void SettingsKeepTheirSwitchesAndOpenTheLinks()
        {
            var keys = new[] { "DesktopAtom", "LoadAppIcon", "LoadAppSnipe", "LoadAppComment" };
            using (new Settings(keys))
            {
                void Open()
                {
                    Do(() => Device.Perform("bar 设置"));
                    PhoneRun.WaitFor(() => Phone.Page is SettingAboutView, "the settings");
                }
                // Each switch is named "BTN" followed by its settings key.
                ToggleSwitch Switch(string key) => PhoneRun.Named<ToggleSwitch>("BTN" + key);
                PhoneRun.Home();
                Open();
                Assert.Equal("版本: 1.1.0.3", PhoneRun.Named<TextBlock>("AppVersion").Text);
                Assert.Equal("更新时间2012-02-03", PhoneRun.Named<TextBlock>("UpdateTime").Text);
                // The expected state of each switch after one toggle is the opposite of its
                // current state; a null IsChecked counts as off, so it is expected on.
                var on = keys.Select(k => Switch(k).IsChecked != true).ToArray();      // after a toggle
                Do(() => { foreach (var k in keys) Device.Toggle(Switch(k)); });
                // Toggling stores each switch's new state under its key right away.
                Assert.Equal(on, keys.Select(k => (bool?)IsolatedStorageSettingsHelper.GetValue(k) == true));
                Do(Device.Back);
                Open();
                Assert.Equal(on, keys.Select(k => Switch(k).IsChecked == true));
                // A switch's label reads 开 when on and 关 when off.
                Assert.Equal(on.Select(o => o ? "开" : "关"), keys.Select(k => (string)Switch(k).Content));

                // No element is named 官方网站, so Perform finds the button by its text instead.
                Assert.Equal("http://portal.example", Next("browser", () => Device.Perform("tap 官方网站")));
                Assert.EndsWith("http://portal.example/app/", Next("sms", () => Device.Perform("tap 分享给朋友")));
            }
        }

        /// <summary>Holding an app of a main-page list opens its menu: the list's commands, or the item's own menu.</summary>
        [Fact]
        public void HeldAppsMenusDownloadShareAndOpenTheApp()
        {
            PhoneRun.Home();
            // Holds the app, taps the chosen menu entry, waits for the expected navigation, then
            // goes back home, so the next hold starts from the main page again.
            void Opens(ExtendListBox list, ApplicationInfo app, Func<ContextMenu, object> entry, string uri)
            {
                Do(() => Device.Tap(entry(Device.Hold(list, app))));
                PhoneRun.WaitFor(() => Screen.Last("navigate") == uri, uri);
                PhoneRun.Home();
            }
            // The entries are, in order: marketplace download, free download, comment and share,
            // and the app's detail page.
            void Entries(ExtendListBox list, ApplicationInfo app, params Func<ContextMenu, object>[] entries)
            {
                // The marketplace line is expected to be the part of ZuneUrl between its first and
                // second '='.
                Assert.Equal(app.ZuneUrl.Split('=')[1], Next("marketplace", () => Device.Tap(entries[0](Device.Hold(list, app)))));
                var detail = "/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + app.AppId;
                Opens(list, app, entries[1], detail + "&type=freedown");
                Opens(list, app, entries[2], "/Views/AppInfo/CommentAndShare.xaml?id=" + app.AppId + "&name=" + HttpUtility.UrlEncode(app.AppName));
                Opens(list, app, entries[3], detail);
            }

            var latest = PhoneRun.Named<ExtendListBox>("ELB", PhoneRun.Named<MainPageDataItem>("LatestPage"));
            // Waits until the latest list holds an app with an empty ZuneUrl, since the first
            // check needs one.
            PhoneRun.WaitFor(() => latest.Items.Cast<ApplicationInfo>().Any(a => a.ZuneUrl == ""), "an app without marketplace address");
            var apps = latest.Items.Cast<ApplicationInfo>().ToList();
            // For an app without a marketplace address, the first menu entry shows a message
            // instead of opening the marketplace.
            Assert.Equal("Zune下载地址不存在", Next("message", () => Device.Tap(Device.Hold(latest, apps.First(a => a.ZuneUrl == "")).Items[0])));
            Entries(latest, apps.First(a => a.ZuneUrl != ""), m => m.Items[0], m => m.Items[1], m => m.Items[2], m => m.Items[3]);

            var recommended = PhoneRun.Named<ExtendListBox>("ELB", PhoneRun.Named<MainPageRecommendation>("RecommendationPage"));
            PhoneRun.WaitFor(() => recommended.Items.Count > 0, "the recommended apps");
            // The recommended page's item menu is matched by entry names rather than by position.
            Func<ContextMenu, object> Named(string name) => m => m.Items.Cast<MenuItem>().Single(i => i.Name == name);
            Entries(recommended, (ApplicationInfo)recommended.Items[0], Named("ZuneDownload"), Named("FreeDownload"), Named("CommentShare"), Named("Share"));
        }
    }
}
