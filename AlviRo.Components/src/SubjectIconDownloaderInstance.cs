/*
 * Queues Subject items and hands them one at a time to an ImageDownloader, starting the next each
 * time ImageDownloaded fires. A stored LoadAppIcon of false halts the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using AlviRo.Model;
using System.IO.IsolatedStorage;


namespace AlviRo.Components
{
    public class SubjectIconDownloaderInstance
    {
       List<Subject> lists=new List<Subject>();
       ImageDownloader downloader=new ImageDownloader();
       IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        public SubjectIconDownloaderInstance()
        {
            downloader.ImageDownloaded+=new System.EventHandler(downloader_ImageDownloaded);
        }

        public void AddNeedDownload(List<Subject> infos)
        {
            lists.AddRange(infos);
            ProcessDownload();
        }

        private void ProcessDownload()
        {
            // Only a stored false stops downloads; a missing setting lets them run.
            if (settings.Contains("LoadAppIcon") && !System.Convert.ToBoolean(settings["LoadAppIcon"])) return;

            // Starts nothing while the downloader is busy or the queue is empty.
            if (!downloader.Completed || lists.Count == 0) return;

            // Items are taken in the order they were added.
            Subject subject=lists[0];
            lists.RemoveAt(0);
            downloader.ProcessDownload(subject);
        }

        void downloader_ImageDownloaded(object sender, System.EventArgs e)
        {
            downloader.Completed = true;
            ProcessDownload();
        }

        public void Clear()
        {
            // Drops queued items and stops the current download.
            lists.Clear();
            downloader.StopDownload();
        }
    }
}
