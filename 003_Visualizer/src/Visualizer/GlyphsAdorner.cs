using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Visualizer
{
   /// <summary>
   /// Highlights the changed text of a page (the full-screen window's changes mode): one rectangle
   /// in page units for each changed run of characters, scaled to the page view's size.
   /// </summary>
   public class GlyphsAdorner : Adorner
   {
      private List<Rect> rects;

      public GlyphsAdorner(DocumentPageView pageView, List<Rect> rects) : base(pageView)
      {
         this.rects = rects;
         IsHitTestVisible = false;
      }

      public void ClearAdorner()
      {
         // The list may be the caller's own, so it is let go rather than emptied.
         rects = new List<Rect>();
         InvalidateVisual();
      }

      protected override void OnRender(DrawingContext drawingContext)
      {
         var page = ((DocumentPageView)AdornedElement).DocumentPage;
         if (page == null || page.Size.Width <= 0)
            return;
         double scale = AdornedElement.RenderSize.Width / page.Size.Width;
         var brush = new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0xD7, 0x00));
         drawingContext.PushTransform(new ScaleTransform(scale, scale));
         foreach (var rect in rects)
         {
            drawingContext.DrawRectangle(brush, null, rect);
         }
         drawingContext.Pop();
      }
   }
}
