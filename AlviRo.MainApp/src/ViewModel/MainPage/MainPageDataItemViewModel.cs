/*
 * Backs one list on the main page by pulling pages of application records from an
 * ApplicationInfoListDownloader and appending them to an observable list with running order
 * numbers. Each batch is also handed to an icon loader. Loads start from Init, LoadSoftware,
 * LoadGame or LoadNext, which set the downloader's page and category. Every result comes back
 * through dataDownloader_OnDataDownloaded, which chains follow-up requests up to page 3 and then
 * clears LoadingNext. The typed constructor picks the title, the navigation filter and the
 * downloader's sort and price, and the selection commands turn a picked item into a navigation to
 * its detail page.
 */
using AlviRo.Components;
using AlviRo.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlviRo.MainApp.Controls;
using System.Windows.Controls;

namespace AlviRo.MainApp.ViewModel.MainPage
{
    public class MainPageDataItemViewModel : ViewModelBase
    {

        /// <summary>
        /// Becomes true on the first non-empty batch and is never set back to false by this class,
        /// not even when a category switch clears the list.
        /// </summary>
        private bool _dataloaded;
        public bool DataLoaded
        {
            get
            {
                return _dataloaded;
            }
            set
            {
                _dataloaded = value;
                RaisePropertyChanged("DataLoaded");
                // DataLoadCompleted has no field of its own, so its change must be raised here or
                // bound views would keep showing the old value.
                RaisePropertyChanged("DataLoadCompleted");
            }
        }

        /// <summary>
        /// The inverse of DataLoaded: true until the first non-empty batch has arrived.
        /// </summary>
        public bool DataLoadCompleted
        {
            get
            {
                return !this._dataloaded;
            }
        }
        

        private RelayCommand<ExtendListBox> _loadSoftware;

        public RelayCommand<ExtendListBox> LoadSoftware
        {
            get
            {
                // Commands are built on first read and then reused, so every binding gets the same
                // instance.
                if (_loadSoftware == null)
                {
                    _loadSoftware = new RelayCommand<ExtendListBox>((p) =>
                        {

                            // ListType starts as UNKOWN and is set by each switch, so picking the
                            // shown type again does not reload it.
                            if (ListType == SoftType.SOFT)
                                return;
                            ListType = SoftType.SOFT;

                            // Clearing first makes the new category's items number from 1 again,
                            // because ItemOrder is derived from the list's count.
                            ApplicationList.Clear();
                            LoadingNext = true;
                            dataDownloader.CategoryEnAbbr = "soft";
                            // Resetting to page 1 restarts the chain in
                            // dataDownloader_OnDataDownloaded, which then fetches pages 2 and 3 of
                            // the new category.
                            dataDownloader.Page = 1;
                            dataDownloader.DownloadApplicationInfoListAsync();
                        });
                }

                return _loadSoftware;
            }
            set
            {
                _loadSoftware = value;
            }
        }


        private RelayCommand<ExtendListBox> _loadGame;

        public RelayCommand<ExtendListBox> LoadGame
        {
            get
            {
                if (_loadGame == null)
                {
                    _loadGame = new RelayCommand<ExtendListBox>((p) =>
                    {
                        if (ListType == SoftType.GAME)
                            return;
                        ListType = SoftType.GAME;
                        ApplicationList.Clear();
                        LoadingNext = true;
                        dataDownloader.CategoryEnAbbr = "game";
                        dataDownloader.Page = 1;
                        dataDownloader.DownloadApplicationInfoListAsync();
                    });
                }

                return _loadGame;
            }
            set
            {
                _loadGame = value;
            }
        }

        private RelayCommand _loadNext;

        public RelayCommand LoadNext
        {
            get
            {
                if (_loadNext == null)
                {
                    _loadNext = new RelayCommand(() =>
                        {
                            // Requests the page after the downloader's current one. Once that
                            // batch arrives the page is 3 or more, so the handler clears
                            // LoadingNext instead of chaining.
                            this.LoadNextPage();
                            this.LoadingNext = true;
                        });
                }

                return _loadNext;
            }
            set
            {
                _loadNext = value;
            }
        }

        public ApplicationListContextMenu AppListContextMenu { get; set; }

        /// <summary>
        /// The category that the last LoadSoftware or LoadGame switch showed; those commands
        /// compare against it to skip a reload.
        /// </summary>
        private SoftType ListType = SoftType.UNKOWN;

        private RelayCommand _init;

        public RelayCommand Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new RelayCommand(() =>
                        {

                            // The inited flag keeps repeated Init executions from starting the
                            // page 1 to 3 chain again and adding the same items twice.
                            if (!inited)
                            {
                                this.LoadData();
                                this.LoadingNext = true;

                                inited = true;
                            }
                        });
                }

                return _init;
            }
            set
            {
                _init = value;
            }
        }

        private RelayCommand<SelectionChangedEventArgs> _listSelectionChanged;

        public RelayCommand<SelectionChangedEventArgs> ListSelectionChanged
        {
            get
            {
                if (_listSelectionChanged == null)
                {
                    _listSelectionChanged = new RelayCommand<SelectionChangedEventArgs>((p) =>
                        {
                            // An event with no added item navigates to the full list for this
                            // item's filter, so for the Zune item the URI ends in ?type=zune.
                            // Without the typed constructor, filter is null and the query value is
                            // empty.
                            if (p.AddedItems.Count < 1)
                            {
                                NavigationHelper.Navigate(new Uri("/Views/More/ApplicationDetailList.xaml?type=" + filter, UriKind.Relative));
                                return;
                            }
                                
                            // Expects the list to hand out LongListSelectorItem wrappers whose
                            // Item is an ApplicationInfo; any other item type throws on the cast.
                            var item = (ApplicationInfo)((LongListSelectorItem)p.AddedItems[0]).Item;
                            if (item != null)
                                NavigationHelper.Navigate(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + item.AppId, UriKind.Relative));
                        });
                }

                return _listSelectionChanged;
            }
            set
            {
                _listSelectionChanged = value;
            }
        }

        /// <summary>
        /// Set only by the typed constructor; used as the type query value of the full-list
        /// navigation.
        /// </summary>
        private string filter;

        private RelayCommand<SelectionChangedEventArgs> _ZuneDownload;

        public RelayCommand<SelectionChangedEventArgs> ZuneDownload
        {
            get
            {   
                if (_ZuneDownload == null)
                {
                    _ZuneDownload = new RelayCommand<SelectionChangedEventArgs>((p) =>
                        {
                            // Same as ListSelectionChanged, except that an empty selection does
                            // nothing.
                            if (p.AddedItems.Count < 1)
                                return;

                            var item = (ApplicationInfo)((LongListSelectorItem)p.AddedItems[0]).Item;
                            if (item != null)
                                NavigationHelper.Navigate(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + item.AppId, UriKind.Relative));
                        });
                }
                
                return _ZuneDownload;
            }
            set { _ZuneDownload = value; }
        }

        /// <summary>
        /// Receives every downloaded batch so its icons can be fetched.
        /// </summary>
        private ApplicationIconLoaderInstance iconLoader = new ApplicationIconLoaderInstance();
        private string _itemTitle;

        public bool LoadingNext
        {
            get
            {
                return _loadingNext;
            }
            set
            {
                _loadingNext = value;
                RaisePropertyChanged("LoadingNext");
            }
        }

        private bool _loadingNext;

        public string ItemTitle
        {
            get
            {
                return _itemTitle;
            }
            set
            {
                _itemTitle = value;
                RaisePropertyChanged("ItemTitle");
            }
        }

        private bool inited;

        public bool IsFirstPage
        {
            get
            {
                // Read straight from the downloader, so during the automatic chain it is true only
                // until page 2 is requested.
                return this.dataDownloader.Page == 1;
            }
        }

        private ApplicationInfoListDownloader dataDownloader;


        private ObservableCollection<ApplicationInfo> applicationList;

        public ObservableCollection<ApplicationInfo> ApplicationList
        {
            get { return this.applicationList; }
            set
            {
                this.applicationList = value;
                this.RaisePropertyChanged("ApplicationList");
            }
        }

        public MainPageDataItemViewModel()
        {
            this.DataLoaded = false;
            this.AppListContextMenu = new ApplicationListContextMenu();
            ApplicationList = new ObservableCollection<ApplicationInfo>();

            dataDownloader = new ApplicationInfoListDownloader();
            // The handler is attached once here, and every download this instance starts, from any
            // command, reports back through it.
            dataDownloader.OnDataDownloaded += new EventHandler(dataDownloader_OnDataDownloaded);
        }


        /// <summary>
        /// Runs the parameterless constructor first, so the list and downloader exist before
        /// SetSortFilter writes to the downloader.
        /// </summary>
        public MainPageDataItemViewModel(MainPageItemType type) :
            this()
        {



            switch (type)
            {
                case MainPageItemType.Zune:
                    ItemTitle = "Zune免费";
                    this.filter = "zune";
                    // A sort of zune also forces the downloader's price to 0 inside SetSortFilter.
                    this.SetSortFilter("zune");
                    break;

                case MainPageItemType.Latest:
                    ItemTitle = "最新分享";
                    this.filter = "latest";
                    // Latest passes an empty sort string, while GuessYouLike and Popular both ask
                    // for hot and differ only in title and filter.
                    this.SetSortFilter("");
                    break;

                case MainPageItemType.GuessYouLike:
                    this.filter = "guessyoulike";
                    ItemTitle = "猜你喜欢";
                    this.SetSortFilter("hot");
                    break;

                case MainPageItemType.Popular:
                    this.filter = "popular";
                    ItemTitle = "热门推荐";
                    this.SetSortFilter("hot");
                    break;
                // Any other type leaves the title, filter and sort unset.
                default:
                    break;
            }
        }

        private void dataDownloader_OnDataDownloaded(object sender, EventArgs e)
        {
            List<ApplicationInfo> list = sender as List<ApplicationInfo>;

            if (list.Count > 0 && !this.DataLoaded)
            {
                this.DataLoaded = true;
            }

            foreach (ApplicationInfo item in list)
            {
                // ItemOrder is the item's 1-based position across all loaded pages: with 20 items
                // already listed, the next batch is numbered 21, 22 and so on.
                item.ItemOrder = (this.applicationList.Count + 1).ToString();

                this.ApplicationList.Add(item);
            }
            this.iconLoader.AddNeedDownload(list);

            // Chains requests until page 3, so the first load fetches pages 1 to 3 in a row; later
            // pages need LoadNext. The loading state ends with the last page of the chain.
            if (this.dataDownloader.Page < 3)
            {
                this.LoadData(this.dataDownloader.Page + 1);
            }
            else
            {
                this.LoadingNext = false;
            }
        }

        public void LoadData(int page = 1)
        {

            // The downloader holds the only record of the current page. LoadNextPage, IsFirstPage
            // and the chaining in the handler all read it back from there.
            this.dataDownloader.Page = page;

            this.dataDownloader.DownloadApplicationInfoListAsync();
        }

        public void LoadNextPage()
        {
            // Relies on Page still holding the last requested page; after the automatic chain it
            // is 3, so this asks for page 4.
            this.LoadData(this.dataDownloader.Page + 1);
        }

        public bool ExistNextPage()
        {
            return this.dataDownloader.ExistNextPage();
        }

        public void SetSortFilter(string filter)
        {
            this.dataDownloader.Sort = filter;
            // Only the zune sort sets a price; other sorts leave AppPrice as SetPrice or an
            // earlier call left it.
            if (filter == "zune")
                this.dataDownloader.AppPrice = "0";
        }

        public void SetPrice(string price)
        {
            this.dataDownloader.AppPrice = price;
        }


        public override void Cleanup()
        {
            base.Cleanup();
        }

    }
}
