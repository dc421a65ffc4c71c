/*
 * Renders one page as a grid of square bitmap tiles fetched from a TilesManager, loading only the
 * tiles that cover the current viewport. UpdateImages stores the viewport and scale and restarts a
 * 1 ms timer whose countdown delays the work, so repeated calls keep pushing the reload back. When
 * the countdown reaches zero, UpdateTiles runs on the UI thread. It rebuilds the tile grid if its
 * shape or scale changed and queues each missing visible tile to the thread pool. A background
 * thread then waits for every load before removing out-of-range children at idle priority. The
 * tiles array and the removal list are shared across these threads under removalLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace Visualizer
{
   internal class CanvasControl : Canvas
   {
      private const int TICKS_COUNT = 100;

      /// <summary>
      /// Side length in pixels of each square tile; grid slot (col, row) starts at col*300
      /// horizontally and row*300 vertically.
      /// </summary>
      private const int TileDimension = 300;

      private readonly TilesManager tilesManager = new TilesManager();

      private int pageNum;

      private int topOffset;

      private int leftOffset;

      private Size fittableSize;

      private double scale;

      /// <summary>
      /// Children queued for removal from the canvas. UpdateTiles fills it, and the dispatcher
      /// empties it only after every pending tile load has signalled.
      /// </summary>
      private List<UIElement> childrenToRemove = new List<UIElement>();

      /// <summary>
      /// Tile canvases indexed [column, row]. A null slot means the tile is not loaded, which is
      /// what GetVisibleTiles and CheckNeedDisplay test.
      /// </summary>
      private Canvas[,] tiles;

      private int tilesColumnCount;

      private int tilesRowCount;

      /// <summary>
      /// Scale the current grid was built for; a difference above 0.01 from scale makes UpdateTiles
      /// discard the whole grid.
      /// </summary>
      private double tilesScale;

      private readonly object removalLock = new object();

      private readonly Timer timerUpdate;

      /// <summary>
      /// Countdown of timer ticks before UpdateTiles runs; each UpdateImages call resets it to 30.
      /// </summary>
      private int ticks;

      private FixedPage FixedPage;

      /// <summary>
      /// The timer starts disabled, so nothing loads until UpdateImages starts it.
      /// </summary>
      public CanvasControl(TilesManager tilesManager, FixedPage fixedPage)
      {
         this.tilesManager = tilesManager;
         this.timerUpdate = new Timer
            {
               Interval = 1
            };

         this.ticks = TICKS_COUNT;
         this.timerUpdate.Enabled = false;
         this.timerUpdate.Elapsed += this.TimerUpdateElapsed;
         this.FixedPage = fixedPage;
      }

      ~CanvasControl()
      {
         new System.Threading.Thread(() =>
         {
            this.Dispatcher.Invoke((Action)(() => this.Children.Clear()));
         }).Start();
      }

      public void UpdateImages(int pageNum, int topOffset, int leftOffset,
         Size fittableSize, double scale, int pageWidth, int pageHeight, bool needDelete)
      {
         this.ticks = 30;
         // Counts divide down and add one, so a 900-pixel-high page gives 900/300+1 = 4 rows.
         this.tilesRowCount = pageHeight / TileDimension + 1;
         this.tilesColumnCount = pageWidth / TileDimension + 1;
         this.pageNum = pageNum;
         this.topOffset = topOffset;
         this.leftOffset = leftOffset;
         this.fittableSize = fittableSize;
         this.scale = scale;
         this.timerUpdate.Start();
      }

      /// <summary>
      /// Runs on a timer thread every millisecond. Stopping the timer for a hidden page does not
      /// end this call, so the countdown check below still runs. At zero, stopping and UpdateTiles
      /// are sent synchronously to the UI thread at Send priority, because both touch Children and
      /// the tile grid.
      /// </summary>
      private void TimerUpdateElapsed(object sender, ElapsedEventArgs e)
      {
         if (!this.FixedPage.IsVisible)
         {
            this.timerUpdate.Stop();
         }

         if (this.ticks <= 0)
         {
            this.Dispatcher.Invoke(DispatcherPriority.Send,
                                   (Action)(() =>
                                            {
                                               this.timerUpdate.Stop();
                                               this.UpdateTiles();
                                            }));
         }
         else
         {
            this.ticks--;
         }
      }

      /// <summary>
      /// Rounds down to a tile boundary: 650 gives 600.
      /// </summary>
      private static int GetNearestPosition(int position)
      {
         return position / TileDimension * TileDimension;
      }

      /// <summary>
      /// Thread-pool callback. address is an object[] holding the TileAddress and the
      /// AutoResetEvent that UpdateTiles waits on.
      /// </summary>
      private void LoadTile(object address)
      {
         var arr = address as object[];

         if (arr == null)
         {
            return;
         }

         try
         {
            var tileAddress = arr[0] as TileAddress;

            int row = tileAddress.Top / TileDimension;
            int col = tileAddress.Left / TileDimension;

            // Checked before the costly GetTile, so tiles that scrolled away or belong to an old
            // scale are skipped.
            if (!this.CheckNeedDisplay(tileAddress, row, col))
            {
               return;
            }

            var bitmap = this.tilesManager.GetTile(tileAddress.PageNum, tileAddress.Top,
               tileAddress.Left, tileAddress.Width + 1, tileAddress.Height + 1, tileAddress.Scale);

            if (bitmap == null)
            {
               return;
            }

            tileAddress.Image = bitmap;

            this.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
            {
               // The bitmap is in scaled pixels, so dividing by Scale sizes and places the canvas
               // in page units: a 301-pixel image at scale 2 gives a 150.5-unit canvas.
               var canvas = new Canvas
                    {
                       Width = tileAddress.Image.Width / tileAddress.Scale,
                       Height = tileAddress.Image.Height / tileAddress.Scale,
                       Background = new ImageBrush(tileAddress.Image)
                    };

               // Checked again on the UI thread because the viewport, scale or slot may have
               // changed while the bitmap was fetched. If another canvas filled the slot
               // meanwhile, this one is dropped.
               if (!CheckNeedDisplay(tileAddress, row, col))
               {
                  return;
               }

               tiles[col, row] = canvas;

               SetLeft(canvas, tileAddress.Left / tileAddress.Scale);
               SetTop(canvas, tileAddress.Top / tileAddress.Scale);
               this.Children.Add(canvas);
            }));
         }
         catch (Exception e)
         {
            Trace.WriteLine("Load tile error: " + e);
         }
         finally
         {
            // Set on every path through the try block, including early returns and exceptions, so
            // the thread waiting in UpdateTiles is not held up by this tile.
            if (arr[1] is System.Threading.AutoResetEvent)
            {
               ((System.Threading.AutoResetEvent)arr[1]).Set();
            }
         }
      }

      // false - through
      private bool CheckNeedDisplay(TileAddress tileAddress, int row, int col)
      {
         // False when the page is hidden, when the tile lies wholly outside the viewport rectangle
         // that starts at topOffset/leftOffset, when its scale differs from the current one by
         // more than 0.01, or when its slot already holds a canvas.
         if (!this.FixedPage.IsVisible ||
             tileAddress.Top > this.topOffset + this.fittableSize.Height ||
             tileAddress.Left > this.leftOffset + this.fittableSize.Width ||
             tileAddress.Top + tileAddress.Height < this.topOffset ||
             tileAddress.Left + tileAddress.Width < this.leftOffset ||
             Math.Abs(tileAddress.Scale - this.scale) > 0.01 ||
             this.tiles[col, row] != null)
         {
            return false;
         }

         return true;
      }

      /// <summary>
      /// Lists empty slots from the viewport's first row and column up to an end capped by the grid
      /// size. With topOffset 650 and height 500, topAddress is 600 and rowEnd =
      /// (650+500+650-600)/300+1 = 5, so rows 2 to 4 are tried. Returns null rather than an empty
      /// list when nothing is missing.
      /// </summary>
      private List<TileAddress> GetVisibleTiles()
      {
         var list = new List<TileAddress>();

         int topAddress = GetNearestPosition(this.topOffset);
         int leftAddress = GetNearestPosition(this.leftOffset);

         int rowEnd = Math.Min(this.tilesRowCount,
            (this.topOffset +
             (int)this.fittableSize.Height + this.topOffset - topAddress) / TileDimension + 1);

         int colEnd = Math.Min(this.tilesColumnCount,
            (this.leftOffset +
             (int)this.fittableSize.Width + this.leftOffset - leftAddress) / TileDimension + 1);

         for (int row = this.topOffset / TileDimension; row < rowEnd; row++)
         {
            for (int col = this.leftOffset / TileDimension; col < colEnd; col++)
            {
               if (this.tiles[col, row] == null)
               {
                  list.Add(new TileAddress
                     {
                        PageNum = this.pageNum,
                        Height = TileDimension,
                        Width = TileDimension,
                        Left = col * TileDimension,
                        Top = row * TileDimension,
                        Scale = this.scale
                     });
               }
            }
         }

         return list.Count != 0 ? list : null;
      }

      private void UpdateTiles()
      {
         // The page is loaded before any of its tiles is requested from the manager.
         this.tilesManager.LoadPage(this.pageNum);

         // A grid of another shape or another scale means the page size or zoom changed; every
         // existing child is queued for removal and all tiles reload.
         lock (this.removalLock)
         {
            if (this.tiles == null || this.tiles.GetLength(0) != this.tilesColumnCount ||
                this.tiles.GetLength(1) != this.tilesRowCount || Math.Abs(this.tilesScale - this.scale) > 0.01)
            {
               this.tiles = new Canvas[this.tilesColumnCount, this.tilesRowCount];
               this.tilesScale = this.scale;
               this.childrenToRemove =
                  this.Children.Cast<object>().Select(child => child as UIElement).ToList();
            }
         }

         var visibleTiles = this.GetVisibleTiles();

         if (visibleTiles == null)
         {
            return;
         }

         // One event per queued tile; LoadTile sets it when done, and the cleanup thread waits on
         // all of them.
         var locks = new System.Threading.AutoResetEvent[visibleTiles.Count];

         for (int i = 0; i < visibleTiles.Count; i++)
         {
            locks[i] = new System.Threading.AutoResetEvent(false);
         }

         int j = 0;
         foreach (var t in visibleTiles)
         {
            System.Threading.ThreadPool.QueueUserWorkItem(
               this.LoadTile,
               new object[] { t, locks[j++] });
         }

         new System.Threading.Thread(() =>
            {
               lock (this.removalLock)
               {
                  // Pruning is skipped while earlier removals are still pending, including the
                  // full set queued after a grid rebuild.
                  if (this.childrenToRemove.Count == 0)
                  {
                     // The bounds are the array's own, since the counts may change meanwhile.
                     for (int col = 0; col < this.tiles.GetLength(0); col++)
                     {
                        for (int row = 0; row < this.tiles.GetLength(1); row++)
                        {
                           var tile = this.tiles[col, row];

                           var visualTop = row * TileDimension;
                           var visualLeft = col * TileDimension;

                           if (tile == null)
                           {
                              continue;
                           }

                           // Keeps a margin: tiles more than one tile past the viewport's bottom
                           // or right edge, or more than two tiles before its top or left edge,
                           // are dropped. With topOffset 900 and height 600, tops above 1800 or
                           // below 300 go.
                           if (visualTop > this.topOffset + this.fittableSize.Height + TileDimension ||
                               visualTop < this.topOffset - TileDimension * 2 ||
                               visualLeft > this.leftOffset + this.fittableSize.Width + TileDimension ||
                               visualLeft < this.leftOffset - TileDimension * 2)
                           {
                              this.childrenToRemove.Add(tile);
                              this.tiles[col, row] = null;
                           }
                        }
                     }
                  }
               }

               // Removal waits for every load to finish, so replaced tiles stay on screen until
               // the new ones have been added.
               foreach (var waitLock in locks)
               {
                  waitLock.WaitOne();
                  waitLock.Dispose();
               }

               // SystemIdle priority lets pending tile additions and rendering run before the old
               // children are removed.
               this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, (Action)(() =>
               {
                  lock (this.removalLock)
                  {
                     foreach (var child in this.childrenToRemove)
                     {
                        this.Children.Remove(child);
                     }
                     childrenToRemove.Clear();
                  }
               }));
            })
            {IsBackground = true}.Start();
      }
   }

   /// <summary>
   /// One tile request: page, position and size in scaled pixels, and scale. LoadTile stores the
   /// fetched bitmap in Image.
   /// </summary>
   internal class TileAddress
   {
      public int PageNum { get; set; }

      public int Top { get; set; }

      public int Left { get; set; }

      public int Width { get; set; }

      public int Height { get; set; }

      public double Scale { get; set; }

      public BitmapSource Image { get; set; }
   }
}
