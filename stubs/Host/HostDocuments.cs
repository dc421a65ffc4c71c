// Stand-in for the host application's document store, as the viewer plug-in and its full-screen
// window see it: each argument is one document, its XPS files joined with commas: the current
// version first, then the earlier ones, newest first. Every answer is computed from those files and
// from what the plug-in reports.
namespace Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security;
    using Visualizer;

    public class HostDocuments : IVisualEventsHandler, IFullScreenData
    {
        private readonly List<string[]> documents;
        private readonly IVisualizerControl control;
        private readonly IntPtr windowHandle;
        private readonly Dictionary<int, DateTime> savesStarted = new Dictionary<int, DateTime>();
        private string lastError = string.Empty;

        public HostDocuments(IEnumerable<string> files, IVisualizerControl control, IntPtr windowHandle)
        {
            this.documents = files.Select(document => document.Split(',').Select(Path.GetFullPath).ToArray()).ToList();
            this.control = control;
            this.windowHandle = windowHandle;
        }

        public string GetLastError()
        {
            return lastError;
        }

        public bool UserChangeAnnotations()
        {
            Console.WriteLine("Annotations changed: " + control.GetAnnotationCount());
            return true;
        }

        public bool AnnotationEdited(IAnnotation annotation)
        {
            Console.WriteLine("Annotation edited: " + annotation.Id);
            return true;
        }

        public bool ShowAnnotationClick(bool visible)
        {
            if (visible)
                control.ShowAnnotation();
            else
                control.HideAnnotation();
            return true;
        }

        public void LostFocusInApp()
        {
            Console.WriteLine("The viewer lost the focus");
        }

        public IFullScreenData GetFullScreenData()
        {
            return this;
        }

        public int GetWindowHandle()
        {
            return (int)windowHandle;
        }

        public bool StartSaveFile(ref bool wasChanged)
        {
            return StartSaveFile(0, ref wasChanged);
        }

        public bool FinishSaveFile()
        {
            return FinishSaveFile(0);
        }

        public bool CancelSaveFile()
        {
            return CancelSaveFile(0);
        }

        public bool GetBarCode(ref string barCode, ref double offsetX, ref double offsetY, ref HorizontalAlignment horizontalAlignment, ref VerticalAlignment verticalAlignment, ref double rotationAngle)
        {
            return GetBarCode(0, documents[0].Length - 1, ref barCode, ref offsetX, ref offsetY, ref horizontalAlignment, ref verticalAlignment, ref rotationAngle);
        }

        public bool GetTextBlock(ref string textBlock)
        {
            return GetTextBlock(0, documents[0].Length - 1, ref textBlock);
        }

        public void OnFileLoaded()
        {
            Console.WriteLine("File shown: " + documents[0][0]);
        }

        public void OnSignaturesLoaded()
        {
            Console.WriteLine("Signatures: " + control.GetSignatureCount());
        }

        public int GetFileCount()
        {
            return documents.Count;
        }

        public int GetFileStartIndex()
        {
            return 0;
        }

        public bool GetFileInfo(int fileIndex, ref string name, ref bool readOnly)
        {
            string file = Find(fileIndex);
            if (file == null)
                return false;
            name = Path.GetFileName(file);
            readOnly = new FileInfo(file).IsReadOnly;
            return true;
        }

        public bool GetFile(int fileIndex, ref string filePath)
        {
            string file = Find(fileIndex);
            if (file != null)
                filePath = file;
            return file != null;
        }

        public bool GetHistoryCount(int fileIndex, ref int historyCount)
        {
            if (Find(fileIndex) == null)
                return false;
            historyCount = documents[fileIndex].Length;
            return true;
        }

        public bool GetHistoryInfo(int fileIndex, int historyIndex, ref string fio, ref DateTime date, ref string reason)
        {
            string file = Find(fileIndex, historyIndex);
            if (file == null)
                return false;
            fio = Environment.UserName;
            date = File.GetLastWriteTime(file);
            reason = Path.GetFileName(file);
            return true;
        }

        public bool GetHistoryFile(int fileIndex, int historyIndex, ref string filePath)
        {
            string file = Find(fileIndex, historyIndex);
            if (file != null)
                filePath = file;
            return file != null;
        }

        public void Refresh()
        {
        }

        /// <summary>
        /// wasChanged tells whether the file was written since it was last saved here.
        /// </summary>
        public bool StartSaveFile(int fileIndex, ref bool wasChanged)
        {
            string file = Find(fileIndex);
            if (file == null)
                return false;
            DateTime started;
            DateTime written = File.GetLastWriteTime(file);
            wasChanged = savesStarted.TryGetValue(fileIndex, out started) && written > started;
            savesStarted[fileIndex] = written;
            return true;
        }

        public bool FinishSaveFile(int fileIndex)
        {
            string file = Find(fileIndex);
            if (file == null)
                return false;
            savesStarted[fileIndex] = File.GetLastWriteTime(file);
            Console.WriteLine("Saved: " + file);
            return true;
        }

        public bool CancelSaveFile(int fileIndex)
        {
            return Find(fileIndex) != null;
        }

        public void OnDocumentSigned(int fileIndex, int signatureCount, int signedCount)
        {
            Console.WriteLine("Signed: {0}, {1} of {2} signatures", documents[fileIndex][0], signedCount, signatureCount);
        }

        /// <summary>
        /// The barcode is the version's file name, at the top right of the title page.
        /// </summary>
        public bool GetBarCode(int fileIndex, int historyIndex, ref string barCode, ref double offsetX, ref double offsetY, ref HorizontalAlignment horizontalAlignment, ref VerticalAlignment verticalAlignment, ref double rotationAngle)
        {
            string file = Find(fileIndex, historyIndex);
            if (file == null)
                return false;
            barCode = Path.GetFileNameWithoutExtension(file).ToUpperInvariant();
            offsetX = 20;
            offsetY = 20;
            horizontalAlignment = HorizontalAlignment.Right;
            verticalAlignment = VerticalAlignment.Top;
            rotationAngle = 0;
            return true;
        }

        /// <summary>
        /// The text block names the version's file and the date it was written.
        /// </summary>
        public bool GetTextBlock(int fileIndex, int historyIndex, ref string textBlock)
        {
            string file = Find(fileIndex, historyIndex);
            if (file == null)
                return false;
            textBlock = "<TextBlock>" + SecurityElement.Escape(Path.GetFileName(file) + ", " + File.GetLastWriteTime(file).ToShortDateString()) + "</TextBlock>";
            return true;
        }

        /// <summary>
        /// The file of a version of the document: history index count-1 (the default) is the
        /// current one, the first file named, and 0 the last named. Null, with the reason in
        /// lastError, when there is none.
        /// </summary>
        private string Find(int fileIndex, int? historyIndex = null)
        {
            string[] versions = fileIndex >= 0 && fileIndex < documents.Count ? documents[fileIndex] : null;
            int version = versions == null ? -1 : versions.Length - 1 - (historyIndex ?? versions.Length - 1);
            string file = version >= 0 && version < versions.Length ? versions[version] : null;
            lastError = versions == null ? "No document " + fileIndex
                : file == null ? "No version " + historyIndex + " of " + versions[0]
                : !File.Exists(file) ? "File not found: " + file
                : string.Empty;
            return lastError.Length == 0 ? file : null;
        }
    }
}
