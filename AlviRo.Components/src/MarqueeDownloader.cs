using System;
using System.Collections.Generic;
using System.Net;
using AlviRo.Model;
using System.Windows.Media.Imaging;

namespace AlviRo.Components
{
    public class MarqueeDownloader
    {
        private List<Marquee> lists = new List<Marquee>();

        private int alreadyDownloaded = 0;
        private WebClient wc;
        private EventHandler OnCompleted;

        public event EventHandler DownloadCompleted
        {
            add { OnCompleted += value; }
            remove { OnCompleted -= value; }
        }

        /// <summary>
        /// Passing a list starts a new run with a fresh WebClient; calling with no list continues
        /// with the next picture. Pictures load one after another.
        /// </summary>
        public void ProcessDownload(List<Marquee> list = null)
        {
            if (list != null)
            {
                this.lists = list;
                this.alreadyDownloaded = 0;
                this.wc = new WebClient();
                this.wc.OpenReadCompleted += wc_OpenReadCompleted;
            }
            if (lists.Count > alreadyDownloaded)
            {
                wc.OpenReadAsync(new Uri("http://wp.appmarket.example" + lists[alreadyDownloaded].picPath, UriKind.Absolute));
            }
            else
            {
                // An empty list fires completion at once; with no subscriber attached this call
                // throws.
                OnCompleted(null, EventArgs.Empty);
            }

        }



        private void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // A run cancelled by Clear stops here: the index is not advanced and completion
                // is not raised.
                return;
            }

            {

                try
                {
                    // A failed download makes e.Result throw, so that picture is passed over
                    // like one that cannot be decoded.
                    using (var stream = e.Result)
                    {
                        BitmapImage bi = new BitmapImage();
                        bi.SetSource(stream);
                        lists[alreadyDownloaded].Pic = bi;
                    }

                }
                catch (Exception)
                {
                }
                finally
                {
                    // The index advances even when the picture fails to download or be decoded, so
                    // a bad image leaves Pic unset but does not stall the rest.
                    alreadyDownloaded++;
                }

                if (lists.Count == alreadyDownloaded)
                {
                    OnCompleted(null, EventArgs.Empty);
                }
                else
                {
                    this.ProcessDownload();
                }
            }

        }

        public void Clear()
        {
            // Throws if ProcessDownload was never given a list, since wc is created only then.
            this.wc.CancelAsync();
            this.lists.Clear();
            this.alreadyDownloaded = 0;
        }

    }
}
