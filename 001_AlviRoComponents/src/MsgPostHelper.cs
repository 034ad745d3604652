using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace AlviRo.Components
{
    /// <summary>
    /// One POST per call; msg is kept in a field for the request stream callback, so a second
    /// PostMsg before that callback replaces the data.
    /// </summary>
    public class MsgPostHelper
    {
        private List<KeyValuePair<string, string>> msg;
        public CookieContainer Cookie = new CookieContainer();
        private EventHandler OnCallBack;

        public event EventHandler CallBack
        {
            add
            {
                OnCallBack += value;
            }
            remove
            {
                OnCallBack -= value;
            }
        }

        /// <summary>
        /// 两个参数，第一个为请求地址，第二个是post数据
        /// </summary>
        /// <param name="url"></param>
        /// <param name="msg"></param>
        public void PostMsg(string url, List<KeyValuePair<string, string>> msg)
        {
            this.msg = msg;

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = Cookie;
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            request.BeginGetRequestStream(new AsyncCallback(ContinueGettingResponse), request);
        }


        private void ContinueGettingResponse(IAsyncResult asyncRes)
        {
           
            var request = (HttpWebRequest)asyncRes.AsyncState;
            // The body is written as UTF-16 while declared as url-encoded form data; the server
            // must read it that way.
            var reqStream = new StreamWriter(request.EndGetRequestStream(asyncRes), Encoding.Unicode);//使用Unicode
           
            foreach (var item in msg)
            {
                // Every pair ends with "&", so the body has a trailing "&"; keys are written as
                // given without encoding.
                reqStream.Write(item.Key + "=" + HttpUtility.UrlEncode(item.Value) + "&");
            }
            reqStream.Close();

            // Launch the web request.
            request.BeginGetResponse(new AsyncCallback(RetriveResponseAsync), request);
        }

        private void RetriveResponseAsync(IAsyncResult asyncRes)
        {
            var request = (HttpWebRequest)asyncRes.AsyncState;
            // Runs on a background thread; subscribers receive the response text as sender and
            // must switch to the UI thread themselves.
            var response = (HttpWebResponse)request.EndGetResponse(asyncRes);
            var sr = new StreamReader(response.GetResponseStream());
            var s = sr.ReadToEnd();

            if (EventHelper.EventExist(OnCallBack))
            {
                OnCallBack(s, EventArgs.Empty);
            }
        }
    }
}
