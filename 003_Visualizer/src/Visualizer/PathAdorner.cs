using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Visualizer
{
   /// <summary>
   /// Highlights the changed Path elements of a page.
   /// </summary>
   public class PathAdorner : PageHighlightAdorner
   {
      private List<Path> paths;

      public PathAdorner(DocumentPageView pageView, List<Path> paths) : base(pageView)
      {
         this.paths = paths;
      }

      public override void ClearAdorner()
      {
         // The list may be the caller's own, so it is let go rather than emptied.
         paths = new List<Path>();
         InvalidateVisual();
      }

      protected override void DrawHighlights(DrawingContext drawingContext)
      {
         var brush = new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0x00, 0x00));
         foreach (var path in paths)
         {
            drawingContext.PushTransform(path.RenderTransform);
            drawingContext.DrawGeometry(brush, new Pen(brush, 1), path.Data);
            drawingContext.Pop();
         }
      }
   }
}
