/*
 * Exposes the visualizer plugin through IVisualizerControl by forwarding each member to the Plugin
 * instance held by the VisualPluginWrapper base class. No member adds logic of its own, so
 * argument checks and results all come from Plugin. EnableCache is public here but is not declared
 * on IVisualizerControl.
 */
using System;
using Proxy.Net.WPF.Internal;
using System.Runtime.InteropServices;
using Proxy.Net.WPF;

namespace Visualizer
{
    [Guid("6df54f69-0022-4d6f-b755-d855d92d4b96")]
    public class VisualizerWrapper
        : VisualPluginWrapper
        , IVisualizerControl
    {
        /// <summary>
        /// The as-cast yields null when the base holds something other than a Plugin, and every
        /// forwarding member then throws NullReferenceException.
        /// </summary>
        private Plugin PluginInstance
        {
            get { return base.PluginInstance as Plugin; }
        }

        /// <summary>
        /// Both accessors go to the plugin on every call; the wrapper keeps no copy of the value.
        /// </summary>
        public bool AnnotationsVisible
        {
            get { return PluginInstance.AnnotationsVisible; }
            set { PluginInstance.AnnotationsVisible = value; }
        }

        public void BeginBusy()
        {
            PluginInstance.BeginBusy();
        }

        public void LoadFile(string fileName, bool readOnly)
        {
            PluginInstance.LoadFile(fileName, readOnly);
        }

        public void ClearXPS()
        {
            PluginInstance.ClearXPS();
        }

        public void Print()
        {
            PluginInstance.Print();
        }

        public void ZoomIn()
        {
            PluginInstance.ZoomIn();
        }

        public void ZoomOut()
        {
            PluginInstance.ZoomOut();
        }

        public void FitPage()
        {
            PluginInstance.FitPage();
        }

        public void Initialize(IVisualEventsHandler handler, bool enableVersioning)
        {
            PluginInstance.Initialize(handler, enableVersioning);
        }
        public void SetLogin(string value)
        {
            PluginInstance.SetLogin(value);
        }

        public void SetFio(string value)
        {
            this.PluginInstance.SetFio(value);
        }

        public int GetSignatureCount()
        {
            return PluginInstance.GetSignatureCount();
        }

        /// <summary>
        /// The definition comes straight from Plugin; the wrapper does not check the index.
        /// </summary>
        public ISignatureDefinition GetSignature(int index)
        {
            return PluginInstance.GetSignature(index);
        }

        public void Sign()
        {
            PluginInstance.Sign();
        }

        public void ShowAnnotation()
        {
            PluginInstance.ShowAnnotation();
        }

        public void HideAnnotation()
        {
            PluginInstance.HideAnnotation();
        }

        public void SaveAnnotation()
        {
            PluginInstance.SaveAnnotation();
        }

        public void FocusAnnotation(Guid id)
        {
            PluginInstance.FocusAnnotation(id);
        }

        public void LostFocusInWPF()
        {
            PluginInstance.LostFocusInWPF();
        }

        public int GetAnnotationCount()
        {
            return PluginInstance.GetAnnotationCount();
        }

        public IAnnotation GetAnnotation(int index)
        {
            return PluginInstance.GetAnnotation(index);
        }

        public void EnableCache(int period)
        {
            PluginInstance.EnableCache(period);
        }

        public bool HasTextBlock()
        {
            return PluginInstance.HasTextBlock();
        }
    }
}
