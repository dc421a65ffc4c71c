using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Visualizer
{
   /// <summary>
   /// Highlights the changed Path elements of a page (the full-screen window's changes mode). The
   /// paths are in page units and are scaled to the page view's size.
   /// </summary>
   public class PathAdorner : Adorner
   {
      private List<Path> paths;

      public PathAdorner(DocumentPageView pageView, List<Path> paths) : base(pageView)
      {
         this.paths = paths;
         IsHitTestVisible = false;
      }

      public void ClearAdorner()
      {
         // The list may be the caller's own, so it is let go rather than emptied.
         paths = new List<Path>();
         InvalidateVisual();
      }

      protected override void OnRender(DrawingContext drawingContext)
      {
         var page = ((DocumentPageView)AdornedElement).DocumentPage;
         if (page == null || page.Size.Width <= 0)
            return;
         double scale = AdornedElement.RenderSize.Width / page.Size.Width;
         var brush = new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0x00, 0x00));
         drawingContext.PushTransform(new ScaleTransform(scale, scale));
         foreach (var path in paths)
         {
            drawingContext.PushTransform(path.RenderTransform);
            drawingContext.DrawGeometry(brush, new Pen(brush, 1), path.Data);
            drawingContext.Pop();
         }
         drawingContext.Pop();
      }
   }
}
