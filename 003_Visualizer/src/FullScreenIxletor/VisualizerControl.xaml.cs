/*
 * Wraps a document viewer (MainDoc) and a right-hand tab panel that lists signatures, annotations
 * and version history. Outside code must wait for MainDoc to load, because MainDoc_Loaded creates
 * the event handler that LoadFile writes into; LoadFile then clears the lists, and MainDoc's
 * DocumentLoaded and SignaturesLoaded events refill them. Those lists are ObservableCollections
 * placed into CollectionViewSource resources, which column header clicks re-sort. Signing runs
 * through IFullScreenData's start, finish and cancel save calls. A debugging path keeps per-page
 * Path dictionaries and glyph rectangles and draws them as adorners on page views and as marks on
 * the scroll bar.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using PathHash;
using Visualizer;
using Path = System.Windows.Shapes.Path;

namespace FullScreenIxletor
{    
    public partial class VisualizerControl
    {
        #region члены класса

        /// <summary>
        /// Created in MainDoc_Loaded and null until then; LoadFile writes into it, so LoadFile can
        /// only be called after MainDoc has raised Loaded.
        /// </summary>
        private VisualizerEventsHandler visualizerEventHandler;
        /// <summary>
        /// Keeps the status text from the markup so FillSignaturesTab can put it back after the
        /// loading message set in the constructor.
        /// </summary>
        private string signaturesStatusText;
        /// <summary>
        /// The current user's full name from SetFIO; FillSignaturesTab matches it against each
        /// signature's Fio to decide whether the "you signed" row is shown.
        /// </summary>
        private string _fio;
        /// <summary>
        /// One list of glyph rectangles per page, where index zero is page one; LoadFile resets it,
        /// SetGlyphsRectList fills it, and AddGlyphsAdorner and SetAdornersVisible read it.
        /// </summary>
        protected List<List<Rect>> glyphsRectList { get; set; }
        /// <summary>
        /// Index zero holds page one; SetPathList fills it in page order. It stays null until the
        /// first LoadFile, which SetAdornersVisible checks before using it.
        /// </summary>
        private List<Dictionary<string, Path>> pathDictionaryList; // коллекция: номер страницы - словарь Path'ей
        /// <summary>
        /// The three backing collections are never replaced, only cleared and refilled, so views
        /// bound to them keep the same source object.
        /// </summary>
        private readonly ObservableCollection<IAnnotation> _annotation = new ObservableCollection<IAnnotation>();
        private readonly ObservableCollection<ISignatureDefinition> _signatures = new ObservableCollection<ISignatureDefinition>();
        private readonly ObservableCollection<HistoryItem> historyItems = new ObservableCollection<HistoryItem>();
        /// <summary>
        /// Master debug flag: SetAdornersVisible copies it into both per-kind flags, and page views
        /// that load later use it to set their own adorners.
        /// </summary>
        private bool isAdornersVisible;                     // отображать ли элементы, определяющие Path (для отладки)
        /// <summary>
        /// AddPathAdorner does nothing while this is false.
        /// </summary>
        private bool isPathAdornerVisible=true;             // отображать ли элементы, определяющие Path (для отладки)
        /// <summary>
        /// MainDoc_Loaded passes this to MainDoc.Initialize, so it has to be set before the inner
        /// document loads; VersionControlVisibility also reads it, but no change notification is
        /// raised.
        /// </summary>
        public bool isVersioningEnabled;

        private Visualizer.IFullScreenData dataInterface;   // интерфейс для взаимодействия с формой визуализации
        private string fileName;                            // имя файла с документом
        /// <summary>
        /// -1 means no file has been loaded; btSign_Click does nothing while it is -1.
        /// </summary>
        private int fileIndex = -1;                         // копия локальной переменной родителя, которая хранит индекс документа для плагина

        /// <summary>
        /// The last clicked header and its direction are shared by all three lists, so a second
        /// click on the same header reverses the sort and a click on any other header starts again
        /// at ascending.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection;

        /// <summary>
        /// Raised at the end of MainDoc_Loaded with null event args, after the event handler and
        /// the bindings exist; outside code can wait for it before calling LoadFile.
        /// </summary>
        public EventHandler MainDocLoaded;

        #endregion

        #region Штуки в нутро контрола
        #region Описание/заполнение вкладок правой панели

        /// <summary>
        /// The row height to restore when the extra-info panel is shown again, first taken from
        /// saved settings; TabControlExtraInfo_IsVisibleChanged stores the current height here
        /// before collapsing the panel.
        /// </summary>
        private GridLength lastOptionsRowLength = new GridLength(Visualizer.Properties.Settings.Default.ExtraPropertiesHeight);

        /// <summary>Свойство видимость панели добавочных свойств</summary>
        public static readonly DependencyProperty ExtraInformationVisibilityProperty;

        /// <summary>Свойство видимости закладки Аннотации</summary>
        public static readonly DependencyProperty AnnotationVisibleProperty;

        /// <summary>Свойство видимости штрихкода</summary>
        public static readonly DependencyProperty BarcodeVisibleProperty;

        /// <summary>Свойство отображает штрихкод в плагине</summary>
        public static readonly DependencyProperty IsBarcodeSetProperty;

        /// <summary>Свойство разрешения аннотировать</summary>
        public static readonly DependencyProperty CanAnnotateProperty;

        /// <summary>Высота панели</summary>
        public static readonly DependencyProperty TabControlHeightProperty;

        /// <summary>
        /// MainDoc_Loaded binds these three onto the inner DocumentViewer's properties of the same
        /// names, so setting them on this control reaches the viewer.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty;
        public static readonly DependencyProperty VerticalOffsetProperty;
        public static readonly DependencyProperty HorizontalOffsetProperty;


        /// <summary>
        /// Registers every dependency property of the control. CurrentHistoryIndex has an explicit
        /// default of 0; the others use their type's default.
        /// </summary>
        static VisualizerControl()
        {
            CurrentHistoryIndexProperty = DependencyProperty.Register(
                        "CurrentHistoryIndex", typeof(int), typeof(VisualizerControl), new UIPropertyMetadata(0)
                        );

            ExtraInformationVisibilityProperty = DependencyProperty.Register(
                "ExtraInformationVisibility",
                typeof(Visibility),
                typeof(VisualizerControl),
                new FrameworkPropertyMetadata()
            );

            AnnotationVisibleProperty = DependencyProperty.Register(
                "AnnotationVisible",
                typeof(bool),
                typeof(VisualizerControl),
                new FrameworkPropertyMetadata()
            );

            BarcodeVisibleProperty = DependencyProperty.Register(
                "BarcodeVisible",
                typeof(bool),
                typeof(VisualizerControl),
                new FrameworkPropertyMetadata());

            IsBarcodeSetProperty = DependencyProperty.Register(
                "IsBarcodeSet",
                typeof(bool),
                typeof(VisualizerControl),
                new FrameworkPropertyMetadata());

            CanAnnotateProperty = DependencyProperty.Register(
                "CanAnnotate",
                typeof(bool),
                typeof(VisualizerControl),
                new FrameworkPropertyMetadata());

            TabControlHeightProperty = DependencyProperty.Register(
                "TabControlHeight",
                typeof(GridLength),
                typeof(VisualizerControl),
                new FrameworkPropertyMetadata());


            ZoomProperty = DependencyProperty.Register(
                "Zoom",
                typeof(double),
                typeof(VisualizerControl),
                new FrameworkPropertyMetadata());

            VerticalOffsetProperty = DependencyProperty.Register(
                "VerticalOffset",
                typeof(double),
                typeof(VisualizerControl),
                new FrameworkPropertyMetadata());

            HorizontalOffsetProperty = DependencyProperty.Register(
                "HorizontalOffset",
                typeof(double),
                typeof(VisualizerControl),
                new FrameworkPropertyMetadata());
        }

        public VisualizerControl()
        {
            InitializeComponent();

            // Both elements bind to this control's dependency properties, so their DataContext
            // must be the control itself.
            SplitterExtraInfo.DataContext = this;
            TabControlExtraInfo.DataContext = this;

            // отсортируем сразу, чтобы отображались в правильном порядке, но заголовки обработаем только по клику
            Sort("signsCollectionView", "SignDate", ListSortDirection.Descending);
            // Annotations and versions also start newest first. A header click later replaces the
            // SortDescription with one for the clicked column.
            Sort("annotationsCollectionView", "Date", ListSortDirection.Descending);
            Sort("versionsCollectionView", "Date", ListSortDirection.Descending);

            // The inner document raises these when rendering is finished and when signature
            // reading is finished; the handlers refill the annotation and signature tabs.
            MainDoc.DocumentLoaded += OnDocumentLoaded;
            MainDoc.SignaturesLoaded += OnSignaturesLoaded;

            // The signature list stays disabled and shows the loading message until
            // FillSignaturesTab restores the saved text and enables it.
            signaturesStatusText = txtSignaturesStatus.Text;
            txtSignaturesStatus.Text = Visualizer.Properties.Resources.LoadingSignatures;

            lvSignatures.IsEnabled = false;

            // Whenever the set of page views changes, the current debug adorner visibility is
            // applied again to the new views.
            MainDoc.MainDoc.PageViewsChanged += MainDoc_PageViewsChanged;
            // Each resize writes the panel's height into the settings value that seeds
            // lastOptionsRowLength for the next instance.
            TabControlExtraInfo.SizeChanged += TabControlExtraInfo_SizeChanged;
            // A ZIndex of 20 keeps the tab control drawn above its siblings in the same panel.
            Panel.SetZIndex(TabControlExtraInfo, 20);
        }

        private void TabControlExtraInfo_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Visualizer.Properties.Settings.Default.ExtraPropertiesHeight = TabControlExtraInfo.ActualHeight;
        }

        /// <summary>Высота панели</summary>
        public GridLength TabControlHeight
        {
            get { return (GridLength) GetValue(TabControlHeightProperty); }
            set { SetValue(TabControlHeightProperty, value); }
        }

        /// <summary>Свойство видимость панели добавочных свойств</summary>
        public Visibility ExtraInformationVisibility
        {
            get { return (Visibility) GetValue(ExtraInformationVisibilityProperty); }
            set { SetValue(ExtraInformationVisibilityProperty, value); }
        }

        /// <summary>Свойство видимости закладки Аннотации</summary>
        public bool AnnotationVisible
        {
            get { return (bool) GetValue(AnnotationVisibleProperty); }
            set { SetValue(AnnotationVisibleProperty, value); }
        }

        /// <summary>Свойство видимости штрихкода</summary>
        public bool BarcodeVisible
        {
            get { return (bool) GetValue(BarcodeVisibleProperty); }
            set { SetValue(BarcodeVisibleProperty, value); }
        }

        public bool IsBarcodeSet
        {
            get { return (bool)GetValue(IsBarcodeSetProperty); }
            set { SetValue(IsBarcodeSetProperty, value); }
        }

        /// <summary>Свойство разрешения аннотировать</summary>
        public bool CanAnnotate
        {
            get { return (bool) GetValue(CanAnnotateProperty); }
            set { SetValue(CanAnnotateProperty, value); }
        }

        public double Zoom 
        {
            get { return (double) GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        /// <summary>
        /// Not a dependency property. Reading it asks MainDoc, and setting it calls ShowAnnotation
        /// or HideAnnotation, so bindings get no change notification.
        /// </summary>
        public bool AnnotationsVisible
        {
            get { return MainDoc.AnnotationsVisible; }
            set
            {
                if (value)
                    MainDoc.ShowAnnotation();
                else
                    MainDoc.HideAnnotation();
            }
        }

        #endregion

        /// <summary>Вызывается вне контрола для загрузки документа (из окна подписи)</summary>
        public void LoadFile(string fileName, bool readOnly, Visualizer.IFullScreenData dataInterface, int fileIndex, int historyIndex)
        {
            // Clears the previous document's lists and debug caches first. History is not refilled
            // here; FillHistoryTab has to be called separately after each load.
            _annotation.Clear();
            _signatures.Clear();
            historyItems.Clear();
            pathDictionaryList = new List<Dictionary<string, Path>>();
            glyphsRectList = new List<List<Rect>>();

            // The handler gets the data interface and indices before the load begins, so events it
            // raises during the load refer to the new file.
            visualizerEventHandler.FullScreenData = dataInterface;
            visualizerEventHandler.FileIndex = fileIndex;
            visualizerEventHandler.HistoryIndex = historyIndex;
            // Resets the flag that annotation edits and annotation list changes set to true.
            IsAnnotationsChanged = false;

            MainDoc.BeginBusy();
            // Completion is reported through DocumentLoaded and SignaturesLoaded, which fill the
            // tabs.
            MainDoc.LoadFile(fileName, null, readOnly);
            // btSign_Click reads these stored values to address the right file when signing.
            this.dataInterface = dataInterface;
            this.fileIndex = fileIndex;
            this.fileName = fileName;
            // A read-only load turns off annotating, and FillSignaturesTab then keeps the sign
            // button disabled.
            CanAnnotate = !readOnly;
        }

        /// <summary>
        /// Passes the flag to MainDoc and copies it into BarcodeVisible so bindings in the markup
        /// follow it.
        /// </summary>
        public void SetBarcodeVisible(bool isBarcodeVisible)
        {
            MainDoc.SetBarCodeVisible(isBarcodeVisible);
            BarcodeVisible = isBarcodeVisible;
        }

        public void Rotate(bool isClockwise)
        {
            MainDoc.RotateSelectedPage(isClockwise);
        }

        /// <summary>
        /// Keeps a copy for FillSignaturesTab's name check, then forwards it to the document.
        /// </summary>
        public void SetFIO(string fio)
        {
            _fio = fio;
            MainDoc.SetFio(fio);
        }

        public void SetLogin(string login)
        {
            MainDoc.SetLogin(login);
        }

        public void Print()
        {
            MainDoc.Print();
        }

        public void SaveData()
        {
            MainDoc.SaveData();
        }

        /// <summary>
        /// Forwards an outside handler and versioning flag to MainDoc without touching
        /// visualizerEventHandler.
        /// </summary>
        public void Initialize(Visualizer.IVisualEventsHandler handler, bool enableVersioning)
        {
            MainDoc.Initialize(handler, enableVersioning);
        }
        #endregion
        #region Обработчики событий

        /// <summary>Вызывается при загрузке окончательной визуализации</summary>
        private void FillTabControl()
        {
            FillAnnotationsTab();
        }

        /// <summary>Происходит при окончательной визуализации документа</summary>
        private void OnDocumentLoaded(object sender, EventArgs e)
        {
            // Refills annotations, then copies the document's barcode state into IsBarcodeSet for
            // bindings.
            FillTabControl();
            IsBarcodeSet = MainDoc.IsBarCodeSet;
        }

        /// <summary>
        /// Происходит когда закончилось чтение подписей документа:
        /// отображаем их в списке
        /// </summary>
        private void OnSignaturesLoaded(object sender, EventArgs e)
        {
            // Queued on the dispatcher at ContextIdle, so the tab is filled on the UI thread once
            // higher-priority pending work has run.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(FillSignaturesTab));            
        } 

        #endregion

        #region Обработчики добавления элементов

        /// <summary>
        /// Appends to the existing collection without clearing it. LoadFile does the clearing, so
        /// calling this twice for one load lists the items twice.
        /// </summary>
        internal void FillHistoryTab(IEnumerable<HistoryItem> historyItems)
        {
            foreach (var item in historyItems)
                this.historyItems.Add(item);

            // Attaches the collection to the version view; if the resource is missing, the view
            // stays unattached.
            var source = resourceGrid.Resources["versionsCollectionView"] as CollectionViewSource;
            if (source != null)
                source.Source = this.historyItems;
        }

        /// <summary>Заполняем закладку для подписей по умолчанию</summary>
        private void FillSignaturesTab()
        {
            // Rebuilds the list from MainDoc by index. The sign button is enabled only if some
            // signature belongs to the user, is not yet signed, and annotating is allowed.
            _signatures.Clear();

            btSign.IsEnabled = false;
            for (var i = 0; i < MainDoc.GetSignatureCount(); i++)
            {
                var signature = MainDoc.GetSignature(i);
                _signatures.Add(signature);
                
                if (signature.IsMine && !signature.IsSigned && CanAnnotate)
                    btSign.IsEnabled = true;
            }

            // The "you signed" row is 20 high only when the sign button is off, there is at least
            // one signature, and some signature's Fio equals _fio. Example: two signatures, the
            // user's already signed, so the button is off and the row height is 20.
            youSignedRow.Height = btSign.IsEnabled || _signatures.Count <= 0
                                  || !_signatures.Select(s => s.Fio).Contains(_fio)
                                      ? new GridLength(0)
                                      : new GridLength(20);

            txtSignaturesStatus.Text = signaturesStatusText;
            lvSignatures.IsEnabled = true;

            // The sorted view and the list both get the same _signatures collection.
            var view = resourceGrid.Resources["signsCollectionView"] as CollectionViewSource;
            if (view != null)
                view.Source = _signatures;

            lvSignatures.ItemsSource = _signatures;
        }

        /// <summary>Заполняем закладку для аннотаций по умолчанию</summary>
        private void FillAnnotationsTab()
        {
            // Rebuilds from MainDoc's current annotations each call; it runs after the document
            // loads and after UChangeAnnotations.
            _annotation.Clear();
            for (var i = 0; i < MainDoc.GetAnnotationCount(); i++)
            {
                _annotation.Add(MainDoc.GetAnnotation(i));
            }
            var view = resourceGrid.Resources["annotationsCollectionView"] as CollectionViewSource;
            if (view != null)
                view.Source = _annotation;
        } 

        #endregion

        #region Обработчики событий на двойной клик

        private void lvAnnotations_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as DependencyObject;

            // Ignores double-clicks that do not start inside a row, such as clicks on headers or
            // the scroll bar.
            if (!TryFindGridRowPresenter(originalSource, sender))
                return;

            if (lvAnnotations.SelectedIndex == -1)
                return;

            // Annotations are made visible first so the focus lands on a shown annotation.
            if (!MainDoc.AnnotationsVisible)
                MainDoc.ShowAnnotation();

            // With no SelectedValuePath, SelectedValue is the selected item itself, an IAnnotation
            // from _annotation.
            var annotation = (Visualizer.IAnnotation)lvAnnotations.SelectedValue;

            MainDoc.FocusAnnotation(annotation.Id);
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element and stops at a GridViewRowPresenter or
        /// at topParent. It returns true in either case and false only when the walk runs past the
        /// root.
        /// </summary>
        private static bool TryFindGridRowPresenter(DependencyObject currentElement, object topParent)
        {
            while ((currentElement != null)
                && !(currentElement is GridViewRowPresenter)
                && (topParent != currentElement))
            {
                currentElement = VisualTreeHelper.GetParent(currentElement);
            }

            return (currentElement != null);
        }
        #endregion

        #region Сортировка

        /// <summary>
        /// Each list's header handler passes its own CollectionViewSource name to the shared
        /// sorting logic.
        /// </summary>
        private void AnnotationsGridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        { GridViewColumnHeaderClickedHandler("annotationsCollectionView", e);}

        private void VersionsGridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        { GridViewColumnHeaderClickedHandler("versionsCollectionView", e);}

        private void SignsGridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        { GridViewColumnHeaderClickedHandler("signsCollectionView", e);}

        private void GridViewColumnHeaderClickedHandler(string collectionViewSourceName, RoutedEventArgs e)
        {
            // Only clicks on a GridViewColumnHeader are handled. A header with no string Tag,
            // which names the property to sort by, is ignored.
            var headerClicked = e.OriginalSource as GridViewColumnHeader;

            if (headerClicked != null)
            {
                ListSortDirection direction;
                var sortBy = headerClicked.Tag as string;
                if (sortBy == null) return;
                // Example: the first click on Date sorts ascending, a second click on Date sorts
                // descending, and a click on Fio then sorts ascending again.
                if (headerClicked != _lastHeaderClicked)
                    direction = ListSortDirection.Ascending;
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                        direction = ListSortDirection.Descending;
                    else
                        direction = ListSortDirection.Ascending;
                }

                // Removes the arrow from the previous header so only one column shows an arrow.
                // The arrow templates come from the control's own Resources, while the views come
                // from resourceGrid.
                if (_lastHeaderClicked != null)
                    _lastHeaderClicked.Column.HeaderTemplate = null;

                if (direction == ListSortDirection.Ascending)
                    headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                else
                    headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;

                Sort(collectionViewSourceName, sortBy, direction);

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        /// <summary>
        /// Replaces any existing sort with a single-key sort. A missing resource is ignored, and
        /// sortBy must name a property of the listed items.
        /// </summary>
        private void Sort(string collectionViewSourceName, string sortBy, ListSortDirection direction)
        {
            var source = resourceGrid.Resources[collectionViewSourceName] as CollectionViewSource;

            if (source != null)
            {
                source.SortDescriptions.Clear();
                var sortDescription = new SortDescription(sortBy, direction);
                source.SortDescriptions.Add(sortDescription);
            }
        }
        #endregion

        #region Обработчики событий на кнопки подписей

        private void btSign_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is signed until LoadFile has supplied a data interface and an index.
            if (dataInterface == null || fileIndex == -1)
                return;
            bool wasModified = false;
            // If the save cannot be started, the last error is read before the save is cancelled
            // and then thrown as an ApplicationException out of the click handler.
            if (!dataInterface.StartSaveFile(fileIndex, ref wasModified))
            {
                string lastError = dataInterface.GetLastError();
                dataInterface.CancelSaveFile(fileIndex);
                throw new ApplicationException(lastError);
            }
            bool wasSigned = false;
            try
            {
                MainDoc.Sign();
                // wasSigned becomes true only after Sign returns without throwing. It gates the
                // FinishSaveFile failure message, so a save failure after a thrown Sign shows only
                // the exception message already displayed.
                wasSigned = true;
                // Reports the total and signed counts; for example, three signatures of which two
                // are signed give OnDocumentSigned(fileIndex, 3, 2).
                dataInterface.OnDocumentSigned(fileIndex,
                    MainDoc.Signatures.Count,
                    MainDoc.Signatures.Count(item => item.IsSigned));
            }
            catch (Exception ex)
            {
                // A failure while signing cancels the save and shows the exception text as an
                // information message.
                dataInterface.CancelSaveFile(fileIndex);
                MessageBox.Show(Window.GetWindow(this), ex.Message, Visualizer.Properties.Resources.Ixletor, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            if (!dataInterface.FinishSaveFile(fileIndex))
            {
                if (wasSigned)
                {
                    string error = dataInterface.GetLastError();
                    dataInterface.CancelSaveFile(fileIndex);
                    MessageBox.Show(Window.GetWindow(this), Visualizer.Properties.Resources.ErrorSigning + error, Visualizer.Properties.Resources.Ixletor, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            // Runs after every outcome, so the sign button and "you signed" row reflect the
            // document's current signatures.
            FillSignaturesTab();
        }

        private void btShowCertificate_Click(object sender, RoutedEventArgs e)
        {
            ShowSelectedSignatureCertificate();
            
        }

        private void ShowSelectedSignatureCertificate()
        {
            // Maps the selected item back to its position in _signatures. That position matches
            // MainDoc's index because FillSignaturesTab adds signatures in index order, and
            // sorting the view does not reorder _signatures.
            if (lvSignatures.SelectedIndex == -1)
                return;
            // May be IntPtr.Zero when the control is not in a window.
            IntPtr windowHandle = GetWindowHandle();

            MainDoc.GetSignature(_signatures.IndexOf((ISignatureDefinition)lvSignatures.SelectedValue)).ShowCertificate(windowHandle);
        }

        /// <summary>
        /// Returns the handle of the window hosting the control, or IntPtr.Zero when it has none.
        /// </summary>
        private IntPtr GetWindowHandle()
        {
            Window mainWin = Window.GetWindow(this);
            var handle = IntPtr.Zero;
            if (mainWin != null)
            {
                var helper = new WindowInteropHelper(mainWin);
                handle = helper.Handle;
            }
            return handle;
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup waits for the inner document's own Loaded event, which MainDoc_Loaded handles.
            MainDoc.Loaded += MainDoc_Loaded;
        }

        #region Путь документа (для отладки)
        
        /// <summary>Возвращает словарь Path для конкретного документа на определенной странице</summary>
        internal Dictionary<string, Path> GetPathDictionary(int pageNumber)
        {
            // Uses the file name stored by the last LoadFile.
            return PathHelper.GetPathDictionary(fileName, pageNumber);
        }

        /// <summary>Возвращает список Glyphs для конкретного документа на определенной странице</summary>
        internal List<Glyphs> GetGlyphsList(int pageNumber)
        {
            // Page views number pages from zero and the argument counts from one, so pageNumber 3
            // matches a view whose PageNumber is 2. A displayed view is preferred over fetching
            // the page from the document.
            foreach (var pageView in MainDoc.MainDoc.PageViews)
                if (pageView.PageNumber == pageNumber - 1)
                    return PathHelper.GetGlyphsList(pageView.DocumentPage);

            var page = MainDoc.MainDoc.GetPage(pageNumber); //но номер страницы отличается на 1...
            if (page != null && page != DocumentPage.Missing)
                return PathHelper.GetGlyphsList(page);

            // Null when the page is neither displayed nor available from the document.
            return null;
        }

        internal void SetPathList(Dictionary<string, Path> pathDictionary, int pageNumber)
        {
            // Appends when the page is the next one and otherwise overwrites. With Count 2, page 3
            // appends and page 1 replaces index 0; page 5 hits the List indexer out of range, so
            // pages must arrive without gaps.
            if (pathDictionaryList.Count == (pageNumber - 1))
                pathDictionaryList.Add(pathDictionary);
            else
                pathDictionaryList[pageNumber - 1] = pathDictionary;
            // Only views now showing that page get a rebuilt adorner; other pages get one when
            // SetDocumentPageViewAdornersVisibility runs for them.
            if (MainDoc.MainDoc.PageViews.Count > 0)
            {
                foreach (var pageView in MainDoc.MainDoc.PageViews.Where(pageView => pageView.PageNumber.Equals(pageNumber - 1)))
                    AddPathAdorner(pageView);
            }
        }

        internal void SetGlyphsRectList(List<Rect> glyphs, int pageNumber)
        {
            // Uses the same append-or-replace rule as SetPathList, applied to glyph rectangles.
            if (glyphsRectList.Count == (pageNumber - 1))
                glyphsRectList.Add(glyphs);
            else
                glyphsRectList[pageNumber - 1] = glyphs;
            if (MainDoc.MainDoc.PageViews.Count > 0)
            {
                foreach (var pageView in MainDoc.MainDoc.PageViews.Where(pageView => pageView.PageNumber.Equals(pageNumber - 1)))
                    AddGlyphsAdorner(pageView);
            }            
        }

        private void MainDoc_PageViewsChanged(object sender, EventArgs e)
        {
            // Reapplies the current flag to whatever page views now exist.
            SetAdornersVisible(isAdornersVisible);
        }

        internal void SetAdornersVisible(bool isVisible)
        {
            isAdornersVisible = isVisible;
            isPathAdornerVisible = isVisible;
            isGlyphsAdornerVisible = isVisible;

            // Builds, for each page, the bounds of every Path after its RenderTransform, plus a
            // strip for each glyph line. PathHelper.GetRectangles groups these, and they go to the
            // scroll bar only when the page count matches the number of groups.
            if (pathDictionaryList != null)
            {
                //получили список прямоугольников для нарисованных тегов
                List<List<Rect>> pathRectList = pathDictionaryList
                    .Select(pathDictionary => new List<Rect>(pathDictionary.Values.Select(path =>
                    {
                        // A default Pen is passed, so the bounds include a stroke around the
                        // geometry.
                        var rect = path.Data.GetRenderBounds(new Pen());
                        rect.Transform(path.RenderTransform.Value);
                        return rect;
                    })))
                    .ToList();
                // Each glyph rectangle becomes a strip 10 wide at x = 0 with the same Y and
                // height; for example (120, 300, 40, 12) becomes (0, 300, 10, 12). glyphsRectList
                // needs at least as many pages as pathDictionaryList.
                for (int i = 0; i < pathRectList.Count; i++)
                {
                    //добавляем в этот список прямоугольники для номеров строчек
                    pathRectList[i].AddRange(glyphsRectList[i].Select(rect => new Rect(0, rect.Y, 10, rect.Height)));
                }
                // группируем прямоугольники для одной строки
                List<List<Rect>> groupRectList = pathRectList.Select(PathHelper.GetRectangles).ToList();
                // и отображаем эти прямоугольники на реальном скролл баре
                if (MainDoc.MainDoc.Document != null && MainDoc.MainDoc.Document.DocumentPaginator.PageCount == groupRectList.Count)
                    MainDoc.MainDoc.ShowScrollBarRectangles(groupRectList);
            }
            foreach (var pageView in MainDoc.MainDoc.PageViews)
            {
                // A view that has not loaded yet has no adorner layer, so it gets a Loaded handler
                // that applies the flag later; it is still passed on now, where the missing layer
                // makes it return early.
                if (!pageView.IsLoaded)
                    pageView.Loaded += documentPageView_Loaded;
                SetDocumentPageViewAdornersVisibility(pageView, isVisible);
            }
            // The scroll bar's own adorner follows the same flag.
            SetAdornerVisibility(MainDoc.MainDoc.ScrollBarAdorner, isVisible);
        }

        private void documentPageView_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the flag in force when the view finishes loading, not the one from when the
            // handler was attached.
            SetDocumentPageViewAdornersVisibility(sender as DocumentPageView, isAdornersVisible);
        }

        /// <summary>Устанавливает видимость адорнеров для DocumentPageView</summary>
        private void SetDocumentPageViewAdornersVisibility(DocumentPageView documentPageView, bool isVisible)
        {
            // Without an adorner layer there is nowhere to draw, so nothing happens.
            var adornerLayer = AdornerLayer.GetAdornerLayer(documentPageView);
            
            if (adornerLayer == null)
                return;
            
            // For a loaded page, existing path adorners are only shown or hidden and a new one is
            // made only when none exists. For a missing page, an adorner is always rebuilt, though
            // AddPathAdorner returns at once while the path flag is false.
            if (!Equals(documentPageView.DocumentPage, DocumentPage.Missing))
            {
                var pathAdorners = adornerLayer.GetAdorners(documentPageView).OfType<PathAdorner>();
                if (pathAdorners.Any())
                {
                    foreach (var adorner in pathAdorners)
                        SetAdornerVisibility(adorner, isVisible);
                }
                else
                    AddPathAdorner(documentPageView);
            }
            else
                AddPathAdorner(documentPageView);

            // Glyph adorners follow the same rule as path adorners.
            if (!Equals(documentPageView.DocumentPage, DocumentPage.Missing))
            {
                var glyphsAdorners = adornerLayer.GetAdorners(documentPageView).OfType<GlyphsAdorner>();
                if (glyphsAdorners.Any())
                {
                    foreach (var adorner in glyphsAdorners)
                        SetAdornerVisibility(adorner, isVisible);
                }
                else
                    AddGlyphsAdorner(documentPageView);
            }
            else
                AddGlyphsAdorner(documentPageView);
        }

        private void SetAdornerVisibility(Adorner adorner, bool isVisible)
        {
            if (adorner != null)
                adorner.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
        }


        /// <summary>
        /// Removes any glyph adorner already on the view, then adds one built from current data;
        /// with no data for that page, the view is left with none.
        /// </summary>
        private void AddGlyphsAdorner(DocumentPageView documentPageView)
        {
            if (!isGlyphsAdornerVisible)
                return;

            var adornerLayer = AdornerLayer.GetAdornerLayer(documentPageView);

            if (adornerLayer == null)
                return;

            //Проверяем, есть ли уже добавленный адорнер. Если есть, то удаляем его, чтобы создать новый со свежими данными
            var adorners = adornerLayer.GetAdorners(documentPageView);

            if (adorners != null && adorners.Length > 0)
            {
                foreach (var adorner in adorners)
                    if (adorner is GlyphsAdorner)
                    {
                        (adorner as GlyphsAdorner).ClearAdorner();
                        adornerLayer.Remove(adorner);
                    }
            }

            // PageNumber is zero-based, so it indexes glyphsRectList directly.
            if (glyphsRectList.Count <= documentPageView.PageNumber)
                return;
            var glyphsAdorner = new GlyphsAdorner(documentPageView, glyphsRectList[documentPageView.PageNumber]);
            AdornerHelper.AddAdornerToLayer(adornerLayer, glyphsAdorner, 1);
        }

        /// <summary>Добавляет адорнер для DocumentPageView</summary>
        private void AddPathAdorner(DocumentPageView documentPageView)
        {
            if (!isPathAdornerVisible)
                return;

            var adornerLayer = AdornerLayer.GetAdornerLayer(documentPageView);

	        if (adornerLayer == null)
		        return;

	        //Проверяем, есть ли уже добавленный адорнер. Если есть, то удаляем его, чтобы создать новый со свежими данными
            var adorners = adornerLayer.GetAdorners(documentPageView);

            if (adorners != null && adorners.Length > 0)
            {
                foreach (var adorner in adorners)
                    if (adorner is PathAdorner)
                    {
                        (adorner as PathAdorner).ClearAdorner();
                        adornerLayer.Remove(adorner);
                    }
            }

            if (pathDictionaryList.Count <= documentPageView.PageNumber)
                return;

            var pathAdorner = new PathAdorner(documentPageView, new List<Path>(pathDictionaryList[documentPageView.PageNumber].Values));
            AdornerHelper.AddAdornerToLayer(adornerLayer, pathAdorner, 1);
        }

        #endregion


        private void MainDoc_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: the handler needs the window handle, and its events are subscribed
            // before MainDoc.Initialize receives it along with the versioning flag.
            MainDoc.SetFullScreenMode();
            visualizerEventHandler = new VisualizerEventsHandler(MainDoc, GetWindowHandle());
            visualizerEventHandler.ShowAnnotationChanged += VisualizerEventHandler_ShowAnnotationChanged;
            visualizerEventHandler.UChangeAnnotations += visualizerEventHandler_UChangeAnnotations;
            visualizerEventHandler.AnnotEdited += visualizerEventHandler_AnnotEdited;
            MainDoc.Initialize(visualizerEventHandler, isVersioningEnabled);

            // Each binding has this control as its Source, so the viewer's zoom and offsets follow
            // the dependency properties declared here.
            var zoomBinding = new Binding("Zoom") { Source = this };
            MainDoc.MainDocument.SetBinding(DocumentViewer.ZoomProperty, zoomBinding);

            var verticalOffsetBinding = new Binding("VerticalOffset") { Source = this };
            MainDoc.MainDocument.SetBinding(DocumentViewer.VerticalOffsetProperty, verticalOffsetBinding);

            var horizontalOffsetBinding = new Binding("HorizontalOffset") { Source = this };
            MainDoc.MainDocument.SetBinding(DocumentViewer.HorizontalOffsetProperty, horizontalOffsetBinding);

            // TwoWay lets changes to the row's height, for example from the splitter, flow back
            // into TabControlHeight.
            var heightBinding = new Binding("TabControlHeight") { Source = this, Mode = BindingMode.TwoWay };
            additionalOptionsRow.SetBinding(RowDefinition.HeightProperty, heightBinding);

            // Raised only after the handler and all bindings are in place.
            if (MainDocLoaded != null)
                MainDocLoaded(this, null);
        }

        /// <summary>
        /// Replaces the entry with the same Id; setting by index raises a Replace notification so
        /// bound views update. Returns false and leaves the list and the flag unchanged when no Id
        /// matches.
        /// </summary>
        private bool visualizerEventHandler_AnnotEdited(Visualizer.IAnnotation annotation)
        {
            for (int i = 0; i < _annotation.Count; i++)
            {
                if (_annotation[i].Id == annotation.Id)
                {
                    _annotation[i] = annotation;
                    IsAnnotationsChanged = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the whole annotation list, marks annotations as changed, and returns true.
        /// </summary>
        private bool visualizerEventHandler_UChangeAnnotations()
        {
            FillAnnotationsTab();
            IsAnnotationsChanged = true;
            return true;
        }


        /// <summary>
        /// Set true by annotation edits and list changes; LoadFile resets it to false.
        /// </summary>
        public bool IsAnnotationsChanged { get; private set; }

        public bool IsDirty
        {
            get { return MainDoc.IsDirty; }
        }

        #region События

        /// <summary>
        /// Forwards the event handler's annotation visibility change to subscribers of this
        /// control.
        /// </summary>
        public event ShowAnnotationChangedHandler ShowAnnotationChanged;
        public delegate void ShowAnnotationChangedHandler(bool visible);
        private void VisualizerEventHandler_ShowAnnotationChanged(bool visible)
        {
            if (ShowAnnotationChanged != null)
                ShowAnnotationChanged(visible);
        }

        private void TabControlExtraInfo_IsVisibleChanged(object sender,
                                                            DependencyPropertyChangedEventArgs e)
        {

            // When this control's TabControlHeight is bound from outside, that binding decides the
            // height and nothing is changed here.
            if (BindingOperations.IsDataBound(this, TabControlHeightProperty))
                return;
            // Collapsing saves the current height and switches to Auto so the row shrinks;
            // becoming Visible restores the saved height. Hidden changes neither.
            if (TabControlExtraInfo.Visibility == Visibility.Collapsed)
            {
                lastOptionsRowLength = TabControlHeight;
                TabControlHeight = GridLength.Auto;
            }
            else
            {
                if (TabControlExtraInfo.Visibility == Visibility.Visible)
                    TabControlHeight = lastOptionsRowLength;
            }
        }

        #endregion

        #region История версий и исправлений
        /// <summary>Свойство видимости панели версионирования</summary>
        public Visibility VersionControlVisibility
        {
            // Computed from isVersioningEnabled each time it is read; no change notification is
            // raised.
            get { return isVersioningEnabled ? Visibility.Visible : Visibility.Collapsed; }
        }

        public static readonly DependencyProperty CurrentHistoryIndexProperty;

        public int CurrentHistoryIndex
        {
            get { return (int)GetValue(CurrentHistoryIndexProperty); }
            set { SetValue(CurrentHistoryIndexProperty, value); }
        }
        private void lvHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as DependencyObject;

            if (!TryFindGridRowPresenter(originalSource, sender))
                return;

            if (lvHistory.SelectedIndex == -1)
                return;

            var item = (HistoryItem)lvHistory.SelectedValue;



            // Only a different version raises the request; for example, current 0 and item Index 2
            // give args (0, 2). CurrentHistoryIndex is not changed here and is left to the
            // subscriber.
            if (RequestGoToHistory != null && item.Index != CurrentHistoryIndex)
            {
                RequestGoToHistory(this, new RequestGoToHistoryEventArgs { CurrentHistoryIndex = CurrentHistoryIndex, RequestedHistoryIndex = item.Index });
            }
        }

        #endregion


        public event EventHandler<RequestGoToHistoryEventArgs> RequestGoToHistory;

        /// <summary>
        /// Starts false; only SetAdornersVisible sets it, and AddGlyphsAdorner does nothing while
        /// it is false.
        /// </summary>
        private bool isGlyphsAdornerVisible { get; set; }

        private void lvSignatures_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on a signature opens its certificate, the same as the button.
            ShowSelectedSignatureCertificate();
        }

        public void ChangeViewportSize()
        {
            // Passes the request to the inner viewer.
            MainDoc.MainDoc.ChangeViewportSize();
        }
    }

}
