/*
 * Keeps two paged application lists, games and software, each filled by its own
 * ApplicationInfoListDownloader set up with a category and an optional sort and price filter. Init
 * or RunInit starts the first page of both lists, and LoadNext with "soft" or "game" asks the
 * matching downloader for its next page. Each downloader's OnDataDownloaded handler appends the
 * page with running order numbers and clears that list's loading flag. The flag keeps a list from
 * asking again while its last request is outstanding, and selecting an entry navigates to its
 * detail page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using AlviRo.Components;
using AlviRo.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Phone.Controls;

namespace AlviRo.MainApp.ViewModel.More
{
    public class ApplicationDetailListViewModel : ViewModelBase
    {
        #region field

        /// <summary>
        /// The two downloaders differ only in CategoryEnAbbr; SetSortFilter gives them the same
        /// Sort and AppPrice.
        /// </summary>
        private ApplicationInfoListDownloader gameDownloader;
        private ApplicationInfoListDownloader softDownloader;

        private ObservableCollection<ApplicationInfo> softList;
        private ObservableCollection<ApplicationInfo> gameList;
        private bool inited;
        /// <summary>
        /// sLoadingNext guards the soft list and gLoadingNext the game list: each is true from the
        /// start of a request until its OnDataDownloaded handler runs, and LoadNext ignores a list
        /// whose flag is set.
        /// </summary>
        public bool sLoadingNext;
        public bool gLoadingNext;

        /// <summary>
        /// Lists the selection changed.
        /// </summary>
        private RelayCommand<SelectionChangedEventArgs> _listSelectionChanged;

        /// <summary>
        /// 页面的初始化
        /// </summary>
        private RelayCommand _init;

        /// <summary>
        /// Backing field of the LoadNext property.
        /// </summary>
        private RelayCommand<string> _loadNext;

        #endregion

        #region ctor
        public ApplicationDetailListViewModel()
        {
            gameDownloader = new ApplicationInfoListDownloader();
            gameDownloader.CategoryEnAbbr = "game";

            softDownloader = new ApplicationInfoListDownloader();
            softDownloader.CategoryEnAbbr = "soft";

            // Handlers are attached in the constructor, before any download can start.
            gameDownloader.OnDataDownloaded += gameDownloader_OnDataDownloaded;
            softDownloader.OnDataDownloaded += softDownloader_OnDataDownloaded;
        }

        void softDownloader_OnDataDownloaded(object sender, EventArgs e)
        {
            // The downloader passes the page as sender, not in e; if sender is not a
            // List<ApplicationInfo>, list is null and the loop throws NullReferenceException.
            var list = sender as List<ApplicationInfo>;

            foreach (var item in list)
            {
                // ItemOrder is the 1-based position in the list, e.g. with 20 entries already
                // present the next gets "21".
                item.ItemOrder = (this.SoftList.Count + 1).ToString();
                SoftList.Add(item);
            }
            sLoadingNext = false;
        }

        void gameDownloader_OnDataDownloaded(object sender, EventArgs e)
        {
            var list = sender as List<ApplicationInfo>;

            foreach (var item in list)
            {
                item.ItemOrder = (this.GameList.Count + 1).ToString();
                GameList.Add(item);
            }
            gLoadingNext = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor so both downloaders exist before SetSortFilter
        /// configures them; Popular and GuessYouLike share the hot sort, and any other type leaves
        /// Sort and AppPrice as they were.
        /// </summary>
        public ApplicationDetailListViewModel(MainPageItemType type)
            : this()
        {
            switch (type)
            {
                case MainPageItemType.Zune:
                    SetSortFilter("zune");
                    break;

                case MainPageItemType.Latest:
                    SetSortFilter("");
                    break;

                case MainPageItemType.Popular:
                case MainPageItemType.GuessYouLike:
                    SetSortFilter("hot");
                    break;

                default:
                    break;
            }
        }
        #endregion

        #region Properties
        public ObservableCollection<ApplicationInfo> SoftList
        {
            get
            {
                return this.softList ?? (this.softList = new ObservableCollection<ApplicationInfo>());
            }
            set
            {
                this.softList = value;

                this.RaisePropertyChanged("SoftList");
            }
        }

        public ObservableCollection<ApplicationInfo> GameList
        {
            get
            {
                return this.gameList ?? (this.gameList = new ObservableCollection<ApplicationInfo>());
            }
            set
            {
                this.gameList = value;

                this.RaisePropertyChanged("GameList");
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
                    // Both flags are set before the requests start so LoadNext cannot add a second
                    // request while the first pages are pending.
                    if (!this.inited)
                    {
                        this.sLoadingNext = true;
                        this.gLoadingNext = true;
                        this.gameDownloader.DownloadApplicationInfoListAsync();
                        this.softDownloader.DownloadApplicationInfoListAsync();
                        this.inited = true;
                    }
                }));
            }

            set
            {
                this._init = value;
            }
        }

        /// <summary>
        /// Sets and gets the LoadNext property.
        /// </summary>
        public RelayCommand<string> LoadNext
        {
            get
            {
                return this._loadNext ?? (this._loadNext = new RelayCommand<string>(p =>
                {
                    // Only "soft" and "game" do anything, and a null parameter throws on Equals;
                    // the page number is raised before the call so the downloader fetches the
                    // following page.
                    if (p.Equals("soft"))
                    {
                        if (!sLoadingNext && this.softDownloader.ExistNextPage())
                        {
                            this.softDownloader.Page += 1;
                            this.softDownloader.DownloadApplicationInfoListAsync();
                            sLoadingNext = true;
                        }
                    }
                    if (p.Equals("game"))
                    {
                        if (!gLoadingNext && this.gameDownloader.ExistNextPage())
                        {
                            this.gameDownloader.Page += 1;
                            this.gameDownloader.DownloadApplicationInfoListAsync();
                            gLoadingNext = true;
                        }
                    }

                }));
            }

            set
            {
                this._loadNext = value;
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
                    if (p.AddedItems.Count < 1)
                    {
                        return;
                    }

                    // The added item must be a LongListSelectorItem wrapping an ApplicationInfo,
                    // otherwise the cast throws.
                    var selectItem = (ApplicationInfo)((LongListSelectorItem)p.AddedItems[0]).Item;
                    if (selectItem != null)
                    {
                        NavigationHelper.Navigate(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + selectItem.AppId, UriKind.Relative));
                    }
                }));
            }

            set
            {
                this._listSelectionChanged = value;
            }
        }

        string filter = "";

        #endregion

        #region Methods
        /// <summary>
        /// Same steps as the Init command but without checking inited, so each call starts another
        /// first-page request for both lists.
        /// </summary>
        public void RunInit()
        {
            this.sLoadingNext = true;
            this.gLoadingNext = true;
            this.gameDownloader.DownloadApplicationInfoListAsync();
            this.softDownloader.DownloadApplicationInfoListAsync();
            inited = true;
        }

        /// <summary>
        /// Applies the same Sort to both downloaders; only "zune" also sets AppPrice to "0", and no
        /// other filter changes AppPrice back.
        /// </summary>
        public void SetSortFilter(String filter)
        {
            this.gameDownloader.Sort = filter;
            this.softDownloader.Sort = filter;
            if (filter == "zune")
            {
                this.gameDownloader.AppPrice = "0";
                this.softDownloader.AppPrice = "0";
            }
        }
        #endregion
    }
}
