/*
 * Stands in for the annotation view model in edit mode: it builds its base from a fresh handler
 * and an empty loading changer, loads nothing, and reports no visible annotations while claiming
 * the service is started.
 */
namespace Welletec.Pilot.IxletorViewer.Annotations
{
    using Welletec.Pilot.Common;
    using Welletec.Pilot.XpsRender.Annotations;
    using Welletec.Pilot.XpsRender.Viewer;

    class EditModeAnnotationViewModel : AnnotationViewModel
    {
        public EditModeAnnotationViewModel() : base(new AnnotationHandler(), new EmptyLoadingChanger())
        {
        }

        /// <summary>
        /// Ignores both arguments, so no viewer or proxy is attached.
        /// </summary>
        public override void Load(IDocumentViewer documentViewer, IAnnotationProxy annotationProxy)
        {
        }

        public override bool HasAnnotations
        {
            get { return false; }
        }

        public override bool AnnotationsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Returns true even though Load starts nothing.
        /// </summary>
        public override bool IsAnnotationServiceStarted
        {
            get { return true; }
        }
    }
}
