/*
 * Shows a fixed page in two modes. In draft mode a frozen cached image is painted as the page
 * background and every direct child is hidden. In detailed mode the children are shown again and
 * the background is removed. Init binds a page and its cached bitmap and starts in draft; Enable
 * returns to draft and arms a one-shot DispatcherTimer whose tick switches to detailed.
 * ReplaceImages reloads image-filled paths on the thread pool and counts them in pathsPending, and
 * MakeDetailed waits until that count is zero. Clear cancels queued loads through a shared
 * volatile flag and detaches the page.
 */
using System;
using System.Text;

using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Controls;

using System.Windows.Threading;
using System.Threading;

using System.Reflection;
using System.Windows.Media.Imaging;


namespace Visualizer
{
#pragma warning disable 612
    internal class FixedPageCache
    {

        /// <summary>
        /// Cancellation flag shared by every work item queued under one Init. Clear sets it and
        /// Init creates a fresh object, so items from an earlier page stop without touching the new
        /// ones.
        /// </summary>
        private class ThreadState
        {
            /// <summary>
            /// Volatile so that a thread-pool thread sees the write made by Clear on another
            /// thread.
            /// </summary>
            public volatile bool stopRunning = false;
        }

        DispatcherTimer _navigateTimer = null;
        FixedPage _page = null;
        ImageBrush _pageCache = null;

        ThreadState threadsStateObject;
        Dispatcher dispatcher;
        /// <summary>
        /// Counts paths whose fill was removed but whose dispatcher callback has not run yet;
        /// MakeDetailed refuses to show the page while it is non-zero.
        /// </summary>
        int pathsPending = 0;

        public FixedPageCache()
        {
            // The timer belongs to the current thread's dispatcher and is left stopped; it only
            // runs after Enable starts it.
            _navigateTimer = new DispatcherTimer();
            _navigateTimer.Tick += new EventHandler(OnNavigateTimerTick);
            _navigateTimer.Interval = new TimeSpan(0, 0, 0, 1);
            _navigateTimer.Stop();

            // Captured so the thread-pool work in ReplaceImages can post its results back to the
            // thread that created this object.
            dispatcher = Dispatcher.CurrentDispatcher;
        }


        public void Init(FixedPage page, ImageSource pageCacheBitmap)
        {
            // Clear first cancels loads queued for a previous page and strips that page's
            // background before the new page is bound.
            Clear();
            threadsStateObject = new ThreadState();
            _page = page;

            // Freezing makes the brush read-only, which WPF needs before a brush can be used from
            // other threads; CanFreeze skips the call for a source that cannot be frozen.
            _pageCache = new ImageBrush(pageCacheBitmap);
            if (_pageCache.CanFreeze)
            {
                _pageCache.Freeze();
            }

            // Starts in draft, so the cached image stays visible until MakeDetailed runs.
            MakeDraft();
        }

        /// <summary>
        /// Recurses into nested Canvas children; only Path elements filled with an ImageBrush are
        /// processed, and any other element is skipped.
        /// </summary>
        void ReplaceImages(UIElementCollection elements)
        {
            foreach (Object child in elements)
            {
                if (child is Canvas)
                {
                    Canvas canvas = (Canvas)child;
                    ReplaceImages(canvas.Children);
                }
                else
                {
                    if (child is Path)
                    {
                        Path path = (Path)child;

                        if (path.Fill is ImageBrush)
                        {
                            ImageBrush ib = (ImageBrush)path.Fill;
                            // The cast assumes a BitmapFrame source; any other ImageSource throws
                            // InvalidCastException here, before the fill is removed.
                            BitmapFrame bf = (BitmapFrame)ib.ImageSource;

                            // Reads the decoder's non-public _uri field by reflection; the worker
                            // resolves it against the frame's BaseUri.
                            Uri uri = (Uri) bf.Decoder.GetType().InvokeMember("_uri", BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.Instance, null, bf.Decoder, null);
                            
                            // The fill is cleared and the counter raised before queuing, so
                            // MakeDetailed cannot show the page until this path's callback has
                            // run.
                            path.Fill = null;
                            pathsPending++;

                            // The state argument is the ThreadState current at queue time, so a
                            // later Clear or Init still cancels this item after threadsStateObject
                            // has been replaced.
                            ThreadPool.QueueUserWorkItem(delegate(Object state)
                            {
                                try
                                {
                                    ThreadState ts = (ThreadState)state;
                                    // Checked before and after the load: a cancelled item returns
                                    // without posting the callback.
                                    if (ts.stopRunning)
                                    {
                                        return;
                                    }

                                    BitmapImage bitmapImage = new BitmapImage();
                                    bitmapImage.BeginInit();
                                    bitmapImage.UriSource = new Uri(bf.BaseUri, uri);
                                    // OnLoad reads the whole image during EndInit, and Freeze lets
                                    // the result be used outside the worker thread.
                                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                    bitmapImage.EndInit();
                                    bitmapImage.Freeze();

                                    ImageBrush brush = new ImageBrush(bitmapImage);
                                    brush.Freeze();

                                    if (ts.stopRunning)
                                    {
                                        return;
                                    }

                                }
                                catch (System.Exception)
                                {
                                }

                                // Reached after a successful load or after any exception, which
                                // the empty catch swallows. The callback runs at Background
                                // priority on the captured dispatcher and restores the path's
                                // original brush. When the last pending path is done, it calls
                                // MakeDetailed.
                                dispatcher.BeginInvoke(
                                    DispatcherPriority.Background,
                                    (Action)(() =>
                                    {
                                        if (path == null)
                                        {
                                            return;
                                        }
                                        path.Fill = ib;
                                        pathsPending--;
                                        if (pathsPending == 0)
                                        {
                                            MakeDetailed();
                                        }
                                    })
                                );

                                
                            },threadsStateObject);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer, cancels queued loads and detaches the page, leaving the object ready
        /// for another Init; Enable does nothing until then.
        /// </summary>
        public void Clear()
        {
            _navigateTimer.Stop();
            if (threadsStateObject != null)
            {
                threadsStateObject.stopRunning = true;
                threadsStateObject = null;
            }

            if (_page != null)
            {
                _page.Background = null;
                _page = null;
            }

            _pageCache = null;
        }

        /// <summary>
        /// Period is in milliseconds: 1500 becomes an interval of 1 s and 500 ms. Does nothing
        /// unless Init has bound both a page and a cache.
        /// </summary>
        public void Enable(int period)
        {
            if (_page == null)
            {
                return;
            }

            if (_pageCache == null)
            {
                return;
            }

            // Stopping first restarts the countdown, so repeated calls keep the draft visible
            // until period has passed since the last call.
            _navigateTimer.Stop();

            MakeDraft();

            _navigateTimer.Interval = new TimeSpan(
                0,
                0,
                0,
                period / 1000,
                period % 1000
            );
            _navigateTimer.Start();
        }

        void OnNavigateTimerTick(object sender, EventArgs e)
        {
            // Stopped before switching, so the timer fires once per Enable.
            _navigateTimer.Stop();
            MakeDetailed();
        }

        internal void MakeDraft()
        {
            // Needs a bound page; with _page null this throws NullReferenceException.
            _page.Background = _pageCache;
            HideXpsChildren(_page.Children);
        }

        internal void MakeDetailed()
        {
            // While image loads are pending the page stays in draft; the last ReplaceImages
            // callback calls this method again.
            if(pathsPending != 0)
            {
                return;
            }

            ShowXpsChildren(_page.Children);
            _page.Background = null;
        }

        /// <summary>
        /// Only direct children are changed; nested elements are hidden along with their parent.
        /// </summary>
        static void HideXpsChildren(UIElementCollection children)
        {
            for (int i = children.Count - 1; i >= 0; i--)
            {
                children[i].Visibility = Visibility.Hidden;
            }
        }

        static void ShowXpsChildren(UIElementCollection children)
        {
            for (int i = children.Count - 1; i >= 0; i--)
            {
                children[i].Visibility = Visibility.Visible;
            }
        }

    }
}
#pragma warning restore 612
