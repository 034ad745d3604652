/*
 * Drives the list pages through the UI and checks each list against the store's own answer to the
 * same app-list query. Ask fetches that answer from the first URL of PhoneRun.Server. Shows turns
 * one or more queries into the expected ordered AppIds and waits until the list's Ids match, so
 * paging is checked as page 1's ids followed by page 2's. PullUp drags a list upward to reach its
 * next page, and ChooseOpensDetail checks the navigate URI the detail page receives. OpenSearch
 * first waits for the main page to store its hot keywords, because the search page reads them from
 * ApplicationSettings.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using AlviRo.MainApp.Controls;
using AlviRo.MainApp.ViewModel.Category;
using AlviRo.MainApp.Views.AppInfo;
using AlviRo.MainApp.Views.Category;
using AlviRo.MainApp.Views.Controls;
using AlviRo.MainApp.Views.MainPage;
using AlviRo.MainApp.Views.More;
using AlviRo.MainApp.Views.Other;
using AlviRo.MainApp.Views.Setting;
using AlviRo.Model;
using Microsoft.Phone.Controls;
using WindowsPhone.StandIn;
using Xunit;

namespace AlviRo.Tests
{
    /// <summary>The list pages reached from the main page or by URI, and the app bar they share.</summary>
    public class ListPagesTests
    {
        /// <summary>The store's answer to a request, asked directly.</summary>
        private static XElement Ask(string request) =>
            XElement.Parse(new HttpClient().GetStringAsync(PhoneRun.Server.Urls.First() + "/api/" + request).Result);

        /// <summary>
        /// Reads the AppIds in the list's current item order. The cast fails on any item that is
        /// not an ApplicationInfo, so this suits the flat app lists and not the grouped topic list.
        /// </summary>
        private static string[] Ids(ItemsControl list) => list.Items.Cast<ApplicationInfo>().Select(a => a.AppId).ToArray();

        /// <summary>Waits until the list shows the apps of these app-list queries, in order.</summary>
        private static void Shows(ItemsControl list, params string[] queries)
        {
            // The expected ids are each query's Item/AppId values joined in query order. For
            // example, "s=a&page=1" then "s=a&page=2" gives page 1's ids followed by page 2's,
            // which is how a list that appended its next page must read.
            var expected = queries.SelectMany(q => Ask("applist.aspx?" + q).Elements("Item").Select(i => i.Element("AppId").Value)).ToArray();
            // An empty expectation would let an empty list pass, so every query given must return
            // at least one item.
            Assert.NotEmpty(expected);
            // The joined queries label the wait, so a timeout names the pages that were expected.
            PhoneRun.WaitFor(() => Ids(list).SequenceEqual(expected), string.Join(" + ", queries));
        }

        private static ExtendListBox List(string name) => PhoneRun.Named<ExtendListBox>(name);

        /// <summary>
        /// The 200-unit upward drag is the pull-up these tests use to make a list ask for its next
        /// page.
        /// </summary>
        private static void PullUp(ExtendListBox list) => PhoneRun.Do(() => Device.Drag(list, 0, -200));

        /// <summary>Choosing an app of the list opens its detail page.</summary>
        private static void ChooseOpensDetail(ItemsControl list, object item)
        {
            PhoneRun.Do(() => Device.Choose(list, item));
            PhoneRun.WaitFor(() => Phone.Page is AppInfoView, "the app detail");
            // The URI carries the chosen item's AppId, so this proves the right app was opened and
            // not just some detail page.
            Assert.Equal("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + ((ApplicationInfo)item).AppId, Screen.Last("navigate"));
        }

        private static Search OpenSearch()
        {
            // PhoneRun.App is read only for its side effect. The search page is opened only after
            // the main page has stored HotKeys.
            _ = PhoneRun.App;
            PhoneRun.WaitFor(() => IsolatedStorageSettings.ApplicationSettings.Contains("HotKeys"), "the main page's hot keywords");
            return PhoneRun.Open<Search>("/Views/Other/Search.xaml");
        }

        private static void Bar(string text) => PhoneRun.Do(() => Device.Perform("bar " + text));

        [Fact]
        public void SearchByHotKeywordAndSearchBarThenClearAndNextPage()
        {
            var page = OpenSearch();
            // HotKeys is one string with the keywords separated by '|'. The hot keyword items must
            // show them in that same order.
            var keys = IsolatedStorageSettings.ApplicationSettings["HotKeys"].ToString().Split('|');
            var items = Device.Descendants(page).OfType<HotKeyWordItem>().ToList();
            Assert.Equal(keys, items.Select(i => PhoneRun.Named<TextBlock>("KeyWord", i).Text));
            // The arithmetic is (480 - 10) / 2 = 235 per item, half the width after a 10-unit gap.
            Assert.All(items, i => Assert.Equal((480 - 10) / 2.0, i.Width));   // two a row

            // Picks the first keyword whose own search returns items, so that Shows below has a
            // non-empty expectation.
            var key = keys.First(k => Ask("applist.aspx?s=" + Uri.EscapeDataString(k)).Elements("Item").Any());
            // The item is located by the keyword's index in HotKeys, which relies on the order
            // checked above.
            PhoneRun.Do(() => Device.Tap(PhoneRun.Named<TextBlock>("KeyWord", items[Array.IndexOf(keys, key)])));
            var list = List("ELB");
            Shows(list, "s=" + Uri.EscapeDataString(key));
            // Tapping a keyword fills the search box with it and collapses the hot keyword grid.
            Assert.Equal(key, PhoneRun.Named<TextBox>("KeyWords").Text);
            Assert.Equal(Visibility.Collapsed, PhoneRun.Named<Grid>("HotContainer").Visibility);

            PhoneRun.Do(() => Device.Perform("type KeyWords a"));
            PhoneRun.Do(() => Device.Perform("enter KeyWords"));
            // Typed text plus Enter shows page 1 of s=a. After the pull-up, page 2 must follow
            // page 1 in the same list.
            Shows(list, "s=a&page=1");
            PullUp(list);
            Shows(list, "s=a&page=1", "s=a&page=2");

            // Cancelling drops the search term, so the list reloads as page 1 with no s parameter
            // and the box is emptied.
            PhoneRun.Do(() => Device.Perform("tap CancelSearch"));
            Shows(list, "page=1");
            Assert.Equal("", PhoneRun.Named<TextBox>("KeyWords").Text);

            PhoneRun.Do(() => Device.Perform("type KeyWords " + key));
            PhoneRun.Do(() => Device.Perform("tap DoSearch"));
            Shows(list, "s=" + Uri.EscapeDataString(key));
            PhoneRun.Do(() => Device.Perform("hold ELB 0 3"));     // the held result's menu: its detail
            PhoneRun.WaitFor(() => Phone.Page is AppInfoView, "the held result's detail");
            Assert.Equal("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + ((ApplicationInfo)list.Items[0]).AppId, Screen.Last("navigate"));
            // After going back, the same first result is chosen normally, so both ways of opening
            // it must give the same URI.
            PhoneRun.Do(Device.Back);
            ChooseOpensDetail(list, list.Items[0]);
        }

        /// <summary>
        /// A drag over a hot keyword is no tap, but the next tap still searches.
        /// </summary>
        [Fact]
        public void HotKeywordTappedAfterADragStillSearches()
        {
            var page = OpenSearch();
            var item = Device.Descendants(page).OfType<HotKeyWordItem>().First();
            var text = PhoneRun.Named<TextBlock>("KeyWord", item);
            // A 40-unit drag on the item's root ends without a tap. The following tap on the
            // keyword text must still run its search.
            PhoneRun.Do(() => Device.Drag(PhoneRun.Named<Grid>("LayoutRoot", item), 0, -40));
            PhoneRun.Do(() => Device.Tap(text));
            Shows(List("ELB"), "s=" + Uri.EscapeDataString(text.Text));
        }

        [Fact]
        public void CategoryDetailListsPageWhileFullAndStopLoading()
        {
            // Without a categoryId the page goes straight back.
            PhoneRun.Home();
            // The Navigated handler only flags that a navigation finished. Without a categoryId,
            // the frame must then sit on the main page with an empty back stack.
            var navigated = false;
            PhoneRun.Do(() =>
            {
                Phone.Frame.Navigated += (s, e) => navigated = true;
                Phone.Frame.Navigate(new Uri("/Views/Category/CategoryDetailView.xaml?categoryEnName=puzzle", UriKind.Relative));
            });
            PhoneRun.WaitFor(() => navigated, "the navigation");
            Assert.IsType<MainPageView>(Phone.Page);
            Assert.False(Phone.Frame.CanGoBack);

            // The category has 11 apps: a full first page, then one more.
            var page = PhoneRun.Open<CategoryDetailView>("/Views/Category/CategoryDetailView.xaml?categoryEnName=puzzle&categoryId=2&categoryName=益智");
            // The three pivots use the sort values "", "hot" and "commend". Each pivot has its own
            // list, named by its prefix plus ELB.
            foreach (var (name, sort) in new[] { ("Latest", ""), ("Hot", "hot"), ("Recommend", "commend") })
            {
                var list = List(name + "ELB");
                Shows(list, "c=puzzle&o=" + sort + "&page=1");
                // Two drags in one step, so the second lands while page 2 is still loading and
                // must not start another request.
                PhoneRun.Do(() => { Device.Drag(list, 0, -200); Device.Drag(list, 0, -200); });     // again while the page comes
                Shows(list, "c=puzzle&o=" + sort + "&page=1", "c=puzzle&o=" + sort + "&page=2");
                // With 11 apps, page 2 is short, so page 3 must never be asked for. The tail is
                // matched literally, including the empty s, p and l parameters.
                Assert.DoesNotContain(PhoneRun.Store.Requests, r => r.EndsWith("c=puzzle&s=&p=&l=&o=" + sort + "&page=3"));
                // ItemOrder runs across pages: the ten of page 1 are "1." to "10.", and page 2's
                // single app is "11.".
                Assert.Equal(Enumerable.Range(1, 11).Select(i => i + "."), list.Items.Cast<ApplicationInfo>().Select(a => a.ItemOrder));
            }
            var viewModel = (CategoryDetailViewModel)page.DataContext;
            // Every pivot's loading flag must have been cleared once its paging is done.
            Assert.False(viewModel.Latestloading || viewModel.Hotloading || viewModel.Recommendloading);
            // Items[1] checks that a non-first item of the Hot list opens its own detail.
            ChooseOpensDetail(List("HotELB"), List("HotELB").Items[1]);
        }

        [Fact]
        public void TopicFromMainPageShowsHeaderAndGroupedNumberedApps()
        {
            PhoneRun.Home();
            var topics = PhoneRun.Named<ExtendListBox>("ELB", PhoneRun.Named<SubjectSubPage>("SubjectPage"));
            PhoneRun.WaitFor(() => topics.Items.Count > 0, "the topics");
            var subject = (Subject)topics.Items[0];
            PhoneRun.Do(() => Device.Choose(topics, subject));
            PhoneRun.WaitFor(() => Phone.Page is SubjectDetailView, "the topic detail");

            Assert.Equal(subject.SubjectName, PhoneRun.Named<TextBlock>("SubjectTitle").Text);
            Assert.Equal(subject.ViewCount.ToString(), PhoneRun.Named<TextBlock>("SubjectViewCount").Text);
            Assert.Equal(subject.SubjectInfoDesc, PhoneRun.Named<TextBlock>("SubjectDes").Text);
            var icon = (BitmapImage)PhoneRun.Named<Image>("SubjectIcon").Source;
            // The wait lasts until the icon has decoded at a PixelWidth of 200.
            PhoneRun.WaitFor(() => icon.PixelWidth == 200, "the topic icon");

            // The expected groups come from subjectview.aspx for the chosen topic's id. The list
            // holds one IGrouping per Group, keyed by its GroupName.
            var groups = Ask("subjectview.aspx?id=" + subject.SubjectId).Elements("Group").ToList();
            var list = List("ELB");
            PhoneRun.WaitFor(() => list.Items.Count == groups.Count, "the groups");
            var shown = list.Items.Cast<IGrouping<string, ApplicationInfo>>().ToList();
            Assert.Equal(groups.Select(g => g.Element("GroupName").Value), shown.Select(g => g.Key));
            Assert.Equal(groups.Select(g => g.Elements("Item").Select(i => i.Element("AppId").Value)), shown.Select(g => g.Select(a => a.AppId)));
            var apps = shown.SelectMany(g => g).ToList();
            // ItemOrder counts across groups, not within each one. For example, groups of 3 and 2
            // apps are numbered "1." to "5.".
            Assert.Equal(Enumerable.Range(1, apps.Count).Select(i => i + "."), apps.Select(a => a.ItemOrder));
            // The last app is chosen by its flat index across all groups, apps.Count - 1.
            PhoneRun.Do(() => Device.Perform("choose ELB " + (apps.Count - 1)));
            PhoneRun.WaitFor(() => Phone.Page is AppInfoView, "the app detail");
            Assert.Equal("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + apps.Last().AppId, Screen.Last("navigate"));
        }

        [Fact]
        public void MoreListPagesGamesAndSoftware()
        {
            PhoneRun.Open<ApplicationDetailList>("/Views/More/ApplicationDetailList.xaml?type=latest");
            var games = List("GameELB");
            var soft = List("SoftELB");
            // The software and game lists load on their own. Only the game list is paged, and then
            // a software app opens its detail.
            Shows(soft, "c=soft&o=&page=1");
            Shows(games, "c=game&o=&page=1");
            PullUp(games);
            Shows(games, "c=game&o=&page=1", "c=game&o=&page=2");
            ChooseOpensDetail(soft, soft.Items[0]);
        }

        [Fact]
        public void GuessYouLikePageLoadsItsListLikeTheMainPage()
        {
            PhoneRun.Open<GuessYouLike>("/Views/Other/GuessYouLike.xaml");
            var list = List("ELB");
            // Before any pull-up, this list holds pages 1 to 3 of the hot ordering, as the main
            // page's lists do.
            Shows(list, "o=hot&page=1", "o=hot&page=2", "o=hot&page=3");
            ChooseOpensDetail(list, list.Items[2]);
        }

        /// <summary>Home, free and category return to the main page on their tab; search and the menu open their pages.</summary>
        [Fact]
        public void AppBarOfListPagesReturnsToMainPageTabsAndOpensPages()
        {
            PhoneRun.Home();
            var pivot = PhoneRun.Named<Pivot>("PanoramaContainer");
            // Each tuple pairs a bar button's text with the pivot index the main page must then
            // select. Every round starts on a fresh list page and presses the button from the
            // search page.
            foreach (var (button, tab) in new[] { ("限免", 1), ("分类", 4), ("推荐", 0) })
            {
                PhoneRun.Open<ApplicationDetailList>("/Views/More/ApplicationDetailList.xaml?type=zune");
                Bar("搜索");
                PhoneRun.WaitFor(() => Phone.Page is Search, "the search page");
                Bar(button);
                PhoneRun.WaitFor(() => Phone.Page is MainPageView, "the main page");
                // Returning this way leaves the main page as the root, with nothing to go back to.
                Assert.False(Phone.Frame.CanGoBack);
                Assert.Equal(tab, pivot.SelectedIndex);
            }

            PhoneRun.Open<CategoryDetailView>("/Views/Category/CategoryDetailView.xaml?categoryEnName=action&categoryId=1&categoryName=动作");
            Bar("猜你喜欢");
            PhoneRun.WaitFor(() => Phone.Page is ApplicationDetailList, "the guess-you-like list");
            // The bar item opens the list page with its game list in the hot ordering.
            Shows(List("GameELB"), "c=game&o=hot&page=1");
            Bar("设置＆关于");
            PhoneRun.WaitFor(() => Phone.Page is SettingAboutView, "the settings page");
        }
    }
}
