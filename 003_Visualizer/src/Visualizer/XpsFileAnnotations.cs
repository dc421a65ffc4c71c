/*
 * Reads the annotations of one XPS file through an AnnotationManager created inside a separate
 * application domain named VisualizerAnnotationDomain. Open must come before the count and item
 * calls, and a second Open without Close throws; Close unloads the domain so Open can be called
 * again.
 */
using System;
using System.Reflection;
using Proxy.Net;
using PeldaLin;
using Visualizer.Properties;

namespace Visualizer
{
    /// <summary>
    /// Предоставляет доступ к аннотациям XPS файла
    /// </summary>
    [Plugin]
    public class XpsFileAnnotations : Proxy.Net.NonVisualPlugin, IXpsFileAnnotations
    {
        private AppDomain domain;
        private AnnotationManager helper;

        public void Open(string fileName)
        {
            if (domain != null)
                throw new ApplicationException(Resources.FileAlreadyOpen);
            domain = AppDomainHelper.GetAppDomain("VisualizerAnnotationDomain");
            helper = (AnnotationManager)domain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, "Visualizer.AnnotationManager");
            helper.Load(fileName);
        }

        public void Close()
        {
            helper = null;
            AppDomain.Unload(domain);
            domain = null;
        }

        public int GetAnnotationsCount()
        {
            return helper.GetAnnotationCount();
        }

        public IAnnotation GetAnnotation(int index)
        {
            return helper.GetAnnotation(index);
        }
    }
}
