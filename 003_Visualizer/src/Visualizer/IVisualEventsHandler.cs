/*
 * Declares two alignment enumerations whose explicit values start at 1, and an IUnknown-based COM
 * interface that IVisualizerControl.Initialize takes as its handler. Its methods return values or
 * fill ref parameters supplied by the implementer. GetBarCode, for example, fills the bar code
 * text, offsets, alignments and rotation angle. The interface also carries notifications for a
 * loaded file and for loaded signatures.
 */
using System;
using System.Runtime.InteropServices;

namespace Visualizer
{
    public enum HorizontalAlignment : int
    {
        Left = 1,
        Center = 2,
        Right = 3
    }

    public enum VerticalAlignment : int
    {
        Top = 1,
        Center = 2,
        Bottom = 3
    }

    [ComVisible(true)]
    [Guid("A7CE8C95-BD34-4331-B0A8-61629030DF30")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVisualEventsHandler
    {
        string GetLastError();
        bool UserChangeAnnotations();
        bool AnnotationEdited(IAnnotation annotation);
        bool ShowAnnotationClick(bool visible);
        void LostFocusInApp();
        IFullScreenData GetFullScreenData();
        int GetWindowHandle();
        bool StartSaveFile(ref bool wasChanged);
        bool FinishSaveFile();
        bool CancelSaveFile();
        bool GetBarCode(ref string barCode, ref double offsetX, ref double offsetY, ref HorizontalAlignment horizontalAlignment, ref VerticalAlignment verticalAlignment, ref double rotationAngle);
        /// <summary>
        /// Устаревший метод
        /// </summary>
        /// <param name="textBlock"></param>
        /// <returns></returns>
        bool GetTextBlock(ref string textBlock);
        void OnFileLoaded();
        void OnSignaturesLoaded();

    }
}
