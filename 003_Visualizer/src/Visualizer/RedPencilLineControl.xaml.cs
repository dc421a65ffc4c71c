/*
 * Shows one path as a draggable, selectable line on a page, hosted inside a Thumb's template.
 * ShowControl builds the parts on the first Loaded or the first Select: it adds a wide transparent
 * copy of the path as a hover target, places the path on the template's grid, and binds X and Y
 * two-way to the path's Canvas.Left and Canvas.Top. Dragging the thumb changes X and Y, which are
 * coerced against the page and thumb size, and reports the applied deltas through DragDelta.
 * Selecting grays the template's rectangle and shrinks the hover copy to zero width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Visualizer
{
	/// <summary>
	/// Interaction logic for RedPencilLineControl.xaml
	/// </summary>
	internal partial class RedPencilLineControl : UserControl
	{
		private Size pageSize;
		private Rectangle rectangle;
		/// <summary>
		/// Width of the transparent hover copy before scaling; ScaledExtraPathStrokeThickness
		/// divides it by the current horizontal scale.
		/// </summary>
		private readonly double extraPathStrokeThickness = 20;
		private readonly Color extraPathColor = Colors.Transparent;
		private readonly Color PathColor = Colors.Red;
		private readonly Color PathOverColor = Colors.Blue;
		/// <summary>
		/// When true, the first ShowControl selects the control once its parts exist; Select clears
		/// it before calling ShowControl itself.
		/// </summary>
		private bool isSelectionNeeded;
		/// <summary>
		/// Null until ShowControl builds the parts, and also used there as the sign that they are
		/// already built.
		/// </summary>
		private Path extraPath;
		/// <summary>
		/// At a ScaleX of 0.5 this gives 40, so after the scale transform the hover band is again
		/// 20 units wide on screen.
		/// </summary>
		private double ScaledExtraPathStrokeThickness
		{
			get { return extraPathStrokeThickness/scaleTransform.ScaleX; }
		}

		public RedPencilLineControl(Path path, Size pageSize, bool isSelectionNeeded)
		{
			// A non-positive page size is rejected because coercion and measuring both depend on
			// it.
			if ((pageSize.Width <= 0) || (pageSize.Height <= 0))
				throw new ArgumentException("Incorrect PageSize", "pageSize");

			InitializeComponent();
			this.pageSize = pageSize;

			Path = path;
			this.isSelectionNeeded = isSelectionNeeded;
		}

		public double X
		{
			get { return (double)GetValue(XProperty); }
			set { SetValue(XProperty, value); }
		}

		/// <summary>
		/// Every value set, including those arriving through the Canvas.Left binding, passes
		/// through CoerceXPropertyValue.
		/// </summary>
		public static readonly DependencyProperty XProperty =
			DependencyProperty.Register("X", typeof(double),
				typeof(RedPencilLineControl),
				new UIPropertyMetadata(0d) { CoerceValueCallback = CoerceXPropertyValue });


		public double Y
		{
			get { return (double)GetValue(YProperty); }
			set { SetValue(YProperty, value); }
		}

		public static readonly DependencyProperty YProperty =
			DependencyProperty.Register("Y", typeof(double),
				typeof(RedPencilLineControl),
				new UIPropertyMetadata(0d) { CoerceValueCallback = CoerceYPropertyValue });



		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(RedPencilLineControl),
				new UIPropertyMetadata(false));

		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		public Path Path { get; private set; }

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public static readonly DependencyProperty IsSelectedProperty =
			DependencyProperty.Register("IsSelected", typeof(bool), typeof(RedPencilLineControl),
				new UIPropertyMetadata(false));

		#region Events

		public event EventHandler PositioningComplete;
		public event EventHandler ItemSelected;
		public event EventHandler RequestDeleteNote;
		public event EventHandler<DragDeltaEventArgs> DragDelta;

		#endregion

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The hover stroke is recomputed after the transform update so it follows the new
			// ScaleX.
			AdornerHelper.UpdateScaleTransform(e, pageSize, scaleTransform);
			if (extraPath != null)
			{
				extraPath.StrokeThickness = ScaledExtraPathStrokeThickness;
			}
		}

		private static object CoerceXPropertyValue(DependencyObject d, object baseValue)
		{
			double newValue = (double)baseValue;

			RedPencilLineControl control = (RedPencilLineControl)d;
			// ActualWidth is 0 before the first layout pass, so early values are coerced as if the
			// thumb had no width.
			double controlWidth = control.pathThumb.ActualWidth;
			return PositioningHelper.CoercePositionValue(newValue, control.pageSize.Width, controlWidth);

		}

		private static object CoerceYPropertyValue(DependencyObject d, object baseValue)
		{
			double newValue = (double)baseValue;

			RedPencilLineControl control = (RedPencilLineControl)d;
			double controlHeight = control.pathThumb.ActualHeight;
			return PositioningHelper.CoercePositionValue(newValue, control.pageSize.Height, controlHeight);

		}

		private void PathDragDelta(object sender, DragDeltaEventArgs e)
		{
			// In read-only mode the drag is swallowed, so the position does not change and
			// DragDelta is not raised.
			if (IsReadOnly)
			{
				e.Handled = true;
				return;
			}

			// Deltas are taken after coercion, so if coercion holds X at its limit the reported
			// horizontal change is 0 even though the mouse moved.
			var previousX = X;

			X += e.HorizontalChange;
			var currentX = X;

			var previousY = Y;
			Y += e.VerticalChange;
			var currentY = Y;

			EventHandler<DragDeltaEventArgs> handler = DragDelta;
			if (handler != null) handler(this, new DragDeltaEventArgs(currentX - previousX, currentY - previousY));

			e.Handled = true;
		}

		private void PathDragCompleted(object sender, DragCompletedEventArgs e)
		{
			// A click without movement raises nothing; PositioningComplete fires only after a real
			// move and only when not read-only.
			if (e.HorizontalChange == 0 && e.VerticalChange == 0)
			{
				return;
			}

			if ((PositioningComplete != null) && !IsReadOnly)
				PositioningComplete(this, EventArgs.Empty);
		}

		private void UserControlLoaded(object sender, RoutedEventArgs e)
		{
			ShowControl();
		}

		private void ExtraPathMouseEnter(object sender, MouseEventArgs e)
		{
			// A selected line keeps its fill on hover; only unselected lines turn blue.
			if (IsSelected)
			{
				return;
			}

			Path.Fill = new SolidColorBrush(PathOverColor);
		}

		private void ExtraPathMouseLeave(object sender, MouseEventArgs e)
		{
			Path.Fill = new SolidColorBrush(PathColor);
		}

		private void RedPencilLineControlPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Middle-button presses pass through without selecting.
			if (e.ChangedButton == MouseButton.Middle)
				return;
			Select();
		}

		private void MenuItemDeleteClick(object sender, RoutedEventArgs e)
		{
			if (RequestDeleteNote != null) RequestDeleteNote(this, EventArgs.Empty);
		}

		private void ShowControl()
		{
			var controlTemplate = pathThumb.Template;

			// The container exists only once the thumb's template is applied; if it is not found
			// nothing is built, and a later Loaded or Select tries again.
			var container = (Grid)controlTemplate.FindName("PART_RedPencilContainer", pathThumb);
			// The parts are built once: by Select before Loaded, or by the first Loaded.
			if (container == null || extraPath != null)
			{
				return;
			}

			extraPath = new Path
			                {
				Data = Path.Data,
				StrokeThickness = ScaledExtraPathStrokeThickness,
				Stroke = new SolidColorBrush(extraPathColor)
			                };
			container.Children.Add(extraPath);
			extraPath.MouseEnter += ExtraPathMouseEnter;
			extraPath.MouseLeave += ExtraPathMouseLeave;
			// Hovering the path itself also turns it blue, while the red fill comes back through
			// the hover copy's MouseLeave.
			Path.MouseEnter += ExtraPathMouseEnter;
			
			container.Children.Add(Path);

			Path.Measure(pageSize);

			Path.Fill = new SolidColorBrush(PathColor);
			// Canvas.Left and Canvas.Top are set before binding because each two-way binding first
			// copies the path's value into X and Y; left unset, they would be NaN.
			Canvas.SetLeft(Path, X);
			Canvas.SetTop(Path, Y);

			var binding = new Binding("(Canvas.Top)") { Source = Path, Mode = BindingMode.TwoWay };
			SetBinding(YProperty, binding);

			binding = new Binding("(Canvas.Left)") { Source = Path, Mode = BindingMode.TwoWay };
			SetBinding(XProperty, binding);

			UpdateLayout();

			// A non-null rectangle tells Select that the parts are ready.
			rectangle = (Rectangle)controlTemplate.FindName("rectangle", pathThumb);

			PreviewMouseDown += RedPencilLineControlPreviewMouseDown;

			if (isSelectionNeeded)
			{
				Select();
			}
		}

		public void Select()
		{
			// Builds the parts first if needed; isSelectionNeeded is cleared so ShowControl does
			// not call Select again. If the template is still missing, the call returns without
			// selecting.
			if (rectangle == null)
			{				
				isSelectionNeeded = false;
				ShowControl();
				if (rectangle == null)
				{
					return;
				}
			}

			IsSelected = true;

			// The hover copy is shrunk to zero width while selected, and the gray rectangle
			// becomes hit-testable instead.
			extraPath.StrokeThickness = 0;
			rectangle.Fill = Brushes.Gray;

			if (!IsReadOnly)
			{
				Cursor = Path.Cursor = Cursors.SizeAll;				
			}
			rectangle.IsHitTestVisible = true;

			if (ItemSelected != null)
				ItemSelected(this, EventArgs.Empty);
		}

		/// <summary>
		/// Uses rectangle directly, so the parts must already be built; it restores the hover
		/// width, the arrow cursor and the red fill.
		/// </summary>
		public void Deselect()
		{
			IsSelected = false;
			rectangle.Fill = Brushes.Transparent;
			if (extraPath != null)
			{
				extraPath.StrokeThickness = ScaledExtraPathStrokeThickness;
			}

			Cursor = Path.Cursor = Cursors.Arrow;
			rectangle.IsHitTestVisible = false;

			Path.Fill = new SolidColorBrush(PathColor);
		}
	}
}
