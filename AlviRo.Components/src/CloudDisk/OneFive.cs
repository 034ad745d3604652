/*
 * Turns a share page into a download address in one or two HTTP requests and reports it through
 * the Success event. Process requests the page. nh_CallBack either takes a quoted xap link from
 * the page or, if the page holds an ajax call, requests that URL on 115.com. nhJson_CallBack then
 * reads the address from that reply.
 */
using System;
using System.Windows;

namespace AlviRo.Components.CloudDisk
{
    /// <summary>
    /// 115
    /// </summary>
    public class OneFive
    {
        #region 事件定义
        /// <summary>
        /// 解析
        /// </summary>
        public event EventHandler Success;
        #endregion

        /// <summary>
        /// 取消
        /// </summary>
        public bool Cancle = false;
        /// <summary>
        /// 下载
        /// </summary>
        public string DownloadUrl;
        
        /// <summary>
        /// 解析
        /// </summary>
        /// <param name="url">115共享链接</param>
        public void Process(string url)
        {
            NetHelper nh = new NetHelper();
            nh.CallBack += new EventHandler(nh_CallBack);
            nh.BeginRequest(url, null, null);
        }
        //解析页面
        void nh_CallBack(object sender, EventArgs e)
        {
            // Each callback checks this first, so setting Cancle drops a response and stops any
            // further request.
            if (Cancle)
            {
                return;
            }
            NetHelper nh = sender as NetHelper;
            if (nh == null)
            {
                return;
            }
            // Group 1 captures the text after the ajax call's url:, which contains no comma and
            // must be followed by a quote.
            string[] urls = AlviRo.Components.RegHelper.GetMatch(nh.Result, "ajax\\({.*?url:\\s*\"?([^,]*)\"", 1);
            if (urls.Length == 0)
            {
                string[] url = AlviRo.Components.RegHelper.GetMatch(nh.Result, "\"(http://[^\"]*?xap[^\"]*?)\"", 1);
                if (url.Length > 0)
                {
                    DownloadUrl = url[0];
                }
                // Success is raised on this branch even when no xap link matched, so DownloadUrl
                // keeps its previous value.
                if (EventHelper.EventExist(Success))
                {
                    Success(this, System.EventArgs.Empty);
                }
                return;
            }
            string jsonUrl = "http://115.com" + urls[0];
            NetHelper nhJson = new NetHelper();
            nhJson.CallBack += new EventHandler(nhJson_CallBack);
            nhJson.BeginRequest(jsonUrl, null, null);
        }

        void nhJson_CallBack(object sender, EventArgs e)
        {
            if (Cancle)
            {
                return;
            }
            NetHelper nh = sender as NetHelper;
            if (nh == null)
            {
                return;
            }
            string[] urls = AlviRo.Components.RegHelper.GetMatch(nh.Result, "\"url\":\"([^\"]*)\"", 1);
            if (urls.Length > 0)
            {
                DownloadUrl = urls[0].Replace("\\", "");
                if (EventHelper.EventExist(Success))
                {
                    Success(this, System.EventArgs.Empty);
                }
            }
        }
    }
}
