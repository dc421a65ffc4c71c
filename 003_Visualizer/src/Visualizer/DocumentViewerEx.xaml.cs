/*
 * Extends the WPF DocumentViewer so that it displays a formatted temporary copy of an XPS file as
 * the document, while page imagery from a tile manager is painted behind each page through a
 * CanvasControl held in the page's VisualBrush background. Setting FileName produces the copy,
 * initialises the tiles from the caller's file and loads the copy as Document. After scrolling,
 * zooming or page-view changes, the canvases are refreshed with each page's visible region. Zoom
 * commands and SetScaleInternal subscribe a dispatcher hook that replaces the viewer's internal
 * SetScale operation with SetScaleDelegateOverload. That method keeps the point under the mouse
 * fixed or applies queued offsets, and raises ZoomChanged to rebuild the inverse ScaleTransform.
 * The class also tracks the current page while scrolling, draws scroll-bar marks, a selected-page
 * border and per-page red-pencil adorners, and scrolls by middle-button drag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using PeldaLin;
using DifferenceEngine;
using System.Windows.Threading;

namespace Visualizer
{
    /// <summary>
    /// OnApplyTemplate looks this part up and fills it with a SizeControl bound to the current page
    /// number; when the template lacks it the size display is skipped, but PART_ContentHost must
    /// exist because its ScrollChanged is subscribed without a null check.
    /// </summary>
    [TemplatePart(Name = "PART_PageSize", Type = typeof(ContentControl))]
    public class DocumentViewerEx : DocumentViewer
    {
        #region Properties

        /// <summary>
        /// Bubbling event raised by SetScaleDelegateOverload after a mouse-anchored zoom step; the
        /// constructor subscribes the viewer itself, so each raise rebuilds ScaleTransform. Zooms
        /// applied through SetScaleInternal do not raise it.
        /// </summary>
        public static readonly RoutedEvent ZoomChangedEvent =
            EventManager.RegisterRoutedEvent("ZoomChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(DocumentViewerEx));
        

        /// <summary>
        /// Событие, возникающее при изменении масштаба
        /// </summary>
        public event RoutedEventHandler ZoomChanged
        {
            add { AddHandler(ZoomChangedEvent, value); }
            remove { RemoveHandler(ZoomChangedEvent, value); }
        }


        /// <summary>
        /// Событие, возникающее после загрузки страницы
        /// </summary>
        public event GetPageCompletedEventHandler OnDocumentLoaded;

        /// <summary>
        /// Признак необходимости вывода рамки выбранной страницы
        /// </summary>
        public bool IsPageBorderRequired
        {
            get { return (bool)GetValue(IsPageBorderRequiredProperty); }
            set { SetValue(IsPageBorderRequiredProperty, value); }
        }

        /// <summary>
        /// Признак необходимости вывода рамки выбранной страницы
        /// </summary>
        public static readonly DependencyProperty IsPageBorderRequiredProperty =
            DependencyProperty.Register("IsPageBorderRequired", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Масштаб документа
        /// </summary>
        public ScaleTransform ScaleTransform
        {
            // UpdateScaleTransform replaces the object rather than changing it, so bindings to
            // this property see a new transform on each zoom change; it stays null until the first
            // update.
            get { return (ScaleTransform)GetValue(ScaleTransformProperty); }
            set { SetValue(ScaleTransformProperty, value); }
        }

        /// <summary>
        /// Масштаб документа
        /// </summary>
        public static readonly DependencyProperty ScaleTransformProperty =
            DependencyProperty.Register("ScaleTransform", typeof(ScaleTransform), typeof(DocumentViewerEx));
        
        /// <summary>
        /// Cобытие о добавлении новой линии
        /// </summary>
        public event EventHandler<AddedStrokeEventArgs> StrokeAdded;

        #endregion

        #region Dctor & Members

        public DocumentViewerEx()
        {
            // Stored once so that the += in the zoom paths and the -= in DispatcherHookHandler and
            // SetScaleInternal operate on the same delegate.
            dispatcherHook = DispatcherHookHandler;
            tilesManager = new TilesManager();
            dictionaryRedPencilAdorners = new Dictionary<int, RedPencilAdorner>();

            this.PreviewKeyDown += DocumentViewerEx_PreviewKeyDown;


            // A property descriptor observes ViewportHeight, so the scroll-bar marks are laid out
            // again and resized whenever the visible height changes.
            var dpd = DependencyPropertyDescriptor.FromProperty(ViewportHeightProperty, typeof(DocumentViewerEx));
            if (dpd != null)
            {
                dpd.AddValueChanged(this, (a, b) =>
                {
                    ChangeViewportSize();
                });
            }

            this.ZoomChanged += new RoutedEventHandler(DocumentViewerEx_ZoomChanged);
        }

        void DocumentViewerEx_ZoomChanged(object sender, RoutedEventArgs e)
        {
            UpdateScaleTransform();
        }
        

        void UpdateScaleTransform()
        {
            // Computes the inverse of the zoom factor: Zoom 200 gives 1 / 2.0 = 0.5 and Zoom 50
            // gives 2.0, so anything scaled by this transform cancels the document zoom.
            double realZoom = 1.0 / (Zoom / 100.0);
            ScaleTransform = new ScaleTransform(realZoom, realZoom);
        }

        /// <summary>
        /// Replaced by a template-bound instance in OnApplyTemplate; FileName refreshes its
        /// DataContext binding after each load.
        /// </summary>
        private SizeControl sizeControl = new SizeControl();

        #endregion

        #region private members


        /// <summary>
        /// Получение вертикального скроллбара
        /// </summary>
        private ScrollBar GetVerticalScrollBar()
        {
            // Both lookups depend on applied templates: the viewer's PART_ContentHost scroll
            // viewer and its PART_VerticalScrollBar. Callers use the result without null checks,
            // so this is only usable after OnApplyTemplate.
            ScrollViewer scroller = this.Template.FindName("PART_ContentHost", this) as ScrollViewer;
            return scroller.Template.FindName("PART_VerticalScrollBar", scroller) as ScrollBar;
        }

        //Проблемы с размером адорнера (так как фактически он не растягивается)(исключение при отрицательной высоте адорнера)
        internal void ChangeViewportSize()
        {
            // Runs on every ViewportHeight change. It reuses documentHeight from the last
            // ShowScrollBarRectangles call, so the marks keep their document-relative positions
            // while the adorner is stretched to the new viewport height.
            var vScrollBar = GetVerticalScrollBar();
            var scrollBarLayer = AdornerLayer.GetAdornerLayer(vScrollBar);

            var adorners = scrollBarLayer.GetAdorners(vScrollBar);

            // GetAdorners returns null when the scroll bar carries no adorners, for example before
            // any marks were shown.
            if (adorners == null)
                return;

            foreach (var adorner in adorners.OfType<ScrollBarAdorner>())
            {
                adorner.ShowRectangles(vScrollBar, documentHeight);

                adorner.Width = vScrollBar.Width;
                adorner.Height = ViewportHeight;
            }
        }

        internal ScrollBarAdorner ScrollBarAdorner { get; private set; }

        /// <summary>
        /// Добавление меточек выделенных элементов на вертикальный ScrollBar
        /// </summary>
        /// <param name="rectangles"></param>
        internal void ShowScrollBarRectangles(List<List<Rect>> rectangles)
        {
            // Nothing is drawn for an empty list or before a document is loaded, and the existing
            // marks stay in place in that case.
            if (rectangles.Count == 0 || fixedDocumentSequence == null)
                return;

            var vScrollBar = GetVerticalScrollBar();
            var scrollBarLayer = AdornerLayer.GetAdornerLayer(vScrollBar);

            // Old marks are removed first, so only one ScrollBarAdorner sits on the scroll bar.
            AdornerHelper.RemoveAdornersFromLayer(scrollBarLayer, vScrollBar, typeof(ScrollBarAdorner));

            // Total height is the sum of the page heights plus one VerticalPageSpacing between
            // each pair of pages: three 1000-unit pages with spacing 10 give 3000 + 10 * 2 = 3020.
            // The value is kept for ChangeViewportSize.
            documentHeight = 0;
            List<double> pagesHeights = new List<double>(fixedDocumentSequence.DocumentPaginator.PageCount);
            for (int i = 0; i < fixedDocumentSequence.DocumentPaginator.PageCount; i++)
            {
                // Each page is requested from the paginator to read its size, so every call walks
                // the whole document.
                DocumentPage page = fixedDocumentSequence.DocumentPaginator.GetPage(i);
                double pageHeight = page.Size.Height;
                documentHeight += pageHeight;

                pagesHeights.Add(pageHeight);
            }

            documentHeight += VerticalPageSpacing * (pagesHeights.Count - 1);

            // Moves each rectangle from page coordinates into whole-document coordinates before
            // the lists are flattened.
            RecountCoordinates(rectangles, pagesHeights);
            var list = new List<Rect>();
            // Flattens the per-page lists into one list in page order; each inner list is copied
            // before its items are appended.
            foreach (List<Rect> rectangle in rectangles.Select(delegate(List<Rect> rectangle) { return new List<Rect>(rectangle); }))
            {
                list.AddRange(rectangle);
            }

            // Exposed through the ScrollBarAdorner property and sized to the scroll-bar width and
            // the viewport height, the same way ChangeViewportSize resizes it later.
            ScrollBarAdorner = new ScrollBarAdorner(vScrollBar, list, documentHeight);

            scrollBarLayer.Add(ScrollBarAdorner);

            ScrollBarAdorner.Width = vScrollBar.Width;
            ScrollBarAdorner.Height = ViewportHeight;
            Canvas.SetLeft(ScrollBarAdorner, 0);
            Canvas.SetTop(ScrollBarAdorner, 0);            
        }

        /// <summary>
        /// Учет отступов пространств между страницами
        /// </summary>
        /// <param name="rectangles">Прямоугольники для пересчета</param>
        /// <param name="pagesHeights">Список длин страниц(Для рассчета отступа)</param>
        private void RecountCoordinates(List<List<Rect>> rectangles, List<double> pagesHeights)
        {
            // heightSum accumulates the heights of the pages before the current one. A rectangle
            // at Y = 50 in the third list (i = 2), with 1000-unit pages and spacing 10, ends up at
            // 50 + 2000 + 20 = 2070. pagesHeights[i] is read for every list, so the outer list
            // must not hold more entries than the document has pages.
            double heightSum = 0;
            for (int i = 0; i < rectangles.Count; i++)
            {
                List<Rect> pageRectangles = rectangles[i];

                for (int j = 0; j < pageRectangles.Count; j++)
                {
                    // Rect is a value type, so the shifted copy is written back at the same index;
                    // list length and order are unchanged.
                    Rect rect = pageRectangles[j];
                    rect.Y += heightSum + VerticalPageSpacing * i;

                    pageRectangles.RemoveAt(j);
                    pageRectangles.Insert(j, rect);
                }

                heightSum += pagesHeights[i];
            }
        }

        private void DocumentViewerEx_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape leaves red-pencil mode; every RedPencilAdorner has its editing flag bound to
            // IsRedPencilModeEnabled and follows the change.
            if (e.Key == Key.Escape)
            {
                IsRedPencilModeEnabled = false;
            }
        }

        /// <summary>
        /// Set by a left press on something other than text glyphs or the viewer's own background;
        /// the next ScrollChanged is then reverted and the flag cleared.
        /// </summary>
        private bool _wasMousePressed;

        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Undoes the scroll that the press produced by scrolling back by the reported change.
            // The resulting ScrollChanged takes the normal path because the flag is already
            // cleared.
            if (_wasMousePressed)
            {
                _wasMousePressed = false;
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.HorizontalChange);
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.VerticalChange);
            }
            else
            {
                // Only loaded page views count, and their number decides which page is reported as
                // current. ViewPageNumber is one-based, unlike DocumentPageView.PageNumber.
                DocumentPageView[] documentPageViews = this.PageViews.Cast<DocumentPageView>()
                    .Where(documentPageView => documentPageView.IsLoaded)
                    .ToArray();

                switch (documentPageViews.Length)
                {
                    case 0:
                        break;

                    case 1:
                        ViewPageNumber = documentPageViews[0].PageNumber + 1;
                        break;

                    // With two pages visible, the top edge of the second one is measured as a
                    // fraction of the viewer height. Scrolling down uses 0.3 as the threshold and
                    // scrolling up uses 0.7, which gives hysteresis. Scrolling down with the
                    // second page starting at 40% of the height, 0.4 > 0.3 keeps the first page
                    // current; at 20% the second page becomes current.
                    case 2:
                        Point visibleLocation = documentPageViews[1].TranslatePoint(new Point(0, 0), this);
                        double percentY = visibleLocation.Y / ActualHeight;
                        double boundPercentY = (e.VerticalChange > 0) ? 0.3 : 0.7;

                        if (percentY > boundPercentY)
                            ViewPageNumber = documentPageViews[0].PageNumber + 1;
                        else
                            ViewPageNumber = documentPageViews[1].PageNumber + 1;
                        break;

                    case 3:
                        // текущая страница (средняя из 3-х)
                        ViewPageNumber = documentPageViews[1].PageNumber + 1;
                        break;

                    // Four or more loaded views, as at small zoom levels, report the first one.
                    default:
                        ViewPageNumber = documentPageViews[0].PageNumber + 1;
                        break;
                }

                // After every ordinary scroll, the tile image of each loaded page is recomputed
                // for its new visible region, and existing tiles are kept.
                foreach (DocumentPageView documentPageView in this.PageViews)
                {
                    if (documentPageView.IsLoaded)
                        UpdateImage(documentPageView, false);
                }
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// Zero-based page number of the page that last received the border on a right click.
        /// </summary>
        public int SelectedPageViewNumber
        {
            get { return (int)GetValue(SelectedPageViewNumberProperty); }
            set { SetValue(SelectedPageViewNumberProperty, value); }
        }

        public static readonly DependencyProperty SelectedPageViewNumberProperty =
            DependencyProperty.Register("SelectedPageViewNumber", typeof(int), typeof(DocumentViewerEx));

        /// <summary>
        /// One-based number of the page treated as current, updated on scroll; the size display in
        /// the template is bound to it.
        /// </summary>
        public int ViewPageNumber
        {
            get { return (int)GetValue(ViewPageNumberProperty); }
            set { SetValue(ViewPageNumberProperty, value); }
        }

        public static readonly DependencyProperty ViewPageNumberProperty =
            DependencyProperty.Register("ViewPageNumber", typeof(int), typeof(DocumentViewerEx));

        /// <summary>
        /// Describes how much of a page view is on screen. location is the page's top-left corner
        /// relative to the viewer, and zoom is converted from percent to a factor. fittableSize is
        /// the visible part in scaled pixels, and the offsets are how far the page is cut off at
        /// the top and left.
        /// </summary>
        public void GetPageStates(DocumentPageView documentPageView, FixedPage fixedPage,
            out int topOffset, out int leftOffset,
            out System.Windows.Size fittableSize,
            out int fixedPageWidthScaled, out int fixedPageHeightScaled,
            out double zoom)
        {
            Point location = documentPageView.TranslatePoint(new Point(0, 0), this);
            UpdateLayout();

            zoom = Zoom / 100;

            // Scaled page size, truncated to whole pixels: an 816-unit-wide page at Zoom 125 gives
            // (int)1020.0 = 1020.
            fixedPageWidthScaled = (int)(fixedPage.ActualWidth * zoom);
            fixedPageHeightScaled = (int)(fixedPage.ActualHeight * zoom);

            double height;
            // The page starts above the viewer, so the visible height is what remains of it,
            // capped at the viewport. With scaled height 1000, Y = -300 and a 600 viewport,
            // min(700, 600) = 600, and topOffset becomes 300.
            if (location.Y < 0)
            {
                height = Math.Min(fixedPageHeightScaled + location.Y, ViewportHeight);
            }
            else
            {
                // The page starts at or below the viewer top, so the visible height is the
                // viewport space left under it, capped at the page height. Y = 400 in a 600
                // viewport gives min(200, 1000) = 200.
                height = Math.Min(ViewportHeight - location.Y, fixedPageHeightScaled);
            }

            double width;
            if (location.X < 0)
            {
                width = Math.Min(fixedPageWidthScaled + location.X, ViewportWidth);
            }
            else
            {
                width = Math.Min(ViewportWidth - location.X, fixedPageWidthScaled);
            }

            // A negative result means the page lies entirely outside the viewport; Y = 800 in a
            // 600 viewport gives -200, and the full viewport size is used instead.
            if (height < 0)
                height = ViewportHeight;

            if (width < 0)
                width = ViewportWidth;

            fittableSize = new System.Windows.Size(width, height);
            // Offsets are non-zero only when the page is cut off at the top or left.
            topOffset = (location.Y >= 0) ? 0 : (int)Math.Abs(location.Y);
            leftOffset = (location.X >= 0) ? 0 : (int)Math.Abs(location.X);
        }

        /// <summary>
        /// Takes a one-based page number, matching ViewPageNumber, and returns null when no
        /// document is loaded.
        /// </summary>
        internal DocumentPage GetPage(int pageNumber)
        {
            if (fixedDocumentSequence != null && fixedDocumentSequence.DocumentPaginator != null)
            {
                return fixedDocumentSequence.DocumentPaginator.GetPage(pageNumber - 1);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Write-only; each assignment loads a new file and resets per-document state. Errors are
        /// shown via Dialog.ShowMessage, and the viewer keeps whatever state was reached before the
        /// failure.
        /// </summary>
        public string FileName
        {
            set
            {
                XpsDocument xpsDoc = null;
                // Red-pencil adorners are keyed by page number, so entries from the previous
                // document are dropped before loading.
                dictionaryRedPencilAdorners.Clear();

                try
                {
                    tilesManager.Dispose();

                    // Only the previous formatted copy is scheduled for deletion; the caller's
                    // file, kept in _tempFileName, is not deleted here.
                    DeleteTempFile();

                    _tempFileName = value;

                    // Path.GetTempFileName creates an empty file with a unique name, which
                    // FormatFile then fills from the caller's file.
                    _tempFileNameTextOnly = Path.GetTempFileName();

                    XpsFormatter.FormatFile(_tempFileName, _tempFileNameTextOnly);

                    GC.Collect();

                    // Tiles are built from the caller's file, while the formatted copy becomes the
                    // displayed document. If initialisation fails, the method returns without
                    // changing Document or the paginator.
                    if (!tilesManager.Init(_tempFileName, true))
                        return;

                    // The package is opened only to read the document sequence, and the finally
                    // block closes it.
                    xpsDoc = XpsWorkflow.Open(_tempFileNameTextOnly, false);
                    fixedDocumentSequence = xpsDoc.GetFixedDocumentSequence();
                    // Page-completion events of the new paginator feed OnDocumentLoaded and attach
                    // the cursor handler to each page.
                    fixedDocumentSequence.DocumentPaginator.GetPageCompleted += DocumentPaginator_GetPageCompleted;

                    
                    Document = fixedDocumentSequence;

                    // The size display depends on the page sizes of the new document; forcing
                    // UpdateTarget reruns its converter even when ViewPageNumber keeps its
                    // previous value.
                    if (sizeControl != null)
                    {
                        var bindingExpression = sizeControl.GetBindingExpression(DataContextProperty);

                        if (bindingExpression != null)
                        {
                            bindingExpression.UpdateTarget();
                        }
                    }
                    
                    // Deferred to ContextIdle, so the inverse scale is computed only after pending
                    // higher-priority dispatcher work for the new document has run.
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                    new Action(
                    UpdateScaleTransform));
                }
                catch (Exception ex)
                {
                    Dialog.ShowMessage(ex, null);
                }
                finally
                {
                    if (xpsDoc != null)
                    {
                        XpsWorkflow.Close(xpsDoc);
                    }
                }
            }
        }

        /// <summary>
        /// Forwarded for every completed page request, including cancelled ones. The cursor handler
        /// is attached only for requests that were not cancelled and whose visual is a FixedPage.
        /// </summary>
        private void DocumentPaginator_GetPageCompleted(object sender, GetPageCompletedEventArgs e)
        {
            
            if (OnDocumentLoaded != null)
            {
                OnDocumentLoaded(sender, e);
            }

            if (!e.Cancelled)
            {
                // перехватываем движение мыши на странице - чтоб переключать курсоры
                FixedPage fixedPage = e.DocumentPage.Visual as FixedPage;

                if (fixedPage != null)
                {
                    fixedPage.MouseMove += fixedPage_MouseMove;
                }
            }
        }

        /// <summary>
        /// Обработчик движения мыши на странице
        /// Показывает курсор в зависимости от типа области под мышью - textField или другой
        /// </summary>
        void fixedPage_MouseMove(object sender, MouseEventArgs e)
        {
            // Glyphs elements hold the page's text runs, so the I-beam appears over text and the
            // arrow over everything else.
            FixedPage fixedPage = sender as FixedPage;

            if (fixedPage != null)
            {
                if (e.Source is Glyphs)
                    fixedPage.Cursor = Cursors.IBeam;
                else
                    fixedPage.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Attributes are reset to Normal before deletion is scheduled, which clears a read-only
        /// flag, for example. Any failure is swallowed and the field keeps the old path, so the
        /// next call tries again.
        /// </summary>
        private void DeleteTempFile()
        {
            if (string.IsNullOrEmpty(_tempFileNameTextOnly))
                return;

            try
            {
                File.SetAttributes(_tempFileNameTextOnly, FileAttributes.Normal);
                TempFileCleaner.ScheduleDeletion(_tempFileNameTextOnly);
                _tempFileNameTextOnly = string.Empty;
            }
            catch (Exception)
            {
            }
        }
        
        #endregion


        #region Overrides

        /// <summary>
        /// Wires the template parts. ScrollChanged drives page tracking and tile updates. The
        /// page-size display gets a new SizeControl whose DataContext is ViewPageNumber converted
        /// to a size, with the viewer passed as the converter parameter.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            scrollViewer = Template.FindName("PART_ContentHost", this) as ScrollViewer;
            scrollViewer.ScrollChanged += scrollViewer_ScrollChanged;

            ContentControl pageSize = GetTemplateChild("PART_PageSize") as ContentControl;
            if (pageSize == null)
                return;

            // One-way binding: the size display follows the current page but never writes back to
            // it.
            var binding = new Binding("ViewPageNumber")
            {
                Source = this,
                Converter = new PageNumberToSizeConverter(),
                ConverterParameter = this,
                Mode = BindingMode.OneWay
            };

            this.sizeControl = new SizeControl();

            this.sizeControl.SetBinding(DataContextProperty, binding);

            pageSize.Content = sizeControl;
        }

        /// <summary>
        /// Leaving the viewer hides the size container completely; OnMouseMove fades it back in.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            FrameworkElement container = GetTemplateChild("PART_SizeContainer") as FrameworkElement;
            if (container != null)
            {
                container.Opacity = 0;
            }
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Fades the size container by the pointer's distance from its top-left corner. Y is
        /// negated so that positions above the container count as positive, and negative components
        /// are clamped to zero. The distance is the mean of both components, capped at 100 and
        /// treated as 0 below 10. For a point 30 to the right and 50 above, dist = 40 and opacity =
        /// 1 - 40 / 100 = 0.6.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            FrameworkElement container = GetTemplateChild("PART_SizeContainer") as FrameworkElement;
            if (container != null)
            {
                Point point = e.GetPosition(container);
                point.Y = -point.Y;

                if (point.X < 0)
                    point.X = 0;

                if (point.Y < 0)
                    point.Y = 0;

                double dist = (point.X + point.Y) / 2;
                double max = 100;
                double min = 10;

                if (dist > max)
                {
                    dist = max;
                }

                if (dist < min)
                {
                    dist = 0;
                }

                container.Opacity = 1 - (dist / max);
            }
            base.OnMouseMove(e);
        }

        #region Prevent flicker on zoom-in

        /// <summary>
        /// Offsets queued by SetScaleInternal; SetScaleDelegateOverload applies them after the
        /// scale operation when isSetScaleOnly is set.
        /// </summary>
        private double newVerticalOffset;
        private double newHorizontalOffset;
        private bool isSetScaleOnly;

        /// <summary>
        /// Runs for every posted dispatcher operation while subscribed. It reads the operation's
        /// non-public Name through reflection and ignores everything except the DocumentGrid
        /// SetScale delegate.
        /// </summary>
        private void DispatcherHookHandler(object sender, DispatcherHookEventArgs e)
        {
            var operationType = e.Operation.GetType();
            var name = operationType.GetProperty("Name",
                BindingFlags.Instance | BindingFlags.NonPublic).GetValue(e.Operation, null).ToString();

            if (name != "MS.Internal.Documents.DocumentGrid.SetScaleDelegate")
                return;

            var methodField = operationType.GetField("_method", BindingFlags.Instance | BindingFlags.NonPublic);
            operationMethod = methodField.GetValue(e.Operation);

            // The delegate's target exposes its owning viewer; operations for another viewer are
            // left untouched, and the hook stays subscribed.
            var target = ((Delegate)operationMethod).Target;
            var documentViewerOwner = target.GetType().InvokeMember("_documentViewerOwner",
                BindingFlags.Instance | BindingFlags.NonPublic
                    | BindingFlags.GetField, null, target, null);
            if (documentViewerOwner != this)
            {
                operationMethod = null;
                return;
            }

            // Unsubscribed as soon as this viewer's scale operation is found, so one operation per
            // zoom request is intercepted.
            this.Dispatcher.Hooks.OperationPosted -= dispatcherHook;

            // Swaps the operation's payload. The argument is saved in operationArgument, the
            // intercepted delegate becomes the argument, and the callback becomes
            // SetScaleDelegateOverload, which ignores its parameter and reads the saved fields
            // instead.
            var argsField = operationType.GetField("_args", BindingFlags.Instance | BindingFlags.NonPublic);
            operationArgument = argsField.GetValue(e.Operation);

            argsField.SetValue(e.Operation, operationMethod);
            methodField.SetValue(e.Operation, new DispatcherOperationCallback(SetScaleDelegateOverload));
        }

        /// <summary>
        /// State handed from DispatcherHookHandler to SetScaleDelegateOverload: the intercepted
        /// scale delegate and its argument.
        /// </summary>
        private object operationArgument;
        private object operationMethod;

        /// <summary>
        /// Runs in place of the intercepted scale operation. The text editor's selection is
        /// detached through reflection for the duration of the scale call and then put back.
        /// </summary>
        private object SetScaleDelegateOverload(object source)
        {
            object documentViewerBaseTextEditor = typeof(DocumentViewerBase).InvokeMember("_textEditor",
                BindingFlags.Instance | BindingFlags.NonPublic

                    | BindingFlags.GetField, null, this, null);

            if (documentViewerBaseTextEditor == null)
                return null;

            var selectionField = documentViewerBaseTextEditor.GetType().GetField("_selection",
                                    BindingFlags.Instance | BindingFlags.NonPublic);

            object selectionValue = selectionField.GetValue(documentViewerBaseTextEditor);

            var scaleOperation = (DispatcherOperationCallback)operationMethod;

            selectionField.SetValue(documentViewerBaseTextEditor, null);

            // The anchor is the mouse position, or the viewport centre when the pointer lies
            // outside the viewer.
            Point point = Mouse.GetPosition(this);
            if (point.X < 0 || point.Y < 0 || point.X > ActualWidth || point.Y > ActualHeight)
            {
                point = new Point(ViewportWidth / 2, ViewportHeight / 2);
            }

            // Ratios of the anchor within the full extent, measured before scaling and capped at
            // 1. With VerticalOffset 700, mouse Y 300 and ExtentHeight 4000, the ratio is 1000 /
            // 4000 = 0.25.
            double mouseHorizontalRatio = ((HorizontalOffset + point.X) / ExtentWidth);
            if (mouseHorizontalRatio > 1) mouseHorizontalRatio = 1;

            double mouseVerticalRatio = ((VerticalOffset + point.Y) / ExtentHeight);
            if (mouseVerticalRatio > 1) mouseVerticalRatio = 1;

            try
            {
                // Exceptions from the intercepted scale call are swallowed, so the selection is
                // still restored below.
                scaleOperation.Invoke(operationArgument);
            }
            catch
            {
            }

            selectionField.SetValue(documentViewerBaseTextEditor, selectionValue);

            // Queued offsets from SetScaleInternal take precedence over the mouse anchor, and
            // ZoomChanged is not raised on this path.
            if (isSetScaleOnly)
            {
                VerticalOffset = newVerticalOffset;
                HorizontalOffset = newHorizontalOffset;
                isSetScaleOnly = false;
            }
            else
            {
                // Keeps the anchor at the same screen position. Continuing the example, once the
                // extent doubles to 8000 the new offset is 0.25 * 8000 - 300 = 1700. Negative
                // results clamp to 0, and no offset is set when the content fits the viewport.
                if (ExtentHeight > ViewportHeight)
                {
                    double newVerticalOffset = mouseVerticalRatio * ExtentHeight - point.Y;
                    VerticalOffset = newVerticalOffset > 0
                                                                ? newVerticalOffset
                                                                : 0;
                }

                if (ExtentWidth > ViewportWidth)
                {
                    double newHorizontalOffset = mouseHorizontalRatio * ExtentWidth - point.X;
                    HorizontalOffset = newHorizontalOffset > 0
                                                                ? newHorizontalOffset
                                                                : 0;
                }

                // The viewer's own handler recomputes ScaleTransform from the new Zoom.
                RaiseEvent(new RoutedEventArgs(ZoomChangedEvent));
            }
            return null;
        }

        /// <summary>
        /// The hook is subscribed before the base command so that the scale operation it posts is
        /// intercepted. Tile images are then refreshed at SystemIdle with old tiles deleted.
        /// </summary>
        protected override void OnDecreaseZoomCommand()
        {
            this.Dispatcher.Hooks.OperationPosted += dispatcherHook;
            base.OnDecreaseZoomCommand();

            if (this.PageViews.Count == 0)
                return;

            UpdateImages(true);
        }

        /// <summary>
        /// Same sequence as OnDecreaseZoomCommand, for zooming in.
        /// </summary>
        protected override void OnIncreaseZoomCommand()
        {
            this.Dispatcher.Hooks.OperationPosted += dispatcherHook;
            base.OnIncreaseZoomCommand();

            if (this.PageViews.Count == 0)
                return;

            UpdateImages(true);
        }

        /// <summary>
        /// The canvas is not a page child but the Visual of the page's VisualBrush background; any
        /// other background yields null.
        /// </summary>
        private CanvasControl FindCanvasChild(FixedPage fixedPage)
        {
            if (fixedPage.Background is VisualBrush)
            {
                return (fixedPage.Background as VisualBrush).Visual as CanvasControl;
            }

            return null;
        }

        /// <summary>
        /// Creates a page's canvas at most once. It is measured and arranged by hand to the page's
        /// desired size because it is only rendered through a brush and is not placed in the layout
        /// tree.
        /// </summary>
        private void AddCanvasChild(FixedPage fixedPage, DocumentPageView documentPageView = null)
        {
            if (fixedPage == null)
                return;

            CanvasControl canvasControl = FindCanvasChild(fixedPage);

            if (canvasControl == null)
            {
                canvasControl = new CanvasControl(tilesManager, fixedPage);
                canvasControl.Measure(fixedPage.DesiredSize);
                canvasControl.Arrange(new Rect(new Point(), fixedPage.DesiredSize));
                canvasControl.UpdateLayout();

                // Stretch.None with an absolute viewbox of the page size draws the canvas at 1:1
                // behind the page content. The viewbox origin is the viewer's origin translated to
                // itself, which is (0, 0).
                var visualBrush = new VisualBrush(canvasControl) { Stretch = Stretch.None, ViewboxUnits = BrushMappingMode.Absolute };

                var rect = new Rect(0, 0,
                    fixedPage.DesiredSize.Width,
                    fixedPage.DesiredSize.Height);

                visualBrush.Viewbox = new Rect(this.TranslatePoint(new Point(0, 0), this), rect.Size);

                fixedPage.Background = visualBrush;

                // Right after creation the new canvas is filled. Without a page view, all views
                // are updated; otherwise only the given view is, which re-enters UpdateImage and
                // now finds the canvas.
                if (documentPageView == null)
                    UpdateImages(false);
                else
                    UpdateImage(documentPageView, false);
            }
        }

        /// <summary>
        /// Looks up the FixedPage for the view's zero-based page number. A page without a canvas
        /// gets one first, and AddCanvasChild then calls back here to render it. Otherwise
        /// GetPageStates supplies the visible region, and the canvas updates its tiles for that
        /// region, deleting old ones if requested.
        /// </summary>
        private void UpdateImage(DocumentPageView documentPageView, bool needDeleteOldTiles)
        {
            if (fixedDocumentSequence == null)
                return;

            FixedPage fixedPage = fixedDocumentSequence.DocumentPaginator.GetPage(documentPageView.PageNumber).Visual as FixedPage;

            if (fixedPage != null && FindCanvasChild(fixedPage) == null)
            {
                AddCanvasChild(fixedPage, documentPageView);

                return;
            }

            var canvasControl = FindCanvasChild(fixedPage);

            if (canvasControl != null)
            {
                int topOffset;
                int leftOffset;
                System.Windows.Size fittableSize;
                int fixedPageWidthScaled, fixedPageHeightScaled;
                double zoom;
                GetPageStates(documentPageView, fixedPage, out topOffset, out leftOffset, out fittableSize, out fixedPageWidthScaled, out fixedPageHeightScaled, out zoom);
                canvasControl.UpdateImages(documentPageView.PageNumber, topOffset, leftOffset,
                    fittableSize, zoom, fixedPageWidthScaled, fixedPageHeightScaled, needDeleteOldTiles);
            }
            else
            {
                AddCanvasChild(fixedPage, documentPageView);
            }

        }

        /// <summary>
        /// Posted at SystemIdle, so the refresh runs after pending layout and zoom work. It
        /// iterates the page views that exist at that time, not those present at the call.
        /// </summary>
        private void UpdateImages(bool needDeleteOldTiles)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(() =>
            {
                if (this.PageViews.Count < 1)
                    return;

                foreach (DocumentPageView documentPageView in this.PageViews)
                {
                    UpdateImage(documentPageView, needDeleteOldTiles);
                }
            }));
        }

        /// <summary>
        /// Loaded handlers are attached to page views that are not loaded yet, so each one gets its
        /// red-pencil adorner when it enters the tree. Canvas backgrounds are prepared for those
        /// views before the deferred refresh of all views.
        /// </summary>
        protected override void OnPageViewsChanged()
        {
            base.OnPageViewsChanged();

            foreach (DocumentPageView documentPageView in this.PageViews)
            {
                if (!documentPageView.IsLoaded)
                {
                    // Removed first, so a page view waiting to load holds one handler.
                    documentPageView.Loaded -= DocumentPageViewLoaded;
                    documentPageView.Loaded += DocumentPageViewLoaded;
                }
            }

            if (this.PageViews.Count == 0)
                return;

            foreach (DocumentPageView documentPageView in this.PageViews)
            {
                if (!documentPageView.IsLoaded)
                {
                    FixedPage fixedPage = documentPageView.DocumentPaginator.GetPage(documentPageView.PageNumber).Visual as FixedPage;

                    // Pages with no children or no canvas background get one now.
                    if (fixedPage.Children.Count == 0 || FindCanvasChild(fixedPage) == null)
                        AddCanvasChild(fixedPage, documentPageView);
                }
            }

            UpdateImages(false);
        }

        private readonly DispatcherHookEventHandler dispatcherHook;

        /// <summary>
        /// _tempFileName holds the path passed to FileName, which the tiles are built from;
        /// _tempFileNameTextOnly is the formatted temporary copy that is displayed and later
        /// scheduled for deletion.
        /// </summary>
        private string _tempFileName;
        private string _tempFileNameTextOnly;
        private FixedDocumentSequence fixedDocumentSequence;
        private ScrollViewer scrollViewer;
        /// <summary>
        /// Total document height including page spacing; ShowScrollBarRectangles sets it,
        /// ChangeViewportSize reads it, and it is 0 until marks are first shown.
        /// </summary>
        private double documentHeight;


        #endregion
        #endregion

        /// <summary>
        /// Adorner, который располагается поверх выделенной страницы
        /// </summary>
        public PageBorderAdorner PageBorderAdorner;

        /// <summary>
        /// TilesManager
        /// </summary>
        TilesManager tilesManager;

        /// <summary>
        /// Keyed by zero-based DocumentPageView.PageNumber. A page view that loads again replaces
        /// its entry, and FileName clears the whole dictionary.
        /// </summary>
        public Dictionary<Int32, RedPencilAdorner> dictionaryRedPencilAdorners; //<Page Number, RedPencilAdorner>

        /// <summary>
        /// Признак включенного режима рисования красным карандашом
        /// </summary>
        public bool IsRedPencilModeEnabled
        {
            get { return (bool)GetValue(IsRedPencilModeEnabledProperty); }
            set { SetValue(IsRedPencilModeEnabledProperty, value); }
        }

        /// <summary>
        /// Признак включенного режима рисования красным карандашом
        /// </summary>
        public static readonly DependencyProperty IsRedPencilModeEnabledProperty =
            DependencyProperty.Register("IsRedPencilModeEnabled", typeof(bool), typeof(DocumentViewerEx),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Событие при загрузке страницы
        /// </summary>
        /// <param name="sender">Обьект, вызвавшее событие</param>
        /// <param name="e">Параметры события</param>
        void DocumentPageViewLoaded(object sender, RoutedEventArgs e)
        {
            // Adds a new RedPencilAdorner each time a page view loads, provided the view has an
            // adorner layer. The adorner's editing flag follows IsRedPencilModeEnabled through a
            // binding, and its strokes are re-raised through StrokeAdded.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(sender as DocumentPageView);
            if (layer == null)
                return;

            DocumentPageView selectedPageView = sender as DocumentPageView;

            //Строим Adorner
            RedPencilAdorner redPencilAdorner = new RedPencilAdorner(selectedPageView);
            redPencilAdorner.StrokeAdded += redPencilAdorner_StrokeAdded;

            Binding isEnabledBinding = new Binding("IsRedPencilModeEnabled") { Source = this };
            BindingOperations.SetBinding(redPencilAdorner, RedPencilAdorner.IsEditingEnabledProperty, isEnabledBinding);

            //Добавляем на страницу
            if (dictionaryRedPencilAdorners.ContainsKey(selectedPageView.PageNumber))
                dictionaryRedPencilAdorners[selectedPageView.PageNumber] = redPencilAdorner;
            else
                dictionaryRedPencilAdorners.Add(selectedPageView.PageNumber, redPencilAdorner);
            
            layer.Add(redPencilAdorner);
        }

        /// <summary>
        /// Обработка события добавления линии
        /// </summary>
        private void redPencilAdorner_StrokeAdded(object sender, AddedStrokeEventArgs e)
        {
            // Re-raised with the viewer as sender and new arguments carrying the same page view
            // and stroke.
            if (StrokeAdded != null)
            {
                StrokeAdded(this, new AddedStrokeEventArgs(e.DocumentPageView, e.Stroke));
            }
        }
        #region Mouse handling

        /// <summary>
        /// Point where scrolling start - middle click mouse
        /// </summary>
        private Point lastDragScrollPoint;

        /// <summary>
        /// Value of ForceCursor
        /// </summary>
        private object forceCursorValue;

        /// <summary>
        /// A middle press starts drag scrolling. The start point is stored, the local ForceCursor
        /// value is saved for OnPreviewMouseUp, and mouse capture keeps move events arriving when
        /// the pointer leaves the viewer.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                //Get coordinates, set cursor, lock document
                this.lastDragScrollPoint = e.GetPosition(this);
                // ReadLocalValue returns DependencyProperty.UnsetValue when no local value exists,
                // which OnPreviewMouseUp uses to clear the property rather than set it.
                this.forceCursorValue = this.ReadLocalValue(DocumentViewerEx.ForceCursorProperty);
                this.ForceCursor = true;
                this.Cursor = Cursors.ScrollAll;
                this.CaptureMouse();
            }

            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Обработка движения мыши с зажатой кнопокой и колесиком для скроллинга страницы
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Scrolls opposite to the pointer delta so the content follows the hand: moving 20
            // units down lowers the vertical offset by 20. The last point is updated after each
            // step, so each move scrolls only by its own delta.
            ScrollViewer contentHost = this.Template.FindName("PART_ContentHost", this) as ScrollViewer;

            if (contentHost != null && this.IsMouseCaptured && e.MiddleButton == MouseButtonState.Pressed)
            {
                Point currentScrollPoint = e.GetPosition(this);

                contentHost.ScrollToHorizontalOffset(
                    contentHost.HorizontalOffset - currentScrollPoint.X + lastDragScrollPoint.X);

                contentHost.ScrollToVerticalOffset(
                    contentHost.VerticalOffset - currentScrollPoint.Y + lastDragScrollPoint.Y);

                lastDragScrollPoint = currentScrollPoint;
            }

            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// Обработка отпускания средней кнопки мыши - завершение скроллинга
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // Ends drag scrolling only for the middle button while capture is held, and returns
            // ForceCursor to its state before the press.
            if (this.IsMouseCaptured && e.ChangedButton == MouseButton.Middle)
            {
                this.Cursor = Cursors.Arrow;
                this.ReleaseMouseCapture();

                if (this.forceCursorValue == DependencyProperty.UnsetValue)
                    this.ClearValue(DocumentViewerEx.ForceCursorProperty);
                else
                    this.SetValue(DocumentViewerEx.ForceCursorProperty, this.forceCursorValue);
            }

            base.OnPreviewMouseUp(e);
        }

        /// <summary>
        /// Glyphs (text) and the viewer's own background are excluded, so presses there leave the
        /// next scroll unchanged.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!(e.Source is Glyphs) && !(e.Source is DocumentViewerEx))
                _wasMousePressed = true;

            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// A right click on the viewer background clears the page border, and a click on a page
        /// moves the border there. Clicks inside the viewer but outside any page view leave the
        /// border unchanged, because GetDocumentPageView returns null there.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            DocumentPageView documentPageView = GetDocumentPageView(e.Source as DependencyObject);

            if (e.Source is DocumentViewerEx)
            {
                RemovePageBorderAdornerFromPage();
            }
            else
            {
                AddPageBorderAdornerToPage(documentPageView);
            }

            base.OnPreviewMouseRightButtonDown(e);
        }

        /// <summary>
        /// Marks every left press that reaches this handler as handled without calling the base
        /// implementation.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Получить обьект DocumentPageView по визуальному элементу
        /// </summary>
        /// <remarks>
        /// Дерево <see cref="DocumentPageView"/>:
        /// <code>
        /// + DocumentPageView
        /// \--+ FixedPage
        /// \--\-- Children элементы страницы
        /// </code>
        /// </remarks>
        /// <param name="dependencyObject">Дочерний визуальный элемент одной из страниц</param>
        /// <returns>Указанный визуальный элемент является дочерним элементом определенной страницы? Тогда возвращает <see cref="DocumentPageView"/> в противном случае - <code>null</code></returns>
        private DocumentPageView GetDocumentPageView(DependencyObject dependencyObject)
        {
            // Walks up the visual tree until a DocumentPageView is found; reaching this viewer
            // first means the element lies outside any page, and null is returned.
            if (dependencyObject == null)
                return null;

            while (!(dependencyObject is DocumentPageView))
            {
                if (dependencyObject is DocumentViewerEx)
                    return null;

                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }

            return (dependencyObject as DocumentPageView);
        }

        /// <summary>
        /// Удаляет рамку выделенной страницы
        /// </summary>
        private void RemovePageBorderAdornerFromPage()
        {
            // Removes every PageBorderAdorner on the previously bordered page, not only the stored
            // instance, and then clears the reference.
            if (this.PageBorderAdorner == null)
                return;

            DocumentPageView oldSelectedPageView = (this.PageBorderAdorner.AdornedElement as DocumentPageView);
            if (oldSelectedPageView != null)
            {
                AdornerLayer oldSelectedPageViewLayer = AdornerLayer.GetAdornerLayer(oldSelectedPageView);
                if (oldSelectedPageViewLayer != null)
                {
                    Adorner[] adorners = oldSelectedPageViewLayer.GetAdorners(oldSelectedPageView);
                    if (adorners != null)
                    {
                        foreach (Adorner adorner in adorners)
                        {
                            if (adorner is PageBorderAdorner)
                                oldSelectedPageViewLayer.Remove(adorner);
                        }
                    }
                }
            }

            this.PageBorderAdorner = null;
        }

        /// <summary>
        /// Добавляет рамку выделенной страницы
        /// </summary>
        /// <param name="documentPageView">Страница, на которую необходимо добавить рамку</param>
        private void AddPageBorderAdornerToPage(DocumentPageView documentPageView)
        {
            if (documentPageView == null)
                return;

            // Only one page carries the border: the old one is removed before the new adorner is
            // created.
            RemovePageBorderAdornerFromPage();
            this.PageBorderAdorner = new PageBorderAdorner(documentPageView);

            // Shown only while IsPageBorderRequired is true; BooleanToVisibilityConverter maps
            // false to Collapsed.
            Binding visibilityBinding = new Binding("IsPageBorderRequired")
            {
                Source = this,
                Converter = new BooleanToVisibilityConverter()
            };
            this.PageBorderAdorner.SetBinding(PageBorderAdorner.VisibilityProperty, visibilityBinding);

            // Without an adorner layer, the adorner is kept in PageBorderAdorner but not
            // displayed, and SelectedPageViewNumber keeps its previous value.
            AdornerLayer newSelectedPageViewLayer = AdornerLayer.GetAdornerLayer(documentPageView);
            if (newSelectedPageViewLayer == null)
                return;

            newSelectedPageViewLayer.Add(this.PageBorderAdorner);
            SelectedPageViewNumber = documentPageView.PageNumber;
        }

        /// <summary>
        /// Sets Zoom to scale and replaces the mouse-anchored offsets with the given ones. The hook
        /// is subscribed before Zoom is assigned, so the posted scale operation is intercepted and
        /// SetScaleDelegateOverload applies the queued offsets. That path does not raise
        /// ZoomChanged, so ScaleTransform is not recomputed by it.
        /// </summary>
        internal void SetScaleInternal(double scale, double verticalOffset, double horizontalOffset)
        {
            // Без дополнительных флагов нельзя - меняют scroll offset асинхронно, но SetScaleDelegateOverload синхронный.
            // В итоге перезаписывает новые значения смещений старыми. Такая методика позволяет проставить новые значения
            // смещений после отработки SetScaleDelegateOverload.
            isSetScaleOnly = true;
            newVerticalOffset = verticalOffset;
            newHorizontalOffset = horizontalOffset;
            this.Dispatcher.Hooks.OperationPosted += dispatcherHook;
            // When the new zoom equals the current one, no scale operation is posted and the hook
            // never fires, so the offsets are applied directly and the flag and hook are cleared.
            if (Zoom == scale)
            {
                // Если новое значение = старому, то DispatcherHook не срабатывает
                VerticalOffset = verticalOffset;
                HorizontalOffset = horizontalOffset;
                isSetScaleOnly = false;
                this.Dispatcher.Hooks.OperationPosted -= dispatcherHook;
            }
            Zoom = scale;
        }
        #endregion

        /// <summary>
        /// Detaches the document and releases the tiles; FileName has to be set again to show a
        /// document.
        /// </summary>
        public void ClearData()
        {
            this.Document = null;
            tilesManager.Dispose();
        }
    }
}
