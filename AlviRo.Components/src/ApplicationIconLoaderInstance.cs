/*
 * Queues application entries whose icons need fetching and feeds them one at a time to a single
 * ImageDownloader. The next entry starts only after the previous one raises ImageDownloaded. The
 * "LoadAppIcon" setting, when present and false, pauses the queue without emptying it.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using AlviRo.Model;
using System.Windows.Threading;

namespace AlviRo.Components
{
    public class ApplicationIconLoaderInstance
    {
        private ImageDownloader downloader;

        private List<ApplicationInfo> lists = new List<ApplicationInfo>();
        private IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        public ApplicationIconLoaderInstance()
        {
            this.downloader = new ImageDownloader();
            this.downloader.ImageDownloaded += new EventHandler(downloader_ImageDownloaded);
        }

        public void AddNeedDownload(List<ApplicationInfo> infos)
        {
            this.lists.AddRange(infos);

            this.ProcessDownload();
        }

        private void ProcessDownload()
        {
            if (settings.Contains("LoadAppIcon") && !Convert.ToBoolean(settings["LoadAppIcon"]))
            {
                return;
            }
            // Completed is false while a download runs, so a call arriving mid-download only
            // queues, and the completion handler restarts the chain. When the icon is already
            // stored, the event fires before downloader.ProcessDownload returns, so the next entry
            // starts within the same call stack.
            if (!downloader.Completed || lists.Count == 0)
                return;
            var app = this.lists[0];
            this.lists.RemoveAt(0);
            this.downloader.ProcessDownload(app);
        }

        private void downloader_ImageDownloaded(object sender, EventArgs e)
        {
            this.downloader.Completed = true;
            this.ProcessDownload();
        }

        public void Clear()
        {
            this.lists.Clear();
            // The cancelled request still ends in ImageDownloaded, which finds the queue empty and
            // stops.
            this.downloader.StopDownload();
        }
    }
}
