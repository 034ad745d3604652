/*
 * Holds one store application's details for data binding and loads them from the store's web API.
 * LoadApplicationInfo starts an asynchronous download, and its completion handler fills every
 * property marked with an Xml attribute from the matching child element of the XML root. The
 * handler then builds the screenshot and version lists, creates the comment downloader and raises
 * OnDataLoaded. Comment paging through LoadComments and NextPageCommentExist depends on that
 * downloader, so those calls are only valid after OnDataLoaded has fired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GalaSoft.MvvmLight.Command;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Net;
using System.Xml.Linq;
using GalaSoft.MvvmLight;
using AlviRo.Model;
using System.Reflection;
using System.IO;
using AlviRo.Components;

namespace AlviRo.MainApp.ViewModel.AppInfo
{
    public class AppInfoViewModel : ViewModelBase
    {
        #region Property

        /// <summary>
        /// @ID
        /// </summary>
         [Xml("AppId")]
        public string AppId { get; set; }

        /// <summary>
        /// @中文名
        /// </summary>
        [Xml("AppName")]
        public string AppName { get; set; }

        /// <summary>
        /// @英文名
        /// </summary>
        [Xml("AppEnName")]
        public string AppEnName { get; set; }

        /// <summary>
        /// 图标大图
        /// </summary>
        public ImageSource AppIcon { get; set; }

        /// <summary>
        /// Raw path as received; the getter builds the full address from it on every read.
        /// </summary>
        private string appIconPath;

        /// <summary>
        /// 图标大图路径
        /// </summary>
        [Xml("AppIconPath")]
        public string AppIconPath
        {
            // Absolute paths starting with "http" are returned unchanged, and relative ones such
            // as "/img/a.png" get the store's base address in front. A null path gives an empty
            // string, because the prefix is "" and concatenating null adds nothing.
            get
            { return (appIconPath == null || appIconPath.StartsWith("http") ? "" : "http://wp.appstore.example") + appIconPath; }
            set { appIconPath = value; }
        }
        
        /// <summary>
        /// 分类
        /// </summary>
        [Xml("CategoryId")]
        public string CategoryId { get; set; }
        public string CategoryName { get; set; }

        /// <summary>
        /// 标签
        /// </summary>
        [Xml("AppTags")]
        public string AppTags { get; set; }

        /// <summary>
        /// @简介
        /// </summary>
        [Xml("AppDescription")]
        public string AppDescription { get; set; }

        /// <summary>
        /// @更新信息
        /// </summary>
        [Xml("AppUpdateInfo")]
        public string AppUpdateInfo { get; set; }

        /// <summary>
        /// Rating as an integer; the setter writes it and the getter turns it into an icon path.
        /// </summary>
        int appRating;
        /// <summary>
        /// 应用如何
        /// </summary>
        [Xml("AppRating")]
        public string AppRating
        {
            // Builds an image path from the rating, so a stored 4 reads as "/Icons/4fenpng" with
            // the literal suffix shown, i.e. "/Icons/4fen.png".
            get
            { return "/Icons/" + appRating.ToString() + "fen.png"; }
            set 
            {
                // A missing or empty rating falls back to 1, so the icon path always names an
                // existing number rather than failing to parse.
                if (value == null||value =="")
                {
                    appRating = 1;
                    return;
                }
                appRating = Convert.ToInt32(value); }
        }

        /// <summary>
        /// @语言
        /// </summary>
        [Xml("AppLanguage")]
        public string AppLanguage { get; set; }

        /// <summary>
        /// Price text kept as received; only the getter interprets it.
        /// </summary>
        string appPrice;

        /// <summary>
        /// @价格
        /// </summary>
        [Xml("AppPrice")]
        public string AppPrice {
            get
            {
                // Any value that parses to zero, such as "0" or "0.00", shows a fixed
                // free-of-charge label instead of the number. Null also converts to 0 here; other
                // values such as "6.99" are returned as stored.
                if (Convert.ToDecimal(appPrice) == 0)
                {
                    return " 免费";
                }
                return appPrice;
            }
            set { appPrice = value; }
        }

        /// <summary>
        /// @能支持
        /// </summary>
        [Xml("AppOS")]
        public string AppOS { get; set; }

        /// <summary>
        /// @占用空间
        /// </summary>
        double appSize = 0;

        /// <summary>
        /// 大小
        /// </summary>
        [Xml("AppSize")]
        public string AppSize
        {
            // The stored value is in bytes and is divided by 1024 twice to get megabytes. Sizes
            // under 1 MB show a fixed "< 1M" text. Larger ones are rounded to one decimal without
            // a unit, so 1,500,000 bytes reads as "1.4".
            get 
            {
                double sizeInMB =this.appSize/1024/1024;//转化为M

                if (sizeInMB<1)
                {
                    return " < 1M";
                }

                //保留一位小数
                return Math.Round(sizeInMB,1).ToString();
            }
            set { 
                // Empty or null input stores 0, which the getter then reports as under 1 MB.
                appSize =string.IsNullOrEmpty(value)?0:Convert.ToDouble(value); }//byte
        }

        /// <summary>
        /// 大小，留2位小数点
        /// </summary>
        public string AppSizeDescription
        {
            get {
                // Same byte-to-megabyte conversion with two decimals and an "M" suffix, so
                // 1,500,000 bytes gives "1.43M".
                return Math.Round(appSize / 1024 / 1024, 2).ToString() + "M";
            }
        }

        /// <summary>
        /// 文件图标
        /// </summary>
        public ImageSource Icon { get; set; }

        /// <summary>
        /// @版本
        /// </summary>
        [Xml("AppVersion")]
        public string AppVersion { get; set; }

        /// <summary>
        /// @厂商ID
        /// </summary>
        [Xml("PublisherId")]
        public string AppPublisherId { get; set; }

        /// <summary>
        /// @厂商
        /// </summary>
        [Xml("PublisherName")]
        public string AppPublisher { get; set; }

        /// <summary>
        /// @类型
        /// </summary>
        [Xml("AppGenre")]
        public string AppGenre { get; set; }

        /// <summary>
        /// @状态
        /// </summary>
        [Xml("AppState")]
        public string AppState { get; set; }

        /// <summary>
        /// 相关关键词
        /// </summary>
        [Xml("RelatedKeyword")]
        public string RelatedKeyword { get; set; }

        /// <summary>
        /// @视频Url
        /// </summary>
        [Xml("VideoUrl")]
        public string VideoUrl { get; set; }

        /// <summary>
        /// @市场Url
        /// </summary>
        [Xml("ZuneUrl")]
        public string ZuneUrl { get; set; }

        /// <summary>
        /// 收藏夹
        /// </summary>
        [Xml("FavouriteCount")]
        public string FavouriteCount { get; set; }

        /// <summary>
        /// 被顶数目
        /// </summary>
        [Xml("CommendCount")]
        public string CommendCount { get; set; }

        /// <summary>
        /// 被踩数目
        /// </summary>
        [Xml("UncommendCount")]
        public string UncommendCount { get; set; }

        /// <summary>
        /// 评论数目
        /// </summary>
        [Xml("CommentCount")]
        public string CommentCount { get; set; }

        int downCount;
        /// <summary>
        /// 被下载数目
        /// </summary>
        [Xml("DownCount")]
        public string DownCount
        {
            get { return (15 * downCount).ToString(); }
            set { downCount = Convert.ToInt32(value); }
        }

        /// <summary>
        /// 被浏览数目
        /// </summary>
        [Xml("ViewCount")]
        public string ViewCount { get; set; }

        /// <summary>
        /// @供应商ID
        /// </summary>
        [Xml("VendorId")]
        public string VendorId { get; set; }

        /// <summary>
        /// 编辑精选应用排序Key
        /// </summary>
        [Xml("SortNumber")]
        public string SortNumber { get; set; }

        string editTime;
        /// <summary>
        /// 编辑时间
        /// </summary>
        [Xml("EditTime")]
        public string EditTime
        {
            get 
            {
                // Keeps only the text before the first space, so a value of the form "X Y" is
                // shown as "X"; empty or null gives "".
                if (!string.IsNullOrEmpty(editTime))
                {
                    return this.editTime.Split(' ')[0];
                }
                return "";
            }
            set 
            {
                editTime = value;
                // Raises the change notification on set, although the loader also raises it for
                // every attributed property.
                RaisePropertyChanged("EditTime");
            }
        }

        string addTime;
        /// <summary>
        /// 上架时间
        /// </summary>
        [Xml("AddTime")]
        public string AddTime
        {
            get { 

                // Same first-space truncation as EditTime, returning "" for empty or null.
                if (!string.IsNullOrEmpty(addTime))
                {
                    return this.addTime.Split(' ')[0];
                }
                return "";
            }
            set {
                addTime = value;
                RaisePropertyChanged("AddTime");
            }
        }

        /// <summary>
        /// 当前分类枚举表示
        /// </summary>
        [Xml("CategoryEnAbbr")]
        public string CategoryEnAbbr { get; set; }

        /// <summary>
        /// Screenshot URLs; the completion handler replaces the list after LoadApplicationInfo
        /// clears it.
        /// </summary>
        public List<string> Screen { get; set; }

        /// <summary>
        /// Raised without a null check once loading finishes, so a handler must be attached before
        /// LoadApplicationInfo is called.
        /// </summary>
        public event EventHandler OnDataLoaded;
        #endregion

        public List<Comment> Comments { get; set; }
        public List<AppVersion> Versions { get; set; }

        public AppInfoViewModel()
        {
            Versions = new List<AppVersion>();
        }

        /// <summary>
        /// Only starts the request; results arrive in downloader_DownloadStringCompleted on the
        /// WebClient's completion callback.
        /// </summary>
        public void LoadApplicationInfo(string appId)
        {

            // Creates the list on first use and empties it, so the view does not see stale
            // screenshots while the new request runs.
            if (this.Screen == null)
            {
                this.Screen = new List<string>();
            }
            this.Screen.Clear();

            WebClient client = new WebClient();
            client.DownloadStringCompleted+=new DownloadStringCompletedEventHandler(downloader_DownloadStringCompleted);
            client.DownloadStringAsync(new Uri("http://wp.appstore.example/api/appview.aspx?id="+appId));
        }

        /// <summary>
        /// Parses the application XML and fills this object. On a download error it reports through
        /// ExceptionHelper and returns without raising OnDataLoaded.
        /// </summary>
        private void downloader_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                ExceptionHelper.ProcessException(e.Error);
                return;
            }
            string xmlstr = e.Result;
            // A line break before the XML declaration would make XDocument.Load reject the text,
            // since the declaration must be at the very start, so it is removed first.
            if (xmlstr.StartsWith("\r\n"))
            {
                xmlstr = xmlstr.Replace("\r\n<?xml", "<?xml"); 
            }
            using (TextReader sr = new StringReader(xmlstr))
            {
                XDocument doc = XDocument.Load(sr);
                XElement root = doc.Root;

                // DeclaredOnly limits the scan to properties of this class, not those inherited
                // from ViewModelBase.
                var props = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                XmlAttribute attr;

                foreach (PropertyInfo prop in props)
                {
                    attr = Attribute.GetCustomAttribute(prop, typeof(XmlAttribute)) as XmlAttribute;

                    if (attr != null)
                    {
                        // Values go through the property setters, so the conversions above
                        // (rating, price, size, times) apply during loading. Every attributed
                        // property needs a matching child element under the root.
                        prop.SetValue(this, root.Element(attr.XmlName).Value, null);
                        RaisePropertyChanged(prop.Name);
                    }
                }

                // Screenshots load when the "LoadAppSnipe" setting is unset or true; only an
                // explicit false yields an empty list.
                if(IsolatedStorageSettingsHelper.GetValue("LoadAppSnipe") == null || (IsolatedStorageSettingsHelper.GetValue("LoadAppSnipe") != null && Convert.ToBoolean(IsolatedStorageSettingsHelper.GetValue("LoadAppSnipe"))))
                {
                    // Unlike AppIconPath, this tests for "http" anywhere in the value, and
                    // prefixes the base address only when it is absent.
                    this.Screen =
                        (from c in root.Descendants("ScreenPath")
                        select (c.Value.Contains("http") ? "" : "http://wp.appstore.example") + c.Value).ToList();
                }
                else
                {
                    this.Screen = new List<string>();
                }
                RaisePropertyChanged("Screen");

                // Each Item under the Version element must carry all four child elements used
                // here.
                Versions = (from c in root.Element("Version").Elements("Item")
                            select new AppVersion()
                            {
                                VersionId = c.Element("VersionId").Value,
                                VersionDescription = c.Element("VersionDescription").Value,
                                VersionName = c.Element("VersionName").Value,
                                UpdateTime=c.Element("UpdateTime").Value
                            }).ToList();

                RaisePropertyChanged("Versions");

                // The downloader is created once per view model with the AppId loaded just above,
                // and later loads reuse it. Its completion is forwarded through
                // CommentDownloadCompleted.
                if (commentDownloader == null)
                {
                    commentDownloader = new CommentDownloader(this.AppId);
                    commentDownloader.OnDataDownloaded += new EventHandler(commentDownloader_OnDataDownloaded);
                }

                // Raised last, after Screen, Versions and the comment downloader are ready,
                // because the view's handler uses all three.
                OnDataLoaded(null, EventArgs.Empty);
            }
        }

        CommentDownloader commentDownloader;
        /// <summary>
        /// Passes the downloader's sender through unchanged; the view reads that sender as the list
        /// of comments.
        /// </summary>
        void commentDownloader_OnDataDownloaded(object sender, EventArgs e)
        {
            if (EventHelper.EventExist(CommentDownloadCompleted))
            {
                CommentDownloadCompleted(sender, EventArgs.Empty);
            }

        }

        public event EventHandler CommentDownloadCompleted;

        int commentCurrentPage = 0;
        /// <summary>
        /// When the "LoadAppComment" setting is explicitly false, it raises
        /// CommentDownloadCompleted with a null sender so the view can end its loading state, and
        /// downloads nothing. Otherwise page 1 is requested for a first-page load, or the page
        /// number is advanced by one.
        /// </summary>
        public void LoadComments(bool isFirstPage = false)
        {
            if (IsolatedStorageSettingsHelper.GetValue("LoadAppComment") != null && !Convert.ToBoolean(IsolatedStorageSettingsHelper.GetValue("LoadAppComment")))
            {

                if (EventHelper.EventExist(CommentDownloadCompleted))
                {
                    CommentDownloadCompleted(null, EventArgs.Empty);
                }
                return;
            }

            if (!isFirstPage)
            {
                commentDownloader.Page++;
            }
            else
            {
                commentDownloader.Page = 1;
            }
            commentDownloader.DownloadCommentListAsync();
        }

        /// <summary>
        /// Delegates to the comment downloader, so it needs OnDataLoaded to have run first.
        /// </summary>
        public bool NextPageCommentExist()
        {
            return commentDownloader.ExistNextPage();
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
