using System;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;

namespace Visualizer
{
    /// <summary>
    /// Event arguments for when a stroke is added to <c>DocumentPageView</c>.
    /// </summary>
    public class AddedStrokeEventArgs : EventArgs
    {
        /// <summary>
        /// Get the DocumentPageView that raised the event.
        /// </summary>
        public DocumentPageView DocumentPageView { get; private set; }

        /// <summary>
        /// Get the <c>Stroke</c> that was added.
        /// </summary>
        public Stroke Stroke { get; private set; }

        /// <summary>
        /// Initializes a new instance of <c>AddedStrokeEventArgs</c>.
        /// </summary>
        /// <param name="documentPageView">The <c>DocumentPageView</c> that raised the event.</param>
        /// <param name="stroke">The <c>Stroke</c> that was added.</param>
        public AddedStrokeEventArgs(DocumentPageView documentPageView, Stroke stroke)
        {
            // The raising page view and the stroke are set once here and are read-only afterwards,
            // so a handler sees exactly the pair that was passed in; neither argument is checked
            // for null.
            this.DocumentPageView = documentPageView;
            this.Stroke = stroke;
        }
    }
}
