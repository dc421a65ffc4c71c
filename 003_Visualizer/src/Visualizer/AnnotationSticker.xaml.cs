/*
 * A WPF control for one text note tied to an annotation on a page. The constructor decodes base64
 * XAML from the annotation's second cargo into the rich text box. Every later text change encodes
 * the content back into that same cargo, so the annotation always holds the current text. Dragging
 * the border thumb moves X and Y, which are clamped against the page size and the border's size,
 * and they are clamped again whenever the control resizes. Finished drags and the delete menu item
 * raise events for the owner to handle.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using Size = System.Windows.Size;
using DataFormats = System.Windows.DataFormats;
using XamlReader = System.Windows.Markup.XamlReader;
using XamlWriter = System.Windows.Markup.XamlWriter;
using ScrollChangedEventHandler = System.Windows.Controls.ScrollChangedEventHandler;

namespace Visualizer
{
    /// <summary>
    /// Логика взаимодействия для AnnotationSticker.xaml
    /// </summary>
    internal partial class AnnotationSticker
    {
        /// <summary>
        /// The default mark text is "Mark".
        /// </summary>
        public static readonly DependencyProperty AnnotationMarkProperty = DependencyProperty.Register("AnnotationMark", typeof(string), typeof(AnnotationSticker), new UIPropertyMetadata("Mark"));
        /// <summary>
        /// The setter is private, so the annotation is fixed once the constructor has set it.
        /// </summary>
        public static readonly DependencyProperty AnnotationProperty = DependencyProperty.Register("Annotation", typeof(Annotation), typeof(AnnotationSticker), new UIPropertyMetadata(null, null));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AnnotationSticker), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(AnnotationSticker), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsTooltipVisibleProperty = DependencyProperty.Register("IsTooltipVisible", typeof(bool), typeof(AnnotationSticker), new UIPropertyMetadata(false));
        /// <summary>
        /// X and Y pass through coercion callbacks, so the stored value is whatever
        /// PositioningHelper allows for the page size and the border's current size.
        /// </summary>
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(AnnotationSticker), new UIPropertyMetadata(0d) { CoerceValueCallback = CoerceXPropertyValue });
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(AnnotationSticker), new UIPropertyMetadata(0d) { CoerceValueCallback = CoerceYPropertyValue });
        /// <summary>
        /// The page size stays fixed for the control's life and bounds the coercion and the scale
        /// transform.
        /// </summary>
        private readonly Size pageSize;
        /// <summary>
        /// Set when a drag starts while the text box has keyboard focus, so that focus can be
        /// returned once a real move ends.
        /// </summary>
        private bool needsRefocus;

        public AnnotationSticker(Annotation annotation, Size pageSize)
        {
            InitializeComponent();
            Annotation = annotation;
            var restored = new FlowDocument();
            var restoredRange = new TextRange(restored.ContentStart, restored.ContentEnd);
            // The note text is stored as base64 in Contents[0] of cargo index 1, which
            // AnnotationTextBoxTextChanged writes back in the same place.
            using (var stream = new MemoryStream(Convert.FromBase64String(Annotation.Cargos[1].Contents[0].InnerText)))
            {
                restoredRange.Load(stream, DataFormats.Xaml);
            }
            annotationTextBox.Document.Blocks.Clear();
            // Blocks are moved rather than assigned because each one is still parented to the
            // temporary document.
            MoveBlocks(restored.Blocks, annotationTextBox.Document.Blocks);
            // This is subscribed only after the initial content is in place, so clearing and
            // filling the box does not re-encode the cargo through this handler.
            annotationTextBox.TextChanged += AnnotationTextBoxTextChanged;
            
            this.pageSize = pageSize;
        }

        public event EventHandler PositioningComplete;
        public event EventHandler RequestDeleteNote;

        public Annotation Annotation
        {
            get { return (Annotation)GetValue(AnnotationProperty); }
            private set { SetValue(AnnotationProperty, value); }
        }

        public string AnnotationMark
        {
            get { return (string)GetValue(AnnotationMarkProperty); }
            set { SetValue(AnnotationMarkProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsTooltipVisible
        {
            get { return (bool)GetValue(IsTooltipVisibleProperty); }
            set { SetValue(IsTooltipVisibleProperty, value); }
        }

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

        /// <summary>
        /// If the control is not loaded yet, focus is deferred to the Loaded event, because a
        /// control that has not been laid out cannot take keyboard focus.
        /// </summary>
        public void StartEditing()
        {
            if (IsLoaded)
            {
                FocusTextBox();
            }
            else
            {
                Loaded += AnnotationStickerLoaded;
            }
        }

        private static object CoerceXPropertyValue(DependencyObject d, object baseValue)
        {
            var val = (double)baseValue;
            var sticker = (AnnotationSticker)d;
            // ActualWidth is 0 before the first layout, so early coercion only accounts for the
            // page width, and OnRenderSizeChanged coerces again later.
            return PositioningHelper.CoercePositionValue(val, sticker.pageSize.Width, sticker.annotationBorder.ActualWidth);
        }

        private static object CoerceYPropertyValue(DependencyObject d, object baseValue)
        {
            var val = (double)baseValue;
            var sticker = (AnnotationSticker)d;
            return PositioningHelper.CoercePositionValue(val, sticker.pageSize.Height, sticker.annotationBorder.ActualHeight);
        }

        /// <summary>
        /// Adding a block to another collection moves it out of the source, so its NextBlock link
        /// is read first; otherwise the loop would stop after the first block.
        /// </summary>
        private static void MoveBlocks(BlockCollection from, BlockCollection to)
        {
            Block next;
            for (Block block = from.FirstBlock; block != null; block = next)
            {
                next = block.NextBlock;
                to.Add(block);
            }
        }

        private void AnnotationBorderDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // A zero change in both directions counts as a click on the border, which just focuses
            // the text box.
            if (e.HorizontalChange != 0d || e.VerticalChange != 0d)
            {
                // The owner is told about a new position only when the note is editable.
                if (PositioningComplete != null && !IsReadOnly)
                {
                    PositioningComplete(this, EventArgs.Empty);
                }
                if (needsRefocus)
                {
                    needsRefocus = false;
                    FocusTextBox();
                }
            }
            else
            {
                FocusTextBox();
            }
        }

        private void AnnotationBorderDragStarted(object sender, DragStartedEventArgs e)
        {
            // Remembers whether typing was under way, so that AnnotationBorderDragCompleted can
            // give focus back after the move.
            if (annotationTextBox.IsKeyboardFocused)
            {
                needsRefocus = true;
            }
            IsSelected = true;
        }

        private void AnnotationStickerLoaded(object sender, RoutedEventArgs e)
        {
            FocusTextBox();
        }

        private void AnnotationTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsTooltipVisible = false;
        }

        private void AnnotationTextBoxMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button release as handled stops it from routing any further up.
            e.Handled = true;
        }

        private void AnnotationTextBoxScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The inner box's scroll events are kept from bubbling to the containing viewer.
            e.Handled = true;
        }

        private void AnnotationTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // clear unexpected formating tags
            TextRange textRange = new TextRange(annotationTextBox.Document.ContentStart, annotationTextBox.Document.ContentEnd);
            using (var stream = new MemoryStream())
            {
                textRange.Save(stream, DataFormats.XamlPackage, true);
                var fd = new FlowDocument();
                textRange = new TextRange(fd.ContentStart, fd.ContentEnd);
                textRange.Load(stream, DataFormats.XamlPackage);
                var cleaned = new Section();
                // could not just assign from fd - item already parented
                MoveBlocks(fd.Blocks, cleaned.Blocks);
                Annotation.Cargos[1].Contents[0].InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(XamlWriter.Save(cleaned)));
            }
        }

        private void FocusTextBox()
        {
            // The tooltip is shown together with focus and hidden again in
            // AnnotationTextBoxLostKeyboardFocus.
            IsTooltipVisible = true;
            annotationTextBox.Focus();
            // The caret goes to the end, so typing continues the existing text.
            annotationTextBox.CaretPosition = annotationTextBox.Document.ContentEnd;
        }

        private void MenuItemDeleteClick(object sender, RoutedEventArgs e)
        {
            if (RequestDeleteNote != null)
            {
                RequestDeleteNote(this, EventArgs.Empty);
            }
        }

        private void PreviewPasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste is only disabled when the clipboard holds no text, for example only an image;
            // otherwise the default handling decides.
            if (!Clipboard.ContainsText())
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        private void ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!IsReadOnly)
            {
                // The sum goes through coercion, so the note cannot be dragged past the limits
                // PositioningHelper sets for the page.
                X += e.HorizontalChange;
                Y += e.VerticalChange;
                e.Handled = true;
            }
        }

        private void UserControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AdornerHelper.UpdateScaleTransform(e, pageSize, scaleTransform);
            // The tooltip gets the inverse scale so it keeps its natural size; for example, a
            // ScaleX of 2 gives the tooltip 0.5, and the net scale is 1.
            annotationTooltip.RenderTransform = new ScaleTransform(1d / scaleTransform.ScaleX, 1d / scaleTransform.ScaleY);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The border's size sets the allowed range, so X and Y are clamped again after every
            // size change.
            CoerceValue(XProperty);
            CoerceValue(YProperty);
        }
    }
}
