/*
 * Loads the main page's recommendation data from a web service and exposes it for binding. The
 * Init command starts one download. When the XML arrives, the completion handler collapses the
 * loading indicator and appends application entries with running order numbers. It also replaces
 * the marquee list, queues icons, stores hot keywords and the advertised client version in
 * isolated storage settings, and hands the marquee items to the RecommendationItem captured by
 * RecommendationItemInit. It then compares the advertised version with the installed one and may
 * offer an update, while selecting a list entry navigates to that application's detail page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using AlviRo.Components;
using AlviRo.MainApp.Views.MainPage;
using AlviRo.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Xml.Linq;

namespace AlviRo.MainApp.ViewModel.MainPage
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// </summary>
	public class MainPageRecommendationViewModel : ViewModelBase
    {
        #region Field

        /// <summary>
        /// Set by InitData so the Init command downloads at most once per instance; nothing here
        /// resets it.
        /// </summary>
        private bool inited;

        /// <summary>
        /// Captured by the RecommendationItemInit command; the download handler passes it the
        /// marquee list only if it was set before the response arrived.
        /// </summary>
        private RecommendationItem recommendationItem;

        private ObservableCollection<ApplicationInfo> applicationList;

        /// <summary>
        /// 页面的初始化
        /// </summary>
        private RelayCommand _init;

        private RelayCommand<RecommendationItem> _RecommendationItemInit;

        /// <summary>
        /// Lists the selection changed.
        /// </summary>
        private RelayCommand<SelectionChangedEventArgs> _listSelectionChanged;

        /// <summary>
        /// Replaced as a whole by each successful response rather than appended to.
        /// </summary>
        private List<Marquee> marqueeList;

        /// <summary>
        /// Receives a snapshot of the whole application list after each response, not just the
        /// newly added entries.
        /// </summary>
        private ApplicationIconLoaderInstance iconLoader = new ApplicationIconLoaderInstance();

        public Action<bool> DataLoadCompleted { get; set; }

        /// <summary>
        /// Starts Visible in the constructor and is collapsed by the download handler on both
        /// success and error; its setter raises no notification, so the handler raises
        /// PropertyChanged for it explicitly.
        /// </summary>
        public Visibility InitedSingl { get; set; }

        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the MainPageRecommendationViewModel class.
        /// </summary>
        public MainPageRecommendationViewModel()
        {
            InitedSingl = Visibility.Visible;
        }

        /// <summary>
        /// Each call creates a new WebClient and marks the instance as initialised at once, before
        /// any response, so a failed download is not retried through the Init command.
        /// </summary>
        public void InitData()
        {
            var wc = new WebClient();

            wc.DownloadStringAsync(new Uri("http://wp.appstore.example/api/adview.aspx"));

            wc.DownloadStringCompleted += client_DownloadStringCompleted;

            inited = true;
        }
        #endregion

        #region Properties
        public ObservableCollection<ApplicationInfo> ApplicationList
        {
            get
            {
                // Created lazily on first read, so bindings and the download handler never see
                // null.
                return this.applicationList ?? (this.applicationList = new ObservableCollection<ApplicationInfo>());
            }
            set
            {
                this.applicationList = value;

                this.RaisePropertyChanged("ApplicationList");
            }
        }

        /// <summary>
        /// Sets and gets the Init property.
        /// </summary>
        public RelayCommand Init
        {
            get
            {
                return this._init ?? (this._init = new RelayCommand(() =>
                {
                    if (!this.inited)
                    {
                        this.InitData();
                    }
                }));
            }

            set
            {
                this._init = value;
            }
        }

        /// <summary>
        /// Sets and gets the RecommendationItemInit property.
        /// </summary>
        public RelayCommand<RecommendationItem> RecommendationItemInit
        {
            get
            {
                return this._RecommendationItemInit ?? (this._RecommendationItemInit = new RelayCommand<RecommendationItem>((p) =>
                {
                    this.recommendationItem = p;
                }));
            }

            set
            {
                this._RecommendationItemInit = value;
            }
        }
        
        /// <summary>
        /// 页面选择
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> ListSelectionChanged
        {
            get
            {
                return this._listSelectionChanged ?? (this._listSelectionChanged = new RelayCommand<SelectionChangedEventArgs>(p =>
                {
                    // A selection change that only removes items has no added item, so nothing
                    // happens.
                    if (p.AddedItems.Count < 1)
                    {
                        return;
                    }

                    // The added item must be a LongListSelectorItem wrapping an ApplicationInfo;
                    // any other type throws InvalidCastException here.
                    var selectItem = (ApplicationInfo)((LongListSelectorItem)p.AddedItems[0]).Item;
                    if (selectItem != null)
                    {
                        // The detail view receives the application through the AppDetailId query
                        // parameter.
                        NavigationHelper.Navigate(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + selectItem.AppId, UriKind.Relative));
                    }
                }));
            }

            set
            {
                this._listSelectionChanged = value;
            }
        }

        public List<Marquee> MarqueeList
        {
            get
            {
                return this.marqueeList;
            }
            set
            {
                this.marqueeList = value;
                this.RaisePropertyChanged("MarqueeList");
            }
        }

        #endregion

        /// <summary>
        /// Runs when the download started by InitData finishes, and the loading indicator is hidden
        /// before the error check so it also disappears on failure.
        /// </summary>
        private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            this.InitedSingl = Visibility.Collapsed;
            this.RaisePropertyChanged("InitedSingl");
            // On error no list or setting is changed; the exception is passed to ExceptionHelper.
            if (e.Error != null)
            {
                ExceptionHelper.ProcessException(e.Error);
                return;
            }

            //下载数据

            using (TextReader reader = new StringReader(e.Result))
            {
                var xmlData = XDocument.Load(reader);
                var mainNode = xmlData.Root;

                // Every Item under IndexAppList needs all these child elements: a missing one
                // makes Element return null and .Value throw, and a non-numeric AppSize or
                // DownCount makes Convert.ToInt32 throw FormatException.
                var newDataList = mainNode.Elements("IndexAppList").Elements("Item").Select(c => new ApplicationInfo
                {

                    AppId = c.Element("AppId").Value,
                    AppName = c.Element("AppName").Value,
                    AppEnName = c.Element("AppEnName").Value,
                    AppIconPath = c.Element("AppIconPath").Value,
                    CategoryId = c.Element("CategoryId").Value,
                    CategoryName = c.Element("CategoryName").Value,

                    AppRating = c.Element("AppRating").Value,
                    AppPrice = c.Element("AppPrice").Value,
                    AppSize = Convert.ToInt32(c.Element("AppSize").Value),
                    EditTime = c.Element("EditTime").Value,

                    AddTime = c.Element("AddTime").Value,
                    DownCount = Convert.ToInt32(c.Element("DownCount").Value),
                    ZuneUrl = c.Element("ZuneUrl").Value


                }).ToList();

                // New entries are appended after any existing ones, and ItemOrder is the 1-based
                // position the entry takes, e.g. with 3 entries already present the next gets "4".
                foreach (var newData in newDataList)
                {
                    newData.ItemOrder = (this.ApplicationList.Count + 1).ToString();
                    this.ApplicationList.Add(newData);

                }

                // Assigning through the property raises MarqueeList change notification for the
                // view.
                this.MarqueeList = mainNode.Elements("IndexMarquee").Elements("Item").Select(c => new Marquee
                {
                    ID = c.Element("AppId").Value,
                    picPath = c.Element("PicPath").Value
                }).ToList();

                this.iconLoader.AddNeedDownload(this.ApplicationList.ToList());

                var hotKeys = mainNode.Element("HotKeywords").Value;
                var clientVersion = mainNode.Element("ClientVersion").Value;

                // An empty advertised version is replaced by a default version string, so the
                // stored AppVersion is never empty.
                if (string.IsNullOrEmpty(clientVersion))
                {
                    clientVersion = "0.0.0.0";
                }

                IsolatedStorageSettingsHelper.SetValue("AppVersion", clientVersion);
                IsolatedStorageSettingsHelper.SetValue("HotKeys", hotKeys);

                // If RecommendationItemInit has not run yet, the marquee items are not pushed
                // here.
                if (recommendationItem != null)
                {
                    recommendationItem.SetMarqueeItem(this.MarqueeList);
                }


                //处理 新版本
                var appConfigMgr = new AppConfigMgr();
                // The installed version is read from the AppConfigMgr entry named Version.
                var installedVersion = appConfigMgr["Version"];


                // Reads back the server version just stored, so serverVersion is the version
                // the service advertises.
                var serverVersion = IsolatedStorageSettingsHelper.GetValue("AppVersion").ToString();

                // When UtilityHelper.VersionCompare returns true for the advertised and installed
                // versions, the AppVersionNotify flag is stored and an OK/Cancel box is shown;
                // only OK opens the client page in the browser.
                if (UtilityHelper.VersionCompare(serverVersion, installedVersion))
                {
                    IsolatedStorageSettingsHelper.SetValue("AppVersionNotify", true);
                    if (MessageBox.Show("程序已有最新版本，是否更新？", "系统", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        var web = new WebBrowserTask();
                        web.URL = "http://wp.appstore.example/client/";
                        web.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        public override void Cleanup()
        {
            // Adds no cleanup of its own; the WebClient, icon loader and lists are not released
            // here.
            base.Cleanup();
        }
    }
}
