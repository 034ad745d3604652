/*
 * Reports exceptions. A network failure shows one message box, and every exception is posted to a
 * remote error endpoint together with the device id. UrlEncode prepares the message and stack text
 * for that post.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Text;

namespace AlviRo.Components
{
    public class ExceptionHelper
    {
        /// <summary>
        /// Static, so only the first WebException in the process shows the box; later ones are only
        /// posted.
        /// </summary>
        private static bool webErrorHandled = false;
        public static void ProcessException(Exception ex)
        {
            if (ex is WebException)
            {
                if (!webErrorHandled)
                {
                    MessageBox.Show("无法连接到网络，请稍候再试!");
                    webErrorHandled = true;
                }

            }
            NetHelper netHelper = new NetHelper();
            List<KeyValuePair<string, string>> p = new List<KeyValuePair<string, string>>();

            p.Add(new KeyValuePair<string, string>("a", "add"));
            p.Add(new KeyValuePair<string, string>("f", "client"));
            // Message and stack trace are joined without a separator, then percent-encoded.
            p.Add(new KeyValuePair<string, string>("em", UrlEncode(ex.Message + ex.StackTrace)));
            p.Add(new KeyValuePair<string, string>("dc", UserDeviceInfo.GetDeviceUniqueId()));
            netHelper.BeginRequest("http://wp.appmarket.example/api/ErrorMessage.aspx", p, null);
        }

        public static string UrlEncode(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;



            // Encodes byte by byte over UTF-8: letters, digits and "-_.~" pass through, and every
            // other byte becomes %XX in upper-case hex. For example, "a é" gives "a%20%C3%A9".
            // Null or empty input gives "".
            StringBuilder result = new StringBuilder(text.Length);

            byte[] bytes = Encoding.UTF8.GetBytes(text);
            foreach (byte b in bytes)
            {
                var c = (char)b;
                if ((('0' <= c) && (c <= '9')) ||
                    (('a' <= c) && (c <= 'z')) ||
                    (('A' <= c) && (c <= 'Z')) ||
                    ("-_.~".IndexOf(c) != -1))
                {
                    result.Append(c);
                }
                else
                {
                    result.Append('%' + Convert.ToString(c, 16).ToUpper().PadLeft(2, '0'));
                }
            }

            return result.ToString();
        }
    }
}
