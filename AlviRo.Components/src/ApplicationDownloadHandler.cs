using System;
using Microsoft.Phone.Tasks;
using System.Windows;
using System.Text.RegularExpressions;

namespace AlviRo.Components
{
    public class ApplicationDownloadHandler
    {

        private String url;
        public ApplicationDownloadHandler(String url)
        {
            // The url is stored unchecked; ProcessDownload checks it for null or empty before use.
            this.url = url;
        }

        public void ProcessDownload()
        {
            if (string.IsNullOrEmpty(url))
            {
                MessageBox.Show("下载信息为空!");
                return;
            }
            if (url.StartsWith("zune://"))
            {
                GoZuneDownload(url);
            }
          
        }

        public static void ProcessZuneDownload(string url)
        {
            GoZuneDownload(url);
        }

        static private void GoZuneDownload(string url)
        {


            MarketplaceDetailTask detail = new MarketplaceDetailTask();
            detail.ContentType = MarketplaceContentType.Applications;

            // Captures the appid query value, case-insensitively, e.g. "...?appid=abc&x=1" gives
            // "abc".
            Regex re = new Regex("appid=([^&=]*)?", RegexOptions.IgnoreCase);
            Match ma = re.Match(url);
            if (!ma.Success)
            {
                MessageBox.Show("没有取得zune下载地址信息");
                return;
            }
            detail.ContentIdentifier = ma.Groups[1].Value;

            detail.Show();
        }


        /// <summary>
        /// Opens the browser only when useWebDisk is true; false does nothing.
        /// </summary>
        public static void ProcessDownload(string url, bool useWebDisk = true)
        {
            if (useWebDisk == true)
            {

                WebBrowserTask webBrowserTask = new WebBrowserTask();
                webBrowserTask.URL = url;
                webBrowserTask.Show();
            }
        }
     }
}
