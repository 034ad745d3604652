/*
 * Holds the state of a subject detail screen and fills it from the server. A caller sets SubjectId
 * and the header properties, then calls InitData, which sets IsLoading and starts an asynchronous
 * download of an XML document for that id. The completion handler clears IsLoading and parses each
 * Group element into ApplicationInfo items. It numbers those items in document order across all
 * groups and publishes them, grouped by group name, through AppList. ListSelectionChanged turns a
 * tap on a list item into navigation to the app detail page, and every property setter raises
 * PropertyChanged so listeners refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AlviRo.Components;
using AlviRo.MainApp.Controls;
using AlviRo.Model;
using System.Xml.Linq;
using System.Windows.Controls;

namespace AlviRo.MainApp.ViewModel.Category
{
    /// <summary>
    /// 专题详细的ViewModel
    /// </summary>
    public class SubjectDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// The raw id is appended unencoded to the request query string in InitData, so it must be
        /// set before that call.
        /// </summary>
        private string subjectId;
        public string SubjectId
        {
            set { subjectId = value; }
            get { return subjectId; }
        }

        /// <summary>
        /// 读取专题数据
        /// </summary>
        public void InitData()
        {
            IsLoading = true;
            // Each call makes a new client, so two calls run two downloads and whichever finishes
            // last sets AppList.
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
            wc.DownloadStringAsync(new Uri("http://wp.appstore.example/api/subjectview.aspx?id=" + subjectId, UriKind.Absolute));
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        private string _subjectIcon;
        public string SubjectIcon
        {
            get { return _subjectIcon; }
            set
            {
                _subjectIcon = value;
                RaisePropertyChanged("SubjectIcon");
            }
        }

        private string _subjectTitle;
        public string SubjectTitle
        {
            get { return _subjectTitle; }
            set
            {
                _subjectTitle = value;
                RaisePropertyChanged("SubjectTitle");
            }
        }

        private string _subjectViewCount;
        public string SubjectViewCount
        {
            set
            {
                _subjectViewCount = value;
                RaisePropertyChanged("SubjectViewCount");
            }
            get { return _subjectViewCount; }
        }

        private string _subjectUpdateTime;
        public string SubjectUpdateTime
        {
            set
            {
                _subjectUpdateTime = value;
                RaisePropertyChanged("SubjectUpdateTime");
            }
            get { return _subjectUpdateTime; }
        }

        private string _subjectDes;
        public string SubjectDes
        {
            get { return _subjectDes; }
            set
            {
                _subjectDes = value;
                RaisePropertyChanged("SubjectDes");
            }
        }

        private IEnumerable<PublicGrouping<string, ApplicationInfo>> _appList;
        public IEnumerable<PublicGrouping<string, ApplicationInfo>> AppList
        {
            set { _appList = value; RaisePropertyChanged("AppList"); }
            get { return _appList; }
        }

        /// <summary>
        /// Created on first get and cached, so every caller shares one command instance unless the
        /// setter replaces it.
        /// </summary>
        private RelayCommand<SelectionChangedEventArgs> _listSelectionChanged;
        public RelayCommand<SelectionChangedEventArgs> ListSelectionChanged
        {
            get
            {
                return _listSelectionChanged ?? (_listSelectionChanged = new RelayCommand<SelectionChangedEventArgs>(p =>
                {
                    // Events with no added item, such as a cleared selection, are ignored.
                    if (p.AddedItems.Count < 1)
                    {
                        return;
                    }
                    // The added item must be a LongListSelectorItem wrapping an ApplicationInfo;
                    // any other item makes the cast throw.
                    var itemInfo = (ApplicationInfo)((Microsoft.Phone.Controls.LongListSelectorItem)p.AddedItems[0]).Item;
                    if (itemInfo != null)
                    {
                        // The app id is passed to the detail page as the AppDetailId query
                        // parameter.
                        NavigationHelper.Navigate(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + itemInfo.AppId, UriKind.Relative));
                    }
                }));
            }
            set { _listSelectionChanged = value; }
        }

        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Cleared before any check, so the busy state ends on success, error and empty reply
            // alike.
            IsLoading = false;
            // Network errors and empty responses both show no list; a network error is reported.
            if (e.Error != null)
                ExceptionHelper.ProcessException(e.Error);
            // Reading Result when Error is set would throw, so data stays null on error and the
            // handler returns below.
            string data = e.Error == null ? e.Result : null;
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            using (TextReader reader = new StringReader(data))
            {
                // The root must hold Group elements, each with a GroupName and Item children; an
                // Item missing any child element read below has no element to take Value from.
                XDocument xDoc = XDocument.Load(reader);
                XElement subject = xDoc.Root;            
                List<ApplicationInfo> applications = new List<ApplicationInfo>();
                var groups = subject.Elements("Group");            
                int nextNumberingSequence = 1;

                foreach (var group in groups)
                {              
                    string groupName = group.Element("GroupName").Value;
                    // Convert.ToInt32 throws on non-numeric AppSize or DownCount text. ToList runs
                    // the parse now, so each group's items are appended in document order.
                    List<ApplicationInfo> applist = group.Elements("Item").Select(c => new ApplicationInfo()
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
                        GroupName = groupName
                    }).ToList();

                    applications.AddRange(applist);
                }

                // Numbering runs across all groups, not per group: two groups with 3 and 2 items
                // are numbered 1 to 3 and 4 to 5.
                foreach (var item in applications)
                {
                    item.ItemOrder = nextNumberingSequence.ToString();
                    nextNumberingSequence++;
                }            
                // GroupBy keeps the order in which group names first appear and merges groups that
                // share a name. The query is lazy, so AppList re-runs it and builds new groupings
                // each time it is enumerated.
                var list = applications.GroupBy(app => app.GroupName)
                                            .Select(c => new PublicGrouping<string, ApplicationInfo>(c));
                AppList = list;            
            }
        }
    }
}
