/*
 * Hosts a RedPencilLineControl as the single visual child of an adorner on a DocumentPageView. The
 * constructor builds the control from a path and a start point and sizes it to the page view
 * through bindings. The constructor also subscribes to the control's events, which the adorner
 * raises again with itself as sender so listeners deal with the adorner. Position and size queries
 * pass straight through to the control and its pathThumb. BringIntoView scrolls the page to the
 * control and then selects it later on the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Visualizer
{
    /// <summary>
    /// An adornment with an <c>RedPencilLineControl</c> UI. 
    /// </summary>
    internal class RedPencilLineAdorner : Adorner
    {
        /// <summary>
        /// The only child, which ArrangeOverride, GetVisualChild and the position and size
        /// properties all read; it stays null when the constructor returns early.
        /// </summary>
        private readonly RedPencilLineControl redPencilLineControl;

        public RedPencilLineAdorner(DocumentPageView adornedElement, Path path, Point point, Annotation annotation, bool isReadOnly, bool isSelectionNeeded)
            : base(adornedElement)
        {
            // A missing paginator means no page size can be read, so the adorner is left without a
            // control.
            if (adornedElement == null || adornedElement.DocumentPaginator == null)
            {
                return;
            }
            this.Path = path;
            var page = adornedElement.DocumentPaginator.GetPage(adornedElement.PageNumber);

            // The page size taken from the paginator is handed to the control together with the
            // path.
            this.redPencilLineControl = new RedPencilLineControl(path, page.Size, isSelectionNeeded);
            this.redPencilLineControl.ItemSelected += RaiseItemSelected;
            this.redPencilLineControl.IsReadOnly = isReadOnly;
            this.redPencilLineControl.X = point.X;
            this.redPencilLineControl.Y = point.Y;
            this.Annotation = annotation;

            // The control is registered as a visual child so that it is rendered and takes input
            // through this adorner.
            AddVisualChild(redPencilLineControl);

            this.redPencilLineControl.PositioningComplete += OnRedPencilLineControlPositioningComplete;
            this.redPencilLineControl.DragDelta += OnRedPencilLineControlDragDelta;
            this.redPencilLineControl.RequestDeleteNote += RaiseRequestDeleteNote;

            // The control takes the page view's ActualWidth and ActualHeight, so it covers the
            // whole view and follows its resizes.
            var widthBinding = new Binding("ActualWidth");
            widthBinding.Source = adornedElement;
            this.redPencilLineControl.SetBinding(FrameworkElement.WidthProperty, widthBinding);

            var heightBinding = new Binding("ActualHeight");
            heightBinding.Source = adornedElement;
            this.redPencilLineControl.SetBinding(FrameworkElement.HeightProperty, heightBinding);
        }

        /// <summary>
        /// An event that is raised when the sticky note sends a request to be deleted.
        /// </summary>
        public event EventHandler RequestDeleteNote;

        public event EventHandler ItemSelected;

        public event EventHandler PositioningCompleted;

        public event EventHandler<DragDeltaEventArgs> DragDelta;

        /// <summary>
        /// Kept for callers; nothing in this class reads it.
        /// </summary>
        public Annotation Annotation { get; set; }

        public double PositionX
        {
            get { return this.redPencilLineControl.X; }
            set { this.redPencilLineControl.X = value; }
        }

        /// <summary>
        /// Returns 0 when the adorned element is not a DocumentPageView.
        /// </summary>
        public int PageNumber
        {
            get
            {
                var documentPageView = this.AdornedElement as DocumentPageView;
                if (documentPageView == null)
                    return 0;
                return documentPageView.PageNumber;
            }
        }

        public double PositionY
        {
            get { return this.redPencilLineControl.Y; }
            set { this.redPencilLineControl.Y = value; }
        }

        /// <summary>
        /// Set from the constructor argument; the control receives the same path instance.
        /// </summary>
        public Path Path { get; set; }

        public void BringIntoView()
        {
            // Bring page into view
            var documentPageView = this.AdornedElement as DocumentPageView;
            var fixedPage = documentPageView.DocumentPaginator.GetPage(documentPageView.PageNumber).Visual as FrameworkElement;

            // The target rectangle starts at the control's X and Y and uses the thumb's width and
            // height.
            fixedPage.BringIntoView(new Rect(this.redPencilLineControl.X, this.redPencilLineControl.Y, redPencilLineControl.pathThumb.Width, redPencilLineControl.pathThumb.Height));

            // A background thread waits 100 ms and then queues the selection at ApplicationIdle
            // priority on the UI thread, so higher-priority dispatcher work is handled before the
            // control is selected.
            Thread waitThread = new Thread(() =>
            {
                Thread.Sleep(100);
                this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new Action(() =>
                    {
                        this.redPencilLineControl.Select();
                    }));
            });

            waitThread.Start();
        }

        public void Select()
        {
            this.redPencilLineControl.Select();
        }

        public void Deselect()
        {
            this.redPencilLineControl.Deselect();
        }

        /// <summary>
        /// Raised again with this adorner as sender and with empty arguments.
        /// </summary>
        private void OnRedPencilLineControlPositioningComplete(object sender, EventArgs e)
        {
            if (this.PositioningCompleted != null)
            {
                this.PositioningCompleted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The control's DragDeltaEventArgs are passed on unchanged, so listeners see the original
        /// horizontal and vertical changes.
        /// </summary>
        private void OnRedPencilLineControlDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.DragDelta != null)
            {
                this.DragDelta(this, e);
            }
        }

        private void RaiseItemSelected(object sender, EventArgs e)
        {
            if (ItemSelected != null)
            {
                ItemSelected(this, EventArgs.Empty);
            }
        }

        // <summary>
        // Used for handing the show delete option event and bubbling it to the FixedPageView
        // </summary>
        private void RaiseRequestDeleteNote(object sender, EventArgs e)
        {
            if (this.RequestDeleteNote != null)
            {
                this.RequestDeleteNote(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Positions child elements.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Translating the origin from the adorned element into its own space gives (0, 0), so
            // the control is arranged at the element's top-left corner at its desired size.
            var adornerOrigin = new Point();
            var adornedElement = this.AdornedElement;
            adornerOrigin = adornedElement.TranslatePoint(adornerOrigin, adornedElement);
            this.redPencilLineControl.Arrange(new Rect(adornerOrigin, redPencilLineControl.DesiredSize));
            return finalSize;
        }

        /// <summary>
        /// <see cref="FrameworkElement.GetVisualChild"/> Overrides.
        /// Override to support VisualChildrenCount.
        /// </summary>
        /// <param name="index">Index of the visual child element.</param>
        /// <returns>Visual instance at the specified index.</returns>
        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the only child, which matches VisualChildrenCount of 1.
            if (index == 0)
            {
                return this.redPencilLineControl;
            }

            return base.GetVisualChild(index);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        public double PathWidth
        {
            // ActualWidth and ActualHeight are 0 until the thumb has gone through layout.
            get { return this.redPencilLineControl.pathThumb.ActualWidth; }
        }

        public double PathHeight
        {
            get { return this.redPencilLineControl.pathThumb.ActualHeight; }
        }
    }
}
