/*
 * Loads images for Image elements given through the UriSource attached property without blocking
 * the UI thread. Setting the property shows a placeholder icon and, unless the LoadAppIcon setting
 * is false, queues a request under _syncBlock and pulses the single worker thread. On each pass
 * the worker merges queued requests by Image and starts up to WorkItemQuantum of them in random
 * order. For each one it reads a cached copy from isolated storage when one exists, or else begins
 * an HTTP request. Response callbacks only queue their results, and the worker later ends them,
 * writes the body to the cache and hands decoding to the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace AlviRo.Components
{
    public static class LowProfileImageLoader
    {
        /// <summary>
        /// Setting this attached property on an Image runs OnUriSourceChanged, which starts the
        /// load.
        /// </summary>
        public static readonly DependencyProperty UriSourceProperty = DependencyProperty.RegisterAttached(
            "UriSource",
            typeof(Uri),
            typeof(LowProfileImageLoader),
            new PropertyMetadata(OnUriSourceChanged));

        /// <summary>
        /// The one worker for all images, started by the static constructor.
        /// </summary>
        private static readonly Thread _thread = new Thread(WorkerThreadProc);
        /// <summary>
        /// Filled on the UI thread by OnUriSourceChanged and emptied by the worker, both under
        /// _syncBlock.
        /// </summary>
        private static readonly Queue<PendingRequest> _pendingRequests = new Queue<PendingRequest>();
        /// <summary>
        /// Filled by HandleGetResponseResult from response callbacks and emptied by the worker,
        /// both under _syncBlock.
        /// </summary>
        private static readonly Queue<IAsyncResult> _pendingResponses = new Queue<IAsyncResult>();
        private static readonly object _syncBlock = new object();
        /// <summary>
        /// Set when the application exits; the worker leaves its loop once it sees it.
        /// </summary>
        private static bool _exiting;

        /// <summary>
        /// An optimizing factor on the main thread.  This number determines how many items the thread will handle
        /// in one "batch".  If the value is too low, performance will degrade.  Higher values can eat into the 
        /// main thread.
        /// </summary>
        private const Int32 WorkItemQuantum = 5;

        public static Uri GetUriSource(Image obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return (Uri)obj.GetValue(UriSourceProperty);
        }

        /// <summary>
        /// The value goes through the dependency property, so a change triggers OnUriSourceChanged.
        /// </summary>
        public static void SetUriSource(Image obj, Uri value)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            obj.SetValue(UriSourceProperty, value);
        }


        /// <summary>
        /// When false, a null or empty UriSource shows the placeholder icon instead of clearing the
        /// image.
        /// </summary>
        public static bool IsEnabled { get; set; }

        /// <summary>
        /// Starts the worker and hooks application exit on first use of the class.
        /// </summary>
        static LowProfileImageLoader()
        {
            _thread.Start();

            // make sure we close the thread as the app exits
            Application.Current.Exit += HandleApplicationExit;

            IsEnabled = true;
        }

        /// <summary>
        /// Sets _exiting, then wakes a waiting worker so it can break out. TryEnter waits at most
        /// 100 ms for the lock. If the worker holds the lock, no pulse is sent and the worker sees
        /// _exiting at its next loop check.
        /// </summary>
        private static void HandleApplicationExit(object sender, EventArgs e)
        {
            _exiting = true;
            if (Monitor.TryEnter(_syncBlock, 100))
            {
                Monitor.Pulse(_syncBlock);
                Monitor.Exit(_syncBlock);
            }
        }


        private static void WorkerThreadProc(object unused)
        {
            Random r = new Random();
            // Local to the worker, so they need no lock: requests not yet started and responses
            // not yet finished.
            List<PendingRequest> pending = new List<PendingRequest>();
            Queue<IAsyncResult> responses = new Queue<IAsyncResult>();

            while (!_exiting)
            {
                lock (_syncBlock)
                {
                    // Waits only when nothing is queued or left over. Wait releases _syncBlock
                    // until OnUriSourceChanged, HandleGetResponseResult or the exit handler
                    // pulses.
                    if (_pendingRequests.Count == 0 && _pendingResponses.Count == 0
                        && pending.Count == 0 && responses.Count == 0)
                    {
                        Monitor.Wait(_syncBlock);

                        if (_exiting)
                        {
                            break;
                        }
                    }

                    PendingRequest pendingRequest;
                    while (_pendingRequests.Count > 0)
                    {
                        pendingRequest = _pendingRequests.Dequeue();

                        // A newer request for an Image already pending replaces the older one in
                        // place, so a reused Image loads only its latest URI. If Image A gets u1
                        // and then u2 before the worker runs, only u2 is fetched.
                        for (int i = 0; i < pending.Count; i += 1)
                        {
                            if (pending[i].Image == pendingRequest.Image)
                            {
                                pending[i] = pendingRequest;
                                pendingRequest = null;
                                break;
                            }
                        }
                        if (pendingRequest != null)
                        {
                            pending.Add(pendingRequest);
                        }
                    }

                    // Responses are moved to the local queue so they are handled after the lock is
                    // released.
                    while (_pendingResponses.Count > 0)
                    {
                        responses.Enqueue(_pendingResponses.Dequeue());
                    }
                }

                Queue<PendingCompletion> completed = new Queue<PendingCompletion>();

                // Takes a random pending item, moves the last item into its slot and drops the
                // last slot, so removal takes constant time. With [a, b, c] and index 0, a is
                // taken and the list becomes [c, b].
                for (int remainingCount = pending.Count, i = 0;
                    remainingCount > 0 && i < WorkItemQuantum;
                    i += 1)
                {
                    int index = r.Next(remainingCount);
                    PendingRequest request = pending[index];

                    pending[index] = pending[remainingCount - 1];
                    pending.RemoveAt(remainingCount - 1);
                    remainingCount -= 1;

                    Uri url = request.Uri;

                    string filePath = GetIconCachePath(url.ToString());
                    // The cache path is made relative for isolated storage, so "/Icon/a.png"
                    // becomes "Icon/a.png".
                    filePath = filePath.StartsWith("/") ? filePath.Substring(1, filePath.Length - 1) : filePath;

                    //如果文件本地缓存存在，则直接从本地加载，不再调用HTTP请求
                    if (IsolatedStorageFileHelper.FileExists(filePath))
                    {
                        // The cached file is copied into memory so the storage stream is closed
                        // before the UI thread decodes it.
                        var cached = new MemoryStream();
                        using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                        using (var ms = new IsolatedStorageFileStream(filePath,
                            FileMode.Open, isoStore))
                        {
                            ms.CopyTo(cached);
                        }
                        cached.Position = 0;

                        // A BitmapImage may only be made, and Image.Source set, on the UI thread.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            BitmapImage bitmap = new BitmapImage();
                            bitmap.SetSource(cached);
                            request.Image.Source = bitmap;
                        });


                    }
                    else
                    {
                        // A relative URI is made absolute against the store host.
                        HttpWebRequest webRequest = WebRequest.CreateHttp(!request.Uri.IsAbsoluteUri ? new Uri("http://wp.appstore.example" + request.Uri.ToString(), UriKind.Absolute) : request.Uri);

                        // With buffering on, the whole body is read before the response is handed
                        // over, which lets the save below use stream.Length.
                        webRequest.AllowReadStreamBuffering = true;
                        // The callback only queues its result, and ResponseState carries the
                        // request, Image and URI back to this thread.
                        webRequest.BeginGetResponse(
                            HandleGetResponseResult,
                            new ResponseState(webRequest, request.Image, request.Uri));

                    }

                    // A short sleep between items gives other threads time to run.
                    Thread.Sleep(1);
                }

                // now we have to let the CPU know about what we've downloaded
                for (Int32 i = 0; responses.Count > 0 && i < WorkItemQuantum; i += 1)
                {
                    IAsyncResult response = responses.Dequeue();

                    ResponseState responseState = (ResponseState)response.AsyncState;

                    try
                    {
                        // A failed request throws WebException here, and the Image keeps its
                        // placeholder.
                        WebResponse webResponse = responseState.WebRequest.EndGetResponse(response);
                        completed.Enqueue(new PendingCompletion(responseState.Image, responseState.Uri, webResponse.GetResponseStream()));

                        Stream stream = webResponse.GetResponseStream();

                        //保存到本地
                        string savePath = responseState.Uri.ToString();
                        // A relative URI or one under the store host maps to the cache path it is
                        // looked up by. Any other absolute http URI is not written to storage.
                        if (!savePath.StartsWith("http://") || savePath.StartsWith("http://wp.appstore.example"))
                        {
                            savePath = GetIconCachePath(savePath);

                        }

                        if (!savePath.StartsWith("http://"))
                        {
                            IsolatedStorageFileHelper.CreateDirectory(savePath, true);
                            using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                            using (var output = new IsolatedStorageFileStream(savePath,
                                FileMode.Create, isoStore))
                            {
                                // The body is read with one Read of stream.Length bytes.
                                byte[] data = new byte[stream.Length];
                                stream.Read(data, 0, data.Length);
                                output.Write(data, 0, data.Length);
                                output.Flush();
                            }
                            // Decoding below reads the stream again from its start.
                            stream.Position = 0;

                        }


                        // Decoding and setting Source run on the UI thread, and the response is
                        // closed there after SetSource has read the stream.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            BitmapImage image = new BitmapImage();
                            image.SetSource(stream);
                            responseState.Image.Source = image;
                            webResponse.Close();
                        });

                    }
                    catch (WebException)
                    {
                    }

                    Thread.Sleep(1);
                }
            }
        }

       /// <summary>
       /// An http path with a '#' maps to "Icon/Unknow/" plus the text after the first '#'. Any
       /// other path keeps the text before the first '#', e.g. "/Icon/a.png#v2" gives
       /// "/Icon/a.png", so an http path without one stays an http path and is not cached.
       /// </summary>
       public static string GetIconCachePath(string path)
        {
            string res = string.Empty;

            if (path.StartsWith("http") && path.Contains("#"))
            {
                 res = "Icon/Unknow/";
             
                // Only the text between the first '#' and any second '#' is kept, so a path ending
                // in "#a.png#b" gives "Icon/Unknow/a.png".
                res += path.Split('#')[1];
               
            }
            else
            {
                res = path.Split('#')[0];
            }

            return res;
        }


        private static void OnUriSourceChanged(
            DependencyObject o,
            DependencyPropertyChangedEventArgs e)
        {
            Image image = (Image)o;
            Uri newValue = (Uri)e.NewValue;
          
            if (newValue == null||newValue.ToString()=="")
            {
                // In the designer, or with IsEnabled false, an empty URI still shows the
                // placeholder icon.
                if (!IsEnabled || DesignerProperties.IsInDesignTool)
                {
                   image.Source = new BitmapImage(new Uri("/ApplicationIcon.png", UriKind.Relative));
                }
                else
                {
                    image.Source = null;
                }
            }
            else
            {
                // The placeholder shows until the loaded image replaces it.
                image.Source = new BitmapImage(new Uri("/ApplicationIcon.png", UriKind.Relative));


                // A missing LoadAppIcon setting counts as on, and only a stored false skips the
                // load.
                if (IsolatedStorageSettingsHelper.GetValue("LoadAppIcon") == null ||
                    (Convert.ToBoolean(IsolatedStorageSettingsHelper.GetValue("LoadAppIcon")) == true))
                {
                    lock (_syncBlock)
                    {
                        // Pulse wakes the worker if it is waiting in Monitor.Wait.
                        _pendingRequests.Enqueue(new PendingRequest(image, newValue));
                        Monitor.Pulse(_syncBlock);
                    }
                }
            }
        }


        /// <summary>
        /// Runs on the callback thread of BeginGetResponse and only queues the result, so all
        /// response work stays on the worker.
        /// </summary>
        private static void HandleGetResponseResult(IAsyncResult result)
        {
            lock (_syncBlock)
            {
                _pendingResponses.Enqueue(result);
                Monitor.Pulse(_syncBlock);
            }
        }

        /// <summary>
        /// An Image and the URI it should show, queued until the worker starts it.
        /// </summary>
        private sealed class PendingRequest
        {
            public Image Image { get; private set; }

            public Uri Uri { get; private set; }

            public PendingRequest(Image image, Uri uri)
            {
                this.Image = image;
                this.Uri = uri;
            }
        }

        /// <summary>
        /// Passed as the async state of BeginGetResponse, so the worker can end the request and
        /// find its Image.
        /// </summary>
        private sealed class ResponseState
        {
            public WebRequest WebRequest { get; private set; }

            public Image Image { get; private set; }

            public Uri Uri { get; private set; }

            public ResponseState(WebRequest webRequest, Image image, Uri uri)
            {
                this.WebRequest = webRequest;
                this.Image = image;
                this.Uri = uri;
            }
        }

        /// <summary>
        /// Holds an Image, its URI and a response stream.
        /// </summary>
        private sealed class PendingCompletion
        {
            public Image Image { get; private set; }

            public Uri Uri { get; private set; }

            public Stream Stream { get; private set; }

            public PendingCompletion(Image image, Uri uri, Stream stream)
            {
                this.Image = image;
                this.Uri = uri;
                this.Stream = stream;
            }
        }

    }
}
