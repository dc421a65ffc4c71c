/*
 * Code-behind that only loads the control's XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Visualizer
{
	public partial class SizeControl : UserControl
	{
      public SizeControl()
      {
         this.InitializeComponent();
      }
   }
}
