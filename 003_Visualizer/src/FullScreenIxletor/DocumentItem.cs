namespace FullScreenIxletor
{
    using System.Windows;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// DocumentItem
    /// </summary>
    public class DocumentItem : DependencyObject
    {
        /// <summary>
        /// Defines the PathProperty
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(DocumentItem), new UIPropertyMetadata(null));

        /// <summary>
        /// Defines the ThumbnailProperty
        /// </summary>
        public static readonly DependencyProperty ThumbnailProperty = DependencyProperty.Register("Thumbnail", typeof(BitmapSource), typeof(DocumentItem), new UIPropertyMetadata(null));

        /// <summary>
        /// Defines the NameProperty
        /// </summary>
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(DocumentItem), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Defines the IsReadOnlyProperty
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DocumentItem), new UIPropertyMetadata(true));

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentItem"/> class.
        /// </summary>
        /// <param name="index">The index<see cref="int"/></param>
        public DocumentItem(int index)
        {
            // Index is fixed at construction and has no setter, unlike the dependency properties
            // below, so it cannot be bound or changed afterwards. Path and Thumbnail start as
            // null, Name starts as an empty string, and IsReadOnly starts as true, so a new item
            // is read-only until a caller sets it to false.
            Index = index;
        }

        /// <summary>
        /// Gets the Index
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Gets or sets the Path
        /// </summary>
        public string Path { get { return (string)GetValue(PathProperty); } set { SetValue(PathProperty, value); } }

        /// <summary>
        /// Gets or sets the Thumbnail
        /// </summary>
        public BitmapSource Thumbnail { get { return (BitmapSource)GetValue(ThumbnailProperty); } set { SetValue(ThumbnailProperty, value); } }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }

        /// <summary>
        /// Gets or sets a value indicating whether IsReadOnly
        /// </summary>
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
    }
}
