using System.Globalization;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace Visualizer
{
    /// <summary>
    /// Provides access to metadata relevant to managing annotations.
    /// </summary>
    internal static class AnnotationHelper
    {
        /// <summary>
        /// XML namespace for annotation serialization.
        /// </summary>
        internal const string Namespace = "http://schemas.microsoft.com/windows/annotations/2003/11/base";

        /// <summary>
        /// The element name that identifies a TextNote annotation.
        /// </summary>
        internal static string TextNoteName
        {
            get
            {
                return "TextNote";
            }
        }

        /// <summary>
        /// The element name that identifies a TextNoteStickyNote annotation.
        /// </summary>
        internal static string TextStickyNoteName
        {
            get
            {
                return "TextStickyNote";
            }
        }

        internal static string RedPencilName
        {
            get
            {
                return "RedPencil";
            }
        }

        /// <summary>
        /// The default drawing attributes for the ink annotations.
        /// </summary>
        internal static DrawingAttributes DefaultDrawingAttributes
        {
            get
            {
                var defaultDrawingAttributes = new DrawingAttributes();
                // A new DrawingAttributes is built on each get, so callers can change the result
                // without affecting other ink.
                defaultDrawingAttributes.Color = Brushes.Red.Color;
                defaultDrawingAttributes.Width = 1;
                defaultDrawingAttributes.Height = 1;
                defaultDrawingAttributes.IgnorePressure = true;
                defaultDrawingAttributes.IsHighlighter = false;
                defaultDrawingAttributes.StylusTip = StylusTip.Ellipse;
                defaultDrawingAttributes.FitToCurve = true;

                return defaultDrawingAttributes;
            }
        }

        /// <summary>
        /// Update the annotation XML to reflect the changed bounds of the adorner element.
        /// </summary>
        /// <param name="annotation">Annotation to update.</param>
        /// <param name="leftCoord">Left position of adorner element after user move.</param>
        /// <param name="topCoord">Top position of adorner element after user move.</param>
        internal static void SaveAnnotationCoords(Annotation annotation, double leftCoord, double topCoord)
        {
            // Coordinates go into the first content element and the path into the second, so a
            // red-pencil annotation needs at least two content elements.
            XmlElement annotationElement = annotation.Cargos[0].Contents[0];

            annotationElement.Attributes["Left", AnnotationHelper.Namespace].Value =
                leftCoord.ToString(CultureInfo.InvariantCulture);

            annotationElement.Attributes["Top", AnnotationHelper.Namespace].Value =
                topCoord.ToString(CultureInfo.InvariantCulture);
        }

        internal static void SaveAnnotationPath(Annotation annotation, Path path)
        {
            XmlElement annotationElement = annotation.Cargos[0].Contents[1];
            // The geometry is stored as its invariant-culture string form so it can be parsed back
            // the same way regardless of the user's locale.
            annotationElement.InnerText = path.Data.ToString(CultureInfo.InvariantCulture);
        }
    }
}
