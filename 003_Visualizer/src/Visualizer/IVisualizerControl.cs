/*
 * COM-visible control interface for loading and clearing a document, printing, zoom, annotations
 * and signatures. VisualizerWrapper implements it by forwarding each member to its plugin.
 * Initialize takes the IVisualEventsHandler. Signatures and annotations are read through a count
 * method followed by an indexed getter.
 */
using System;
using System.Runtime.InteropServices;
using Proxy.Net.CrossPlatform;

namespace Visualizer
{
    [ComVisible(true)]
    [Guid("8032a51c-5961-41f5-9582-c77d98ea4d93")]
    public interface IVisualizerControl : IHYCrossPlatformInterface
    {
        bool AnnotationsVisible { get; set; }
        void BeginBusy();
        void LoadFile(string fileName, bool readOnly);
        void ClearXPS();
        void Print();
        void ZoomIn();
        void ZoomOut();
        void FitPage();
        void Initialize(IVisualEventsHandler handler, bool enableVersioning);
        void SetLogin(string value);
        int GetSignatureCount();
        ISignatureDefinition GetSignature(int index);
        void Sign();
        void ShowAnnotation();
        void HideAnnotation();
        void SaveAnnotation();
        int GetAnnotationCount();
        IAnnotation GetAnnotation(int index);
        void SetFio(string value);
        void FocusAnnotation(Guid id);
        void LostFocusInWPF();
        bool HasTextBlock();
    }
}
