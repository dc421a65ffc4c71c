using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Xps.Packaging;
using PeldaLin;
using Proxy.Net;
using Proxy.Net.CrossPlatform;

namespace Visualizer
{
    /// <summary>
    /// The XPS viewer plug-in: shows a file with its annotations, signatures, title-page text
    /// block and barcode, and opens the full-screen window. The host drives it through
    /// VisualizerWrapper (IVisualizerControl) and hears of changes through its
    /// IVisualEventsHandler.
    /// </summary>
    [Plugin, NeedsManagedWrapper(typeof(VisualizerWrapper))]
    public partial class Plugin
    {
        private readonly FixedPageCache pageCache = new FixedPageCache();
        private AnnotationManager annotationManager;
        private TitlePageTextBlockManager textBlockManager;
        private IVisualEventsHandler handler;
        private bool enableVersioning;
        private string login = string.Empty;
        private string fio = string.Empty;
        private string fileName;
        private string cacheFileName;
        private bool readOnly = true;
        private bool pendingLoad;
        private bool annotationsVisible;
        private bool barCodeVisible;
        private bool isRotated;
        private int cachePeriod;
        private Point textNotePosition;
        private DocumentPageView textNotePage;
        private MenuItem redPencilMenuItem;

        public Plugin()
        {
            InitializeComponent();
            Signatures = new List<SignatureInfo>();
            Loaded += Plugin_Loaded;
            IsKeyboardFocusWithinChanged += Plugin_IsKeyboardFocusWithinChanged;
            Viewer.FirstPageShown += Viewer_FirstPageShown;
            MainDoc.StrokeAdded += (sender, e) => annotationManager.CreateRedPencilAnnotation(e.DocumentPageView, e.Stroke);
            MainDoc.PreviewMouseRightButtonDown += MainDoc_PreviewMouseRightButtonDown;
            redPencilMenuItem.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsRedPencilModeEnabled") { Source = MainDoc, Mode = BindingMode.TwoWay });
            CommandBindings.Add(new CommandBinding(AnnotationCommands.AddTextNote, AddTextNote_Executed, AddTextNote_CanExecute));
            CommandBindings.Add(new CommandBinding(VisualizerCommands.Fullscreen, Fullscreen_Executed));
        }

        /// <summary>
        /// Raised once the first page of a loaded file is shown, with its annotations, text block
        /// and barcode in place.
        /// </summary>
        public event EventHandler DocumentLoaded;

        /// <summary>
        /// Raised, on the UI thread, once the signatures of a loaded file are read.
        /// </summary>
        public event EventHandler SignaturesLoaded;

        public DocumentViewerEx MainDoc
        {
            get { return Viewer.MainDoc; }
        }

        /// <summary>
        /// The viewer whose zoom and offsets the full-screen window reads and binds.
        /// </summary>
        public DocumentViewer MainDocument
        {
            get { return Viewer.MainDoc; }
        }

        internal List<SignatureInfo> Signatures { get; private set; }

        public bool AnnotationsVisible
        {
            get { return annotationsVisible; }
            set
            {
                if (value)
                    ShowAnnotation();
                else
                    HideAnnotation();
            }
        }

        /// <summary>
        /// Annotations, text block positions or page rotation not yet saved.
        /// </summary>
        public bool IsDirty
        {
            get { return isRotated || (annotationManager != null && annotationManager.IsDirty) || (textBlockManager != null && textBlockManager.IsDirty); }
        }

        public bool IsBarCodeSet
        {
            get { return textBlockManager != null && textBlockManager.IsBarcodeSet; }
        }

        public void Initialize(IVisualEventsHandler handler, bool enableVersioning)
        {
            this.handler = handler;
            this.enableVersioning = enableVersioning;
            if (annotationManager != null)
                annotationManager.SetEventHandler(handler);
        }

        public void SetLogin(string value)
        {
            login = value ?? string.Empty;
            if (annotationManager != null)
                annotationManager.SetLogin(login);
        }

        public void SetFio(string value)
        {
            fio = value;
            if (annotationManager != null)
                annotationManager.SetFio(fio);
        }

        public void BeginBusy()
        {
            Viewer.BeginBusy();
        }

        public void ShowLoading(string message, bool showProgress)
        {
            Viewer.ShowLoading(message, showProgress);
        }

        public void HideLoading()
        {
            Viewer.HideLoading();
        }

        /// <summary>
        /// The period in milliseconds for which a loaded page is first drawn from its cached
        /// thumbnail; 0 turns the cache off.
        /// </summary>
        public void EnableCache(int period)
        {
            cachePeriod = period;
        }

        public void LoadFile(string fileName, bool readOnly)
        {
            LoadFile(fileName, null, readOnly);
        }

        /// <summary>
        /// Loads the file; cacheFileName names the file that keeps its page thumbnail for the
        /// cache (EnableCache), null for a temporary one. Before the view is loaded the file waits
        /// for it.
        /// </summary>
        public void LoadFile(string fileName, string cacheFileName, bool readOnly)
        {
            this.fileName = fileName;
            this.cacheFileName = cacheFileName;
            this.readOnly = readOnly;
            if (annotationManager == null)
            {
                pendingLoad = true;
                return;
            }
            ClearDocument();
            Viewer.Load(fileName);
            annotationManager.Load(fileName);
            if (annotationsVisible)
                annotationManager.Show(readOnly);
            textBlockManager.Load(fileName, readOnly);
            SetTextBlockAndBarCode();
            LoadSignatures();
        }

        public void ClearXPS()
        {
            pendingLoad = false;
            if (annotationManager != null)
                ClearDocument();
            Viewer.Clear();
            fileName = null;
        }

        public void ZoomIn()
        {
            MainDoc.IncreaseZoom();
        }

        public void ZoomOut()
        {
            MainDoc.DecreaseZoom();
        }

        public void FitPage()
        {
            MainDoc.FitToHeight();
        }

        public void ShowAnnotation()
        {
            annotationsVisible = true;
            if (annotationManager != null && fileName != null)
                annotationManager.Show(readOnly);
        }

        public void HideAnnotation()
        {
            annotationsVisible = false;
            if (annotationManager != null)
                annotationManager.Hide();
        }

        public int GetAnnotationCount()
        {
            return annotationManager == null ? 0 : annotationManager.GetAnnotationCount();
        }

        public IAnnotation GetAnnotation(int index)
        {
            return annotationManager.GetAnnotation(index);
        }

        public void FocusAnnotation(Guid id)
        {
            annotationManager.FocusAnnotation(id);
        }

        /// <summary>
        /// Saves the annotations and the text block positions inside the host's save: StartSaveFile,
        /// then FinishSaveFile, or CancelSaveFile when anything fails.
        /// </summary>
        public void SaveAnnotation()
        {
            bool wasChanged = false;
            if (!handler.StartSaveFile(ref wasChanged))
            {
                string error = handler.GetLastError();
                handler.CancelSaveFile();
                throw new ApplicationException(error);
            }
            try
            {
                SaveData();
            }
            catch (Exception)
            {
                handler.CancelSaveFile();
                throw;
            }
            handler.FinishSaveFile();
        }

        /// <summary>
        /// Writes the annotations and the text block positions into the file.
        /// </summary>
        public void SaveData()
        {
            if (fileName == null || readOnly)
                return;
            annotationManager.Save(fileName);
            textBlockManager.Save(fileName);
            isRotated = false;
        }

        public int GetSignatureCount()
        {
            return Signatures.Count;
        }

        public ISignatureDefinition GetSignature(int index)
        {
            return Signatures[index];
        }

        /// <summary>
        /// Signs the file as the login's signature request, then reads the signatures again, so
        /// that they are current when it returns.
        /// </summary>
        public void Sign()
        {
            var signatures = new XpsFileSignatures(WindowHandle);
            signatures.OpenFile(fileName, false);
            try
            {
                signatures.SignAs(login);
            }
            finally
            {
                signatures.Close();
            }
            PublishSignatures(fileName, ReadSignatures(fileName, login, WindowHandle));
        }

        public bool HasTextBlock()
        {
            return textBlockManager != null && textBlockManager.TextBlock != null;
        }

        public void SetBarCodeVisible(bool isVisible)
        {
            barCodeVisible = isVisible;
            if (textBlockManager != null)
                textBlockManager.SetBarcodeVisible(isVisible);
        }

        /// <summary>
        /// Rotates the page selected with the right mouse button and shows the file again; the
        /// rotation counts as a change until the next save. The rotated file holds only the pages,
        /// so the user's annotations and the text block positions are written into it again.
        /// </summary>
        public void RotateSelectedPage(bool clockwise)
        {
            if (fileName == null || readOnly)
                return;
            string rotatedFile = Path.GetTempFileName();
            new XpsRotator().RotateAndSave(fileName, MainDoc.SelectedPageViewNumber, clockwise, rotatedFile);
            annotationManager.Save(rotatedFile, true);
            textBlockManager.Save(rotatedFile, true);
            Viewer.Clear();
            XpsWorkflow.CopyFile(rotatedFile, fileName);
            TempFileCleaner.ScheduleDeletion(rotatedFile);
            LoadFile(fileName, cacheFileName, readOnly);
            isRotated = true;
        }

        /// <summary>
        /// Prints the file with the text block and the barcode stamped on it, as they are shown.
        /// </summary>
        public void Print()
        {
            if (fileName == null)
                return;
            var window = new PrintHackWindow();
            window.GetApp();
            string printFile = Path.GetTempFileName();
            XpsDocument document = null;
            try
            {
                XpsWorkflow.CopyFile(fileName, printFile);
                new XpsTitlePageTextBlockManager().MoveTextBlocksToPage(printFile, textBlockManager.GetTextblockAsXaml(), textBlockManager.GetBarcodeAsXaml(), false, textBlockManager.BarcodeRotateAngle, false);
                var dialog = new PrintDialog();
                if (dialog.ShowDialog() != true)
                    return;
                ShowLoading((string)new PrintQueueStatusToTextConverter().Convert(dialog.PrintQueue, typeof(string), null, null), true);
                document = XpsWorkflow.Open(printFile);
                dialog.PrintDocument(document.GetFixedDocumentSequence().DocumentPaginator, Path.GetFileName(fileName));
            }
            finally
            {
                if (document != null)
                    XpsWorkflow.Close(document);
                HideLoading();
                TempFileCleaner.ScheduleDeletion(printFile);
                window.ClearApp();
                window.Close();
            }
        }

        public void LostFocusInWPF()
        {
            if (annotationManager == null)
                return;
            annotationManager.HideTooltip();
            annotationManager.DeselectRedPencilLineAdorner();
        }

        /// <summary>
        /// In the full-screen window the page chosen with the right mouse button is framed.
        /// </summary>
        public void SetFullScreenMode()
        {
            MainDoc.IsPageBorderRequired = true;
        }

        private IntPtr WindowHandle
        {
            get { return handler == null ? IntPtr.Zero : new IntPtr(handler.GetWindowHandle()); }
        }

        private void Plugin_Loaded(object sender, RoutedEventArgs e)
        {
            if (annotationManager != null)
                return;
            MainDoc.ApplyTemplate();
            annotationManager = new AnnotationManager(MainDoc);
            annotationManager.SetEventHandler(handler);
            annotationManager.SetLogin(login);
            annotationManager.SetFio(fio);
            textBlockManager = new TitlePageTextBlockManager(MainDoc);
            if (pendingLoad)
            {
                pendingLoad = false;
                LoadFile(fileName, cacheFileName, readOnly);
            }
        }

        private void ClearDocument()
        {
            pageCache.Clear();
            annotationManager.Clear();
            textBlockManager.Clear();
            Signatures = new List<SignatureInfo>();
            isRotated = false;
        }

        /// <summary>
        /// The text block and the barcode come from the host's handler.
        /// </summary>
        private void SetTextBlockAndBarCode()
        {
            if (handler == null)
                return;
            string textBlock = null;
            if (handler.GetTextBlock(ref textBlock) && !string.IsNullOrEmpty(textBlock))
                textBlockManager.SetTextBlock(textBlock);
            string barCode = null;
            double offsetX = 0, offsetY = 0, rotationAngle = 0;
            var horizontalAlignment = Visualizer.HorizontalAlignment.Left;
            var verticalAlignment = Visualizer.VerticalAlignment.Top;
            if (handler.GetBarCode(ref barCode, ref offsetX, ref offsetY, ref horizontalAlignment, ref verticalAlignment, ref rotationAngle) && !string.IsNullOrEmpty(barCode))
                textBlockManager.SetBarCodeTextBlock(barCode, offsetX, offsetY, horizontalAlignment, verticalAlignment, rotationAngle);
            textBlockManager.SetBarcodeVisible(barCodeVisible);
        }

        /// <summary>
        /// Reads the signatures on a worker thread, in their own application domain
        /// (XpsFileSignatures), and publishes them on the UI thread.
        /// </summary>
        private void LoadSignatures()
        {
            string file = fileName;
            string user = login;
            IntPtr windowHandle = WindowHandle;
            ThreadPool.QueueUserWorkItem(state =>
            {
                List<SignatureInfo> signatures = ReadSignatures(file, user, windowHandle);
                Dispatcher.BeginInvoke(new Action(() => PublishSignatures(file, signatures)));
            });
        }

        private static List<SignatureInfo> ReadSignatures(string file, string user, IntPtr windowHandle)
        {
            var reader = new XpsFileSignatures(windowHandle);
            try
            {
                reader.OpenFile(file, true);
                List<SignatureInfo> signatures = reader.GetSignatures(user);
                reader.Close();
                return signatures;
            }
            catch (Exception)
            {
                return new List<SignatureInfo>();
            }
        }

        /// <summary>
        /// Takes the signatures read from the file, unless another file has been loaded since.
        /// </summary>
        private void PublishSignatures(string file, List<SignatureInfo> signatures)
        {
            if (file != fileName)
                return;
            Signatures = signatures;
            if (handler != null)
                handler.OnSignaturesLoaded();
            if (SignaturesLoaded != null)
                SignaturesLoaded(this, EventArgs.Empty);
        }

        private void Viewer_FirstPageShown(object sender, GetPageCompletedEventArgs e)
        {
            var page = e.Cancelled || e.Error != null ? null : e.DocumentPage.Visual as FixedPage;
            if (cachePeriod > 0 && page != null)
            {
                var thumbnail = XpsViewer.CreateThumbnail(fileName, cacheFileName, page);
                if (thumbnail != null)
                {
                    pageCache.Init(page, thumbnail);
                    pageCache.Enable(cachePeriod);
                }
            }
            if (handler != null)
                handler.OnFileLoaded();
            if (DocumentLoaded != null)
                DocumentLoaded(this, EventArgs.Empty);
        }

        private void Plugin_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue && handler != null)
                handler.LostFocusInApp();
        }

        /// <summary>
        /// A text note goes where the context menu was opened, in page units.
        /// </summary>
        private void MainDoc_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is DocumentPageView))
                element = System.Windows.Media.VisualTreeHelper.GetParent(element);
            textNotePage = element as DocumentPageView;
            if (textNotePage != null)
            {
                Point position = e.GetPosition(textNotePage);
                textNotePosition = new Point(position.X * 100 / MainDoc.Zoom, position.Y * 100 / MainDoc.Zoom);
            }
        }

        /// <summary>
        /// Annotations can be made when they are shown, the file is not read-only and the
        /// annotation manager can create them.
        /// </summary>
        private bool CanCreateAnnotation
        {
            get { return annotationManager != null && annotationsVisible && !readOnly && annotationManager.AnnotationCreationAvailable; }
        }

        private void AddTextNote_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanCreateAnnotation && textNotePage != null;
        }

        private void Viewer_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            redPencilMenuItem.IsEnabled = CanCreateAnnotation;
        }

        private void RedPencilMenuItem_Initialized(object sender, EventArgs e)
        {
            redPencilMenuItem = (MenuItem)sender;
        }

        private void AddTextNote_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            annotationManager.CreateAnnotation(textNotePage, textNotePosition);
        }

        /// <summary>
        /// The user's annotations switch goes through the host's handler, which shows or hides
        /// them.
        /// </summary>
        private void AnnotationsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (handler != null)
                handler.ShowAnnotationClick(!annotationsVisible);
            else
                AnnotationsVisible = !annotationsVisible;
        }

        /// <summary>
        /// Opens the full-screen window over the host's documents. Where the handler gives no
        /// IFullScreenData (the full-screen window's own handler gives none), nothing opens.
        /// Changes not yet saved are saved first, since the window opens the host's file.
        /// Afterwards the file is shown again, with the annotations and barcode as they were
        /// left there.
        /// </summary>
        private void Fullscreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                IFullScreenData data = handler == null ? null : handler.GetFullScreenData();
                if (data == null)
                    return;
                if (IsDirty)
                    SaveAnnotation();
                var window = new FullScreenIxletor.MainWindow(data, login, fio, annotationsVisible, barCodeVisible, enableVersioning);
                new WindowInteropHelper(window).Owner = WindowHandle;
                window.ShowDialog();
                AnnotationsVisible = window.ShowAnnotationsOnLoad;
                SetBarCodeVisible(window.ShowBarcodeOnLoad);
                if (fileName != null)
                    LoadFile(fileName, cacheFileName, readOnly);
            }
            catch (Exception ex)
            {
                Dialog.ShowMessage(ex);
            }
        }
    }
}
