/*
 * Page that shows one store application's details, its versions, download addresses, comments and
 * screenshots. The constructor creates the AppInfoViewModel, binds it and subscribes to its
 * events. OnNavigatedTo reads the application id from the query string the first time and starts
 * the load. When the view model raises OnDataLoaded, the handler fills the UI, requests the first
 * comment page and adds the screenshots. Picking a version fetches its download addresses, and
 * picking an address either hands it to a OneFive instance or starts the download directly. The
 * back key closes open overlays before leaving the page.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using AlviRo.Components;
using AlviRo.Components.CloudDisk;
using AlviRo.MainApp.ViewModel.AppInfo;
using AlviRo.Model;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO;
using System.Xml.Linq;
using AlviRo.MainApp.Views.Controls;

namespace AlviRo.MainApp.Views.AppInfo
{
    public partial class AppInfoView : PhoneApplicationPage
    {
        /// <summary>
        /// Stays empty until the first navigation; OnNavigatedTo uses that to load only once.
        /// </summary>
        string appId = string.Empty;
        AppInfoViewModel dataContext;
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// The pending OneFive request, kept so the back key can set its Cancle flag.
        /// </summary>
        OneFive oneFive;
        bool commentLoaded;

        public AppInfoView()
        {
            InitializeComponent();

            dataContext = new AppInfoViewModel();
            LayoutRoot.DataContext = dataContext;

            dataContext.OnDataLoaded += new EventHandler(dataContext_OnDataLoaded);
            dataContext.CommentDownloadCompleted += new EventHandler(dataContext_CommentDownloadCompleted);

            CommentList.LoadNextPage += new EventHandler(CommentList_LoadNextPage);

            // Hidden until data arrives; dataContext_OnDataLoaded makes it visible again.
            PanoramaTab.Visibility = System.Windows.Visibility.Collapsed;

            ScreenShotList.SelectionItemChanged += new EventHandler(ScreenShotList_SelectionItemChanged);
            ApplicationBarBuilder.BuildApplicationBar(this, "", true, true, true, true, true);

        }
        
        /// <summary>
        /// LayoutUpdated fires repeatedly, so the visual tree is searched only until a vertical
        /// scroll bar has been found. If there are several, the last one found is kept.
        /// </summary>
        private void ScreenShotList_LayoutUpdated(object sender, EventArgs e)
        {
            if (screenShotScrollBar == null)
            {
                foreach (ScrollBar item in ElementHelper.GetVisualChildCollection<ScrollBar>(ScreenShotList))
                {
                    if (item.Orientation ==  System.Windows.Controls.Orientation.Vertical)
                    {
                        screenShotScrollBar = item;
                    }
                }
            }
            
        }

        ScrollBar screenShotScrollBar;
        private void screenShotScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScrollBar item = sender as ScrollBar;
            var value =item.GetValue(RangeBase.ValueProperty);
            var maximum =item.GetValue(RangeBase.MaximumProperty);

        }

        /// <summary>
        /// Runs after the view model has parsed the application XML, so Versions, Screen and the
        /// comment downloader are available.
        /// </summary>
        void dataContext_OnDataLoaded(object sender, EventArgs e)
        {
            // Without a market URL the market button is disabled; the click handler checks the
            // same condition again.
            if (string.IsNullOrEmpty(dataContext.ZuneUrl))
            {
                GoZuneDownload.IsEnabled = false;
            }
            LoadingMask.Visibility = System.Windows.Visibility.Collapsed;
            AppName.Text = dataContext.AppName;
            AppDescription.Text = dataContext.AppDescription;
            DownloadList.ItemsSource = dataContext.Versions;
            // Each version gets its own AppDownloadListItem, which shares this page's
            // NavigationService.
            foreach (AppVersion item in dataContext.Versions)
            {
                AppDownloadListItem ad = new AppDownloadListItem();
                ad.NavigationService = NavigationService;
                ExDownloadList.Add(ad, item);
                ad.LoadDiskList("");
            }

            // Puts the list into its loading state before the first page is requested.
            // dataContext_CommentDownloadCompleted ends that state through LoadNextCompleted.
            CommentList.BeginLoadData();
            dataContext.LoadComments(true);
            commentLoaded = true;

            PanoramaTab.Visibility = System.Windows.Visibility.Visible;

            // Also reached when the LoadAppSnipe setting turned screenshots off, because the view
            // model then supplies an empty list.
            if (dataContext.Screen.Count == 0)
            {
                NoSnip.Visibility = System.Windows.Visibility.Visible;
            }

            foreach (string item in dataContext.Screen)
            {
                ScreenShotList.Add(typeof(ImageListItem), item);
            }
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Both overlays are checked independently. Setting e.Cancel keeps the page open while
            // one of them is being closed, and any pending OneFive request is flagged as
            // cancelled.
            if (DownloadAddressContainer.Visibility == System.Windows.Visibility.Visible)
            {
                DownloadAddressContainer.Visibility = System.Windows.Visibility.Collapsed;
                if (oneFive!=null)
                {
                    oneFive.Cancle = true;
                    oneFive = null;
                }

                e.Cancel = true;
            }

            if (ScreenSnipImageContainer.Visibility == System.Windows.Visibility.Visible)
            {
                ScreenSnipImageContainer.Visibility = System.Windows.Visibility.Collapsed;
                e.Cancel = true;
            }

            base.OnBackKeyPress(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Exposes the loaded view model through App.CurrentFocusedApplication when leaving
            // this page.
            App.CurrentFocusedApplication = dataContext;
            base.OnNavigatedFrom(e);
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
          

            // Guard so that coming back from another page does not reload data or attach Refresh
            // again.
            if (appId == "")
            {
                string id = string.Empty;
                string type = string.Empty;
                IDictionary<string, string> query = NavigationContext.QueryString;
                // TryGetValue leaves type null when the key is absent, which is why the check
                // below tests for null.
                query.TryGetValue("type", out type);

                query.TryGetValue("AppDetailId", out id);
                appId = id;

                dataContext.LoadApplicationInfo(id);

                //记录当前查看详情是那个应用，资源下载界面需知道这一点
                IsolatedStorageSettingsHelper.SetValue("AppDetailId", appId);

                if (type != null && type.Equals("freedown"))
                {
                    // Opens the third panorama item directly, the same one GoFreeDownload_Click
                    // selects.
                    PanoramaTab.SelectedItem = PanoramaTab.Items[2];
                }

                CommentList.Refresh += new EventHandler(CommentList_Refresh);
                return;
            }
        }



        private void GoZuneDownload_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(dataContext.ZuneUrl))
            {
                MessageBox.Show("没有市场信息");
                 return;
            }
            // Any exception from the market handler is shown together with the URL instead of
            // propagating.
            try
            {
                ApplicationDownloadHandler.ProcessZuneDownload(dataContext.ZuneUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show("发生异常了! " + ex.Message + " Url: " + dataContext.ZuneUrl);
            }
        }

        private void GoFreeDownload_Click(object sender, RoutedEventArgs e)
        {
            PanoramaTab.SelectedItem = PanoramaTab.Items[2];
        }

        /// <summary>
        /// Clearing SelectedItem lets the same version be picked again. That clearing raises
        /// SelectionChanged once more with no added items, which the Count check ignores.
        /// </summary>
        private void DownloadList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var version = e.AddedItems[0] as AppVersion;
                (sender as ListBox).SelectedItem = null;
                // The address list comes back in client_DownloadStringCompleted; the loading mask
                // stays up until then.
                WebClient client = new WebClient();
                
                client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);

                client.DownloadStringAsync(new Uri("http://wp.appstore.example/api/downloadlist.aspx?vid=" + version.VersionId));
                LoadingMask.Visibility = System.Windows.Visibility.Visible;
            }
        }


        /// <summary>
        /// On error the exception is reported, but the address overlay still opens, showing
        /// whatever list it already had.
        /// </summary>
        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ExceptionHelper.ProcessException(e.Error);
                LoadingMask.Visibility = System.Windows.Visibility.Collapsed;
                DownloadAddressContainer.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            string xmlstr = e.Result;

            using (TextReader sr = new StringReader(xmlstr))
            {
                XDocument doc = XDocument.Load(sr);
                XElement root = doc.Root;
                // Descendants finds Item elements at any depth, and each needs all four children
                // read here.
                var downList = (from c in root.Descendants("Item")
                                select new VersionAddress()
                                {
                                    DownloadId = c.Element("DownloadId").Value,
                                    DownloadName = c.Element("DownloadName").Value,
                                    DownloadUrl = c.Element("DownloadUrl").Value,
                                    VersionId = c.Element("VersionId").Value
                                }).ToList();

                DownloadAddressList.ItemsSource = downList;
                LoadingMask.Visibility = System.Windows.Visibility.Collapsed;
                DownloadAddressContainer.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void DownloadAddressList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var versionAddress = e.AddedItems[0] as VersionAddress;
                (sender as ListBox).SelectedItem = null;
                string url = versionAddress.DownloadUrl;
                // URLs containing this host fragment are handed to a OneFive instance, which
                // reports back through Success. All other URLs go straight to
                // ApplicationDownloadHandler.
                if (url.Contains("115.com"))
                {
                    oneFive = new OneFive();
                    oneFive.Success += new EventHandler(oneFive_Success);
                    oneFive.Process(url);
                    return;
                }
                ApplicationDownloadHandler.ProcessDownload(versionAddress.DownloadUrl,true);
            }
        }


        /// <summary>
        /// UI work is marshalled through the page Dispatcher. The local oneFive is the sender and
        /// shadows the field, which is not cleared here.
        /// </summary>
        void oneFive_Success(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                OneFive oneFive = sender as OneFive;
                if (string.IsNullOrEmpty(oneFive.DownloadUrl))
                {
                    MessageBox.Show("无法取得下载地址");
                    return;
                }
                ApplicationDownloadHandler.ProcessDownload((sender as OneFive).DownloadUrl, true);
            
                return;

            });
        }

        void dataContext_CommentDownloadCompleted(object sender, EventArgs e)
        {
            // Called first so the list leaves its loading state even when the sender is null, as
            // happens when comments are turned off in settings.
            CommentList.LoadNextCompleted();
            List<Comment> comments = sender as List<Comment>;
            if (comments==null)
            {
                return;
            }
            // An empty page adds a placeholder item and stops further paging.
            if (comments.Count == 0)
            {
                CommentList.Add(typeof(NoData), "没有相关评论");
                CommentList.NextPageExist = false;
                return;
            }

            foreach (Comment item in comments)
            {
                CommentList.Add(typeof(CommentListItem), item);
            }
            // Paging continues only while the comment downloader reports another page.
            CommentList.NextPageExist = dataContext.NextPageCommentExist();
        }

        void CommentList_LoadNextPage(object sender, EventArgs e)
        {
            // Advances the downloader by one page rather than restarting.
            dataContext.LoadComments(false);
           
        }

        private void DoCommend_Click(object sender, RoutedEventArgs e)
        {
            // Name and English name are URL-encoded for the query string; id and category are
            // inserted as they are.
            NavigationService.Navigate(new Uri("/Views/AppInfo/CommentAndShare.xaml?type=DoComment&id=" + dataContext.AppId + "&name=" + HttpUtility.UrlEncode(dataContext.AppName)+"&category="+dataContext.CategoryEnAbbr+"&enName="+HttpUtility.UrlEncode(dataContext.AppEnName), UriKind.Relative));
        }

        void CommentList_Refresh(object sender, EventArgs e)
        {
            // Empties the list and starts again from page 1.
            CommentList.Clear();
            CommentList.BeginLoadData();
            dataContext.LoadComments(true);
        }

        private void DoShare_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/AppInfo/CommentAndShare.xaml?type=DoShare&id=" + dataContext.AppId+"&name="+HttpUtility.UrlEncode(dataContext.AppName)+"&category="+dataContext.CategoryEnAbbr+"&enName="+HttpUtility.UrlEncode(dataContext.AppEnName), UriKind.Relative));
        }

        private void ScreenShotList_SelectionItemChanged(object sender, EventArgs e)
        {
            // The rotation is reset first so a previous landscape image's transform does not carry
            // over.
            ImageRotation.Rotation = 0;
            ImageListItem ili = sender as ImageListItem;
            ImageSource image = ili.GetImage();
            ScreenSnipImageContainer.Visibility = Visibility.Visible;
            ScreenSnipImage.Source = image;
            var thisImage = image as BitmapImage;
            // Landscape images, wider than tall, get scale 1 and the RotationSB storyboard;
            // portrait images are shown untransformed.
            if (thisImage.PixelWidth > thisImage.PixelHeight)
            {
                ImageRotation.ScaleX = ImageRotation.ScaleY = 1;
                RotationSB.Begin();
            }
        }

        private void ScreenSnipImageContainer_ManipulationCompleted(object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            // Horizontal movement under 10 units counts as a tap and closes the overlay; a wider
            // swipe leaves it open.
            if (Math.Abs(e.TotalManipulation.Translation.X) < 10)
            {
                ScreenSnipImageContainer.Visibility = Visibility.Collapsed;
            }
        }
    }
}
