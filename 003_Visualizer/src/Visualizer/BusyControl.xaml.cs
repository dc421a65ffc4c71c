/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Visualizer
{
    public partial class BusyControl : UserControl
    {
        public BusyControl()
        {
            InitializeComponent();
        }
    }
}
