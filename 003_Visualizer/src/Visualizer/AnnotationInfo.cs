using System;
using System.Windows.Annotations;

namespace Visualizer
{
    /// <summary>
    /// A copy of an annotation's identity, author and creation time. Serializable, so it crosses
    /// into the application domain that reads it (XpsFileAnnotations).
    /// </summary>
    [Serializable]
    public class AnnotationInfo : IAnnotation
    {
        public AnnotationInfo(Annotation annotation)
        {
            Id = annotation.Id;
            // Authors are stored as [fio, login] (AnnotationManager.Store_StoreContentChanged).
            Login = annotation.Authors.Count > 1 ? annotation.Authors[1] : string.Empty;
            Date = annotation.CreationTime;
        }

        public Guid Id { get; private set; }

        public string Login { get; private set; }

        public DateTime Date { get; private set; }
    }
}
