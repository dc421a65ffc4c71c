using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Visualizer
{
   /// <summary>
   /// Highlights parts of a page in the full-screen window's changes mode: what a subclass draws
   /// in page units is scaled to the page view's size.
   /// </summary>
   public abstract class PageHighlightAdorner : Adorner
   {
      protected PageHighlightAdorner(DocumentPageView pageView) : base(pageView)
      {
         IsHitTestVisible = false;
      }

      public abstract void ClearAdorner();

      protected abstract void DrawHighlights(DrawingContext drawingContext);

      protected override void OnRender(DrawingContext drawingContext)
      {
         var page = ((DocumentPageView)AdornedElement).DocumentPage;
         if (page == null || page.Size.Width <= 0)
            return;
         double scale = AdornedElement.RenderSize.Width / page.Size.Width;
         drawingContext.PushTransform(new ScaleTransform(scale, scale));
         DrawHighlights(drawingContext);
         drawingContext.Pop();
      }
   }
}
