/*
 * Keeps the search filters and page number for an app list query, downloads that page as XML and
 * raises OnDataDownloaded with the parsed ApplicationInfo items. DownloadApplicationInfoListAsync
 * formats the filters into a query string. The completion handler reads the total row count into
 * recordCount and builds one ApplicationInfo per Item element. ExistNextPage then compares that
 * count with the current page at ten rows per page. Changing CategoryEnAbbr or Sort sends the
 * query back to page 1, while the other filters leave Page as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Net;
using System.IO;
using AlviRo.Model;

namespace AlviRo.Components
{
    public class ApplicationInfoListDownloader
    {
     

        private string categoryEnAbbr;
        /// <summary>
        /// Assigning a category, even the same one, resets Page to 1, so a new listing starts from
        /// its first page.
        /// </summary>
        public string CategoryEnAbbr 
        {
            get
            {
                return categoryEnAbbr;
            }
            set
            {
                categoryEnAbbr = value;
                this.Page = 1;
            }
        }

        public string KeyWords { get; set; }
       
        public string AppPrice { get; set; }
       
        public string AppLanguage { get; set; }

        private string sort;

        /// <summary>
        /// Like CategoryEnAbbr, a new sort order resets Page to 1.
        /// </summary>
        public string Sort 
        {
            get { return sort; }
            set
            {
                sort = value;
                this.Page = 1;
            }
        }
        /// <summary>
        /// One-based page number, sent as the page parameter and read by ExistNextPage.
        /// </summary>
        public int Page { get; set; }


        /// <summary>
        /// Total row count from the last successful response, zero until one arrives.
        /// </summary>
        private int recordCount;
        /// <summary>
        /// Handlers get the List&lt;ApplicationInfo&gt; as the sender argument, not this object.
        /// </summary>
        public event EventHandler OnDataDownloaded;

        public ApplicationInfoListDownloader()
        {
            this.AppPrice = null;
            this.Page = 1;
        }

        public void DownloadApplicationInfoListAsync()
        {
            WebClient client = new WebClient();

            // Null filters format as empty values, e.g. a null AppPrice gives "p="; the keywords
            // are escaped, so "&", "#" or spaces in them stay part of the search.
            string urlString = string.Format("http://wp.appstore.example/api/applist.aspx?c={0}&s={1}&p={2}&l={3}&o={4}&page={5}",
                this.CategoryEnAbbr, HttpUtility.UrlEncode(this.KeyWords), this.AppPrice, this.AppLanguage, this.Sort,this.Page.ToString());

            // Each call makes its own WebClient, so calls that overlap each raise OnDataDownloaded
            // when done.
            client.DownloadStringAsync(new Uri(urlString));
            client.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
        }

        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // On error, handlers still get an empty list, and recordCount keeps its previous
            // value.
            if (e.Error != null)
            {
                ExceptionHelper.ProcessException(e.Error);

                if (EventHelper.EventExist(OnDataDownloaded))
                {
                    OnDataDownloaded(new List<ApplicationInfo>(), EventArgs.Empty);
                }
                return;
            }

            using (var reader = new StringReader(e.Result))
            {
                XDocument doc = XDocument.Load(reader);
                XElement xele = doc.Root;

                // RowNumber must be present and numeric, or this line throws and no event is
                // raised.
                recordCount = System.Convert.ToInt32(xele.Element("RowNumber").Value);

                // The query is deferred, so items are built only by ToList below, where a missing
                // child or a non-numeric AppSize or DownCount throws.
                var applicationInfoList = from item in xele.Elements("Item")
                                          select new ApplicationInfo()
                                          {
                                              AppId = item.Element("AppId").Value,
                                              AppName = item.Element("AppName").Value,
                                              AppEnName = item.Element("AppEnName").Value,
                                              AppIconPath = item.Element("AppIconPath").Value,
                                              CategoryId = item.Element("CategoryId").Value,
                                              CategoryName = item.Element("CategoryName").Value,
                                              AppRating = item.Element("AppRating").Value,
                                              AppPrice = item.Element("AppPrice").Value,
                                              AppSize = System.Convert.ToInt32(item.Element("AppSize").Value),
                                              EditTime = item.Element("EditTime").Value,
                                              AddTime = item.Element("AddTime").Value,
                                              DownCount = System.Convert.ToInt32(item.Element("DownCount").Value),
                                              ZuneUrl = item.Element("ZuneUrl").Value
                                          };

                if (EventHelper.EventExist(OnDataDownloaded))
                {
                    OnDataDownloaded(applicationInfoList.ToList(), EventArgs.Empty);
                }
            }
        }


        /// <summary>
        /// With recordCount 25, page 2 gives 25 &gt; 20, which is true, and page 3 gives 25 &gt;
        /// 30, which is false. Before any response, recordCount is 0, so this is false.
        /// </summary>
        public bool ExistNextPage()
        {
            return (recordCount > 10 * Page);
        }

    }
}
