/*
 * Fetches one page of comments for an application id as XML, turns each Item element into a
 * Comment, and hands the list to OnDataDownloaded subscribers as the event sender. The caller sets
 * Page before each DownloadCommentListAsync call, then uses ExistNextPage afterwards to decide
 * whether to ask for another page. A failed request is reported through ExceptionHelper and still
 * raises the event, with an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using AlviRo.Model;

namespace AlviRo.Components
{
    public class CommentDownloader
    {
        private string id;

        /// <summary>
        /// One-based page number sent with each request. It starts at 1 and is not changed inside
        /// this class.
        /// </summary>
        public int Page { get; set; }

        public CommentDownloader(string id)
        {
            this.id = id;
            Page = 1;
        }

        private EventHandler OnCompleted;

        public event EventHandler OnDataDownloaded
        {
            add { OnCompleted += value; }
            remove { OnCompleted -= value; }
        }

        public void DownloadCommentListAsync()
        {
            WebClient wc = new WebClient();
            // A random double is appended after o=, so two requests for the same id and page still
            // use different URLs. The id and page arguments fill {0} and {1}.
            string url = string.Format("http://wp.appmarket.example/api/commentlist.aspx?id={0}&page={1}&o=" + new Random().NextDouble().ToString(),id, Page.ToString());


            wc.DownloadStringAsync(new Uri(url, UriKind.Absolute));
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(client_DownloadStringCompleted);
        }

        private bool isNextPageExist = false;

        /// <summary>
        /// A failed request leaves isNextPageExist as it was. Every Item must carry all eight child
        /// elements; if one is missing, Element returns null and .Value throws.
        /// </summary>
        void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null || e.Result == null)
            {
                ExceptionHelper.ProcessException(e.Error);
                if (EventHelper.EventExist(OnCompleted))
                {
                    OnCompleted(new List<Comment>(), EventArgs.Empty);
                }
                return;
            }
          
            using (TextReader reader = new StringReader(e.Result))
            {
                XDocument doc = XDocument.Load(reader);
                XElement root = doc.Root;

                var result = root.Elements("Item").Select(c => new Comment
                {
                    CommentId = c.Element("CommentId").Value,
                    CommentContent = c.Element("CommentContent").Value,
                    AppId = c.Element("AppId").Value,
                    MemberId = c.Element("MemberId").Value,
                    MemberName = c.Element("MemberName").Value,
                    PostTime = c.Element("PostTime").Value,
                    ReplyContent = c.Element("ReplyContent").Value,
                    ReplyTime = c.Element("ReplyTime").Value
                }).ToList();
                // A page that held comments may be followed by another; an empty page ends the
                // list, so ExistNextPage reports false after it.
                if (result.Count == 0)
                {
                    isNextPageExist = false;
                }
                else
                {
                    isNextPageExist = true;
                }

                if (EventHelper.EventExist(OnCompleted))
                {
                    OnCompleted(result, EventArgs.Empty);
                }
            }
            
            
        }
        
        public bool ExistNextPage()
        {
            return this.isNextPageExist;
        }


    }
}
