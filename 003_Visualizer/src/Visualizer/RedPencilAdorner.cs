/*
 * Lays an InkCanvas over a document page view so the user can draw with a red-pencil cursor. Each
 * finished stroke is clipped to the canvas, passed to StrokeAdded subscribers together with the
 * page view, and then removed from the canvas, so strokes are kept only by whoever listens. The
 * canvas takes input only while IsEditingEnabled is true, through a binding on its hit-test
 * visibility. Pen size follows the page view's scale on each size change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Visualizer
{
   public class RedPencilAdorner : Adorner
   {
      #region Dependencies

      /// <summary>
      /// Registered without metadata, so it defaults to false and the canvas starts out ignoring
      /// input.
      /// </summary>
      public static readonly DependencyProperty IsEditingEnabledProperty =
         DependencyProperty.Register("IsEditingEnabled", typeof(bool), typeof(RedPencilAdorner));

      #endregion

      private InkCanvas inkCanvas;
      private DocumentPageView documentPageView;

      internal static readonly EventPrivateKey IsEditingEnabledChangedKey = new EventPrivateKey();

      public RedPencilAdorner(UIElement adornedElement) : base(adornedElement)
      {
         var documentPageView = adornedElement as DocumentPageView;

         // Non-page elements leave inkCanvas null; the adorner then has no child.
         if (documentPageView == null || documentPageView.DocumentPaginator == null)
         {
            return;
         }

         inkCanvas = new InkCanvas
                       {
                          DefaultDrawingAttributes = AnnotationHelper.DefaultDrawingAttributes,
                          Background = new SolidColorBrush(Brushes.Transparent.Color)
                       };

         inkCanvas.Strokes.StrokesChanged += this.StrokesChanged;

         this.documentPageView = documentPageView;

         // Binding IsHitTestVisible to this adorner's property lets input pass through to the page
         // while editing is off.
         var binding = new Binding("IsEditingEnabled") {Source = this};
         inkCanvas.SetBinding(IsHitTestVisibleProperty, binding);

         inkCanvas.EditingMode = InkCanvasEditingMode.Ink;

         // The stream holding the embedded resource bytes is disposed right after the Cursor is
         // built from it.
         using (var memStream = new System.IO.MemoryStream(Visualizer.Properties.Resources.red_pencil_cursor))
         {
            inkCanvas.Cursor = new Cursor(memStream);
         }

         inkCanvas.UseCustomCursor = true;

         // Registering the canvas as a visual child is what lets VisualChildrenCount and
         // GetVisualChild expose it.
         AddVisualChild(inkCanvas);

         this.SizeChanged += this.RedPencilAdornerSizeChanged;
      }

      #region Events

      public event EventHandler<AddedStrokeEventArgs> StrokeAdded;

      private void StrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
      {
         var strokes = e.Added;
         // With no subscriber the handler returns at once, and the new strokes stay on the canvas.
         if (this.StrokeAdded == null)
         {
            return;
         }

         foreach (var stroke in strokes)
         {
            // The stroke's bounds are cut to the canvas rectangle, and GetClipResult keeps only
            // the parts inside it.
            var strokeRectangle = stroke.GetBounds();
            var canvasRect = new Rect(0, 0, this.inkCanvas.Width, this.inkCanvas.Height);
            strokeRectangle.Intersect(canvasRect);
            StrokeCollection strokeCollection = stroke.GetClipResult(strokeRectangle);

            var enumerator = strokeCollection.GetEnumerator();

            enumerator.MoveNext();

            // An empty clip result, such as for a stroke wholly outside the canvas, passes the
            // original stroke on instead. Otherwise each clipped piece is raised separately.
            if (enumerator.Current == null)
            {
               this.StrokeAdded(this, new AddedStrokeEventArgs(this.documentPageView, stroke));
            }
            else
            {
               foreach (var strokeStub in strokeCollection)
               {
                  this.StrokeAdded(this, new AddedStrokeEventArgs(this.documentPageView, strokeStub));
               }
            }

            // Removing the stroke after it is raised leaves the canvas empty. The removal raises
            // StrokesChanged again, this time with nothing in Added.
            this.inkCanvas.Strokes.Remove(stroke);
         }
      }

      #endregion

      public bool IsEditingEnabled
      {
         get { return (bool)GetValue(IsEditingEnabledProperty); }
         set { SetValue(IsEditingEnabledProperty, value); }
      }

      /// <summary>
      /// Pen width and height are set to the scale factors AdornerHelper derives from the new size
      /// and the page's own size.
      /// </summary>
      private void RedPencilAdornerSizeChanged(object sender, SizeChangedEventArgs e)
      {
         var scaleTransform = new ScaleTransform();

         Size page = this.documentPageView.DocumentPaginator.GetPage(this.documentPageView.PageNumber).Size;

         AdornerHelper.UpdateScaleTransform(e, page, scaleTransform);

         this.inkCanvas.DefaultDrawingAttributes.Width = scaleTransform.ScaleX;
         this.inkCanvas.DefaultDrawingAttributes.Height = scaleTransform.ScaleY;
      }

      protected override Size ArrangeOverride(Size finalSize)
      {
         Point point = new Point();
         // Translating a point to the same element returns it unchanged, so the canvas is arranged
         // at the adorner's origin at its desired size.
         point = this.AdornedElement.TranslatePoint(point, this.AdornedElement);

         this.inkCanvas?.Arrange(new Rect(point, inkCanvas.DesiredSize));

         return finalSize;
      }

      protected override void OnRender(DrawingContext drawingContext)
      {
         if (inkCanvas == null)
         {
            return;
         }

         // Keeps the canvas size equal to the adorned element's; StrokesChanged uses that size as
         // the clipping rectangle.
         inkCanvas.Width = this.AdornedElement.RenderSize.Width;
         inkCanvas.Height = AdornedElement.RenderSize.Height;
      }

      protected override Visual GetVisualChild(int index)
      {
         if (index == 0)
         {
            return inkCanvas;
         }

         return base.GetVisualChild(index);
      }

      /// <summary>
      /// One child, the InkCanvas, when there is one.
      /// </summary>
      protected override int VisualChildrenCount
      {
         get { return inkCanvas == null ? 0 : 1; }
      }
   }
}
