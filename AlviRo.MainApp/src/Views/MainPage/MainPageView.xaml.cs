/*
 * Binds the main Pivot page to the main-page view model and keeps the application bar icons in
 * step with the selected Pivot item. The constructor gives each child page its own sub-context of
 * the view model. On the first navigation the "Type" query value picks the starting item. On later
 * arrivals, a stored "MainPageViewPort" setting picks it and is then cleared. Bar clicks, Pivot
 * swipes and both selection paths call ResetApplicationBarIcon, which restores the default icons,
 * before one button gets its "Current" image.
 */
namespace AlviRo.MainApp.Views.MainPage
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Navigation;


    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;

    using System.IO.IsolatedStorage;

    using AlviRo.Components;
    using AlviRo.MainApp.ViewModel;

    public partial class MainPageView : PhoneApplicationPage
    {
        public MainPageView()
        {
            InitializeComponent();
            // The view model comes from ViewModelLocator.MainPageStatic. Each child page below is
            // bound to one of its sub-contexts rather than inheriting the page's DataContext.
            var viewModel = ViewModelLocator.MainPageStatic;
            DataContext = viewModel;
            RecommendationPage.DataContext = viewModel.RecommendationDataContext;
            ZunePage.DataContext = viewModel.ZuneDataContext;
            LatestPage.DataContext = viewModel.LatestDataContext;
            PopularPage.DataContext = viewModel.PopularDataContext;
            CategoryPage.DataContext = viewModel.CategoryDataContext;
            SubjectPage.DataContext = viewModel.SubjectDataContext;
        }

        private void InitPage()
        {
           
        }
        private void Page_OnDataLoaded(object sender, EventArgs e)
        {
        }

        private void Page_OnNavigate(object sender, EventArgs e)
        {
            NavigationService.Navigate(sender as Uri);
            
        }
        /// <summary>
        /// 退出应用程序
        /// </summary>
        /// <param name="e"></param>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
             // Back leaves the app only when there is no back history, so the confirmation box
             // appears only then. Choosing Cancel sets e.Cancel and keeps the app open. OK, or a
             // page with history, goes on to the base handling.
             if ((!NavigationService.CanGoBack) &&
                  (MessageBox.Show("你确定退出星河下载客户端吗？", "系统", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel))
                    {
                        e.Cancel = true;
                    }
             base.OnBackKeyPress(e);
            }

          /// <summary>
        /// 处理跳转到主页面时Pivot的选中项
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            #region 解决大图筛选跳转
            // isInit separates the first arrival, where the query string decides the item, from
            // later arrivals, where the stored setting decides.
            if (!isInit)
            {
                InitPage();

                string type = string.Empty;

                // When "Type" is absent, TryGetValue leaves type null, which IsNullOrEmpty treats
                // the same as an empty value.
                this.NavigationContext.QueryString.TryGetValue("Type",out type);
                if (!string.IsNullOrEmpty(type))
                {
                    SetPanoramaContainerSelected(type);
                }
                else
                {
                   // With no "Type", only the "推荐" icon is highlighted and the Pivot selection is
                   // not changed here.
                   SetApplicationBarIcon("推荐");
                }

                isInit = true;
            }
            else
            { 
                    // The stored value is used once and cleared below. A later arrival with no new
                    // value therefore leaves the current selection as it is.
                    var viewPort = IsolatedStorageSettingsHelper.GetValue("MainPageViewPort");

                    if (viewPort != null)
                    {
                        string type = viewPort.ToString();

                        SetPanoramaContainerSelected(type);

                        IsolatedStorageSettingsHelper.ClearSetting("MainPageViewPort");
                    }
            }
            #endregion
        }

        /// <summary>
        /// 解决加载大图筛选数据后跳转到相应页面
        /// </summary>
        /// <param name="type"></param>
        private void SetPanoramaContainerSelected(string type)
        {
            // Only "Remommend", "Zune" and "Category" change anything, and Equals is
            // case-sensitive. A value such as "zune" or any other string leaves the icons and the
            // selection untouched.
            if (type.Equals("Remommend"))
            {
                this.SetApplicationBarIcon("推荐");
                // Items 0, 1 and 4 are the same positions that PanoramaContainer_SelectionChanged
                // maps back to the "推荐", "限免" and "分类" buttons. Setting SelectedItem there can
                // raise that handler, which reapplies the same icon.
                PanoramaContainer.SelectedItem = PanoramaContainer.Items[0];
               
            }
            if (type.Equals("Zune"))
            {
                this.SetApplicationBarIcon("限免");
                PanoramaContainer.SelectedItem = PanoramaContainer.Items[1];
               
            }
            if (type.Equals("Category"))
            {
                this.SetApplicationBarIcon("分类");
                PanoramaContainer.SelectedItem = PanoramaContainer.Items[4];
                
            }
        }

        /// <summary>
        /// 处理底部的bar事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPageView_ApplicationBarClick(object sender, EventArgs e)
        {
            // The button's Text label, not its position, decides the action. These labels must
            // match those in ResetApplicationBarIcon.
            ApplicationBarIconButton appBarBtn = sender as ApplicationBarIconButton;

            // The reset runs first so the previously highlighted icon returns to normal before the
            // clicked one gets its "Current" image. For "搜索" the reset leaves no icon highlighted
            // as the page navigates to search.
            this.ResetApplicationBarIcon();
            switch (appBarBtn.Text)
            {
                case "推荐":
                    appBarBtn.IconUri = new Uri("/Icons/homeCurrent.png", UriKind.Relative);
                    PanoramaContainer.SelectedItem = PanoramaContainer.Items[0];
                    break;
                case "限免":
                    appBarBtn.IconUri = new Uri("/Icons/freeCurrent.png", UriKind.Relative);
                    PanoramaContainer.SelectedItem = PanoramaContainer.Items[1];
                    break;
                case "分类":
                    appBarBtn.IconUri = new Uri("/Icons/categoryCurrent.png", UriKind.Relative);
                    PanoramaContainer.SelectedItem = PanoramaContainer.Items[4];
                    break;
                case "搜索":
                    this.NavigationService.Navigate(new System.Uri("/Views/Other/Search.xaml", System.UriKind.Relative));
                    break;
            }
        }

        #region  底部条按钮
        /// <summary>
        /// 恢复底部条中ICON按钮到默认状态
        /// </summary>
        public void ResetApplicationBarIcon()
        {
            // Each button is matched by its Text, and a button with any other label keeps its
            // current icon.
            foreach (ApplicationBarIconButton appBarBtn in this.ApplicationBar.Buttons)
            {
                switch (appBarBtn.Text)
                {
                    case "推荐":
                        appBarBtn.IconUri = new Uri("/Icons/home.png", UriKind.Relative);
                        break;
                    case "限免":
                        appBarBtn.IconUri = new Uri("/Icons/free.png", UriKind.Relative);
                        break;
                    case "分类":
                        appBarBtn.IconUri = new Uri("/Icons/category.png", UriKind.Relative);
                        break;
                    case "搜索":
                        appBarBtn.IconUri = new Uri("/Icons/search.png", UriKind.Relative);
                        break;
                }
            }
        }

        public void SetApplicationBarIcon(string barText)
        {
            // Unlike the click handler, this picks the button by index 0 to 3. It relies on the
            // bar listing "推荐", "限免", "分类" and "搜索" in that order.
            ResetApplicationBarIcon();
            switch (barText)
            {
                case "推荐":
                    // SelectedKey records the label for the first three buttons, but "搜索" leaves
                    // it unchanged.
                    this.SelectedKey = "推荐";
                    (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri("/Icons/homeCurrent.png", UriKind.Relative);
                    break;
                case "限免":
                    this.SelectedKey = "限免";
                    (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IconUri = new Uri("/Icons/freeCurrent.png", UriKind.Relative);
                    break;
                case "分类":
                    this.SelectedKey = "分类";
                    (this.ApplicationBar.Buttons[2] as ApplicationBarIconButton).IconUri = new Uri("/Icons/categoryCurrent.png", UriKind.Relative);
                    break;
                case "搜索":
                    (this.ApplicationBar.Buttons[3] as ApplicationBarIconButton).IconUri = new Uri("/Icons/searchCurrent.png", UriKind.Relative);
                    break;
            }
        }

        #endregion
      

        /// <summary>
        /// Holds the label last highlighted through SetApplicationBarIcon. The click handler does
        /// not update it.
        /// </summary>
        private string SelectedKey;
        /// <summary>
        /// 处理底部菜单按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BindableApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // Menu items are told apart by Text. "猜你喜欢" needs an exact match, while any text
            // containing "设置" opens the settings page.
            ApplicationBarMenuItem menuItem = sender as ApplicationBarMenuItem;
            if (menuItem.Text.Equals("猜你喜欢"))
            {
                NavigationService.Navigate(new Uri("/Views/More/ApplicationDetailList.xaml?type=guessyoulike",UriKind.Relative));
            }
            if (menuItem.Text.Contains("设置"))
            {
                NavigationService.Navigate(new Uri("/Views/Setting/SettingAboutView.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// Starts false, so the first OnNavigatedTo takes the query-string path, then stays true
        /// for the page's lifetime.
        /// </summary>
        private bool isInit;

        private void PanoramaContainer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // The sender is the Pivot that raised the event, so its SelectedIndex is the newly
            // selected position.
            int panoramaSelectindex =(sender as Pivot).SelectedIndex;

            #region 切换pivot是同时切换下方bar按钮的样式 此效果只在0，1，4 效果

            // Indexes 2, 3 and anything above 4 return here and leave the bar as it was, while 0,
            // 1 and 4 continue. An index of -1, with nothing selected, also passes this test.
            if (panoramaSelectindex >= 2 && panoramaSelectindex!=4)  return;

            // This reset repeats the one inside SetApplicationBarIcon. For an index of -1 it is
            // the only effect, because no case below matches and every known icon goes back to
            // default.
            this.ResetApplicationBarIcon();
            // The mapping is 0 to "推荐", 1 to "限免" and 4 to "分类", the inverse of the indexes chosen
            // in SetPanoramaContainerSelected and the click handler.
            switch (panoramaSelectindex)
            {
                case 0:
                    this.SetApplicationBarIcon("推荐");
                    break;
                case 1:
                    this.SetApplicationBarIcon("限免");
                    break;
                case 4:
                    this.SetApplicationBarIcon("分类");
                    break;
            }

            #endregion
           
        }
      
    }
}
