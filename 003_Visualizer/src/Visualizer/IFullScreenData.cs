using System;
using System.Runtime.InteropServices;

namespace Visualizer
{
    /// <summary>
    /// What the host tells the full-screen window about its documents and their versions; the
    /// host implements it. A false answer means failure, and GetLastError says why.
    /// </summary>
    [ComVisible(true)]
    [Guid("E1B7C5D2-3F4A-4B8E-A6D9-7C2E5F1A0B34")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFullScreenData
    {
        string GetLastError();
        int GetFileCount();
        int GetFileStartIndex();
        bool GetFileInfo(int fileIndex, ref string name, ref bool readOnly);
        bool GetFile(int fileIndex, ref string filePath);
        bool GetHistoryCount(int fileIndex, ref int historyCount);
        bool GetHistoryInfo(int fileIndex, int historyIndex, ref string fio, ref DateTime date, ref string reason);
        bool GetHistoryFile(int fileIndex, int historyIndex, ref string filePath);
        void Refresh();
        bool StartSaveFile(int fileIndex, ref bool wasChanged);
        bool FinishSaveFile(int fileIndex);
        bool CancelSaveFile(int fileIndex);
        void OnDocumentSigned(int fileIndex, int signatureCount, int signedCount);
        bool GetBarCode(int fileIndex, int historyIndex, ref string barCode, ref double offsetX, ref double offsetY, ref HorizontalAlignment horizontalAlignment, ref VerticalAlignment verticalAlignment, ref double rotationAngle);
        bool GetTextBlock(int fileIndex, int historyIndex, ref string textBlock);
    }
}
