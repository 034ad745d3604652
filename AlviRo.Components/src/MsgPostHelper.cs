using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace AlviRo.Components
{
    /// <summary>
    /// One POST per call; each call's msg is handed to its own request stream callback, so a
    /// second PostMsg before that callback does not replace the first one's data.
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
            request.BeginGetRequestStream(new AsyncCallback(asyncRes => ContinueGettingResponse(asyncRes, msg)), request);
        }


        private void ContinueGettingResponse(IAsyncResult asyncRes, List<KeyValuePair<string, string>> msg)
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
            // must switch to the UI thread themselves. An error status or a failed network hands
            // on an empty text.
            var responseText = string.Empty;
            try
            {
                using (var response = (HttpWebResponse)request.EndGetResponse(asyncRes))
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    responseText = sr.ReadToEnd();
                }
            }
            catch (WebException)
            {
            }

            if (EventHelper.EventExist(OnCallBack))
            {
                OnCallBack(responseText, EventArgs.Empty);
            }
        }
    }
}
