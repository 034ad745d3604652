/*
 * Checks the app's launch and each tab of its main page through the UI. It covers the device
 * report sent at start, error reporting, the recommendation tab with its banner and update prompt,
 * and the free, latest and popular lists that load three pages up front. It also covers the
 * category tab, the paged topics, and the app bar kept in step with the pivot. Requested matches
 * the tail of each request the store received. ChooseAndExpect opens an item, waits for its
 * navigate URI and goes home, so the next check starts from the main page. AppClosingTests is in a
 * collection ordered last because its Back press closes the app.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using AlviRo.Components;
using AlviRo.MainApp.Controls;
using AlviRo.MainApp.ViewModel;
using AlviRo.MainApp.Views.MainPage;
using AlviRo.Model;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WindowsPhone.StandIn;
using Xunit;

namespace AlviRo.Tests
{
    /// <summary>Jobs 1–7: the app's launch and its main page, driven as a person would.</summary>
    public class MainPageTests
    {
        /// <summary>
        /// Matching by EndsWith lets callers give only the path and query. It also means a short
        /// tail matches any longer request ending the same way.
        /// </summary>
        private static bool Requested(string pathAndQuery) => PhoneRun.Store.Requests.Any(r => r.EndsWith(pathAndQuery));

        private static void ChooseAndExpect(ExtendListBox list, object item, string uri)
        {
            PhoneRun.Do(() => Device.Choose(list, item));
            PhoneRun.WaitFor(() => Screen.Last("navigate") == uri, uri);
            // Going home after each choice restores the main page for the caller's next step.
            PhoneRun.Home();
        }

        [Fact]
        public void LaunchSendsTheDeviceReportAndShowsTheMainPage()
        {
            _ = PhoneRun.App;
            Assert.IsType<MainPageView>(Phone.Page);
            Assert.Contains("/Views/MainPage/MainPageView.xaml", Screen.Shown("navigate"));
            // The report arrives some time after launch, so the first one is read only after it
            // exists. It must carry the device id and the cc value TestConfig.
            PhoneRun.WaitFor(() => PhoneRun.Store.DeviceReports.Count > 0, "the device report");
            var report = PhoneRun.Store.DeviceReports[0];
            Assert.Contains("dc=" + UserDeviceInfo.GetDeviceUniqueId(), report);
            Assert.Contains("cc=TestConfig", report);
            // Up to three tries, until the portal answers "1".
            Assert.InRange(PhoneRun.Store.Requests.Count(r => r.Contains("/api/UserData.aspx")), 1, 3);
        }

        [Fact]
        public void AnUnhandledExceptionIsReportedAndTheAppKeepsRunning()
        {
            _ = PhoneRun.App;
            // The exception is thrown from a queued UI callback, outside anything the test
            // catches, so it can only be reported by the app's unhandled-exception path. The
            // report begins with the exception's message.
            PhoneRun.Do(() => Phone.UiLoop.BeginInvoke(() => throw new InvalidOperationException("failure in a handler")));
            PhoneRun.WaitFor(() => PhoneRun.Store.ErrorReports.Any(r => r.StartsWith("failure in a handler")), "the error report");
            // The empty step runs after the failure, so the page check below sees the state once
            // it was handled.
            PhoneRun.Do(() => { });
            Assert.IsType<MainPageView>(Phone.Page);
        }

        [Fact]
        public void RecommendationTabShowsListBannerKeywordsAndUpdatePrompt()
        {
            PhoneRun.Home();
            var viewModel = ViewModelLocator.MainPageStatic.RecommendationDataContext;
            PhoneRun.WaitFor(() => viewModel.ApplicationList.Count > 0, "the recommended list");
            var list = PhoneRun.Named<ExtendListBox>("ELB", PhoneRun.Named<MainPageRecommendation>("RecommendationPage"));
            Assert.Equal(viewModel.ApplicationList, list.Items.Cast<ApplicationInfo>());
            // Each app's ItemOrder is its 1-based position followed by a dot: the first is "1.",
            // the third "3.".
            Assert.Equal(Enumerable.Range(1, viewModel.ApplicationList.Count).Select(i => i + "."), viewModel.ApplicationList.Select(a => a.ItemOrder));

            // The hot keywords are stored as one '|'-separated string.
            Assert.Contains("|", (string)IsolatedStorageSettingsHelper.GetValue("HotKeys"));
            var serverVersion = (string)IsolatedStorageSettingsHelper.GetValue("AppVersion");
            // VersionCompare must hold for the stored server version against the configured
            // Version. That is the case in which the update message and the browser launch are
            // expected.
            Assert.True(UtilityHelper.VersionCompare(serverVersion, new AppConfigMgr()["Version"]));
            Assert.Contains("程序已有最新版本，是否更新？", Screen.Shown("message"));
            Assert.Contains("http://wp.appstore.example/client/", Screen.Shown("browser"));

            // The banner's pictures come one after another, then rotate.
            var banner = PhoneRun.Named<RecommendationItem>("Banner");
            var container = PhoneRun.Named<Canvas>("ItemContainer", banner);
            PhoneRun.WaitFor(() => viewModel.MarqueeList != null && container.Children.Count == viewModel.MarqueeList.Count, "the banner pictures");
            Assert.All(container.Children, c => Assert.True(((BitmapImage)((Image)c).Source).PixelWidth > 0));
            // Keeps each picture request once, in the order requested, and checks that order
            // matches MarqueeList. The pictures must have been fetched one after another in list
            // order.
            var pictures = PhoneRun.Store.Requests.Where(r => viewModel.MarqueeList.Any(m => r.EndsWith(m.picPath))).Distinct().ToList();
            Assert.Equal(viewModel.MarqueeList.Select(m => m.picPath), pictures.Select(r => viewModel.MarqueeList.First(m => r.EndsWith(m.picPath)).picPath));

            // The canvas's last child is drawn on top and is the picture shown. The child just
            // below it is the next one.
            Marquee Top() => (Marquee)((Image)container.Children.Last()).DataContext;
            var first = Top();
            var below = (Marquee)((Image)container.Children[container.Children.Count - 2]).DataContext;
            PhoneRun.Do(() => Device.Tap(PhoneRun.Named<Image>("NextAd", banner)));
            // NextAd must bring the picture that was second from the top up to the top.
            PhoneRun.WaitFor(() => Top() == below, "the next banner");
            // PrevAd is tapped inside the condition, so each check taps once more until the first
            // picture is back on top.
            PhoneRun.WaitFor(() => { Device.Tap(PhoneRun.Named<Image>("PrevAd", banner)); return Top() == first; }, "the previous banner", 10);
            var shown = Top();
            PhoneRun.Do(() => Device.Tap(container));
            // Tapping the banner opens the detail of the top picture's Marquee ID.
            PhoneRun.WaitFor(() => Screen.Last("navigate") == "/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + shown.ID, "the banner's app");
            PhoneRun.Home();

            // A banner swiped or turned back before its pictures have come stays put, then shows them.
            RecommendationItem early = null;
            // A fresh item is given the list before its pictures exist, then dragged and turned
            // back at once. It must still end with one child per MarqueeList entry.
            PhoneRun.Do(() => { early = new RecommendationItem(); early.SetMarqueeItem(viewModel.MarqueeList); Device.Drag(PhoneRun.Named<Grid>("LayoutRoot", early), 0, -100);
                Device.Tap(PhoneRun.Named<Image>("PrevAd", early)); });
            PhoneRun.WaitFor(() => PhoneRun.Named<Canvas>("ItemContainer", early).Children.Count == viewModel.MarqueeList.Count, "the swiped banner's pictures");
        }

        [Fact]
        public void FreeLatestAndPopularListsLoadThreePagesThenPageOnPullUp()
        {
            PhoneRun.Home();
            var main = ViewModelLocator.MainPageStatic;
            // Each tuple gives a view model, the query tail all its pages share, and its sub
            // page's name. The free list's tail has p=0, while the others leave p empty.
            foreach (var (viewModel, sort, name) in new[] { (main.ZuneDataContext, "p=0&l=&o=zune", "ZunePage"), (main.LatestDataContext, "p=&l=&o=", "LatestPage"), (main.PopularDataContext, "p=&l=&o=hot", "PopularPage") })
            {
                // Three pages are requested at start. The wait also needs a filled list and no
                // page still loading.
                PhoneRun.WaitFor(() => Requested(sort + "&page=3") && viewModel.ApplicationList.Count > 0 && !viewModel.LoadingNext, name + " pages 1-3");
                Assert.True(Requested(sort + "&page=1") && Requested(sort + "&page=2"));
                Assert.Equal(Enumerable.Range(1, viewModel.ApplicationList.Count).Select(i => i + "."), viewModel.ApplicationList.Select(a => a.ItemOrder));
                var list = PhoneRun.Named<ExtendListBox>("ELB", PhoneRun.Named<MainPageDataItem>(name));
                Assert.Equal(viewModel.ApplicationList, list.Items.Cast<ApplicationInfo>());
                // Each list's icons are stored for the next time.
                PhoneRun.WaitFor(() => viewModel.ApplicationList.All(a => IsolatedStorageFileHelper.FileExists(a.AppIconPath.TrimStart('/'))), name + " icons");
                PhoneRun.Do(() => Device.Drag(list, 0, -200));
                // One pull-up must request page 4 and then finish loading.
                PhoneRun.WaitFor(() => Requested(sort + "&page=4") && !viewModel.LoadingNext, name + " next page");
            }
            var latest = PhoneRun.Named<ExtendListBox>("ELB", PhoneRun.Named<MainPageDataItem>("LatestPage"));
            var app = main.LatestDataContext.ApplicationList[0];
            ChooseAndExpect(latest, app, "/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + app.AppId);
        }

        [Fact]
        public void CategoryTabShowsGamesWithCountsAndSwitchesToSoftware()
        {
            PhoneRun.Home();
            var viewModel = ViewModelLocator.MainPageStatic.CategoryDataContext;
            var page = PhoneRun.Named<CategorySubPage>("CategoryPage");
            var list = PhoneRun.Named<ExtendListBox>("ELB", page);
            PhoneRun.WaitFor(() => list.Items.Count > 0, "the categories");
            // The expected categories are the Assets/AppType.dat items whose AppType is GAME, in
            // file order, because the tab starts on games.
            var games = XElement.Load("Assets/AppType.dat").Elements("Item").Where(i => i.Element("AppType").Value == "GAME");
            Assert.Equal(games.Select(g => g.Element("CategoryName").Value), list.Items.Cast<CategoryInfo>().Select(c => c.CategoryName));
            // At least one category must show a count above zero, so the counts were filled in.
            Assert.Contains(list.Items.Cast<CategoryInfo>(), c => c.AppCount > 0);

            PhoneRun.Do(() => Device.Tap(PhoneRun.Named<Button>("btnSoftWare", page)));
            // Each button makes the list show exactly the view model's list for that kind, in its
            // order.
            Assert.Equal(viewModel.SoftCategoryList, list.Items.Cast<CategoryInfo>());
            PhoneRun.Do(() => Device.Tap(PhoneRun.Named<Button>("btnGame", page)));
            Assert.Equal(viewModel.GameCategoryList, list.Items.Cast<CategoryInfo>());

            var category = viewModel.GameCategoryList[0];
            // The detail URI carries the category's English abbreviation, id and name, in that
            // order.
            ChooseAndExpect(list, category, "/Views/Category/CategoryDetailView.xaml?categoryEnName=" + category.CategoryEnAbbr
                + "&categoryId=" + category.CategoryId + "&categoryName=" + category.CategoryName);
        }

        [Fact]
        public void TopicsArePagedByTenAndOpenTheirDetail()
        {
            PhoneRun.Home();
            var viewModel = ViewModelLocator.MainPageStatic.SubjectDataContext;
            var list = PhoneRun.Named<ExtendListBox>("ELB", PhoneRun.Named<SubjectSubPage>("SubjectPage"));
            // Topic pages hold ten. A full first page is what makes a pull-up ask for page 2.
            PhoneRun.WaitFor(() => viewModel.Subjects.Count >= 10, "the first topics");
            PhoneRun.Do(() => Device.Drag(list, 0, -200));
            PhoneRun.WaitFor(() => Requested("subjectlist.aspx?f=client&page=2") && !viewModel.LoadingNext, "the second page");
            // A count from 11 to 19 means page 2 was short: it added at least one topic but fewer
            // than ten.
            Assert.InRange(viewModel.Subjects.Count, 11, 19);
            // A short page is the last: pulling up again asks for nothing.
            PhoneRun.Do(() => Device.Drag(list, 0, -200));
            // The empty step gives any request from the second pull-up time to appear before the
            // check that none did.
            PhoneRun.Do(() => { });
            Assert.False(Requested("subjectlist.aspx?f=client&page=3") || viewModel.LoadingNext);
            PhoneRun.WaitFor(() => viewModel.Subjects.All(s => IsolatedStorageFileHelper.FileExists(s.SubjectIconPath.TrimStart('/'))), "the topic icons");

            var subject = viewModel.Subjects[1];
            ChooseAndExpect(list, subject, "/Views/Category/SubjectDetailView.xaml?subjectId=" + subject.SubjectId);
            // Choosing a topic stores that same Subject instance under the subject key, not a
            // copy.
            Assert.Same(subject, IsolatedStorageSettingsHelper.GetValue("subject"));
        }

        [Fact]
        public void AppBarAndPivotHighlightTogetherAndOpenTheirPages()
        {
            PhoneRun.Home();
            var page = (MainPageView)Phone.Page;
            var pivot = PhoneRun.Named<Pivot>("PanoramaContainer");
            var buttons = page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().ToList();
            // A button counts as highlighted when its icon ends in Current.png. Texts of all such
            // buttons are joined, so two highlights would show as both texts.
            string Highlighted() => string.Join(",", buttons.Where(b => b.IconUri.OriginalString.EndsWith("Current.png")).Select(b => b.Text));

            // Tapping button 1 selects pivot item 1. Choosing item 4 then moves the highlight to
            // the button that matches it.
            PhoneRun.Do(() => Device.Tap(buttons[1]));
            Assert.Equal((1, "限免"), (pivot.SelectedIndex, Highlighted()));
            PhoneRun.Do(() => Device.Choose(pivot, pivot.Items[4]));
            Assert.Equal("分类", Highlighted());
            // Items 2 and 3 have no button: the highlight stays.
            PhoneRun.Do(() => Device.Choose(pivot, pivot.Items[2]));
            Assert.Equal("分类", Highlighted());
            PhoneRun.Do(() => Device.Tap(buttons[0]));
            Assert.Equal((0, "推荐"), (pivot.SelectedIndex, Highlighted()));

            // Button 3 and the two menu items each open their own page, and home is restored after
            // each one.
            foreach (var (item, uri) in new[] { (buttons[3], "/Views/Other/Search.xaml"),
                (page.ApplicationBar.MenuItems[0], "/Views/More/ApplicationDetailList.xaml?type=guessyoulike"),
                (page.ApplicationBar.MenuItems[1], "/Views/Setting/SettingAboutView.xaml") })
            {
                PhoneRun.Do(() => Device.Tap(item));
                PhoneRun.WaitFor(() => Screen.Last("navigate") == uri, uri);
                PhoneRun.Home();
            }

            // Returning to the main page applies the stored tab once.
            PhoneRun.Do(() => Device.Tap(buttons[3]));
            PhoneRun.WaitFor(() => Phone.Page != page, "the search page");
            // The key is set while the search page is shown, so the main page reads it on its
            // return.
            IsolatedStorageSettingsHelper.SetValue("MainPageViewPort", "Category");
            PhoneRun.Do(Device.Back);
            // Back must select pivot 4 for the stored value and remove the key, so later returns
            // keep whatever tab is current.
            Assert.Equal((4, "分类"), (pivot.SelectedIndex, Highlighted()));
            Assert.Null(IsolatedStorageSettingsHelper.GetValue("MainPageViewPort"));
        }
    }

    /// <summary>Runs last: the Back key on the main page asks, then the app closes and clears its keys.</summary>
    [Collection(ClosingLastOrderer.Closing)]
    public class AppClosingTests
    {
        [Fact]
        public void BackOnTheMainPageAsksThenClosesTheAppClearingItsKeys()
        {
            PhoneRun.Home();
            // These keys are set first, so a null for each afterwards shows that closing removed
            // it.
            foreach (var key in new[] { "subject", "AppDetailId", "AppVersionNotify" })
                IsolatedStorageSettingsHelper.SetValue(key, "set");
            PhoneRun.Do(Device.Back);
            // Back on the main page first shows this confirmation. The app is then closed.
            Assert.Equal("你确定退出星河下载客户端吗？", Screen.Last("message"));
            Assert.True(Phone.Closed);
            Assert.All(new[] { "subject", "AppDetailId", "AppVersionNotify" }, key => Assert.Null(IsolatedStorageSettingsHelper.GetValue(key)));
        }
    }
}
