/*
 * Keeps one text note and one barcode as serialized XAML strings and shows each as a
 * TextNoteAdorner over page number 0 of a DocumentViewer. Setting content clears the old adorner
 * and stores the new XAML. CheckPageViews then builds adorners at once if page 0 is loaded;
 * otherwise ViewerPageViewsChanged hooks that page's Loaded event and PageViewLoaded builds them
 * later. Dragging an adorner raises PositionChanged, which copies its coordinates into the shared
 * TextBlockPositions object and sets IsDirty. Load reads that object from an XPS package, and Save
 * writes it back, but only when not read-only and either dirty or forced.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PeldaLin;
using System.Windows.Annotations.Storage;
using System.IO.Packaging;
using System.IO;
using System.Windows.Xps.Packaging;
using System.Windows.Annotations;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Xps.Serialization;
using System.Windows.Threading;
using System.Windows.Xps;
using System.Windows.Documents.Serialization;
using System.Printing;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Visualizer.Properties;

namespace Visualizer
{
	class TitlePageTextBlockManager
	{
		/// <summary>
		/// Файл textBlock
		/// </summary>
		private TextBlockPositions textBlockPositions;
		private DocumentViewer viewer = null;
		private AdornerLayer layer = null;
		private TextNoteAdorner textAdorner = null;
		private TextNoteAdorner barCodeAdorner = null;
		public bool isBarcodeVisible = false;
		private bool isReadOnly;
		

        /// <summary>
        /// Позиция штрихкода
        /// </summary>
        private Point? barCodePosition;
        /// <summary>
        /// Положение заметки на экране
        /// </summary>
		private Point? textBlockPosition;
        /// <summary>
        /// Горизонтальное выравнивание баркода
        /// </summary>
        private HorizontalAlignment barcodeHorizontalAlignment;
        /// <summary>
        /// Вертикальное выравнивание баркода
        /// </summary>
        private VerticalAlignment barcodeVerticalAlignment;
        /// <summary>
        /// Угол поворота
        /// </summary>
        private double? barcodeRotateAngle;

		public TitlePageTextBlockManager(DocumentViewer viewer)
		{
			this.viewer = viewer;
			this.viewer.PageViewsChanged += new EventHandler(ViewerPageViewsChanged);
			// The adorner layer comes from the content of the template part PART_ContentHost, so
			// the viewer's template must already be applied and that part must be a ScrollViewer
			// when the constructor runs.
			layer = AdornerLayer.GetAdornerLayer(((ScrollViewer)viewer.Template.FindName("PART_ContentHost", viewer)).Content as FrameworkElement);
		}

        public string TextBlock { get; private set; }

        public string BarCodeTextBlock { get; private set; }

		public bool IsDirty { get; private set; }

        /// <summary>
        /// True once SetBarCodeTextBlock has stored XAML, and false again after ClearBarCode.
        /// </summary>
        public bool IsBarcodeSet { get { return BarCodeTextBlock != null;} }

        /// <summary>
        /// An angle that was never set reads as 0.
        /// </summary>
        public double BarcodeRotateAngle { get { return barcodeRotateAngle ?? 0; } }

        public void SetTextBlock(string textBlock)
        {
            #region Проверка на корректность поступающего текстблока
            // The input is parsed only to check that it yields a TextBlock; a parse exception or a
            // different root element returns early and leaves the current note untouched.
            try
            {
                if (XpsTitlePageTextBlockManager.ParseTextNoteTextBlock(textBlock) as TextBlock == null)
                    return;
            }
            catch
            {
                return;
            }            
            #endregion

            // ClearTextBlock resets textBlockPosition, so the position is kept aside first; a
            // replaced note then stays where the old one was dragged.
            var savedTextBlockPosition = textBlockPosition;

            ClearTextBlock();
           
            TextBlock = textBlock;
            if(savedTextBlockPosition.HasValue)
                textBlockPosition = savedTextBlockPosition;
            // Only the text adorner is rebuilt here; any barcode adorner is left as it is.
            CheckPageViews(true, false);
		}

        public void SetBarCodeTextBlock(string barCodeText, double offsetX, double offsetY, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, double rotationAngle)
        { 
            var savedBarCodePosition = barCodePosition;
            ClearBarCode();

            // The barcode is a 30-point TextBlock with GetBarcodeTransform (1.5 on each axis) as
            // its LayoutTransform, stored as XAML; the barcode font is applied only when its
            // adorner is created.
            var barcode = new TextBlock
            {
                FontSize = 30,
                Text = barCodeText,
                LayoutTransform = XpsTitlePageTextBlockManager.GetBarcodeTransform()
            };
            BarCodeTextBlock = XamlWriter.Save(barcode);

            // Offsets and alignments apply only when no position is stored yet; e.g. a first call
            // with (10, 20, Right, Bottom) uses them, but later calls keep the stored point and
            // switch to Left/Top.
            if (!savedBarCodePosition.HasValue)
            {
                barCodePosition = new Point(offsetX, offsetY);
                barcodeHorizontalAlignment = horizontalAlignment;
                barcodeVerticalAlignment = verticalAlignment;
            }
            else
            {
                barCodePosition = savedBarCodePosition;
                barcodeHorizontalAlignment = HorizontalAlignment.Left;
                barcodeVerticalAlignment = VerticalAlignment.Top;
                
            }
            barcodeRotateAngle = rotationAngle;
            CheckPageViews(false, true);
        }

		public string GetBarcodeAsXaml()
		{
			// Returns null when no barcode is stored, no adorner exists, or the barcode is hidden.
			// Otherwise a fresh parsed copy gets Canvas.Top/Left from the adorner's current
			// position.
			if (string.IsNullOrEmpty(BarCodeTextBlock) || barCodeAdorner == null ||!isBarcodeVisible)
				return null;
			var barcode = XpsTitlePageTextBlockManager.ParseTextNoteTextBlock(BarCodeTextBlock) as TextBlock;
			if (barcode == null)
				return null;
			Canvas.SetTop(barcode, barCodeAdorner.TextNotePositionY);
			Canvas.SetLeft(barcode, barCodeAdorner.TextNotePositionX);
			return XamlWriter.Save(barcode);
		}

		public string GetTextblockAsXaml()
		{
			// Works like GetBarcodeAsXaml for the note, without a visibility check.
			if (string.IsNullOrEmpty(TextBlock) || textAdorner == null)
				return null;
			var textblock = XpsTitlePageTextBlockManager.ParseTextNoteTextBlock(TextBlock) as TextBlock;
			if (textblock == null)
				return null;
			Canvas.SetTop(textblock, textAdorner.TextNotePositionY);
			Canvas.SetLeft(textblock, textAdorner.TextNotePositionX);
			return XamlWriter.Save(textblock);
		}

		public void Clear()
		{
			ClearTextBlocks();
		}

		/// <summary>
		/// Собственно, загрузка текстблоков 
		/// </summary>
		public void Load(string fileName, bool isReadOnly)
		{
			// Both adorners and the position data are reset before reading; any failure while
			// opening or reading is swallowed and leaves the manager empty.
			ClearTextBlocks();
			this.isReadOnly = isReadOnly;
			IsDirty = false;

			try
			{
				var package = XpsWorkflow.GetMemoryPackage(fileName);
				LoadTextblockPositions(package);
				CheckPageViews(true, true);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Сохранение файла с текстблоком
		/// </summary>
		public void Save(string fileName, bool forceSave = false)
		{
			// Returns without writing when read-only, when nothing changed and forceSave is false,
			// or when neither a note nor a barcode is set.
			if (isReadOnly)
				return;
			if (!forceSave && !IsDirty)
				return;
			if (TextBlock == null && BarCodeTextBlock == null)
			{
				return;
			}
			XpsDocument document = XpsWorkflow.Open(fileName, true);
			if (document == null)
				return;
			try
			{
				var package = PackageStore.GetPackage(new Uri(fileName, UriKind.Absolute));
				SavePositions(package);				
			}
			catch(Exception exception)
			{
				// Errors while writing are rethrown as ApplicationException carrying the original
				// message; the finally block still closes the document.
				throw new ApplicationException(string.Format(Resources.ErrorSavingFile + "\n{0}", exception.Message));
			}
			finally
			{
				XpsWorkflow.Close(document);
			}
		}

		public void SetBarcodeVisible(bool isVisible)
		{
            isBarcodeVisible = isVisible;
            // With no adorner, or one detached from the tree (Parent null), CheckPageViews tries
            // to build it. If page 0 isn't loaded, the adorner stays null and only the flag is
            // kept for PageViewLoaded.
            if (barCodeAdorner == null || barCodeAdorner.Parent == null)
            {
                CheckPageViews(false, true);
                if (barCodeAdorner == null)
                    return;
            }
            barCodeAdorner.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;    

		}

		#region Helping methods

		private void SavePositions(Package package)
		{
			// The part is created if missing. Truncating it keeps bytes from an older, longer XML
			// from trailing after the new content.
			Stream stream = XpsTitlePageTextBlockManager.GetTextBlockStream(package, true);
			//очищаем стрим
			stream.SetLength(0);
			var serializer = new XmlSerializer(typeof(TextBlockPositions));
			// Serialization errors are shown in a dialog rather than thrown; the finally block
			// still flushes the package and clears IsDirty.
			try
			{
				serializer.Serialize(stream, textBlockPositions);
			}
			catch (SerializationException exception)
			{
				Dialog.ShowMessage(exception, Resources.ErrorSerializing + ":\r\n " + exception.Message);
			}
			catch (Exception exception)
			{
				Dialog.ShowMessage(exception, Resources.ErrorSerializing + ":\r\n " + exception.Message);
			}
			finally
			{
				stream.Flush();
				stream.Close();
				package.Flush();
				IsDirty = false;
			}
		}

		private void LoadTextblockPositions(Package package)
		{
			try
			{
			    // A missing or unreadable positions part gives null, and a fresh empty
			    // TextBlockPositions is then used.
			    textBlockPositions = XpsTitlePageTextBlockManager.GetPositionsFromPackage(package) as TextBlockPositions;				
			}
			catch (Exception)
			{
			}
			

			if (textBlockPositions != null)
			{
                // Each point is restored only when both of its coordinates were stored.
                if (textBlockPositions.textBlockX.HasValue && textBlockPositions.textBlockY.HasValue)
                {
                    textBlockPosition = new Point(textBlockPositions.textBlockX.Value,
                                                  textBlockPositions.textBlockY.Value);
                }
                if (textBlockPositions.barCodeX.HasValue && textBlockPositions.barCodeY.HasValue)
                {
                    barCodePosition = new Point(textBlockPositions.barCodeX.Value, textBlockPositions.barCodeY.Value);
                }
			}
			else
			{
			    textBlockPositions = new TextBlockPositions();
			}
		}

        /// <summary>
        /// Removes the adorner and forgets the XAML and the runtime position; textBlockPositions
        /// and IsDirty are not touched.
        /// </summary>
        internal void ClearTextBlock()
        {
            if (textAdorner != null)
                layer.Remove(textAdorner);
            TextBlock = null;
            textBlockPosition = null;
            textAdorner = null;
        }

        internal void ClearBarCode()
        {
            if (barCodeAdorner != null)
                layer.Remove(barCodeAdorner);
            BarCodeTextBlock = null;
            barCodePosition = null;
            barCodeAdorner = null;
        }

		/// <summary>
		/// Also replaces textBlockPositions, so coordinates loaded earlier are dropped and would
		/// not be saved.
		/// </summary>
		internal void ClearTextBlocks()
		{
			ClearTextBlock();
			ClearBarCode();
			IsDirty = false;
			textBlockPositions = new TextBlockPositions();
		}

		void ViewerPageViewsChanged(object sender, EventArgs e)
		{
			if (TextBlock == null && BarCodeTextBlock == null)
				return;
			// Finds the first page-0 view that is not yet loaded. Removing the handler before
			// adding it keeps a single subscription when this event fires repeatedly.
			foreach (DocumentPageView pageView in viewer.PageViews)
			{
				if (!pageView.IsLoaded && pageView.PageNumber == 0)
				{
					pageView.Loaded -= new RoutedEventHandler(PageViewLoaded);
					pageView.Loaded += new RoutedEventHandler(PageViewLoaded);
					return;
				}
			}
		}

		void PageViewLoaded(object sender, RoutedEventArgs e)
		{
			// Adorner creation is queued at ContextIdle, after the page view's pending layout and
			// render work.
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
				{
					CreateBarCodeAdorner(sender as DocumentPageView);
					CreateTextBlockAdorner(sender as DocumentPageView);
				}));
		}

		private void CreateTextBlockAdorner(DocumentPageView pageView)
		{
			if (TextBlock == null)
				return;
			if (textAdorner != null)
				layer.Remove(textAdorner);

            try
            {
                var textBlock = GetTextBlock(TextBlock, textBlockPosition);				
                // The note adorner is always Left/Top aligned with no rotation.
                textAdorner = new TextNoteAdorner(pageView, textBlock, isReadOnly, HorizontalAlignment.Left, VerticalAlignment.Top, 0);
                textAdorner.PositionChanged += TextAdornerPositionChanged;
                layer.Add(textAdorner);
            }
            catch (Exception ex)
            {
                Dialog.ShowMessage(ex);
            }
		}

        private void CreateBarCodeAdorner(DocumentPageView pageView)
        {
            // A hidden barcode gets no adorner; SetBarcodeVisible(true) builds it later.
            if (BarCodeTextBlock == null || !isBarcodeVisible)
                return;

            if (barCodeAdorner != null)
                layer.Remove(barCodeAdorner);
            try
            {
                var barcode = GetTextBlock(BarCodeTextBlock, barCodePosition);
                // The barcode font is set here because the stored XAML doesn't carry it.
                barcode.FontFamily = GlobalVariables.FontFamilyBarcode;
				barCodeAdorner = new TextNoteAdorner(pageView, barcode, isReadOnly, barcodeHorizontalAlignment,
                                                    barcodeVerticalAlignment, barcodeRotateAngle ?? 0);
				barCodeAdorner.PositionChanged += BarCodeAdornerPositionChanged;
				layer.Add(barCodeAdorner);
            }
            catch (Exception ex)
            {
                Dialog.ShowMessage(ex);
            }
        }

		/// <summary>
		/// The cast throws if the XAML root isn't a TextBlock. A null position leaves
		/// Canvas.Left/Top unset.
		/// </summary>
		private TextBlock GetTextBlock(string textBlockString, Point? position)
		{
			var textBlock = (TextBlock) XpsTitlePageTextBlockManager.ParseTextNoteTextBlock(textBlockString);
			if (position.HasValue)
			{
				Canvas.SetLeft(textBlock, position.Value.X);
				Canvas.SetTop(textBlock, position.Value.Y);
			}
			return textBlock;
		}

		void TextAdornerPositionChanged(object sender, EventArgs e)
		{
			// Copies the adorner's current coordinates into both the runtime point and the
			// persisted object; IsDirty then lets Save write them.
			textBlockPosition = new Point(textAdorner.TextNotePositionX, textAdorner.TextNotePositionY);
			textBlockPositions.textBlockX = textBlockPosition.Value.X;
			textBlockPositions.textBlockY = textBlockPosition.Value.Y;
			IsDirty = true;
		}

		void BarCodeAdornerPositionChanged(object sender, EventArgs e)
		{
			barCodePosition = new Point(barCodeAdorner.TextNotePositionX, barCodeAdorner.TextNotePositionY);
			textBlockPositions.barCodeX = barCodePosition.Value.X;
			textBlockPositions.barCodeY = barCodePosition.Value.Y;
			IsDirty = true;
		}

		/// <summary>
		/// Only the first loaded view with PageNumber 0 is used; if none is loaded nothing happens
		/// here, and the Loaded path builds the adorners later.
		/// </summary>
		private void CheckPageViews(bool needUpdateText = true, bool needUpdateBarCode = true)
		{
			foreach (DocumentPageView pageView in viewer.PageViews)
			{
				if (pageView.IsLoaded && pageView.PageNumber == 0)
				{
					if (needUpdateText)
						CreateTextBlockAdorner(pageView);
                    if (!needUpdateBarCode)
                        break;
				    CreateBarCodeAdorner(pageView);
					break;
				}
			}
		}
		#endregion
	}
}
