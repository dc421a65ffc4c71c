namespace FullScreenIxletor
{
    using System;

    /// <summary>
    /// Defines the <see cref="VisualizerEventsHandler" />
    /// </summary>
    internal class VisualizerEventsHandler : Visualizer.IVisualEventsHandler
    {
        /// <summary>
        /// Defines the <see cref="Visualizer.Plugin" />
        /// </summary>
        private Visualizer.Plugin currentPlugin;

        /// <summary>
        /// Defines the <see cref="IntPtr" />
        /// </summary>
        private readonly IntPtr windowHandle;

        /// <summary>
        /// Defines the FullScreenData
        /// </summary>
        public Visualizer.IFullScreenData FullScreenData;

        /// <summary>
        /// Defines the FileIndex
        /// </summary>
        public int FileIndex;

        /// <summary>
        /// Defines the HistoryIndex
        /// </summary>
        public int HistoryIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizerEventsHandler"/> class.
        /// </summary>
        /// <param name="plugin">The plugin<see cref="Visualizer.Plugin"/></param>
        /// <param name="windowHandle">The windowHandle<see cref="IntPtr"/></param>
        public VisualizerEventsHandler(Visualizer.Plugin plugin, IntPtr windowHandle)
        {
            currentPlugin = plugin;
            this.windowHandle = windowHandle;
        }

        /// <summary>
        /// The GetLastError
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public string GetLastError()
        {
            // Every call to FullScreenData is guarded here, because the field is public and may
            // still be unset when the plugin calls in. In that case this method returns a fixed
            // message, and the other methods return false.
            if (FullScreenData == null)
                return "IFullScreenData interface is null";
            else
                return FullScreenData.GetLastError();
        }

        /// <summary>
        /// Defines the UserChangeAnnotationsHandler
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public delegate bool UserChangeAnnotationsHandler();

        /// <summary>
        /// Defines the UChangeAnnotations
        /// </summary>
        public event UserChangeAnnotationsHandler UChangeAnnotations;

        /// <summary>
        /// The UserChangeAnnotations
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool UserChangeAnnotations()
        {
            // If no subscriber is attached, the result is false. If several handlers are attached,
            // only the return value of the last one is used.
            if (UChangeAnnotations != null)
                return UChangeAnnotations();
            else
                return false;
        }

        /// <summary>
        /// Defines the AnnotationEditedHandler
        /// </summary>
        /// <param name="annotation">The annotation<see cref="Visualizer.IAnnotation"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public delegate bool AnnotationEditedHandler(Visualizer.IAnnotation annotation);

        /// <summary>
        /// Defines the AnnotEdited
        /// </summary>
        public event AnnotationEditedHandler AnnotEdited;

        /// <summary>
        /// The AnnotationEdited
        /// </summary>
        /// <param name="annotation">The annotation<see cref="Visualizer.IAnnotation"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool AnnotationEdited(Visualizer.IAnnotation annotation)
        {
            // If no subscriber is attached, the result is false. If several handlers are attached,
            // only the return value of the last one is used.
            if (AnnotEdited != null)
                return AnnotEdited(annotation);
            else
                return false;
        }

        /// <summary>
        /// Defines the ShowAnnotationChangedHandler
        /// </summary>
        /// <param name="visible">The visible<see cref="bool"/></param>
        public delegate void ShowAnnotationChangedHandler(bool visible);

        /// <summary>
        /// Defines the ShowAnnotationChanged
        /// </summary>
        public event ShowAnnotationChangedHandler ShowAnnotationChanged;

        /// <summary>
        /// The ShowAnnotationClick
        /// </summary>
        /// <param name="visible">The visible<see cref="bool"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool ShowAnnotationClick(bool visible)
        {
            // The plugin is told to show or hide annotations first, and subscribers are notified
            // after that. So a listener sees a state that has already been applied. The method
            // always returns true, whatever value is passed in.
            if (visible)
            {
                currentPlugin.ShowAnnotation();
            }
            else
            {
                currentPlugin.HideAnnotation();
            }

            if (ShowAnnotationChanged != null)
            {
                ShowAnnotationChanged(visible);
            }

            return true;
        }

        /// <summary>
        /// The LostFocusInApp
        /// </summary>
        public void LostFocusInApp()
        {
        }

        /// <summary>
        /// The GetFullScreenData
        /// </summary>
        /// <returns>The <see cref="Visualizer.IFullScreenData"/></returns>
        public Visualizer.IFullScreenData GetFullScreenData()
        {
            // This always returns null and does not return the FullScreenData field, so callers
            // going through this interface never receive the host data.
            return null;
        }

        /// <summary>
        /// The GetWindowHandle
        /// </summary>
        /// <returns>The <see cref="int"/></returns>
        public int GetWindowHandle()
        {
            // Casting to int truncates the handle on 64-bit processes if its value does not fit in
            // 32 bits. It is exact on 32-bit processes.
            return (int)windowHandle;
        }

        /// <summary>
        /// The StartSaveFile
        /// </summary>
        /// <param name="wasChanged">The wasChanged<see cref="bool"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool StartSaveFile(ref bool wasChanged)
        {
            // The save methods all pass FileIndex to the host, so FileIndex must be set to the
            // current file before a save is started. The ref flag is filled in by the host. If
            // FullScreenData is null, wasChanged is left as it was.
            if (FullScreenData == null)
                return false;
            else
                return FullScreenData.StartSaveFile(FileIndex, ref wasChanged);
        }

        /// <summary>
        /// The FinishSaveFile
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool FinishSaveFile()
        {
            if (FullScreenData == null)
                return false;
            else
                return FullScreenData.FinishSaveFile(FileIndex);
        }

        /// <summary>
        /// The CancelSaveFile
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public bool CancelSaveFile()
        {
            if (FullScreenData == null)
                return false;
            else
                return FullScreenData.CancelSaveFile(FileIndex);
        }

        /// <summary>
        /// The SaveCacheFile
        /// </summary>
        /// <param name="cacheFileName">The cacheFileName<see cref="string"/></param>
        public void SaveCacheFile(string cacheFileName)
        {
        }

        /// <summary>
        /// The GetBarCode
        /// </summary>
        /// <param name="barCode">The barCode<see cref="string"/></param>
        /// <param name="offsetX">The offsetX<see cref="double"/></param>
        /// <param name="offsetY">The offsetY<see cref="double"/></param>
        /// <param name="horizontalAlignment">The horizontalAlignment<see cref="Visualizer.HorizontalAlignment"/></param>
        /// <param name="verticalAlignment">The verticalAlignment<see cref="Visualizer.VerticalAlignment"/></param>
        /// <param name="rotationAngle">The rotationAngle<see cref="double"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool GetBarCode(ref string barCode, ref double offsetX, ref double offsetY, ref Visualizer.HorizontalAlignment horizontalAlignment, ref Visualizer.VerticalAlignment verticalAlignment, ref double rotationAngle)
        {
            if (FullScreenData == null)
                return false;
            // Barcode and text-block lookups are keyed by both FileIndex and HistoryIndex, so both
            // must point at the displayed revision. If FullScreenData is null, false is returned
            // and the ref values are not touched.
            return FullScreenData.GetBarCode(FileIndex, HistoryIndex, ref barCode, ref offsetX, ref offsetY, ref horizontalAlignment, ref verticalAlignment, ref rotationAngle);
        }

        /// <summary>
        /// Defines the GetTextBlock
        /// </summary>
        /// <param name="textBlock">The textBlock<see cref="string"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool GetTextBlock(ref string textBlock)
        {
            if (FullScreenData == null)
                return false;
            // The lookup uses the same FileIndex and HistoryIndex pair as GetBarCode. If
            // FullScreenData is null, textBlock is left unchanged.
            return FullScreenData.GetTextBlock(FileIndex, HistoryIndex, ref textBlock);
        }

        /// <summary>
        /// The OnFileLoaded
        /// </summary>
        public void OnFileLoaded()
        {
        }

        /// <summary>
        /// Defines the OnSignaturesLoaded
        /// </summary>
        public void OnSignaturesLoaded()
        {
        }
    }
}
