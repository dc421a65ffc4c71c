using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using PeldaLin;

namespace Visualizer
{
    /// <summary>
    /// The view that both viewer plug-ins show: the DocumentViewerEx and the busy overlay over it.
    /// </summary>
    public partial class XpsViewer : UserControl
    {
        private bool waitingForPage;

        public XpsViewer()
        {
            InitializeComponent();
            MainDoc.OnDocumentLoaded += MainDoc_OnDocumentLoaded;
        }

        /// <summary>
        /// Raised when the first page of a file given to Load is shown.
        /// </summary>
        public event GetPageCompletedEventHandler FirstPageShown;

        /// <summary>
        /// Covers the viewer until the next file is shown.
        /// </summary>
        public void BeginBusy()
        {
            ShowLoading(string.Empty, true);
        }

        public void ShowLoading(string message, bool showProgress)
        {
            LoadingText.Text = message;
            LoadingProgress.Visibility = showProgress ? Visibility.Visible : Visibility.Collapsed;
            BusyOverlay.Visibility = Visibility.Visible;
        }

        public void HideLoading()
        {
            BusyOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows a temporary copy of the file: DocumentViewerEx owns the file it is given and
        /// deletes it when it is cleared.
        /// </summary>
        public void Load(string fileName)
        {
            waitingForPage = true;
            string copy = Path.GetTempFileName();
            XpsWorkflow.CopyFile(fileName, copy);
            MainDoc.FileName = copy;
        }

        public void Clear()
        {
            waitingForPage = false;
            MainDoc.ClearData();
            HideLoading();
        }

        private void MainDoc_OnDocumentLoaded(object sender, GetPageCompletedEventArgs e)
        {
            if (!waitingForPage)
                return;
            waitingForPage = false;
            HideLoading();
            if (FirstPageShown != null)
                FirstPageShown(this, e);
        }

        /// <summary>
        /// Renders the thumbnail of the page (by default the document's first) with
        /// FixedDocumentThumbnailOptimizer, which writes it to cacheFileName (to a temporary file
        /// when that is null); null when the optimizer makes none.
        /// </summary>
        internal static ImageSource CreateThumbnail(string fileName, string cacheFileName, FixedPage page = null)
        {
            XpsDocument document = XpsWorkflow.Open(fileName);
            try
            {
                page = page ?? (FixedPage)document.GetFixedDocumentSequence().DocumentPaginator.GetPage(0).Visual;
                using (var optimizer = new FixedDocumentThumbnailOptimizer(document, cacheFileName))
                {
                    return optimizer.TryGetThumbnail() || optimizer.TryGenerateThumbnail(page) ? optimizer.ThumbnailImage : null;
                }
            }
            finally
            {
                XpsWorkflow.Close(document);
            }
        }
    }
}
