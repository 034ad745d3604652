/*
 * Sends a GET to an absolute URL without waiting, and never reads the response.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace AlviRo.Components
{
   public class RequestProcesser
    {
       public static void Request(string url)
       {
           WebClient web = new WebClient();
           // A relative url makes the Uri constructor throw.
           web.DownloadStringAsync(new Uri(url, UriKind.Absolute));
       }
    }
}
