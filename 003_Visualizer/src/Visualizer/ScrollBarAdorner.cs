/*
 * Adorner that paints translucent red marks over a scroll bar, one per given rectangle, scaled
 * from content coordinates onto the track between the two arrow buttons. It hosts a single Canvas
 * as its only visual child, refills that canvas on each ShowRectangles call and keeps the canvas
 * visibility in step with the scroll bar.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Color = System.Windows.Media.Color;

namespace Visualizer
{
    internal class ScrollBarAdorner : Adorner
    {
        private List<Rect> Rectangles;

        private readonly Canvas canvas = new Canvas();

        public ScrollBarAdorner(ScrollBar adornedElement, List<Rect> rectangles, double koeff)
            : base(adornedElement)
        {
            Rectangles = rectangles;
            AddVisualChild(canvas);
            ShowRectangles(adornedElement, koeff);
        }

        public void ShowRectangles(ScrollBar adornedElement, double koeff)
        {
            canvas.Children.Clear();
            // The scale is the track length divided by koeff. With ViewportSize 600, a button
            // height of 17 and koeff 1000 it is 0.566, so a rectangle at Top 200 with Height 50 is
            // drawn at 130.2 and is 28.3 high.
            koeff = (adornedElement.ViewportSize - SystemParameters.VerticalScrollBarButtonHeight*2)/koeff;
            foreach (var rectangle in Rectangles)
            {
                var rectangleToAdd = new Rectangle
                {
                    Width = adornedElement.Width,
                    Height = rectangle.Height*koeff,
                    Fill = new SolidColorBrush(Colors.Red),
                    Opacity = 0.3,
                    IsHitTestVisible = false
                };
                Canvas.SetLeft(rectangleToAdd, 0);
                Canvas.SetTop(rectangleToAdd, rectangle.Top*koeff + SystemParameters.VerticalScrollBarButtonHeight);

                rectangleToAdd.Tag = new RectangleDimension
                                     {
                                         Height = rectangleToAdd.Height,
                                         Top = Canvas.GetTop(rectangleToAdd)
                                     };

                canvas.Children.Add(rectangleToAdd);
            }

            // Removing the handler before adding it keeps exactly one subscription when
            // ShowRectangles runs again.
            adornedElement.IsVisibleChanged -= ScrollBarAdornerIsVisibleChanged;
            adornedElement.IsVisibleChanged += ScrollBarAdornerIsVisibleChanged;
            canvas.Visibility = (AdornedElement as ScrollBar).Visibility;
        }

        private class RectangleDimension
        {
            public double Height { get; set; }
            public double Top { get; set; }
        }

        void ScrollBarAdornerIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            canvas.Visibility = (AdornedElement as ScrollBar).Visibility;
        }

        /// <summary>
        /// Only the marks are removed; the visibility handler stays attached.
        /// </summary>
        internal void ClearAdorner()
        {
            canvas.Children.Clear();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var point = new Point();
            // Translating the origin to the adorned element itself leaves it at (0,0), so the
            // canvas sits at the scroll bar's top-left corner at its desired size.
            point = AdornedElement.TranslatePoint(point, AdornedElement);
            canvas.Arrange(new Rect(point, canvas.DesiredSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return canvas;
            }
            return base.GetVisualChild(index);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }
    }
}
