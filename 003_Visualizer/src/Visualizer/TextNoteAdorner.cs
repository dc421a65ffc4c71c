/*
 * Shows a movable text note as an adorner over a document page view. The constructor builds one
 * TextNoteControl sized to the current page and makes it the adorner's only visual child. It binds
 * the note's width and height to the adorned page view. The note's positioning-complete event is
 * re-raised as PositionChanged, and the X/Y properties pass straight through to the note, so
 * callers can read or restore its place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Visualizer
{
    internal class TextNoteAdorner : Adorner
    {
        private readonly TextNoteControl textNote;

        public TextNoteAdorner(DocumentPageView adornedElement, TextBlock textBlock, bool isReadOnly,
                               HorizontalAlignment horizontalAlignment = Visualizer.HorizontalAlignment.Left,
                               VerticalAlignment verticalAlignment = Visualizer.VerticalAlignment.Top, double rotationAngle = 0)
            : base(adornedElement)
        {
            // With no page view or paginator, no note is built and textNote stays null;
            // VisualChildrenCount then reports zero children.
            if (adornedElement == null || adornedElement.DocumentPaginator == null)
                return;

            // The page at the view's current page number gives the size the note clamps its
            // position and scales against.
            var pageSize = adornedElement.DocumentPaginator.GetPage(adornedElement.PageNumber).Size;
            textNote = new TextNoteControl(textBlock, pageSize, horizontalAlignment, verticalAlignment, rotationAngle)
            {
                IsReadOnly = isReadOnly,
            };
            AddVisualChild(textNote);

            textNote.PositioningComplete += OnTextNotePositioningComplete;

            // These bindings make the note follow the page view's rendered size as it changes, so
            // the note always spans the whole page area.
            var binding = new Binding("ActualWidth") { Source = adornedElement };
            textNote.SetBinding(WidthProperty, binding);
            binding = new Binding("ActualHeight") { Source = adornedElement };
            textNote.SetBinding(HeightProperty, binding);
        }

        #region properties

        public double TextNotePositionX
        {
            get { return textNote.X; }
            set { textNote.X = value; }
        }

        public double TextNotePositionY
        {
            get { return textNote.Y; }
            set { textNote.Y = value; }
        }

        #endregion

        #region events

        public event EventHandler PositionChanged;

        #endregion

        /// <summary>
        /// Runs when the note finishes a drag that actually moved it while editable; the adorner
        /// re-raises it with itself as sender.
        /// </summary>
        private void OnTextNotePositioningComplete(object sender, EventArgs e)
        {
            if (PositionChanged != null)
                PositionChanged(this, EventArgs.Empty);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var topLeft = new Point();
            // Translating the origin into the adorned element's own space leaves it at (0,0), so
            // the note is arranged at the page's top-left at its desired size.
            topLeft = AdornedElement.TranslatePoint(topLeft, AdornedElement);

            if (textNote != null)
                textNote.Arrange(new Rect(topLeft, textNote.DesiredSize));

            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
                return textNote;
            return base.GetVisualChild(index);
        }

        /// <summary>
        /// The note is the only child and sits at index 0; any other index falls through to the
        /// base class.
        /// </summary>
        protected override int VisualChildrenCount { get { return textNote != null ? 1 : 0; } }
    }
}
