namespace Visualizer
{
    /// <summary>
    /// Defines the <see cref="InfiniteProgressBar" />
    /// </summary>
    public partial class InfiniteProgressBar
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfiniteProgressBar"/> class.
        /// </summary>
        public InfiniteProgressBar()
        {
            // This call loads the XAML, which creates the SpinnerRotate transform centred on the
            // grid by its 0.5,0.5 origin.
            InitializeComponent();
        }
    }
}
