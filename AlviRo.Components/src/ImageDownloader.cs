/*
 * Loads one icon image for an application or a subject. It reads the image from isolated storage
 * when a copy exists, and otherwise downloads it and writes it there. Completed is false while a
 * load is in progress, and ImageDownloaded is raised with a null sender when a load ends, whether
 * the stored copy was used or a download finished or failed. One instance can be reused: each
 * ProcessDownload overload swaps which object the icon belongs to, and that choice also decides
 * the storage file name.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using AlviRo.Model;

namespace AlviRo.Components
{
    public class ImageDownloader
    {
        #region Property

        /// <summary>
        /// True when at least one handler is attached to ImageDownloaded.
        /// </summary>
        public bool ImageLoadedCompletedAttached
        {
            get
            {
                return EventHelper.EventExist(OnCompleted);
            }
        }

        #endregion

        /// <summary>
        /// Either an absolute http address or a path relative to the server root; the two forms are
        /// handled differently throughout.
        /// </summary>
        string picPath = string.Empty;
        WebClient downloader = new WebClient();
        private EventHandler OnCompleted;
        private ApplicationInfo app;
         private Subject subject;

        public event EventHandler ImageDownloaded
        {
            add
            {
                OnCompleted += value;
            }
            remove
            {
                OnCompleted -= value;
            }
        }

        /// <summary>
        /// Starts true. ApplicationIconLoaderInstance checks it before handing over the next entry.
        /// </summary>
        public bool Completed { get; set; }

        public ImageDownloader(ApplicationInfo app)
            : this()
        {
            this.app = app;
            picPath = app.AppIconPath;
        }


        public ImageDownloader()
        {
            Completed = true;
        }
        
        public ImageDownloader(Subject subject)
            : this()
        {
            this.subject = subject;
            picPath = subject.SubjectIconPath;
        }
        /// <summary>
        /// Clears subject so GetIconCachePath names the file after the application, not after a
        /// subject left from an earlier call.
        /// </summary>
        public void ProcessDownload(ApplicationInfo app)
        {
            this.app = app;
            this.subject = null;
            picPath = app.AppIconPath;
            ProcessDownload();
        }

        public void ProcessDownload(Subject subject)
        {
            this.subject = subject;
            this.app = null;
            picPath = subject.SubjectIconPath;
            ProcessDownload();
        }

        /// <summary>
        /// Works out the storage path first. A relative path such as "/Icons/a.png" is checked as
        /// "Icons/a.png", and an http path is checked under the name from GetIconCachePath. When
        /// that file exists, the event fires before this method returns. Otherwise a new WebClient
        /// replaces the previous one and the request goes out, with a relative path prefixed by the
        /// server host.
        /// </summary>
        public void ProcessDownload()
        {
            Completed = false;
            var iconPath = picPath;
            if (!picPath.StartsWith("http"))
            {
                iconPath = iconPath.StartsWith("/") ? iconPath.Substring(1, iconPath.Length - 1) : iconPath;
            }
            else
            {
                iconPath = GetIconCachePath();
            }
            if (IsolatedStorageFileHelper.FileExists(iconPath))
            {
                BitmapImage image = null;
                image = ImageHolder.GetLoadedImage(this.picPath);
                if (image == null)
                {
                    using (Stream stream = new IsolatedStorageFileStream(iconPath, FileMode.Open, IsolatedStorageFile.GetUserStoreForApplication()))
                    {
                        image = new BitmapImage();
                        image.SetSource(stream);
                    }
                }
               
                Completed = true;
                if (EventHelper.EventExist(OnCompleted))
                {
                    OnCompleted(null, EventArgs.Empty);
                }
                return;
            }

            downloader = null;
            downloader = new WebClient();
            downloader.OpenReadCompleted += new OpenReadCompletedEventHandler(downloader_OpenReadCompleted);

            downloader.OpenReadAsync(new Uri((picPath.StartsWith("http") ? "" : "http://wp.appmarket.example") + this.picPath, UriKind.Absolute));
        }

        /// <summary>
        /// Any error reported by the request skips the write, and any exception while writing or
        /// decoding is swallowed. Completed and the event are still set and raised, so a queue
        /// waiting on this instance moves on.
        /// </summary>
        private void downloader_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Error == null)
            {

                try
                {
                    using (var Store = IsolatedStorageFile.GetUserStoreForApplication())
                    using (var stream = e.Result)
                    {
                        var cachePath = GetIconCachePath();

                        IsolatedStorageFileHelper.CreateDirectory(cachePath,true);
                        using (var fileIntoIsolatedStorage = new IsolatedStorageFileStream(cachePath, FileMode.Create, Store))
                        {
                            var bytes = new byte[e.Result.Length];
                            e.Result.Read(bytes, 0, bytes.Length);
                            fileIntoIsolatedStorage.Write(bytes, 0, bytes.Length);
                            fileIntoIsolatedStorage.Flush();
                            // Position is reset after the bytes are copied to the file, so the
                            // same stream can then be decoded into a BitmapImage.
                            stream.Position = 0;
                            BitmapImage bi = new BitmapImage();
                            bi.SetSource(stream);

                        }
                    }
                }
                catch (Exception)
                {
                }

            }
            Completed = true;
            if (EventHelper.EventExist(OnCompleted))
            {
                OnCompleted(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Cancels whichever WebClient the latest ProcessDownload created.
        /// </summary>
        public void StopDownload()
        {
            this.downloader.CancelAsync();
        }

        /// <summary>
        /// For an http picPath, builds "Icon/Unknow/" plus the id and a suffix. For example,
        /// application id "42" gives "Icon/Unknow/42_app.png" and subject id "7" gives
        /// "Icon/Unknow/7_subject.png"; with neither set, only the folder is returned. Any other
        /// picPath is returned unchanged.
        /// </summary>
        public string GetIconCachePath()
        {
            string picIsoPath = string.Empty;
            if (this.picPath.StartsWith("http"))
            {
                picIsoPath = "Icon/Unknow/";
                if (this.app != null)
                {
                    picIsoPath = picIsoPath + this.app.AppId + "_app.png";
                }
                if (this.subject != null)
                {
                    picIsoPath = picIsoPath + this.subject.SubjectId + "_subject.png";
                }
            }
            else
            {
                picIsoPath = this.picPath;
            }
            return picIsoPath;
        }
    }
}
