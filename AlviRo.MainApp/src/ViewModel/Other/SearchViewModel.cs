/*
 * Drives a keyword search over application listings. Hot-keyword buttons built from saved
 * settings, the search bar and the cancel command each start a new search, and the load-next
 * command fetches further pages. A single ApplicationInfoListDownloader holds the current page
 * number and keywords. DoSearch resets it to page 1 and empties ApplicationList, LoadNextPage
 * moves to the next page, and both start an async download. Results come back through the
 * downloader's OnDataDownloaded event and are appended to ApplicationList. Selecting a result
 * opens its detail page.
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
using System.Collections.Generic;
using AlviRo.MainApp.Views.Controls;

namespace AlviRo.MainApp.ViewModel.Other
{
    public class SearchViewModel:ViewModelBase
    {
        /// <summary>
        /// Set once the hot-keyword buttons have been added, so running Init again does not add a
        /// second set to the panel.
        /// </summary>
        bool inited=false;
        private ObservableCollection<ApplicationInfo> applicationList;
        /// <summary>
        /// Created on first read, so bindings and the Clear in DoSearch never see null; only the
        /// setter raises a change notification.
        /// </summary>
        public ObservableCollection<ApplicationInfo> ApplicationList
        {
            get 
            {
                if (applicationList == null)
                {
                    applicationList = new ObservableCollection<ApplicationInfo>();
                }
                return applicationList;
            }
            set
            {
                applicationList = value;
                RaisePropertyChanged("ApplicationList");
            }
        }

        /// <summary>
        /// Shared by every search and page load: its Page and KeyWords persist between calls, which
        /// is what lets LoadNextPage continue the last search.
        /// </summary>
        private ApplicationInfoListDownloader dataDownloader;
        private string _keyWords = "";

        private Visibility _showSearchKey;
        public Visibility ShowSearchKey
        {
            get
            {
                return _showSearchKey;
            }
            set
            {
                _showSearchKey = value;
                RaisePropertyChanged("ShowSearchKey");
            }
        }

        private RelayCommand<WrapPanel> _init;
        /// <summary>
        /// Fills the given WrapPanel with one HotKeyWordItem per entry in the stored HotKeys
        /// setting, where entries are separated by '|'. Each entry is trimmed and becomes the
        /// item's DataContext, and clicking the item runs hotKeyWordItem_Click.
        /// </summary>
        public RelayCommand<WrapPanel> Init
        {
            get
            {
                if (_init == null)
                {
                    _init = new RelayCommand<WrapPanel>(
                          (p) =>
                          {
                              if (!inited)
                              {
                                  string hotKeys = IsolatedStorageSettingsHelper.GetValue("HotKeys").ToString();

                                  // An empty setting leaves the panel empty but still marks the
                                  // command as done.
                                  if (!string.IsNullOrEmpty(hotKeys))
                                  {
                                      double width = System.Windows.Application.Current.Host.Content.ActualWidth;
                                      foreach (string str in hotKeys.Split('|'))
                                      {
                                          HotKeyWordItem content = new HotKeyWordItem();
                                          // Sizes items to fit two per row: on a 480-wide screen
                                          // each is (480 - 10) / 2 = 235 wide.
                                          content.Width = (width - 10) / 2;
                                          content.Click += new EventHandler(hotKeyWordItem_Click);
                                          content.DataContext = str.Trim();
                                          p.Children.Add(content);
                                      }
                                  }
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

        private RelayCommand _loadNext;
        /// <summary>
        /// Requests the page after the current one for the last search; see LoadNextPage.
        /// </summary>
        public RelayCommand LoadNext
        {
            get
            {
                if (_loadNext == null)
                {
                    _loadNext = new RelayCommand(
                        () =>
                        {
                            LoadNextPage();
                            LoadingNext = true;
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

        private RelayCommand<DependencyObject> _Search;
        public RelayCommand<DependencyObject> Search
        {
            get
            {
                if (_Search == null)
                {
                    _Search = new RelayCommand<DependencyObject>(
                     (p) =>
                     {
                         // Only a SearchBar parameter starts a search, and that bar's own KeyWord
                         // is used rather than the KeyWords property; any other argument does
                         // nothing.
                         if (p is SearchBar)
                         {
                             ShowSearchKey = Visibility.Collapsed;
                             DoSearch(((SearchBar)p).KeyWord);
                         }
                     });
                }
                return _Search;
            }
            set
            {
                _Search = value;
            }
        }

        private RelayCommand<DependencyObject> _CancleSearch;
        public RelayCommand<DependencyObject> CancleSearch
        {
            get
            {
                if (_CancleSearch == null)
                {
                    _CancleSearch = new RelayCommand<DependencyObject>(
                     (p) =>
                     {
                         // Hides the keyword area and restarts with an empty keyword, which also
                         // clears the current results.
                         ShowSearchKey = Visibility.Collapsed;
                         DoSearch("");
                     });
                }
                return _CancleSearch;
            }
            set
            {
                _CancleSearch = value;
            }
        }

        /// <summary>
        /// Set here only by a hot-keyword click; searches typed into the bar do not update it.
        /// </summary>
        public string KeyWords
        {
            get
            {
                return _keyWords;
            }
            set
            {
                _keyWords = value;
                RaisePropertyChanged("KeyWords");
            }
        }

        private bool _loadingNext;
        /// <summary>
        /// True from the moment a download is requested until OnDataDownloaded fires, whether or
        /// not that download returned any items.
        /// </summary>
        public bool LoadingNext
        {
            get
            {
                return this._loadingNext;
            }
            set
            {
                this._loadingNext = value;
                RaisePropertyChanged("LoadingNext");
            }
        }

        public SearchViewModel()
        {
            dataDownloader = new ApplicationInfoListDownloader();
            // Subscribed once for the view model's life; the results of every download, first page
            // or later, arrive through this handler.
            dataDownloader.OnDataDownloaded += new EventHandler(dataDownloader_OnDataDownloaded);
        }

        private void hotKeyWordItem_Click(object sender, EventArgs e)
        {
            // The keyword comes from the clicked item's ToString.
            KeyWords = sender.ToString();
            ShowSearchKey = Visibility.Collapsed;
            DoSearch(KeyWords);
        }

        public void LoadNextPage()
        {
            // Increments before downloading, so the first call after a search (Page 1) requests
            // page 2; its results are appended to the earlier ones, not swapped in.
            dataDownloader.Page += 1;
            dataDownloader.DownloadApplicationInfoListAsync();
            LoadingNext = true;
        }

        public void DoSearch(string keywords)
        {
            // Order matters: the page and list are reset and the keyword stored before the
            // download starts. The first results then land in an empty list, and later
            // LoadNextPage calls continue from page 1 of this keyword.
            dataDownloader.Page = 1;
            ApplicationList.Clear();
            dataDownloader.KeyWords = keywords;
            dataDownloader.DownloadApplicationInfoListAsync();
            LoadingNext = true;
        }

        void dataDownloader_OnDataDownloaded(object sender, EventArgs e)
        {
            // Cleared first so the loading state ends even when nothing usable comes back.
            LoadingNext = false;
            // The downloader passes its result list as the sender; a missing, mistyped or empty
            // list leaves ApplicationList as it was.
            List<ApplicationInfo> apps = sender as List<ApplicationInfo>;
            if (apps == null || apps.Count==0)
                return;

            foreach (ApplicationInfo app in apps)
                 ApplicationList.Add(app); 
        }



        private RelayCommand<SelectionChangedEventArgs> _listSelectionChanged;
        /// <summary>
        /// Opens the detail page of the first newly selected result, passing its AppId in the query
        /// string; selection changes that add no item, such as a deselection, are ignored.
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> ListSelectionChanged
        {
            get
            {
                if (_listSelectionChanged == null)
                {
                    _listSelectionChanged = new RelayCommand<SelectionChangedEventArgs>(
                        (p) =>
                        {
                            if (p.AddedItems.Count < 1)
                            {
                                return;
                            }
                            // Each added item is a LongListSelectorItem that wraps the
                            // ApplicationInfo in its Item.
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
    }
}
