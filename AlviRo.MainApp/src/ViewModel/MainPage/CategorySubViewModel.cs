/*
 * Builds the game and software category lists for the category page and switches which one is
 * shown. Init, run once, downloads per-category app counts and stores each count in isolated
 * storage under its English abbreviation, then calls LoadData. LoadData reads the category
 * definitions from the bundled Assets/AppType.dat file and joins each one with its stored count.
 * Categories are split by AppType into GameCategoryList and SoftCategoryList, and CategoryList
 * holds the one on show. LoadGame and LoadSoftware swap that list, and ListSelectionChanged
 * navigates to the detail page for a picked category.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Controls;
using System.Xml.Linq;

using AlviRo.Components;
using AlviRo.Model;

using AlviRo.MainApp.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;

namespace AlviRo.MainApp.ViewModel.MainPage
{
   public class CategorySubViewModel : ViewModelBase
    {
        /// <summary>
        /// Tracks which collection CategoryList currently points to; each load command checks it so
        /// that selecting the list already shown skips the reassignment and its change
        /// notification.
        /// </summary>
        private SoftType ListType = SoftType.GAME;
        /// <summary>
        /// 加载软件
        /// </summary>
        private RelayCommand<ExtendListBox> _loadSoftware;

        /// <summary>
        /// Points CategoryList at the SoftCategoryList collection itself rather than copying its
        /// items; the CategoryList setter raises PropertyChanged, so bound views switch to the new
        /// source.
        /// </summary>
        public RelayCommand<ExtendListBox> LoadSoftware
        {
            get
            {
                if (null == _loadSoftware)
                {
                    _loadSoftware = new RelayCommand<ExtendListBox>((ExtendListBox p) =>
                    {
                        if (ListType != SoftType.SOFT)
                        {
                            CategoryList = SoftCategoryList;
                            ListType = SoftType.SOFT;
                        }
                    });
                }
                return _loadSoftware;
            }
            set { _loadSoftware = value; }
        }


        /// <summary>
        /// 加载游戏
        /// </summary>
        private RelayCommand<ExtendListBox> _loadGame;

        /// <summary>
        /// Mirror of LoadSoftware: points CategoryList at GameCategoryList, after which the
        /// games-only collection first filled by LoadData is no longer referenced here.
        /// </summary>
        public RelayCommand<ExtendListBox> LoadGame
        {
            get
            {
                if (null == _loadGame)
                {
                    _loadGame = new RelayCommand<ExtendListBox>((ExtendListBox p) =>
                    {
                        if (ListType != SoftType.GAME)
                        {
                            CategoryList = GameCategoryList;
                            ListType = SoftType.GAME;
                        }
                    });
                }
                return _loadGame;
            }
            set { _loadGame = value; }
        }

        /// <summary>
        /// 只初始化一次
        /// </summary>
        private bool inited = false;
        private RelayCommand _init;

        /// <summary>
        /// 初始化
        /// </summary>
        public RelayCommand Init
        {
            get
            {
                if (null == _init)
                {
                    _init = new RelayCommand(() =>
                    {
                        // The flag is set before the request starts, so later executions return
                        // here while the download is still running and also after it has failed; a
                        // failed download is not retried.
                        if (inited)
                        {
                            return;
                        }
                        inited = true;
                        // A new WebClient is made per call; its completion handler must run before
                        // LoadData fills any list.
                        WebClient client = new WebClient();
                        client.DownloadStringCompleted += NetRequest_DownloadStringCompleted;
                        client.DownloadStringAsync(new Uri("http://portal.example/api/categorylist.aspx"));
                    });
                }
                return _init;
            }
            set { _init = value; }
        }

        /// <summary>
        /// Completion handler for the count download. On error it reports through ExceptionHelper
        /// and returns without calling LoadData, so the category lists stay empty.
        /// </summary>
        private void NetRequest_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (null != e.Error)
            {
                ExceptionHelper.ProcessException(e.Error);
                return;
            }
            using (TextReader tr = new StringReader(e.Result))
            {
                XDocument doc = XDocument.Load(tr);
                XElement root = doc.Root;

                // Descendants matches Item elements at any depth; each Item must have
                // CategoryEnAbbr and AppCount children, since Element returns null for a missing
                // child and reading Value on null throws.
                var appCategory = from c in root.Descendants("Item")
                                  select new
                                  {
                                      CategoryEnName = c.Element("CategoryEnAbbr").Value,
                                      AppCount = c.Element("AppCount").Value
                                  };
                foreach (var item in appCategory)
                {
                    // Counts are stored as raw text keyed by the English abbreviation, and
                    // LoadData reads them back by CategoryEnAbbr. Example: an Item with
                    // CategoryEnAbbr RPG and AppCount 42 stores "42" under RPG.
                    IsolatedStorageSettingsHelper.SetValue(item.CategoryEnName, item.AppCount);
                }
            }
            // Called after the loop so that every count is saved before LoadData reads them.
            this.LoadData();
        }

        /// <summary>
        /// Reads the category definitions from the packaged file, not from the network. Elements
        /// only takes Item elements directly under the root, and an Item whose AppType is neither
        /// GAME nor SOFT lands in no list. Both queries are lazy and run when the loops below
        /// enumerate them. The collections are never cleared, so a second call appends every
        /// category again.
        /// </summary>
        public void LoadData()
        {
            XElement root = XElement.Load("Assets/AppType.dat");
            var games = from c in root.Elements("Item")
                        where c.Element("AppType").Value == "GAME"
                        select new CategoryInfo
                        { 
                            CategoryId = c.Element("CategoryId").Value,
                            CategoryName = c.Element("CategoryName").Value,
                            CategoryAbbr = c.Element("CategoryAbbr").Value,
                            CategoryEnAbbr = c.Element("CategoryEnAbbr").Value,
                            CategoryGenre = c.Element("CategoryGenre").Value
                        };

            var softs = from c in root.Elements("Item")
                        where c.Element("AppType").Value == "SOFT"
                        select new CategoryInfo
                        {
                            CategoryId = c.Element("CategoryId").Value,
                            CategoryName = c.Element("CategoryName").Value,
                            CategoryAbbr = c.Element("CategoryAbbr").Value,
                            CategoryEnAbbr = c.Element("CategoryEnAbbr").Value,
                            CategoryGenre = c.Element("CategoryGenre").Value
                        };
            foreach (var category in games)
            {
                var count = IsolatedStorageSettingsHelper.GetValue(category.CategoryEnAbbr) as string;
                // The as cast yields null for a missing key or a non-string value, and both give a
                // count of 0; a stored "42" becomes 42.
                category.AppCount = string.IsNullOrEmpty(count) ? 0 : Convert.ToInt32(count);
                GameCategoryList.Add(category);
                // CategoryList starts with the games only, matching ListType GAME; LoadSoftware
                // switches it to the software list.
                CategoryList.Add(category);
            }

            // Software categories go only into SoftCategoryList; they reach the screen when
            // LoadSoftware points CategoryList at it.
            foreach (var category in softs)
            {
                var count = IsolatedStorageSettingsHelper.GetValue(category.CategoryEnAbbr) as string;
                category.AppCount = string.IsNullOrEmpty(count) ? 0 : Convert.ToInt32(count);
                SoftCategoryList.Add(category);
            }
        }

        /// <summary>
        /// 应用列表切换到详细列表
        /// </summary>
        private RelayCommand<SelectionChangedEventArgs> _listSelectionChanged;
        /// <summary>
        /// 应用列表切换到详细列表
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> ListSelectionChanged
        {
            get
            {
                if (null == _listSelectionChanged)
                {
                    _listSelectionChanged = new RelayCommand<SelectionChangedEventArgs>(p =>
                    {
                        // Events with no added item, such as a cleared selection, are ignored.
                        if (p.AddedItems.Count < 1) return;

                        // Each added item has to be a LongListSelectorItem that wraps a
                        // CategoryInfo; the direct casts throw for other types, so the null check
                        // only guards an empty Item.
                        var category = (CategoryInfo)((LongListSelectorItem)p.AddedItems[0]).Item;
                        if (null != category)
                        {
                            // The English abbreviation, the id and the name are passed to the
                            // detail view as query-string values.
                            NavigationHelper.Navigate(new Uri("/Views/Category/CategoryDetailView.xaml" +
                    "?categoryEnName=" + category.CategoryEnAbbr +
                    "&categoryId=" + category.CategoryId +
                    "&categoryName=" + category.CategoryName,
                    UriKind.RelativeOrAbsolute));
                        }
                    });
                }
                return _listSelectionChanged;
            }
            set { _listSelectionChanged = value; }
        }

        /// <summary>
        /// 软件分类
        /// </summary>
        private ObservableCollection<CategoryInfo> _softCategoryList;
        /// <summary>
        /// Created on first access, so LoadData and bindings never see null unless the setter
        /// assigns it; this setter raises no change notification.
        /// </summary>
        public ObservableCollection<CategoryInfo> SoftCategoryList
        {
            get
            {
                if (null == _softCategoryList)
                {
                    _softCategoryList = new ObservableCollection<CategoryInfo>();
                }
                return _softCategoryList;
            }
            set { _softCategoryList = value; }
        }

        /// <summary>
        /// 游戏分类
        /// </summary>
        private ObservableCollection<CategoryInfo> _gameCategoryList;
        /// <summary>
        /// Lazily created like SoftCategoryList, and its setter also raises no notification.
        /// </summary>
        public ObservableCollection<CategoryInfo> GameCategoryList
        {
            get
            {
                if (null == _gameCategoryList)
                {
                    _gameCategoryList = new ObservableCollection<CategoryInfo>();
                }
                return _gameCategoryList;
            }
            set { _gameCategoryList = value; }
        }

         /// <summary>
        /// 当前显示的分类
        /// </summary>
        private ObservableCollection<CategoryInfo> _categoryList;
        /// <summary>
        /// Only this list's setter raises PropertyChanged, which is what lets the load commands
        /// swap the shown collection. The items added by LoadData go into the first instance
        /// created here.
        /// </summary>
        public ObservableCollection<CategoryInfo> CategoryList
        {
            get
            {
                if (null == _categoryList)
                {
                    _categoryList = new ObservableCollection<CategoryInfo>();
                }
                return _categoryList;
            }
            set { _categoryList = value; RaisePropertyChanged("CategoryList"); }
        }
    }
}
