/*
 * Loads the annotations stored in an XPS package into an in-memory XML store and shows them over a
 * DocumentViewerEx through the WPF AnnotationService and its own adorners. Text notes and
 * red-pencil strokes are drawn as adorners on the viewer's adorner layer, and sticky notes are
 * left to the service. Load fills a flat info list and a per-page index of annotation ids. Show
 * and PageViewsChanged turn the ids for loaded pages into adorners. Store events stamp authors,
 * rebuild the index and raise the dirty flag. Save writes back only the current login's
 * annotations, then reloads; SetLogin, SetFio and SetEventHandler must run before Load and Show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.Xml;
using PeldaLin;
using Path = System.Windows.Shapes.Path;

namespace Visualizer
{
    /// <summary>
    /// Owns one viewer's annotation service, store and adorners. A manager built with the
    /// parameterless constructor has no viewer or service, so every member that reads _service
    /// throws on it.
    /// </summary>
    internal class AnnotationManager : MarshalByRefObject
    {
        #region private поля
        /// <summary>
        /// Adorner layer over the viewer's content host. It stays null if the template lookup in
        /// the constructor fails, and then every adorner operation throws.
        /// </summary>
        AdornerLayer layer;
        /// <summary>
        /// Text-note adorner that has edit focus; set and cleared by its GotEditFocus and
        /// LostEditFocus handlers and used by HideTooltip.
        /// </summary>
        internal AnnotationAdorner adornerWithTooltip;
        private DocumentViewerEx _viewer;
        private AnnotationService _service;
        private bool _readOnly;
        private IVisualEventsHandler _eventHandler;
        /// <summary>
        /// In-memory store over the annotation part of the package opened by Load; null before Load
        /// and after Clear.
        /// </summary>
        private XmlStreamStore _store;
        private List<AnnotationInfo> _list;
        /// <summary>
        /// Compared with Authors[1] of each annotation to decide ownership in IsMyAnnotation.
        /// </summary>
        private string _login = "";
        private string _fio = "";
        /// <summary>
        /// Number of the next text-note mark for this login; LoadAnnotationsList recomputes it from
        /// the stored marks.
        /// </summary>
        private int nextMarkIndex = 1;
        /// <summary>
        /// First letter of the full name set by SetFio; null disables text-note creation.
        /// </summary>
        private string markLetter;
        /// <summary>
        /// Set when FocusAnnotation opens a sticky note's popup.
        /// </summary>
        internal bool isStickyNotePopupFocused;

        private readonly string _annotRelsType = "http://schemas.microsoft.com/xps/2005/06/annotations";
        private readonly string annotNamespace = "http://schemas.microsoft.com/windows/annotations/2003/11/base";
        private readonly string _annotContentType = "application/vnd.ms-package.annotations+xml";
        private readonly string _fixedDocumentSequenceContentType = "application/vnd.ms-package.xps-fixeddocumentsequence+xml";
        private readonly string _annotationFile = "/Annotations.xml";

        /// <summary>
        /// Maps a 0-based page number to the ids of the annotations on that page.
        /// LoadAnnotationsList rebuilds it on load and after each store change, and the page-load
        /// paths read it to know which adorners to create.
        /// </summary>
        private Dictionary<int, List<Guid>> annotations = new Dictionary<int, List<Guid>>();
        /// <summary>
        /// Id that PageViewLoaded should scroll into view once its page loads; set by
        /// FocusAnnotation, Guid.Empty when none.
        /// </summary>
        private Guid bringAnnotationToViewId = Guid.Empty;
        /// <summary>
        /// Red-pencil lines selected together, always from a single page; dragging one moves them
        /// all, and Delete removes them all.
        /// </summary>
        internal List<RedPencilLineAdorner> selectedRedPencilLineAdorners = new List<RedPencilLineAdorner>();
        #endregion

        #region публичные свойства
        /// <summary>
        /// Set by store changes and edits and cleared by Save, Clear or a false reply from the
        /// event handler.
        /// </summary>
        public bool IsDirty
        {
            get;
            private set;
        }

        public bool IsEnabled
        {
            get
            {
                return _service.IsEnabled;
            }
        }

        /// <summary>
        /// True only after SetFio has been given a non-blank name.
        /// </summary>
        public bool AnnotationCreationAvailable
        {
            get
            {
                return markLetter != null;
            }
        }

        #endregion

        #region конструкторы
        public AnnotationManager()
        {
        }

        /// <summary>
        /// Requires a viewer whose template is already applied, because PART_ContentHost is looked
        /// up at once.
        /// </summary>
        public AnnotationManager(DocumentViewerEx viewer)
        {
            _viewer = viewer;
            _service = new AnnotationService(_viewer);

            // Any failure here, such as a missing template part, is swallowed. The layer then
            // stays null and no PageViewsChanged handler is attached.
            try
            {
                var host = _viewer.Template.FindName("PART_ContentHost", _viewer) as ScrollViewer;
                layer = AdornerLayer.GetAdornerLayer(host.Content as FrameworkElement);

                _viewer.PageViewsChanged += viewerPageViewsChanged;
            }
            catch (Exception)
            {
            }

            IsDirty = false;
        }
        #endregion

        #region методы для DocumentViewer
        /// <summary>
        /// Page views are recycled as the user scrolls. Each one that is not loaded yet and shows a
        /// page with annotations gets a Loaded handler, which creates that page's adorners.
        /// </summary>
        private void viewerPageViewsChanged(object sender, EventArgs e)
        {
            try
            {
                // While the service is disabled no adorners are wanted, so no handler is attached.
                if (_service.IsEnabled)
                {
                    foreach (DocumentPageView pageView in _viewer.PageViews)
                    {
                        if (!pageView.IsLoaded && annotations.ContainsKey(pageView.PageNumber))
                        {
                            // Removed first, so a page view waiting to load holds one handler.
                            pageView.Loaded -= PageViewLoaded;
                            pageView.Loaded += PageViewLoaded;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Dialog.ShowMessage(ex, null);
            }
        }

        /// <summary>
        /// Builds adorners for every annotation id indexed under the loaded page. If one of them is
        /// the id FocusAnnotation is waiting for, it is scrolled into view and the wait is cleared,
        /// so it happens only once.
        /// </summary>
        private void PageViewLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DocumentPageView view = sender as DocumentPageView;

                Adorner newAdorner;
                foreach (Guid id in annotations[view.PageNumber])
                {
                    // For a red-pencil annotation only the last line's adorner comes back, so the
                    // scroll targets that line.
                    newAdorner = CreateAnnotationAdorner(view, id);
                    if (newAdorner != null)
                    {
                        if (bringAnnotationToViewId == id)
                        {
                            bringAnnotationToViewId = Guid.Empty;
                            newAdorner.BringIntoView();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Dialog.ShowMessage(ex, null);
            }
        }

        public bool IsAnnotationReadOnly
        {
            get
            {
                return _readOnly;
            }
        }

        /// <summary>
        /// Создает примечание с заданным id
        /// </summary>
        /// <param name="pageView">вид страницы, на которую ставится примечание</param>
        /// <param name="id">id нового примечания</param>
        /// <returns>Созданный примечание или null</returns>
        private Adorner CreateAnnotationAdorner(DocumentPageView pageView, Guid id)
        {
            if (_service.Store == null)
            {
                return null;
            }

            Annotation annotation = _service.Store.GetAnnotation(id);
            if (annotation == null)
            {
                return null;
            }

            // A red-pencil annotation holds several lines. Each geometry child gets its own
            // adorner, placed at the point of the same index. The adorner is read-only if the
            // manager is read-only or the annotation belongs to another login.
            if (annotation.AnnotationType.Name.Equals(AnnotationHelper.RedPencilName))
            {
                List<Point> points;
                GeometryGroup geometry = GetGeometryFromAnnotation(annotation, out points);
                // Null means cargo 1 does not hold "anb:Data" elements, so there is nothing to
                // draw.
                if (geometry == null)
                {
                    return null;
                }

                #region just focus
                RedPencilLineToFocus = Guid.Empty;
                #endregion
                RedPencilLineAdorner item = null;
                int index = 0;

                Path oneLine;
                foreach (var path in geometry.Children)
                {
                    oneLine = new Path() { Data = path };
                    item = new RedPencilLineAdorner(pageView, oneLine, points[index], annotation, _readOnly || !IsMyAnnotation(annotation), (RedPencilLineToFocus == annotation.Id)) { Tag = 1 };
                    // Each line adorner is wired for selection, group deletion, group dragging and
                    // the re-merge that runs when the drag ends.
                    AdornerHelper.AddAdornerToLayer(layer, item, 1);
                    item.ItemSelected += adorner_ItemSelected;
                    item.RequestDeleteNote += adornerRequestDeleteRedPencil;
                    item.DragDelta += oneLineAdorner_DragDelta;
                    item.PositioningCompleted += adorner_PositioningCompleted;
                    index++;

                }

                // Returns the last line's adorner, or null when the geometry had no children.
                return item;
            }

                       
            if (annotation.AnnotationType.Name.Equals(AnnotationHelper.TextNoteName))
            {
                // Text notes get one adorner, added straight to the layer and wired for deletion
                // and edit-focus tracking.
                AnnotationAdorner newAdorner = new AnnotationAdorner(pageView, annotation, _readOnly || !IsMyAnnotation(annotation));
                newAdorner.RequestDeleteNote += adornerRequestDeleteNote;
                newAdorner.GotEditFocus += adornerGotEditFocus;
                newAdorner.LostEditFocus += adornerLostEditFocus;

                layer.Add(newAdorner);

                return newAdorner;
            }


            return null;
        }

        /// <summary>
        /// Keeps a multi-line selection moving as one block. The same horizontal and vertical
        /// change is added to each selected line except the sender, which is not shifted here.
        /// </summary>
        private void oneLineAdorner_DragDelta(object sender, DragDeltaEventArgs e)
        {
            RedPencilLineAdorner changedAdorner = sender as RedPencilLineAdorner;

            foreach (var selectedAdorner in selectedRedPencilLineAdorners)
            {
                if (changedAdorner != selectedAdorner)
                {
                    selectedAdorner.PositionX += e.HorizontalChange;
                    selectedAdorner.PositionY += e.VerticalChange;
                }
            }
        }

        /// <summary>
        /// When a drag ends, each selected line is regrouped with the lines it now touches. The
        /// loop is by index because a pass reads but does not change the selection list.
        /// </summary>
        private void adorner_PositioningCompleted(object sender, EventArgs e)
        {
            for (int i = 0; i < selectedRedPencilLineAdorners.Count; i++)
            {
                var selectedAdorner = selectedRedPencilLineAdorners[i];
                RearrangeAnnotations(selectedAdorner, true);
            }
        }

        /// <summary>
        /// Regroups one moved line. Every line on the same page whose shape now overlaps it is
        /// collected. All lines of the annotations owning those overlapping lines are copied,
        /// together with the moved line, into a new annotation, and the merged annotations and the
        /// moved line's old entry are removed. With needRearrangeAll, former siblings that no
        /// longer overlap are each regrouped afterwards with false, so the recursion stops after
        /// one level.
        /// </summary>
        private void RearrangeAnnotations(RedPencilLineAdorner selectedAdorner, bool needRearrangeAll)
        {
            Annotation annotation = selectedAdorner.Annotation;

            List<RedPencilLineAdorner> redPencilLineAdorners = new List<RedPencilLineAdorner>();
            List<RedPencilLineAdorner> needRearrange = new List<RedPencilLineAdorner>();

            // Only adorners of the same page view are candidates, so lines on other pages never
            // merge.
            var adorners = layer.GetAdorners(selectedAdorner.AdornedElement);
            if (adorners == null)
            {
                return;
            }

            foreach (var redPencilLineAdorner in adorners.OfType<RedPencilLineAdorner>())
            {
                if (selectedAdorner != redPencilLineAdorner && ExistIntersectionOfAdorners(selectedAdorner, redPencilLineAdorner))
                {
                    redPencilLineAdorners.Add(redPencilLineAdorner);
                }
                else if (selectedAdorner != redPencilLineAdorner)
                {
                    // A sibling from the moved line's own annotation that no longer overlaps will
                    // need its own regrouping.
                    if (needRearrangeAll && ((selectedAdorner.Annotation.Id == redPencilLineAdorner.Annotation.Id)))
                    {
                        needRearrange.Add(redPencilLineAdorner);
                    }
                }
            }

            redPencilLineAdorners.Add(selectedAdorner);

            List<Guid> guids = new List<Guid>();
            // The smallest X and smallest Y of the group become the new annotation's metadata Left
            // and Top. Example: lines at (10,20) and (5,30) give (5,20).
            Point position = TransformPaths(redPencilLineAdorners);
            GeometryGroup geometryGroup = new GeometryGroup();
            Guid id;
            List<Point> points;
            GeometryGroup geometryFromAnnotation;
            List<Point> newPoints = new List<Point>();
            foreach (var redPencilLineAdorner in redPencilLineAdorners)
            {
                id = redPencilLineAdorner.Annotation.Id;
                // Each overlapping annotation is copied once, with all its lines and their stored
                // points, even when several of its lines overlap.
                if (!guids.Contains(id) && (redPencilLineAdorner != selectedAdorner))
                {
                    guids.Add(id);
                    geometryFromAnnotation = GetGeometryFromAnnotation(redPencilLineAdorner.Annotation, out points);
                    newPoints.AddRange(points);
                    AddGeometry(geometryGroup, geometryFromAnnotation);
                }
            }

            // When the moved line's own annotation was not copied above, only the moved line is
            // added, at its current position.
            if (!guids.Contains(annotation.Id))
            {
                AddGeometry(geometryGroup, selectedAdorner.Path.Data);
                newPoints.Add(new Point(selectedAdorner.PositionX, selectedAdorner.PositionY));
            }

            // Stored points of selected lines are out of date after a drag. A child whose first 40
            // invariant characters match a selected line's data takes that line's current position
            // instead.
            for (int index = 0; index < geometryGroup.Children.Count; index++)
            {
                foreach (var redPencilLineAdorner in selectedRedPencilLineAdorners)
                {
                    if (geometryGroup.Children[index].ToString(CultureInfo.InvariantCulture).Substring(0, 40).Equals(redPencilLineAdorner.Path.Data.ToString(CultureInfo.InvariantCulture).Substring(0, 40)))
                    {
                        newPoints[index] = new Point(redPencilLineAdorner.PositionX, redPencilLineAdorner.PositionY);
                    }
                }
            }

            Path path = new Path();
            path.Data = geometryGroup;

            // The new annotation is created with empty path data and then rewritten by
            // SavePathToAnnotation, which writes one element with Left and Top per child. Adding
            // it to the store raises StoreContentChanged, which stamps the authors and reloads the
            // lists.
            var newAnnotation = CreateRedPencilAnnotation(selectedAdorner.PageNumber, new Path { Data = new PathGeometry() }, position);

            SavePathToAnnotation(newAnnotation, path, newPoints);

            // Adorners still pointing at the merged annotations are moved to the new one before
            // those annotations are deleted.
            selectedAdorner.Annotation = newAnnotation;

            foreach (var redPencilLineAdorner in adorners.OfType<RedPencilLineAdorner>())
            {
                if (guids.Contains(redPencilLineAdorner.Annotation.Id))
                {
                    redPencilLineAdorner.Annotation = newAnnotation;
                }
            }

            // The moved line is removed from its former annotation; if it was that annotation's
            // only line, the whole annotation is deleted.
            DeleteLineFromAnnotation(annotation, selectedAdorner.Path.Data);
            
            foreach (var guid in guids)
            {
                _store.DeleteAnnotation(guid);
            }

            foreach (RedPencilLineAdorner redPencilLineAdorner in needRearrange)
            {
                RearrangeAnnotations(redPencilLineAdorner, false);
            }
        }

        /// <summary>
        /// Returns the top-left corner of the group as the smallest X and Y of the adorner
        /// positions, used as the new annotation's position. Each adorner is also given a fresh
        /// Path around its existing geometry.
        /// </summary>
        private Point TransformPaths(List<RedPencilLineAdorner> redPencilLineAdorners)
        {
            double minXPoint = redPencilLineAdorners[0].PositionX;
            double minYPoint = redPencilLineAdorners[0].PositionY;

            double left;
            double top;
            foreach (var redPencilLineAdorner in redPencilLineAdorners)
            {
                left = redPencilLineAdorner.PositionX;
                top = redPencilLineAdorner.PositionY;
                if (left < minXPoint)
                {
                    minXPoint = left;
                }

                if (top < minYPoint)
                {
                    minYPoint = top;
                }
            }

            foreach (var redPencilLineAdorner in redPencilLineAdorners)
            {
                Geometry data = redPencilLineAdorner.Path.Data;
                Path newPath = new Path { Data = data };
                redPencilLineAdorner.Path = newPath;
            }

            return new Point(minXPoint, minYPoint);
        }

        /// <summary>
        /// Each line's geometry is intersected with itself under a translation to its position,
        /// which yields a path geometry in page coordinates. The two are then intersected, and a
        /// non-empty result means the shapes overlap.
        /// </summary>
        private bool ExistIntersectionOfAdorners(RedPencilLineAdorner redPencilLineAdorner1, RedPencilLineAdorner redPencilLineAdorner2)
        {
            PathGeometry geometry1 = Geometry.Combine(redPencilLineAdorner1.Path.Data, redPencilLineAdorner1.Path.Data, GeometryCombineMode.Intersect, new TranslateTransform(redPencilLineAdorner1.PositionX, redPencilLineAdorner1.PositionY));
            PathGeometry geometry2 = Geometry.Combine(redPencilLineAdorner2.Path.Data, redPencilLineAdorner2.Path.Data, GeometryCombineMode.Intersect, new TranslateTransform(redPencilLineAdorner2.PositionX, redPencilLineAdorner2.PositionY));

            PathGeometry resultGeometry = Geometry.Combine(geometry1, geometry2, GeometryCombineMode.Intersect, null);

            return !resultGeometry.IsEmpty();
        }

        /// <summary>
        /// Flattens a GeometryGroup into the parent and skips children the parent collection
        /// already contains. A non-group geometry is added without that check.
        /// </summary>
        private void AddGeometry(GeometryGroup parentGeometryGroup, Geometry geometry)
        {
            GeometryGroup geometryGroup = geometry as GeometryGroup;
            if (geometryGroup != null)
            {
                foreach (Geometry child in geometryGroup.Children)
                {
                    if (!parentGeometryGroup.Children.Contains(child))
                    {
                        parentGeometryGroup.Children.Add(child);
                    }
                }
            }
            else
            {
                parentGeometryGroup.Children.Add(geometry);
            }
        }

        private void adorner_ItemSelected(object sender, EventArgs e)
        {
            RedPencilLineAdorner redPencilLineAdorner = sender as RedPencilLineAdorner;
            if (redPencilLineAdorner == null)
            {
                return;
            }

            // Keeps the selection on a single page: picking a line on another page deselects and
            // drops the earlier ones first.
            if (selectedRedPencilLineAdorners.Count > 0 && selectedRedPencilLineAdorners[0].PageNumber != redPencilLineAdorner.PageNumber)
            {
                foreach (var selectedRedPencilLineAdorner in selectedRedPencilLineAdorners)
                {
                    selectedRedPencilLineAdorner.Deselect();
                }
                selectedRedPencilLineAdorners.Clear();
            }

            // A line already selected is not added twice.
            if (!selectedRedPencilLineAdorners.Contains(redPencilLineAdorner))
            {
                selectedRedPencilLineAdorners.Add(redPencilLineAdorner);    
            }
        }

        /// <summary>
        /// Public entry for clearing the red-pencil selection from outside; each line is told to
        /// deselect before the list is emptied.
        /// </summary>
        public void DeselectRedPencilLineAdorner()
        {
            if (selectedRedPencilLineAdorners != null)
            {
                foreach (var selectedRedPencilLineAdorner in selectedRedPencilLineAdorners)
                {
                    selectedRedPencilLineAdorner.Deselect();
                }

                selectedRedPencilLineAdorners.Clear();
            }
        }

        /// <summary>
        /// Reads a red-pencil annotation back into geometries and per-line positions. Cargo 0 gives
        /// the annotation-level Left and Top, which stand in for any line element lacking its own
        /// attributes. That is the case for the single element written when the annotation is
        /// created. Returns null when the first element of cargo 1 is not "anb:Data".
        /// </summary>
        private GeometryGroup GetGeometryFromAnnotation(Annotation annotation, out List<Point> points)
        {
            GeometryCollection geometryCollection = new GeometryCollection();
            points = new List<Point>();
            var cargo = annotation.Cargos[0];
            var xmlElement = cargo.Contents[0];
            double defaultLeft = Convert.ToDouble(xmlElement.Attributes["Left", annotNamespace].Value, CultureInfo.InvariantCulture);
            double defaultTop = Convert.ToDouble(xmlElement.Attributes["Top", annotNamespace].Value, CultureInfo.InvariantCulture);

            if (annotation.Cargos[1].Contents[0].Name.Equals("anb:Data"))
            {
                CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;

                // The thread culture is switched to invariant while the text is parsed and
                // restored after, so the parse reads the invariant-culture text the writers
                // produce.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                try
                {
                    string data;
                    Geometry geometry;
                    double xCoord;
                    double yCoord;
                    foreach (XmlElement xmlNode in annotation.Cargos[1].Contents)
                    {
                        data = xmlNode.InnerText;
                        geometry = Geometry.Parse(data);
                        geometryCollection.Add(geometry);

                        try
                        {
                            // Per-line Left and Top are written without a namespace by
                            // SavePathToAnnotation, unlike the namespaced metadata attributes.
                            xCoord = Convert.ToDouble(xmlNode.Attributes["Left"].Value, CultureInfo.InvariantCulture);
                            yCoord = Convert.ToDouble(xmlNode.Attributes["Top"].Value, CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                            xCoord = defaultLeft;
                            yCoord = defaultTop;
                        }

                        points.Add(new Point(xCoord, yCoord));
                    }
                }
                catch (Exception)
                {
                    // A line that fails to parse deletes the whole annotation from the store, yet
                    // the geometries parsed before the failure are still returned.
                    _store.DeleteAnnotation(annotation.Id);
                }
                Thread.CurrentThread.CurrentCulture = currentCulture;

                GeometryGroup geometryGroup = new GeometryGroup();

                #region просто сфокусировать
                RedPencilLineToFocus = Guid.Empty;
                #endregion

                foreach (Geometry geometry in geometryCollection)
                {
                    geometryGroup.Children.Add(geometry);
                }

                return geometryGroup;
            }

            return null;
        }

        /// <summary>
        /// Rewrites cargo 1 of a red-pencil annotation as one "anb:Data" element per child of the
        /// group, with points[i] as its Left and Top, so points must hold at least as many entries
        /// as there are children. Nothing is written unless cargo 1 already starts with such an
        /// element.
        /// </summary>
        private void SavePathToAnnotation(Annotation annotation, Path path, List<Point> points)
        {
            if (annotation.Cargos[1].Contents[0].Name.Equals("anb:Data"))
            {
                CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;

                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                // Changing cargo contents of an annotation in the store raises CargoChanged, which
                // reaches storeAnnotationChanged and marks the document dirty.
                annotation.Cargos[1].Contents.Clear();

                var geometryGroup = path.Data as GeometryGroup;
                if (geometryGroup != null)
                {
                    int i = 0;
                    XmlElement xmlElement;
                    foreach (var child in geometryGroup.Children)
                    {
                        xmlElement = (new XmlDocument()).CreateElement("anb:Data", annotNamespace);
                        xmlElement.SetAttribute("Left", points[i].X.ToString(CultureInfo.InvariantCulture));
                        xmlElement.SetAttribute("Top", points[i].Y.ToString(CultureInfo.InvariantCulture));
                        xmlElement.InnerText = child.ToString(CultureInfo.InvariantCulture);
                        annotation.Cargos[1].Contents.Add(xmlElement);
                        i++;
                    }
                }
                Thread.CurrentThread.CurrentCulture = currentCulture;
            }
        }

        #endregion

        #region обработчики событий примечаний
        private void adornerLostEditFocus(object sender, EventArgs e)
        {
            adornerWithTooltip = null;
        }

        private void adornerGotEditFocus(object sender, EventArgs e)
        {
            adornerWithTooltip = sender as AnnotationAdorner;
        }

        /// <summary>
        /// Deletes the note from the store, which raises StoreContentChanged and reloads the lists,
        /// and takes its adorner off the layer.
        /// </summary>
        private void adornerRequestDeleteNote(object sender, EventArgs e)
        {
            AnnotationAdorner adorner = sender as AnnotationAdorner;

            _store.DeleteAnnotation(adorner.Annotation.Id);
            layer.Remove(adorner);
        }

        /// <summary>
        /// Deletes every selected line, not only the one that raised the request, and empties the
        /// selection.
        /// </summary>
        private void adornerRequestDeleteRedPencil(object sender, EventArgs e)
        {
            foreach (var selectedRedPencilLineAdorner in selectedRedPencilLineAdorners)
            {
                // Each selected line is removed from whatever annotation it currently points to,
                // which after a merge may differ from the one it was created with.
                DeleteLineFromAnnotation(selectedRedPencilLineAdorner.Annotation, selectedRedPencilLineAdorner.Path.Data);
                layer.Remove(selectedRedPencilLineAdorner);    
            }
            selectedRedPencilLineAdorners.Clear();
        }

        /// <summary>
        /// Removes one line from a red-pencil annotation by matching the default-culture text form
        /// of each geometry child. When the annotation has no readable geometry or just one line,
        /// the whole annotation is deleted instead. With no match, the annotation is left
        /// unchanged.
        /// </summary>
        private void DeleteLineFromAnnotation(Annotation annotation, Geometry geometryToRemove)
        {
            List<Point> points;
            var geometry = GetGeometryFromAnnotation(annotation, out points);

            if (geometry == null || geometry.Children.Count == 1)
            {
                _store.DeleteAnnotation(annotation.Id);
                return;
            }

            for (int i = 0; i < geometry.Children.Count; i++)
            {
                Geometry g = geometry.Children[i];
                if (g.ToString().Equals(geometryToRemove.ToString()))
                {
                    geometry.Children.Remove(g);
                    // The point list is kept aligned with the children, so index i goes from both.
                    points.RemoveAt(i);
                    SavePathToAnnotation(annotation, new Path { Data = geometry }, points);
                    return;
                }
            }
        }
        #endregion

        #region методы для инициализации данных
        /// <summary>
        /// Установка логина. Вызвать перед открытием файла
        /// </summary>
        /// <param name="value">Логин</param>
        public void SetLogin(string value)
        {
            // Must be set before Load: ownership and mark numbering are computed from this value
            // when the list is loaded.
            _login = value;
        }

        /// <summary>
        /// Установка ФИО. Вызвать перед открытием файла
        /// </summary>
        /// <param name="value">ФИО</param>
        public void SetFio(string value)
        {
            // A null or blank name disables text-note creation; otherwise its first character
            // becomes the mark letter, as in "K" for a name starting with K.
            if (value == null || value.Trim() == "")
            {
                markLetter = null;
                _fio = null;
            }
            else
            {
                markLetter = value.Substring(0, 1);
                _fio = value;
            }
        }

        /// <summary>
        /// Загрузка файла
        /// </summary>
        /// <param name="fileName">Полное имя файла (c://Documents/1.xps)</param>
        public void Load(string fileName)
        {
            try
            {
                // The package is opened in memory, so edits go to the store only until Save writes
                // them back.
                var pack = XpsWorkflow.GetMemoryPackage(fileName);

                _store = GetStreamStoreAnnotations(pack);
                // StoreContentChanged is attached before the first list load; CargoChanged is
                // attached after it, so the loading pass itself does not fire edit events.
                _store.StoreContentChanged += Store_StoreContentChanged;
                LoadAnnotationsList();
                _store.CargoChanged += storeAnnotationChanged;
            }
            catch (Exception ex)
            {
                Dialog.ShowMessage(ex, null);
            }
        }

        private void storeAnnotationChanged(object sender, AnnotationResourceChangedEventArgs e)
        {
            DoAnnotationEdited(e.Annotation);
        }

        /// <summary>
        /// Drops the store and list and clears the dirty flag; the per-page index is left as it was
        /// until the next load.
        /// </summary>
        public void Clear()
        {
            StopAnnotationService();
            _list = null;
            _store = null;
            IsDirty = false;
        }

        public void Show(bool readOnly)
        {
            // The read-only flag must be recorded before the service starts, because adorners read
            // it when they are created.
            _readOnly = readOnly;
            StartAnnotationService(_store);
        }

        public void Hide()
        {
            StopAnnotationService();
        }

        /// <summary>
        /// Установка обработчика событий. Вызвать перед Show
        /// </summary>
        /// <param name="handler">Обработчик событий</param>
        public void SetEventHandler(IVisualEventsHandler handler)
        {
            // Required before any annotation change: the dirty-flag handlers call it without a
            // null check.
            _eventHandler = handler;
        }
        #endregion

        #region методы для работы с примечаниями
        /// <summary>
        /// Кол-во примечаний. Вызвать после Load();
        /// </summary>
        /// <returns>Кол-во примечаний</returns>
        public int GetAnnotationCount()
        {
            // Returns 0 before Load or after Clear.
            if (_list == null)
            {
                return 0;
            }
            return _list.Count;
        }

        /// <summary>
        /// Кол-во примечаний на странице. Вызвать после Load();
        /// </summary>
        /// <param name="pageNumber">Номер страницы, начиная с 0</param>
        /// <returns>Кол-во примечаний на данной странице</returns>
        public int GetAnnotationCountOnPage(int pageNumber)
        {
            // Pages without annotations are absent from the index, so they count as 0.
            if (!annotations.ContainsKey(pageNumber))
            {
                return 0;
            }
            return annotations[pageNumber].Count;
        }

        public IAnnotation GetAnnotation(int index)
        {
            // Throws if Load has not filled the list or the index is out of range.
            return _list[index];
        }

        /// <summary>
        /// Id of a sticky note whose page was not loaded when FocusAnnotation ran.
        /// </summary>
        internal Guid StickyNoteToFocus = Guid.Empty;
        /// <summary>
        /// Compared in CreateAnnotationAdorner with the annotation being drawn and passed to each
        /// line adorner.
        /// </summary>
        internal Guid RedPencilLineToFocus = Guid.Empty;

        /// <summary>
        /// Button call func to Focuse certain stickynote
        /// </summary>
        /// <param name="id">id of needed note</param>
        public void FocusAnnotation(Guid id)
        {
            // Does nothing while the service is disabled; any exception in the lookup or
            // navigation is swallowed.
            if (!_service.IsEnabled)
            {
                return;
            }
            try
            {
                Annotation annot = _service.Store.GetAnnotation(id);

                if (annot == null)
                {
                    return;
                }

                if (annot.AnnotationType.Name == AnnotationHelper.TextNoteName)
                {
                    // Stored page numbers are 0-based and GoToPage is 1-based, so page 0 is shown
                    // as page 1.
                    int pageNumber = GetAnnotationPageNumber(annot);
                    // If the page is not loaded yet, PageViewLoaded scrolls the note into view
                    // once it loads; the idle callback covers a page that is already loaded.
                    bringAnnotationToViewId = annot.Id;
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                                new Action(() =>
                                {
                                    foreach (DocumentPageView pageView in _viewer.PageViews)
                                    {
                                        if (pageView.PageNumber == pageNumber)
                                        {
                                            if (pageView.IsLoaded)
                                            {
                                                var adorners = layer.GetAdorners(pageView);
                                                foreach (var adorner in adorners)
                                                {
                                                    AnnotationAdorner annotationAdorner = adorner as AnnotationAdorner;
                                                    if (annotationAdorner != null && annotationAdorner.Annotation.Id == annot.Id)
                                                    {
                                                        annotationAdorner.BringIntoView();
                                                        bringAnnotationToViewId = Guid.Empty;
                                                        return;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }));

                    // Navigation is requested after the callback is queued, so by the time the
                    // callback runs at application-idle priority, layout has caught up.
                    _viewer.GoToPage(pageNumber + 1);
                    _viewer.ViewPageNumber = pageNumber + 1;
                }
                else if (annot.AnnotationType.Name == AnnotationHelper.TextStickyNoteName)
                {
                    // A sticky note's page comes from the "Value" pair of its first content
                    // locator rather than from cargo metadata.
                    int pageNumber = int.Parse((annot.Anchors[0].ContentLocators[0] as ContentLocator).Parts[0].NameValuePairs["Value"]);

                    foreach (DocumentPageView pageView in _viewer.PageViews)
                    {
                        if (pageView.PageNumber == pageNumber && pageView.IsLoaded)
                        {
                            // The service places each sticky note in an adorner with a single
                            // visual child. Layer children with exactly one child are checked for
                            // a StickyNoteControl attached to this annotation.
                            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(layer); i++)
                            {
                                DependencyObject child = VisualTreeHelper.GetChild(layer, i);
                                if (VisualTreeHelper.GetChildrenCount(child) == 1) //AnnotationControlAdorner
                                {
                                    DependencyObject control = VisualTreeHelper.GetChild(child, 0);
                                    if (control is StickyNoteControl && GetAttachedAnnotation((StickyNoteControl)control) == annot)
                                    {
                                        StickyNoteControl stickyNote = (StickyNoteControl)control;
                                        Point point = GetAttachedAnnotationPoint(stickyNote);

                                        (pageView.DocumentPaginator.GetPage(pageView.PageNumber).Visual as FrameworkElement).BringIntoView(
                                            new Rect(point.X, point.Y, 20, 10));

                                        Dispatcher parentThreadDispatcher = Dispatcher.CurrentDispatcher;
                                        // The popup is opened 200 ms later on the UI dispatcher
                                        // from a background thread, after the scroll has had time
                                        // to settle.
                                        Thread thread = new Thread(delegate()
                                        {
                                            Thread.Sleep(200);
                                            parentThreadDispatcher.Invoke(new ThreadStart(() =>
                                            {
                                                Popup popup = (Popup)stickyNote.Template.FindName("PART_Popup", stickyNote);
                                                isStickyNotePopupFocused = true;
                                                popup.IsOpen = true;
                                            }));
                                        });

                                        thread.Start();
                                        return;
                                    }
                                }
                            }
                        }
                    }

                    // The note is not on a loaded page, so its id is kept and the viewer moves to
                    // its page.
                    StickyNoteToFocus = id;
                    _viewer.GoToPage(pageNumber + 1);
                    _viewer.ViewPageNumber = pageNumber + 1;
                }
                else if (annot.AnnotationType.Name == AnnotationHelper.RedPencilName)
                {
                    // For red pencil, navigation comes first; the idle callback then brings every
                    // line of the annotation into view, not just the first.
                    int pageNumber = GetAnnotationPageNumber(annot);
                    _viewer.GoToPage(pageNumber + 1);
                    _viewer.ViewPageNumber = pageNumber + 1;

                    bringAnnotationToViewId = annot.Id;
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                        new Action(() =>
                        {
                            foreach (DocumentPageView pageView in _viewer.PageViews)
                            {
                                if (pageView.PageNumber == pageNumber)
                                {
                                    if (pageView.IsLoaded)
                                    {
                                        var adorners = layer.GetAdorners(pageView);
                                        foreach (var adorner in adorners)
                                        {
                                            RedPencilLineAdorner redLineAdorner = adorner as RedPencilLineAdorner;
                                            if (redLineAdorner != null && redLineAdorner.Annotation.Id == annot.Id)
                                            {
                                                redLineAdorner.BringIntoView();
                                                bringAnnotationToViewId = Guid.Empty;

                                            }
                                        }
                                    }
                                }
                            }

                        }));
                    RedPencilLineToFocus = id;
                }


            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Reads the 0-based page number from the namespaced PageNumber attribute of cargo 0;
        /// throws if it is missing.
        /// </summary>
        private int GetAnnotationPageNumber(Annotation annotation)
        {
            return int.Parse(annotation.Cargos[0].Contents[0].Attributes["PageNumber", annotNamespace].Value);
        }

        /// <summary>
        /// Сохраняет свои примечания в файл
        /// </summary>
        /// <param name="fileName">имя файла с примечаниями</param>
        /// <param name="needForceSave">сохранить, даже если изменений не было</param>
        public void Save(string fileName, bool needForceSave = false)
        {
            // Without changes the file is not touched unless needForceSave is set.
            if (!needForceSave && !IsDirty)
            {
                return;
            }
            XpsDocument baseXpsDocument = XpsWorkflow.Open(fileName, true);
            if (baseXpsDocument == null)
            {
                return;
            }

            XmlStreamStore store = null;
            try
            {
                // The annotation part is reached through the package registered in PackageStore
                // under the file's URI, so fileName must be an absolute path.
                Package package = PackageStore.GetPackage(new Uri(fileName, UriKind.Absolute));
                store = GetStreamStoreAnnotations(package);

                var annotationsFromFile = (List<Annotation>)store.GetAnnotations();
                var tempAnnotations = (List<Annotation>)_store.GetAnnotations();

                // Merge rule: every annotation of the current login is removed from the file and
                // replaced with that login's annotations from memory. Annotations of other logins
                // in the file are kept untouched.
                for (int i = 0; i < annotationsFromFile.Count; i++)
                {
                    if (IsMyAnnotation(annotationsFromFile[i]))
                    {
                        store.DeleteAnnotation(annotationsFromFile[i].Id);
                    }
                }

                for (int i = 0; i < tempAnnotations.Count; i++)
                {
                    if (IsMyAnnotation(tempAnnotations[i]))
                    {
                        store.AddAnnotation(tempAnnotations[i]);
                    }
                }
                
                store.Flush();
                store.Dispose();
                package.Flush();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with only the original message; the finally block still
                // disposes the store and closes the document.
                throw new ApplicationException(string.Format("Произошла ошибка в момент сохранения файла\n{0}", ex.Message));
            }
            finally
            {
                if (store != null)
                {
                    store.Dispose();
                }
                if (baseXpsDocument != null)
                {
                    XpsWorkflow.Close(baseXpsDocument);
                }
            }

            // Reloading replaces the store with one read back from the saved file. A running
            // service is restarted on it so the adorners match what was written.
            Load(fileName);

            if (_service.IsEnabled)
            {
                StartAnnotationService(_store);
            }

            IsDirty = false;
        }
        #endregion

        #region закрытые вспомогательные методы
        /// <summary>
        /// Authors are stamped as full name then login when an annotation is added, so index 1
        /// holds the login. An annotation with fewer than two authors belongs to no one here: it is
        /// shown read-only and never saved.
        /// </summary>
        internal bool IsMyAnnotation(Annotation annotation)
        {
            return (annotation.Authors.Count > 1 && annotation.Authors[1] == _login);
        }

        private XmlStreamStore GetStreamStoreAnnotations(Package package)
        {
            // The store reads and writes through the part's stream, so Flush on the store is what
            // puts changes into the package.
            PackagePart annotationPart = GetAnnotationPart(package);
            Stream input = annotationPart.GetStream();
            return new XmlStreamStore(input);
        }

        private void StartAnnotationService(XmlStreamStore store)
        {
            // Stopping first clears any existing adorners, so a restart never leaves duplicates.
            StopAnnotationService();
            _service.Enable(store);
            foreach (DocumentPageView page in _viewer.PageViews)
            {
                // Only pages already loaded are handled here; pages that load later get their
                // adorners through viewerPageViewsChanged and PageViewLoaded.
                if (page.IsLoaded && annotations.ContainsKey(page.PageNumber))
                {
                    DocumentPageView page1 = page;
                    // Creation is queued at ContextIdle, after the service has had a chance to
                    // process the new store; page1 copies the loop variable for the closure.
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        foreach (Guid id in annotations[page1.PageNumber])
                        {
                            if (page1.DocumentPaginator != null)
                            {
                                CreateAnnotationAdorner(page1, id);
                            }
                        }
                    }));
                }
            }
        }

        private void StopAnnotationService()
        {
            // Disabling the service does not remove the custom adorners, so text-note and
            // red-pencil adorners are collected and removed here. They are gathered first because
            // removing them during the index loop would shift the remaining children.
            if (_service.IsEnabled)
            {
                _service.Disable();

                List<Adorner> adorners = new List<Adorner>();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(layer); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(layer, i);
                    if (child is AnnotationAdorner || child is RedPencilLineAdorner)
                    {
                        adorners.Add(child as Adorner);
                    }
                }
                foreach (Adorner adorner in adorners)
                {
                    layer.Remove(adorner);
                }
            }
        }

        /// <summary>
        /// Finds the annotation part linked from the fixed document sequence; if several links
        /// exist, the last one wins. With no link, any part already at the fixed annotation path is
        /// deleted and a new one is created and linked.
        /// </summary>
        private PackagePart GetAnnotationPart(Package xpsPackage)
        {
            PackagePart fixedDocumentSequencePart = xpsPackage.GetPart(GetFixedDocumentSequenceUri(xpsPackage));
            PackageRelationship relationship = null;

            foreach (PackageRelationship packageRelationship in fixedDocumentSequencePart.GetRelationshipsByType(_annotRelsType))
            {
                relationship = packageRelationship;
            }

            PackagePart annotationPart = null;
            if (relationship == null)
            {
                xpsPackage.DeletePart(new Uri(_annotationFile, UriKind.Relative));
                annotationPart = xpsPackage.CreatePart(
                    PackUriHelper.CreatePartUri(new Uri(_annotationFile, UriKind.Relative)),
                    _annotContentType);
                fixedDocumentSequencePart.CreateRelationship(annotationPart.Uri, TargetMode.Internal, _annotRelsType);
            }
            else
            {
                annotationPart = xpsPackage.GetPart(relationship.TargetUri);
                if (annotationPart == null)
                {
                    // A link whose target cannot be found is reported with the target address.
                    throw new ApplicationException(string.Format("Связь с аннотациями не может быть найдена\n{0}", relationship.TargetUri));
                }
            }

            return annotationPart;
        }

        /// <summary>
        /// Returns the first part with the fixed-document-sequence content type, or null when the
        /// package has none.
        /// </summary>
        private Uri GetFixedDocumentSequenceUri(Package package)
        {
            foreach (PackagePart part in package.GetParts())
            {
                if (part.ContentType == _fixedDocumentSequenceContentType)
                {
                    return part.Uri;
                }
            }

            return null;
        }

        /// <summary>
        /// Indexes an annotation by its 0-based page. Sticky notes take the page from the first
        /// value of their first locator part, and other types from cargo 0's PageNumber. A sticky
        /// note whose locator is not a ContentLocator lands on page 0.
        /// </summary>
        private void AddAnnotationToDictionary(Annotation annotation)
        {
            int pageNumber = 0;
            if (annotation.AnnotationType.Name == AnnotationHelper.TextStickyNoteName)
            {
                ContentLocator contentLocator = annotation.Anchors[0].ContentLocators[0] as ContentLocator;
                if (contentLocator != null)
                {
                    pageNumber = Convert.ToInt32(contentLocator.Parts[0].NameValuePairs.Values.ToList()[0]);
                }
            }
            else
            {
                pageNumber = int.Parse(annotation.Cargos[0].Contents[0].Attributes["PageNumber", annotNamespace].Value);
            }

            if (!annotations.ContainsKey(pageNumber))
            {
                annotations.Add(pageNumber, new List<Guid>());
            }

            annotations[pageNumber].Add(annotation.Id);
        }

        private void LoadAnnotationsList()
        {
            try
            {
                // Rebuilds the list, index and next mark number from scratch, so it can run after
                // every store change without piling up duplicates.
                nextMarkIndex = 1;
                _list = new List<AnnotationInfo>();
                annotations.Clear();
                foreach (Annotation annotation in _store.GetAnnotations())
                {
                    if (annotation.AnnotationType.Name == AnnotationHelper.TextNoteName)
                    {
                        try
                        {
                            var info = new AnnotationInfo(annotation);
                            _list.Add(info);
                            if (info.Login == _login)
                            {
                                // Marks are the letter followed by a number. For this login's
                                // notes the number after the first character is parsed, and
                                // nextMarkIndex goes one past the highest. Example: marks "K2" and
                                // "K7" give 8.
                                string markId = annotation.Cargos[0].Contents[0].Attributes["Mark", annotNamespace].Value;
                                int id = int.Parse(markId.Substring(1, markId.Length - 1));
                                if (id >= nextMarkIndex)
                                {
                                    nextMarkIndex = id + 1;
                                }
                            }

                            AddAnnotationToDictionary(annotation);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (annotation.AnnotationType.Name == AnnotationHelper.TextStickyNoteName)
                    {
                        _list.Add(new AnnotationInfo(annotation));
                        AddAnnotationToDictionary(annotation);

                        if (annotation.Cargos.Count != 0)
                        {
                            // Stored sticky notes with an IsExpanded attribute have it set to
                            // "True".
                            var attribute = annotation.Cargos[0].Contents[0].Attributes.GetNamedItem("IsExpanded", annotNamespace);
                            if (attribute != null)
                            {
                                attribute.Value = "True";
                            }
                        }
                    }
                    else if (annotation.AnnotationType.Name == AnnotationHelper.RedPencilName)
                    {
                        try
                        {
                            var info = new AnnotationInfo(annotation);
                            _list.Add(info);
                            AddAnnotationToDictionary(annotation);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Dialog.ShowMessage(ex, "Ошибка при загрузке файла примечаний\n" + ex.Message);
                return;
            }
        }

        private double GetValueAsDouble(XmlElement xmlElement, string attributeName, string @namespace)
        {
            return double.Parse(xmlElement.Attributes[attributeName, @namespace].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// New annotations get the full name and then the login as authors, which is the order
        /// IsMyAnnotation depends on. In read-only mode changes do not mark the document dirty.
        /// </summary>
        private void Store_StoreContentChanged(object sender, StoreContentChangedEventArgs e)
        {
            if (e.Action == StoreContentAction.Added)
            {
                e.Annotation.Authors.Add(_fio);
                e.Annotation.Authors.Add(_login);
            }

            if (!_readOnly)
            {
                DoUserChangeAnnotations();
            }
        }

        /// <summary>
        /// Walks up the visual tree from a control and returns the first StickyNoteControl found,
        /// or null at the root.
        /// </summary>
        internal static StickyNoteControl FindParentStickyNote(DependencyObject control)
        {
            if (control == null)
            {
                return null;
            }

            if (control is StickyNoteControl)
            {
                return control as StickyNoteControl;
            }

            return FindParentStickyNote(VisualTreeHelper.GetParent(control));
        }

        /// <summary>
        /// The list is reloaded so counts and indexes follow the store. The handler may answer
        /// false, which clears the dirty flag again.
        /// </summary>
        private void DoUserChangeAnnotations()
        {
            IsDirty = true;
            LoadAnnotationsList();
            if (!_eventHandler.UserChangeAnnotations())
            {
                IsDirty = false;
            }
        }

        /// <summary>
        /// The edited annotation's entry is replaced in place, keeping list order and indexes,
        /// before the handler is told.
        /// </summary>
        private void DoAnnotationEdited(Annotation annotation)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i].Id == annotation.Id)
                {
                    _list.RemoveAt(i);
                    _list.Insert(i, new AnnotationInfo(annotation));
                    break;
                }
            }

            IsDirty = true;
            if (!_eventHandler.AnnotationEdited(new AnnotationInfo(annotation)))
            {
                IsDirty = false;
            }
        }
        #endregion


        /// <summary>
        /// Turns an ink stroke drawn on a page into a red-pencil annotation; the stroke is changed
        /// in place. Its points are first scaled by 100/Zoom to page coordinates at 100 %. Then the
        /// stroke is shifted so its bounding box starts at the origin, and that top-left corner
        /// becomes the stored position. Example: at Zoom 200 a stroke bounded from (300,100)
        /// becomes one at (150,50) and is moved to (0,0).
        /// </summary>
        public void CreateRedPencilAnnotation(DocumentPageView page, Stroke stroke)
        {
            stroke.Transform(new ScaleTransform(100 / _viewer.Zoom, 100 / _viewer.Zoom).Value, false);

            Rect bounds = stroke.GetBounds();
            Point transformPosition = new Point(bounds.Left, stroke.GetBounds().Top);
            stroke.Transform(new TranslateTransform(-transformPosition.X, -transformPosition.Y).Value, false);
            var path = new Path();
            path.Data = stroke.GetGeometry(AnnotationHelper.DefaultDrawingAttributes);
            var annotation = CreateRedPencilAnnotation(page.PageNumber, path, transformPosition);

            var adorner = CreateAnnotationAdorner(page, annotation.Id);

            var redPencilLineAdorner = adorner as RedPencilLineAdorner;
            if (redPencilLineAdorner != null)
            {
                // At context-idle priority, once the adorner is laid out, the new line becomes the
                // only selection and goes through the drag-end regrouping, which merges it with
                // any lines it crosses.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        selectedRedPencilLineAdorners.Clear();
                        selectedRedPencilLineAdorners.Add(redPencilLineAdorner);
                        adorner_PositioningCompleted(redPencilLineAdorner, EventArgs.Empty);
                    }));
            }
        }

        /// <summary>
        /// Builds the red-pencil layout read back by GetGeometryFromAnnotation: cargo 0 is metadata
        /// with Top, Left and the 0-based PageNumber, and cargo 1 is a single "anb:Data" element.
        /// The annotation is added to the store, which raises StoreContentChanged and stamps the
        /// authors.
        /// </summary>
        private Annotation CreateRedPencilAnnotation(int pageNumber, Path path, Point position)
        {
            Annotation annotation = new Annotation(new XmlQualifiedName(AnnotationHelper.RedPencilName, annotNamespace), Guid.NewGuid(), DateTime.Now, DateTime.Now);
            AnnotationResource cargo = new AnnotationResource("Meta Data");
            XmlDocument doc = new XmlDocument();
            XmlElement metaData = doc.CreateElement("anb:MetaData", annotNamespace);
            metaData.SetAttribute("Top", annotNamespace, position.Y.ToString(CultureInfo.InvariantCulture));
            metaData.SetAttribute("Left", annotNamespace, position.X.ToString(CultureInfo.InvariantCulture));
            metaData.SetAttribute("PageNumber", annotNamespace, pageNumber.ToString(CultureInfo.InvariantCulture));
            cargo.Contents.Add(metaData);
            annotation.Cargos.Add(cargo);

            cargo = new AnnotationResource("Data");

            // The single data element carries no Left or Top, so readers fall back to the metadata
            // position.
            metaData = doc.CreateElement("anb:Data", annotNamespace);
            metaData.InnerText = path.Data.ToString(CultureInfo.InvariantCulture);
            cargo.Contents.Add(metaData);
            annotation.Cargos.Add(cargo);

            _store.AddAnnotation(annotation);
            return annotation;
        }

        /// <summary>
        /// Добавляет слой примечаний
        /// </summary>
        /// <param name="page">вид страницы, на которую добавляется примечание</param>
        /// <param name="position">позиция примечания</param>
        public void CreateAnnotation(DocumentPageView page, Point position)
        {
            // Without a mark letter from SetFio no text note can be created.
            if (markLetter == null)
            {
                return;
            }

            Annotation annotation = new Annotation(new XmlQualifiedName(AnnotationHelper.TextNoteName, annotNamespace), Guid.NewGuid(), DateTime.Now, DateTime.Now);
            AnnotationResource cargo = new AnnotationResource("Meta Data");
            XmlDocument doc = new XmlDocument();
            XmlElement metaData = doc.CreateElement("anb:MetaData", annotNamespace);
            metaData.SetAttribute("Top", annotNamespace, position.Y.ToString(CultureInfo.InvariantCulture));
            metaData.SetAttribute("Left", annotNamespace, position.X.ToString(CultureInfo.InvariantCulture));
            // The mark is the letter plus the running number, as in "K3", and the counter moves on
            // at once so the next note gets "K4".
            metaData.SetAttribute("Mark", annotNamespace, markLetter + nextMarkIndex.ToString());
            metaData.SetAttribute("PageNumber", annotNamespace, page.PageNumber.ToString());
            nextMarkIndex++;
            cargo.Contents.Add(metaData);
            annotation.Cargos.Add(cargo);

            cargo = new AnnotationResource("Text Data");
            metaData = doc.CreateElement("anb:Text", annotNamespace);

            var section = new Section();
            // The note body starts as an empty Section saved as XAML, encoded as UTF-8 bytes and
            // then as base64 text.
            metaData.InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(XamlWriter.Save(section)));
            cargo.Contents.Add(metaData);
            annotation.Cargos.Add(cargo);

            // Adding to the store raises StoreContentChanged, which stamps the authors and
            // rebuilds the list and index before the adorner is created.
            _store.AddAnnotation(annotation);

            AnnotationAdorner control = CreateAnnotationAdorner(page, annotation.Id) as AnnotationAdorner;
            if (control != null)
            {
                // The new note opens in edit mode straight away.
                control.StartEditing();
            }
        }

        /// <summary>
        /// The adorner is given focus before its tooltip is hidden, and the reference is then
        /// cleared.
        /// </summary>
        internal void HideTooltip()
        {
            if (adornerWithTooltip != null)
            {
                adornerWithTooltip.Focus();
                adornerWithTooltip.HideTooltip();
                adornerWithTooltip = null;
            }
        }

        /// <summary>
        /// Reads the Annotation property of the object held in the sticky note's non-public
        /// attached-annotation field, found by reflection.
        /// </summary>
        internal static Annotation GetAttachedAnnotation(StickyNoteControl stickyNote)
        {
            var attachedAnnotation = GetAttachedAnnotationObject(stickyNote);
            return (Annotation)attachedAnnotation.GetType().
                 GetProperty("Annotation").GetGetMethod().
                 Invoke(attachedAnnotation, null);
        }

        /// <summary>
        /// Relies on a non-public instance field of StickyNoteControl; if that field is not found,
        /// the call throws.
        /// </summary>
        private static object GetAttachedAnnotationObject(StickyNoteControl stickyNote)
        {
            FieldInfo attachedAnnotationField = stickyNote.GetType().GetField("_attachedAnnotation", BindingFlags.Instance | BindingFlags.NonPublic);
            return attachedAnnotationField.GetValue(stickyNote);
        }

        /// <summary>
        /// Reads the AnchorPoint property of the same attached-annotation object, used by
        /// FocusAnnotation to scroll to the note.
        /// </summary>
        internal static Point GetAttachedAnnotationPoint(StickyNoteControl stickyNote)
        {
            var attachedAnnotation = GetAttachedAnnotationObject(stickyNote);
            return (Point)attachedAnnotation.GetType().
                GetProperty("AnchorPoint").GetGetMethod().
                Invoke(attachedAnnotation, null);
        }
    }
}
