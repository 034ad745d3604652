/*
 * Backs a category page with three separately paged app lists: latest, hot and recommended.
 * SetDownloadTarget points all three downloaders at a category and requests page 1. LoadNext and
 * LoadNextPage then request further pages as the view scrolls. The OnDataDownloaded handlers
 * append each page to its list, number the rows and clear that list's loading flag. Together, a
 * list's loading flag and its NextExist flag decide whether another page may be requested, so that
 * list has at most one request outstanding. ListSelectionChanged opens the detail page for a
 * tapped item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AlviRo.Components;
using AlviRo.Model;

using AlviRo.MainApp.Controls;
using Microsoft.Phone.Controls;
namespace AlviRo.MainApp.ViewModel.Category
{
    /// <summary>
    /// Holds three independent category lists: latest, hot and recommended. Each has its own
    /// downloader, page counter, loading flag and "more pages" flag.
    /// </summary>
    public class CategoryDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the loading flags. A flag is true from the moment a request starts
        /// until its handler runs, and LoadNextPage will not start another request for that list
        /// while it is true.
        /// </summary>
        private bool latestloading;
        private bool hotloading;
        private bool recommendloading;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, so a bound busy
        /// indicator always follows the flag.
        /// </summary>
        public bool Latestloading
        {
            get { return latestloading; }
            set
            {
                latestloading = value;
                RaisePropertyChanged("Latestloading");
            }
        }
        public bool Hotloading
        {
            get { return hotloading; }
            set
            {
                hotloading = value;
                RaisePropertyChanged("Hotloading");
            }
        }
        public bool Recommendloading
        {
            get { return recommendloading; }
            set
            {
                recommendloading = value;
                RaisePropertyChanged("Recommendloading");
            }
        }

        /// <summary>
        /// The constructor sets Sort on these downloaders and SetDownloadTarget sets CategoryEnAbbr
        /// and Page. LoadNextPage advances Page. Each finished page comes back through
        /// OnDataDownloaded with the page list as the sender.
        /// </summary>
        public ApplicationInfoListDownloader latestDownloader;
        public ApplicationInfoListDownloader hotDownloader;
        public ApplicationInfoListDownloader recommendDownloader;

        private ObservableCollection<ApplicationInfo> _latestList;
        private ObservableCollection<ApplicationInfo> _hotList;
        private ObservableCollection<ApplicationInfo> _recommendList;

        /// <summary>
        /// The getter creates an empty collection on first read, so the view can bind before any
        /// data arrives. The handlers add to whatever collection the getter returns at that moment,
        /// so a collection assigned through the setter receives all later pages.
        /// </summary>
        public ObservableCollection<ApplicationInfo> LatestList
        {
            get
            {
                if (_latestList == null)
                {
                    _latestList = new ObservableCollection<ApplicationInfo>();
                }
                return _latestList;
            }
            set
            {
                _latestList = value;
                RaisePropertyChanged("LatestList");
            }
        }

        public ObservableCollection<ApplicationInfo> HotList
        {
            get
            {
                if (_hotList == null)
                {
                    _hotList = new ObservableCollection<ApplicationInfo>();
                }
                return _hotList;
            }
            set
            {
                _hotList = value;
                RaisePropertyChanged("HotList");
            }
        }

        public ObservableCollection<ApplicationInfo> RecommendList
        {
            get
            {
                if (_recommendList == null)
                {
                    _recommendList = new ObservableCollection<ApplicationInfo>();
                }
                return _recommendList;
            }
            set
            {
                _recommendList = value;
                RaisePropertyChanged("RecommendList");
            }
        }

        private RelayCommand<SelectionChangedEventArgs> _listSelectionChanged;
        public RelayCommand<SelectionChangedEventArgs> ListSelectionChanged
        {
            get
            {
                if (_listSelectionChanged == null)
                {
                    _listSelectionChanged = new RelayCommand<SelectionChangedEventArgs>(
                        (p) =>
                        {
                            // A change that only removes items, such as clearing the selection,
                            // has no AddedItems and is ignored.
                            if (p.AddedItems.Count < 1)
                            {
                                return;
                            }
                            // Rows are wrapped in LongListSelectorItem, and the app sits in its
                            // Item. An added item of any other type makes this cast throw.
                            ApplicationInfo info = (ApplicationInfo)((LongListSelectorItem)p.AddedItems[0]).Item;
                            if (info != null)
                            {
                                NavigationHelper.Navigate(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + info.AppId, UriKind.Relative));
                            }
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
        /// Start as true so the first LoadNext is allowed. Each download then sets them again from
        /// the size of the page it received.
        /// </summary>
        bool latestNextExist = true;
        bool hotNextExist = true;
        bool recommendNextExist = true;
        private RelayCommand<string> _loadNext;
        public RelayCommand<string> LoadNext
        {
            get
            {
                if (_loadNext == null)
                {
                    _loadNext = new RelayCommand<string>(
                        (p) =>
                        {
                            // p must be "Latest", "Hot" or "Recommend". Other strings do nothing,
                            // and a null p throws.
                            if (p.Equals("Latest"))
                            {
                                // The three checks are separate ifs, but the strings differ, so at
                                // most one of them matches and at most one list loads.
                                LoadNextPage(CategoryDetailType.LATEST);
                            }
                            if (p.Equals("Hot"))
                            {
                                LoadNextPage(CategoryDetailType.HOT);
                            }
                            if (p.Equals("Recommend"))
                            {
                                LoadNextPage(CategoryDetailType.RECOMMEND);
                            }

                        }
                        );
                }
                return _loadNext;
            }
            set
            {
                _loadNext = value;
            }

        }

        /// <summary>
        /// Each handler is subscribed before any request can start, so no result is missed. Nothing
        /// is downloaded until SetDownloadTarget is called.
        /// </summary>
        public CategoryDetailViewModel()
        {
            latestDownloader = new ApplicationInfoListDownloader();
            latestDownloader.OnDataDownloaded += new EventHandler(latestDownloader_OnDataDownloaded);
            // The Sort value picks the server-side ordering. An empty value is used for the latest
            // list.
            latestDownloader.Sort = "";

            hotDownloader = new ApplicationInfoListDownloader();
            hotDownloader.OnDataDownloaded += new EventHandler(hotDownloader_OnDataDownloaded);
            hotDownloader.Sort = "hot"; 

            recommendDownloader = new ApplicationInfoListDownloader();
            recommendDownloader.OnDataDownloaded += new EventHandler(recommendDownloader_OnDataDownloaded);
            recommendDownloader.Sort = "commend";       
        }

        /// <summary>
        /// Each handler clears its list's loading flag when its page has come.
        /// </summary>
        void recommendDownloader_OnDataDownloaded(object sender, EventArgs e)
        {
            // The flag is cleared before the sender is checked. A result without a list still ends
            // the loading state, and recommendNextExist keeps its earlier value.
            Recommendloading = false;
            // The downloaded page arrives as the sender. A sender of any other type, or null,
            // leaves the list unchanged.
            var list = sender as System.Collections.Generic.List<ApplicationInfo>;
            if (list == null)
            {
                return;
            }
            foreach (ApplicationInfo info in list)
            {
                // ItemOrder is the row's 1-based position across all pages. For example, with 10
                // items already loaded, the next one gets "11".
                info.ItemOrder = (RecommendList.Count + 1).ToString();
                RecommendList.Add(info);
            }
            // A full page of 10 means more may follow. A shorter page stops paging. If the last
            // page has exactly 10 items, one extra empty request is still made.
            recommendNextExist = list.Count == 10;
        }

        void hotDownloader_OnDataDownloaded(object sender, EventArgs e)
        {
            // Works like the recommend handler, for the hot list and its flags.
            Hotloading = false;
            var list = sender as System.Collections.Generic.List<ApplicationInfo>;
            if (list == null)
            {
                return;
            }
            foreach (ApplicationInfo info in list)
            {
                // With 20 hot rows loaded, a new page of 10 is numbered "21" to "30".
                info.ItemOrder = (HotList.Count + 1).ToString();
                HotList.Add(info);
            }
            hotNextExist = list.Count == 10;
        }

        void latestDownloader_OnDataDownloaded(object sender, EventArgs e)
        {
            // Works like the recommend handler, for the latest list and its flags.
            Latestloading = false;
            var list = sender as System.Collections.Generic.List<ApplicationInfo>;
            if (list == null)
            {
                return;
            }
            foreach (ApplicationInfo info in list)
            {
                info.ItemOrder = (LatestList.Count+1).ToString();
                LatestList.Add(info);
            }
            // A page of 10 keeps paging open. For example, a page of 4 sets the flag false, and
            // later LoadNext("Latest") calls then do nothing.
            latestNextExist = list.Count == 10;
        }

        /// <summary>
        /// Resets all three lists to page 1 and starts their downloads at the same time. Results
        /// come in through the three handlers, in any order.
        /// </summary>
        public void SetDownloadTarget(string categoryType)
        {
            // All three lists use the same category key and differ only in the Sort value set in
            // the constructor.
            latestDownloader.CategoryEnAbbr = categoryType;
            hotDownloader.CategoryEnAbbr = categoryType;
            recommendDownloader.CategoryEnAbbr = categoryType;
            // Only Page is reset here. The lists are not cleared, so a second call appends its
            // results after the existing rows and continues their numbering.
            latestDownloader.Page = 1;
            hotDownloader.Page = 1;
            recommendDownloader.Page = 1;

            // The flags are set before the requests start, so a LoadNextPage call made while page
            // 1 is loading is refused.
            Latestloading = true;
            Hotloading = true;
            Recommendloading = true;
            
            latestDownloader.DownloadApplicationInfoListAsync();
            hotDownloader.DownloadApplicationInfoListAsync();
            recommendDownloader.DownloadApplicationInfoListAsync();  

        }

        /// <summary>
        /// Only asks for the next page while the last page was full and no page of that list is
        /// still on its way.
        /// </summary>
        public void LoadNextPage(CategoryDetailType type)
        {
            // Example trace: with latestNextExist true, Latestloading false and Page 1, a LATEST
            // call sets the flag and requests Page 2. A second call before the handler runs finds
            // Latestloading true and is skipped. If the handler then receives 7 items,
            // latestNextExist becomes false and no further LATEST pages are requested.
            switch (type)
            {

                case CategoryDetailType.LATEST:
                    if (latestNextExist && !Latestloading)
                    {
                        Latestloading = true;
                        // The page number is advanced on this downloader alone, so scrolling one
                        // list never moves the page number of the other two.
                        latestDownloader.Page += 1;
                        latestDownloader.DownloadApplicationInfoListAsync();
                    }
                    break;
                case CategoryDetailType.HOT:
                    if (hotNextExist && !Hotloading)
                    {
                        Hotloading = true;
                        hotDownloader.Page += 1;
                        hotDownloader.DownloadApplicationInfoListAsync();
                    }
                    break;
                case CategoryDetailType.RECOMMEND:
                    if (recommendNextExist && !Recommendloading)
                    {
                        Recommendloading = true;
                        recommendDownloader.Page += 1;
                        recommendDownloader.DownloadApplicationInfoListAsync();
                    }
                    break;
            }
        
        }
    }
}
