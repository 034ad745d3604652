/*
 * Sends a GET request with query parameters and a cookie container kept per instance, then stores
 * the response body in Result and raises CallBack. Callers subscribe to CallBack, call
 * BeginRequest, and read Result and SuccessCookies in the handler. The cookie container persists
 * across requests on the same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;


namespace AlviRo.Components
{
    public class NetHelper
    {
        public CookieCollection SuccessCookies;

        //待用
        static string contentType = "application/x-www-form-urlencoded";
        static string accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/x-silverlight, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, application/x-ms-application, application/x-ms-xbap, application/vnd.ms-xpsdocument, application/xaml+xml, application/x-silverlight-2-b1, */*";
        static string userAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; .NET CLR 2.0.50727; .NET CLR 3.0.04506.648; .NET CLR 3.5.21022)";


        /// <summary>
        /// Shared by every request from this instance, so cookies added or received earlier are
        /// sent again.
        /// </summary>
        public CookieContainer Cookie = new CookieContainer();


        public string Result = string.Empty;
        public event EventHandler CallBack;
        public void BeginRequest(string url, List<KeyValuePair<String, String>> msg = null, CookieCollection cookie = null)
        {
            StringBuilder queryString = new StringBuilder("");
            if (msg != null)
            {
                foreach (KeyValuePair<string, string> item in msg)
                {
                    // Keys go in as they are and values are URL-encoded. Every pair, the first
                    // included, starts with "&".
                    queryString.Append("&" + item.Key + "=" + HttpUtility.UrlEncode(item.Value));
                }
            }
            string path = "";
            // A url with a '?' after its first character gets the pairs appended as they are, and
            // any other url gets "?" first. A url with no '?' and the pair a=1 therefore ends in
            // "?&a=1".
            if (url.IndexOf('?') > 0)
            {
                path = url + queryString;
            }
            else
            {
                path = url + "?" + queryString;
            }


            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(path);
            req.UserAgent = userAgent;
            req.Method = "GET";

            if (cookie != null)
            {
                // Passed cookies are added to the container for the request URI.
                this.Cookie.Add(req.RequestUri, cookie);
            }
            req.CookieContainer = this.Cookie;

            req.BeginGetResponse(RetriveResponseAsync, req);

        }
        private void RetriveResponseAsync(IAsyncResult asyncRes)
        {
            var req = asyncRes.AsyncState as HttpWebRequest;
            if (req == null)
                return;
            // A failed request (an error status, a timeout, no network) leaves Result empty, and
            // CallBack is still raised.
            try
            {
                HttpWebResponse response = (HttpWebResponse)req.EndGetResponse(asyncRes);

                // Set only on success, so a failed request keeps the previous cookies.
                SuccessCookies = response.Cookies;

                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        this.Result = reader.ReadToEnd();
                    }
                }
            }
            catch (WebException)
            {
                this.Result = string.Empty;
            }

            if (EventHelper.EventExist(CallBack))
            {
                // CallBack runs on the thread of the response callback, not necessarily the UI
                // thread, and its sender is this object.
                CallBack(this, EventArgs.Empty);
            }

        }
    }
}
