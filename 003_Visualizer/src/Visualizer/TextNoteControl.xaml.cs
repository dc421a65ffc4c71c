/*
 * Provides a draggable, optionally rotated text note placed on a page of known size. The caller's
 * TextBlock is inserted into the thumb's template once the control loads. Its Canvas.Left/Top are
 * first converted from the given alignment into top-left offsets, then bound two-way to the X and
 * Y dependency properties. Dragging the thumb changes X and Y, which moves the TextBlock through
 * those bindings. Every X/Y value passes through coercion against the page extent and the rotated
 * note extent, and coercion reruns after layout and size changes because that extent depends on
 * ActualWidth/ActualHeight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace Visualizer
{
    /// <summary>
    /// Interaction logic for TextNoteControl.xaml
    /// </summary>
    internal partial class TextNoteControl : UserControl
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register(
            "X", typeof(double), typeof(TextNoteControl), new UIPropertyMetadata(0d, null, CoerceXPropertyValue));

        /// <summary>
        /// The note's horizontal extent after rotation is width·cos + height·sin. With a 100×20
        /// thumb, 0° gives 100 and 90° gives 20, which is the extent passed with the page width for
        /// clamping.
        /// </summary>
        private static object CoerceXPropertyValue(DependencyObject d, object baseValue)
        {
            double value = (double)baseValue;
            var note = (TextNoteControl)d;

            double radianAngle = Math.PI / 180 * note.rotateAngle;
            double actualWidth = note.textNoteThumb.ActualWidth * Math.Cos(radianAngle) + note.textNoteThumb.ActualHeight * Math.Sin(radianAngle);
            return PositioningHelper.CoercePositionValue(value, note.pageSize.Width, actualWidth);
        }

        public static readonly DependencyProperty YProperty = DependencyProperty.Register(
            "Y", typeof(double), typeof(TextNoteControl), new UIPropertyMetadata(0d, null, CoerceYPropertyValue));

        /// <summary>
        /// Same projection as X, taken on the vertical axis: height·cos + width·sin. With a 100×20
        /// thumb at 90°, this gives 100.
        /// </summary>
        private static object CoerceYPropertyValue(DependencyObject d, object baseValue)
        {
            double value = (double)baseValue;
            var note = (TextNoteControl)d;

            double radianAngle = Math.PI / 180 * note.rotateAngle;
            double actualHeight = note.textNoteThumb.ActualHeight * Math.Cos(radianAngle) + note.textNoteThumb.ActualWidth * Math.Sin(radianAngle);
            return PositioningHelper.CoercePositionValue(value, note.pageSize.Height, actualHeight);
        }

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(TextNoteControl), new UIPropertyMetadata(false));

        private readonly HorizontalAlignment horizontalAlignment;
        private readonly VerticalAlignment verticalAlignment;
        private readonly Size pageSize;
        private readonly double rotateAngle;

        public TextNoteControl(TextBlock text, Size pageSize, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, double rotationAngle)
        {
            // A zero or negative page dimension is rejected, because every coercion and alignment
            // step divides or clamps against it.
            if (pageSize.Width <= 0 || pageSize.Height <= 0)
                throw new ArgumentException("Incorrect PageSize", "pageSize");

            InitializeComponent();

            this.pageSize = pageSize;
            TextBlock = text;
            this.horizontalAlignment = horizontalAlignment;
            this.verticalAlignment = verticalAlignment;
            this.rotateAngle = rotationAngle;
        }

        /// <summary>
        /// The rotated extent used by coercion changes with the rendered size, so X and Y are
        /// clamped again after each resize.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            CoerceValue(XProperty);
            CoerceValue(YProperty);
        }

        #region Properties

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public TextBlock TextBlock { get; private set; }

        #endregion

        #region Events

        public event EventHandler PositioningComplete;

        #endregion

        #region Event handlers

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdornerHelper.UpdateScaleTransform(e, pageSize, scaleTransform);
        }

        private void TextNoteThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (IsReadOnly)
                return;

            // The drag delta is turned into page X/Y through the rotation angle in radians; each
            // += goes through coercion and, once bound, moves the TextBlock.
            double angle = rotateAngle * Math.PI / 180;
            var offset = AdornerHelper.GetOffset(e, angle);
            X += offset.X;
            Y += offset.Y;
            e.Handled = true;
        }

        private void TextNoteThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // A drag with no net movement, such as a plain click, raises nothing.
            if (e.HorizontalChange == 0 && e.VerticalChange == 0)
                return;

            if (PositioningComplete != null && !IsReadOnly)
                PositioningComplete(this, EventArgs.Empty);
        }

        /// <summary>
        /// The TextBlock can only go in once the template exists, which is why this waits for
        /// Loaded. It goes in once; a later Loaded finds it placed already.
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            // A TextBlock with a visual parent has already been placed, so the insertion and the
            // one-time alignment below are skipped.
            if (VisualTreeHelper.GetParent(TextBlock) != null)
                return;

            var container = (Grid)textNoteThumb.Template.FindName("PART_TextBlockContainer", textNoteThumb);
            container.Children.Add(TextBlock);
            TextBlock.Measure(pageSize);

            double left = Canvas.GetLeft(this.TextBlock);
            double top = Canvas.GetTop(this.TextBlock);

            // Canvas.Left is first read as a distance from the aligned edge. With page width 800,
            // left 50 and text width 100: Right gives 800−50−100 = 650, and Center gives
            // (800−100)/2−50 = 300.
            switch (horizontalAlignment)
            {
                case Visualizer.HorizontalAlignment.Right:
                    left = pageSize.Width - left - this.TextBlock.DesiredSize.Width;
                    break;
                case Visualizer.HorizontalAlignment.Center:
                    left = (pageSize.Width - this.TextBlock.DesiredSize.Width) / 2 - left;
                    break;
            }

            // Vertical counterpart: Bottom measures from the page's bottom edge, and Center
            // subtracts the offset from the centered top.
            switch (verticalAlignment)
            {
                case Visualizer.VerticalAlignment.Bottom:
                    top = pageSize.Height - top - this.TextBlock.DesiredSize.Height;
                    break;
                case Visualizer.VerticalAlignment.Center:
                    top = (pageSize.Height - this.TextBlock.DesiredSize.Height) / 2 - top;
                    break;
            }

            Canvas.SetLeft(TextBlock, left);
            Canvas.SetTop(TextBlock, top);

            // The aligned positions are written before binding, so X and Y start from them. After
            // this, writes to X and Y flow back into Canvas.Left/Top.
            var binding = new Binding("(Canvas.Top)") { Source = TextBlock, Mode = BindingMode.TwoWay };
            SetBinding(YProperty, binding);

            binding = new Binding("(Canvas.Left)") { Source = TextBlock, Mode = BindingMode.TwoWay };
            SetBinding(XProperty, binding);

            // Rotation is applied as a layout transform, so ActualWidth and ActualHeight used in
            // coercion include it.
            textNoteThumb.LayoutTransform = new RotateTransform(rotateAngle);

            // Layout is forced so that the thumb's actual size is current before X and Y are
            // clamped.
            UpdateLayout();
            CoerceValue(XProperty);
            CoerceValue(YProperty);
        }

        #endregion
    }
}
