/*
 * Code-behind for a modal error window whose message, details and details-area height are
 * dependency properties, so they can be bound or set before the window is shown. Its buttons copy
 * the details or confirm, and collapsing the details shrinks the window again.
 */
using System.Windows;

namespace Visualizer
{
    /// <summary>
    /// диалоговое окно, отображающее сообщение об ошибке
    /// и детальную информацию о ней по требованию пользователя
    /// </summary>
    public partial class ErrorDialog
    {
        public ErrorDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is an empty string, so a dialog left unset shows blank text rather than
        /// null.
        /// </summary>
        public static readonly DependencyProperty DetailsProperty =
            DependencyProperty.Register("Details", typeof(string), typeof(ErrorDialog), new UIPropertyMetadata(string.Empty));

        public string Details
        {
            get { return (string)GetValue(DetailsProperty); }
            set { SetValue(DetailsProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(ErrorDialog), new UIPropertyMetadata(string.Empty));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty DetailsTextBoxHeightProperty =
            DependencyProperty.Register("DetailsTextBoxHeight", typeof(double), typeof(ErrorDialog), new UIPropertyMetadata(400.0));
        
        public double DetailsTextBoxHeight
        {
            get { return (double)GetValue(DetailsTextBoxHeightProperty); }
            set { SetValue(DetailsTextBoxHeightProperty, value); }
        }
        private void ButtonCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(Details);
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult also closes a window that was opened with ShowDialog.
            DialogResult = true;
        }

        private void ExpanderDetails_Collapsed(object sender, RoutedEventArgs e)
        {
            // Switching back to height-based sizing lets the window shrink to its content after
            // expanding the details made it taller.
            SizeToContent = SizeToContent.Height;
        }
    }
}
