using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace Visualizer
{
    /// <summary>
    /// An adornment with an <c>AnnotationSticker</c> UI.  The
    /// <c>AnnotationAdorner</c> takes an annotation as a parameter
    /// and presents it through an <c>AnnotationSticker</c>.  It also
    /// writes modifications back to the annotation.
    /// </summary>
    internal class AnnotationAdorner : Adorner
    {
        // Namespace used to read the Annotation contents
        private const string Namespace = "http://schemas.microsoft.com/windows/annotations/2003/11/base";

        // Backing store for the DependencyProperty declared below
        public static readonly DependencyProperty AnnotationPositionXProperty = DependencyProperty.Register("AnnotationPositionX", typeof(double), typeof(AnnotationAdorner), new PropertyMetadata((double)0));

        // Backing store for the DependencyProperty declared below
        public static readonly DependencyProperty AnnotationPositionYProperty = DependencyProperty.Register("AnnotationPositionY", typeof(double), typeof(AnnotationAdorner), new PropertyMetadata((double)0));

        /// <summary>
        /// The sticker that presents the annotation.
        /// </summary>
        private readonly AnnotationSticker sticker;

        /// <summary>
        /// Initializes an instance of the <see cref="AnnotationAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">The element to bind the adorner to.</param>
        /// <param name="annotation">Annotation to display.</param>
        /// <param name="isReadOnly">true if editing is to be disabled, otherwise false.</param>
        public AnnotationAdorner(DocumentPageView adornedElement, Annotation annotation, bool isReadOnly)
            : base(adornedElement)
        {
            // The sticker is sized from the paginated page, not from the view, so it works in page
            // coordinates whatever the current zoom of the view.
            var annotationSticker = new AnnotationSticker(annotation, adornedElement.DocumentPaginator.GetPage(adornedElement.PageNumber).Size);

            // Registering the sticker as a visual child is what lets VisualChildrenCount and
            // GetVisualChild return it; without this it would not render or take input.
            AddVisualChild(annotationSticker);

            // Value-changed hooks on the sticker's dependency properties let the adorner react to
            // selection and tooltip changes without the sticker knowing about its siblings.
            var descriptor = DependencyPropertyDescriptor.FromProperty(AnnotationSticker.IsSelectedProperty, typeof(AnnotationSticker));
            descriptor.AddValueChanged(annotationSticker, stickerIsSelectedChanged);

            descriptor = DependencyPropertyDescriptor.FromProperty(AnnotationSticker.IsTooltipVisibleProperty, typeof(AnnotationSticker));
            descriptor.AddValueChanged(annotationSticker, stickerIsTooltipVisibleChanged);

            // Store private references
            this.sticker = annotationSticker;

            // Set the read-only state of the control.
            this.sticker.IsReadOnly = isReadOnly;

            // Width and height follow the page view's actual size, so the sticker covers the whole
            // adorned page as it resizes.
            var widthBinding = new Binding("ActualWidth");
            widthBinding.Source = adornedElement;
            this.sticker.SetBinding(WidthProperty, widthBinding);

            var heightBinding = new Binding("ActualHeight");
            heightBinding.Source = adornedElement;
            this.sticker.SetBinding(HeightProperty, heightBinding);

            // X and Y flow one way from the sticker into this adorner's properties;
            // stickerPositioningComplete reads them back to write the stored position.
            var annotationPositionXBinding = new Binding("X");
            annotationPositionXBinding.Source = annotationSticker;
            SetBinding(AnnotationPositionXProperty, annotationPositionXBinding);

            var annotationPositionYBinding = new Binding("Y");
            annotationPositionYBinding.Source = annotationSticker;
            SetBinding(AnnotationPositionYProperty, annotationPositionYBinding);

            // For the sake of simplicity, only a single content
            // element in the annotation is supported.
            XmlElement annotationNote = annotation.Cargos[0].Contents[0];

            // Left and Top are parsed with the invariant culture to match how they are written
            // back; a missing attribute or a non-numeric value throws.
            this.sticker.X = double.Parse(
                annotationNote.Attributes["Left", Namespace].Value,
                CultureInfo.InvariantCulture);

            this.sticker.Y = double.Parse(
                annotationNote.Attributes["Top", Namespace].Value,
                CultureInfo.InvariantCulture);

            this.sticker.AnnotationMark = annotationNote.Attributes["Mark", Namespace].Value;

            // Handlers are attached last, after X and Y are loaded, so the initial load does not
            // count as a user move.
            this.sticker.PositioningComplete += stickerPositioningComplete;
            this.sticker.RequestDeleteNote += stickerRequestDeleteNote;
        }

        /// <summary>
        /// An event that is raised when an <c>AnnotationAdorner</c> gains edit focus.
        /// Used by <c>FixedPageView</c> to update selection.
        /// </summary>
        public event EventHandler GotEditFocus;

        /// <summary>
        /// An event that is raised when an <c>AnnotationAdorner</c> loses edit focus.
        /// Used by <c>FixedPageView</c> to update selection.
        /// </summary>
        public event EventHandler LostEditFocus;

        /// <summary>
        /// An event that is raised when the sticky note sends a request to be deleted.
        /// Used by <c>FixedPageView</c> to update selection.
        /// </summary>
        public event EventHandler RequestDeleteNote;

        /// <summary>
        /// Gets the Annotation that is being rendered by this adorner.
        /// </summary>
        public Annotation Annotation
        {
            get { return sticker.Annotation; }
        }

        // <summary>
        // Used for binding.
        // </summary>
        public double AnnotationPositionX
        {
            get { return (double)this.GetValue(AnnotationPositionXProperty); }
            set { this.SetValue(AnnotationPositionXProperty, value); }
        }

        // <summary>
        // Used for binding.
        // </summary>
        public double AnnotationPositionY
        {
            get { return (double)this.GetValue(AnnotationPositionYProperty); }
            set { this.SetValue(AnnotationPositionYProperty, value); }
        }

        /// <summary>
        /// Gets number of visual child elements for this element.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Brings the AnnotationAdorner into view and selects it.
        /// </summary>
        public void BringIntoView()
        {
            // Bring page into view
            var documentPageView = this.AdornedElement as DocumentPageView;
            // The page visual, not the page view, is asked to scroll, so the rectangle is in page
            // coordinates; the 20 by 10 size is just a small target around the note's corner.
            var fixedPage = documentPageView.DocumentPaginator.GetPage(documentPageView.PageNumber).Visual as FrameworkElement;
            fixedPage.BringIntoView(new Rect(this.sticker.X, this.sticker.Y, 20, 10));

            // Editing starts about 200 ms later on a background thread that marshals back through
            // the Dispatcher, giving the scroll time to settle; Invoke blocks that thread until
            // StartEditing finishes.
            Thread waitThread = new Thread(() =>
            {
                Thread.Sleep(200);
                this.Dispatcher.Invoke(new ThreadStart(StartEditing));
            });

            waitThread.Start();
        }

        /// <summary>
        /// Hides the tooltip.
        /// </summary>
        public void HideTooltip()
        {
            sticker.IsTooltipVisible = false;
        }

        /// <summary>
        /// Select the sticky not and put it into edit mode.
        /// </summary>
        public void StartEditing()
        {
            sticker.IsSelected = true;
            sticker.StartEditing();
        }

        // <summary>
        // Position child elements of AnnotationSticker. Overrides FrameworkElement.ArrangeOverride.
        // </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var adornerOrigin = new Point();
            var adornedElement = AdornedElement;
            // The translated origin is not used; the sticker is always arranged at (0,0) at its
            // desired size.
            adornerOrigin = adornedElement.TranslatePoint(adornerOrigin, adornedElement);

            this.sticker.Arrange(new Rect(new Point(), sticker.DesiredSize));
            return finalSize;
        }

        /// <summary>
        /// Override <c>Visual.GetVisualChild</c> child.  Override to support VisualChildrenCount.
        /// </summary>
        /// <param name="index">Index of the visual child element.</param>
        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return sticker;
            }

            return base.GetVisualChild(index);
        }

        private void Deselect()
        {
            this.sticker.IsSelected = false;
        }

        private void stickerIsSelectedChanged(object sender, EventArgs e)
        {
            var annotationSticker = sender as AnnotationSticker;
            // An adorner has no logical parent; its visual parent is the adorner layer.
            var parent = VisualTreeHelper.GetParent(this);
            // Selecting one sticker clears every other AnnotationAdorner in the same parent, so at
            // most one note stays selected; clearing a selection does nothing to the siblings.
            if (annotationSticker.IsSelected && parent != null)
            {
                // Iterate through the siblings to deselect them all.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var childAdorner = VisualTreeHelper.GetChild(parent, i) as AnnotationAdorner;
                    if (childAdorner != this && childAdorner != null)
                    {
                        childAdorner.Deselect();
                    }
                }
            }
        }

        private void stickerIsTooltipVisibleChanged(object sender, EventArgs e)
        {
            // Tooltip visibility is the signal for edit focus: shown raises GotEditFocus, hidden
            // raises LostEditFocus.
            if (sticker.IsTooltipVisible && this.GotEditFocus != null)
            {
                this.GotEditFocus(this, EventArgs.Empty);
            }
            else if (!sticker.IsTooltipVisible && this.LostEditFocus != null)
            {
                this.LostEditFocus(this, EventArgs.Empty);
            }
        }

        private void stickerPositioningComplete(object sender, EventArgs e)
        {
            // The position is written back in invariant culture into the same first content
            // element it was read from, so a later parse on load round-trips.
            XmlElement annotationNote = sticker.Annotation.Cargos[0].Contents[0];

            annotationNote.Attributes["Top", Namespace].Value = AnnotationPositionY.ToString(CultureInfo.InvariantCulture);

            annotationNote.Attributes["Left", Namespace].Value = AnnotationPositionX.ToString(CultureInfo.InvariantCulture);
        }

        private void stickerRequestDeleteNote(object sender, EventArgs e)
        {
            if (this.RequestDeleteNote != null)
            {
                this.RequestDeleteNote(this, EventArgs.Empty);
            }
        }
    }
}
