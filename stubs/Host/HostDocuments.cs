// Stand-in for the host application's document store, as the viewer plug-in and its full-screen
// window see it: the XPS files named on the command line, one version each. Every answer is
// computed from those files and from what the plug-in reports.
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
        private readonly List<string> files;
        private readonly IVisualizerControl control;
        private readonly IntPtr windowHandle;
        private readonly Dictionary<int, DateTime> savesStarted = new Dictionary<int, DateTime>();
        private string lastError = string.Empty;

        public HostDocuments(IEnumerable<string> files, IVisualizerControl control, IntPtr windowHandle)
        {
            this.files = files.Select(Path.GetFullPath).ToList();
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
            return GetBarCode(0, 0, ref barCode, ref offsetX, ref offsetY, ref horizontalAlignment, ref verticalAlignment, ref rotationAngle);
        }

        public bool GetTextBlock(ref string textBlock)
        {
            return GetTextBlock(0, 0, ref textBlock);
        }

        public void OnFileLoaded()
        {
            Console.WriteLine("File shown: " + files[0]);
        }

        public void OnSignaturesLoaded()
        {
            Console.WriteLine("Signatures: " + control.GetSignatureCount());
        }

        public int GetFileCount()
        {
            return files.Count;
        }

        public int GetFileStartIndex()
        {
            return 0;
        }

        public bool GetFileInfo(int fileIndex, ref string name, ref bool readOnly)
        {
            if (!Exists(fileIndex))
                return false;
            name = Path.GetFileName(files[fileIndex]);
            readOnly = new FileInfo(files[fileIndex]).IsReadOnly;
            return true;
        }

        public bool GetFile(int fileIndex, ref string filePath)
        {
            if (!Exists(fileIndex))
                return false;
            filePath = files[fileIndex];
            return true;
        }

        public bool GetHistoryCount(int fileIndex, ref int historyCount)
        {
            if (!Exists(fileIndex))
                return false;
            historyCount = 1;
            return true;
        }

        public bool GetHistoryInfo(int fileIndex, int historyIndex, ref string fio, ref DateTime date, ref string reason)
        {
            if (!Exists(fileIndex, historyIndex))
                return false;
            fio = Environment.UserName;
            date = File.GetLastWriteTime(files[fileIndex]);
            reason = Path.GetFileName(files[fileIndex]);
            return true;
        }

        public bool GetHistoryFile(int fileIndex, int historyIndex, ref string filePath)
        {
            return Exists(fileIndex, historyIndex) && GetFile(fileIndex, ref filePath);
        }

        public void Refresh()
        {
        }

        /// <summary>
        /// wasChanged tells whether the file was written since it was last saved here.
        /// </summary>
        public bool StartSaveFile(int fileIndex, ref bool wasChanged)
        {
            if (!Exists(fileIndex))
                return false;
            DateTime started;
            DateTime written = File.GetLastWriteTime(files[fileIndex]);
            wasChanged = savesStarted.TryGetValue(fileIndex, out started) && written > started;
            savesStarted[fileIndex] = written;
            return true;
        }

        public bool FinishSaveFile(int fileIndex)
        {
            if (!Exists(fileIndex))
                return false;
            savesStarted[fileIndex] = File.GetLastWriteTime(files[fileIndex]);
            Console.WriteLine("Saved: " + files[fileIndex]);
            return true;
        }

        public bool CancelSaveFile(int fileIndex)
        {
            return Exists(fileIndex);
        }

        public void OnDocumentSigned(int fileIndex, int signatureCount, int signedCount)
        {
            Console.WriteLine("Signed: {0}, {1} of {2} signatures", files[fileIndex], signedCount, signatureCount);
        }

        /// <summary>
        /// The barcode is the file's name, at the top right of the title page.
        /// </summary>
        public bool GetBarCode(int fileIndex, int historyIndex, ref string barCode, ref double offsetX, ref double offsetY, ref HorizontalAlignment horizontalAlignment, ref VerticalAlignment verticalAlignment, ref double rotationAngle)
        {
            if (!Exists(fileIndex, historyIndex))
                return false;
            barCode = Path.GetFileNameWithoutExtension(files[fileIndex]).ToUpperInvariant();
            offsetX = 20;
            offsetY = 20;
            horizontalAlignment = HorizontalAlignment.Right;
            verticalAlignment = VerticalAlignment.Top;
            rotationAngle = 0;
            return true;
        }

        /// <summary>
        /// The text block names the file and the date it was written.
        /// </summary>
        public bool GetTextBlock(int fileIndex, int historyIndex, ref string textBlock)
        {
            if (!Exists(fileIndex, historyIndex))
                return false;
            textBlock = "<TextBlock>" + SecurityElement.Escape(Path.GetFileName(files[fileIndex]) + ", " + File.GetLastWriteTime(files[fileIndex]).ToShortDateString()) + "</TextBlock>";
            return true;
        }

        private bool Exists(int fileIndex, int historyIndex = 0)
        {
            lastError = fileIndex < 0 || fileIndex >= files.Count ? "No document " + fileIndex
                : historyIndex != 0 ? "No version " + historyIndex + " of " + files[fileIndex]
                : !File.Exists(files[fileIndex]) ? "File not found: " + files[fileIndex]
                : string.Empty;
            return lastError.Length == 0;
        }
    }
}
