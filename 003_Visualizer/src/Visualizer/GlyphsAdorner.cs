using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Visualizer
{
   /// <summary>
   /// Highlights the changed text of a page: one rectangle for each changed run of characters.
   /// </summary>
   public class GlyphsAdorner : PageHighlightAdorner
   {
      private List<Rect> rects;

      public GlyphsAdorner(DocumentPageView pageView, List<Rect> rects) : base(pageView)
      {
         this.rects = rects;
      }

      public override void ClearAdorner()
      {
         // The list may be the caller's own, so it is let go rather than emptied.
         rects = new List<Rect>();
         InvalidateVisual();
      }

      protected override void DrawHighlights(DrawingContext drawingContext)
      {
         var brush = new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0xD7, 0x00));
         foreach (var rect in rects)
         {
            drawingContext.DrawRectangle(brush, null, rect);
         }
      }
   }
}
