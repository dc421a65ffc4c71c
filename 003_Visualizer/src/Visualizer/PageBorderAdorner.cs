/*
 * Adorner that draws an unfilled, one-pixel blue rectangle covering the adorned element's full
 * render size, starting at its top-left corner.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Visualizer
{
   public class PageBorderAdorner : Adorner
   {
      public PageBorderAdorner(UIElement adornedElement) : base(adornedElement)
      {
      }

      protected override void OnRender(DrawingContext drawingContext)
      {
         var pen = new Pen(new SolidColorBrush(Colors.Blue), 1);
         drawingContext.DrawRectangle(null, pen, new Rect(new Point(0, 0), AdornedElement.RenderSize));
      }
   }
}
