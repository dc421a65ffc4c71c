namespace FullScreenIxletor
{
    /// <summary>
    /// DocumentState
    /// </summary>
    public class DocumentState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentState"/> class.
        /// </summary>
        public DocumentState()
        {
            // A null Zoom means no zoom has been stored for this document yet, which is different
            // from a stored zoom of zero. Both offsets start at zero, so a fresh state points at
            // the top-left corner.
            Zoom = null;
            HorizontalOffset = 0d;
            VerticalOffset = 0d;
        }

        /// <summary>
        /// Gets or sets the Zoom
        /// </summary>
        public double? Zoom { get; set; }

        /// <summary>
        /// Gets or sets the HorizontalOffset
        /// </summary>
        public double HorizontalOffset { get; set; }

        /// <summary>
        /// Gets or sets the VerticalOffset
        /// </summary>
        public double VerticalOffset { get; set; }
    }
}
