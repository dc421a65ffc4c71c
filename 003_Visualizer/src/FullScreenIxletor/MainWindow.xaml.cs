/*
 * Shows a set of documents from an IFullScreenData source in a full-screen window: the current
 * version in one viewer and, when compare is on, the previous history version in a second viewer
 * beside it. Every change of document (list pick, previous/next, a history request for the latest
 * version) passes through SaveAnnotations, which saves pending annotation edits before running its
 * follow-up, usually LoadCurrentDocument. LoadCurrentDocument reads the file, its history and the
 * stored zoom and offsets, and loads the compare version when compare is checked; CompareDocuments
 * then marks differing paths and glyph runs page by page. While both the sync and compare buttons
 * are checked, zoom and scroll of the two viewers are mirrored, with the horizontal position
 * mapped by its relative centre. MainDoc_Loaded must run before any navigation, because it sets
 * currentFileIndex and totalFilesCount and allocates _documentsState.
 */
using System.Linq;
using System.Windows;
using Visualizer;
using PathHash;
using System.Windows.Input;
using Visualizer.Properties;

namespace FullScreenIxletor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>Таймер для обновления индикатора действия.</summary>
        private readonly System.Windows.Threading.DispatcherTimer actionPreviewTimer;

        /// <summary>
        /// Source of every file, history and save call; file indexes passed to it run from 0 to
        /// GetFileCount() - 1.
        /// </summary>
        private readonly Visualizer.IFullScreenData dataInterface;

        /// <summary>
        /// Index of the shown file in the data source and in _documentsState; set from
        /// GetFileStartIndex in MainDoc_Loaded, then changed by list selection and the
        /// previous/next buttons.
        /// </summary>
        private int currentFileIndex;
        /// <summary>
        /// Read once in MainDoc_Loaded; it bounds navigation and sizes _documentsState.
        /// </summary>
        private int totalFilesCount;
        /// <summary>
        /// Together with fio, passed to the current viewer through SetLogin and SetFIO when its
        /// main document loads.
        /// </summary>
        private string login;
        private string fio;
        /// <summary>
        /// Both flags are read when the main document loads, and StartClose overwrites them with
        /// the viewer's current state, so after closing they hold the last choice.
        /// </summary>
        internal bool ShowAnnotationsOnLoad;
        internal bool ShowBarcodeOnLoad;
        /// <summary>
        /// Set when CompareDocuments is called while the changes button is off, so turning it on
        /// later runs the comparison that was skipped.
        /// </summary>
        private bool isCompareNeeded;
        /// <summary>
        /// True while a zoom sync waits for its deferred scroll sync; Visualizer_ScrollChanged
        /// ignores events during that time, so scrolls caused by the zoom change are not mirrored
        /// on their own.
        /// </summary>
        private bool isZooming;
        /// <summary>
        /// One slot per file, null until the user leaves that file; holds the zoom and offsets that
        /// LoadCurrentDocument restores on a return visit.
        /// </summary>
        private DocumentState[] _documentsState;
        /// <summary>
        /// Set at the end of LoadFiles; once true, btSelectDocument_Click only shows the panel and
        /// keeps the existing list.
        /// </summary>
        private bool isDocumentListLoaded;
        /// <summary>
        /// Per-page path dictionaries of the current version, overwritten for each page in
        /// CompareDocuments; secondDocumentDictionary holds the previous version's.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, System.Windows.Shapes.Path>
            firstDocumentDictionary;

        private System.Collections.Generic.Dictionary<string, System.Windows.Shapes.Path>
            secondDocumentDictionary;

        /// <summary>
        /// True only while PreviousVersionVisualizer holds the compare version of the current file;
        /// it gates mirroring of annotation and barcode toggles and stops LoadCompareDocument from
        /// loading again.
        /// </summary>
        private bool isPrevVersionLoaded = false;

        /// <summary>
        /// History entries of the current file, rebuilt by LoadCurrentDocument and given to both
        /// viewers' history tabs.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<HistoryItem>
            historyItems;

        /// <summary>
        /// Number of history versions of the current file; index historyCount - 1 is the latest,
        /// shown in the current viewer, and historyCount - 2 is the compare version. With 3
        /// entries, the current viewer shows index 2 and the compare viewer index 1.
        /// </summary>
        private int historyCount;

        /// <summary>
        /// Thumbnail loader started by btSelectDocument_Click and aborted in StartClose if it is
        /// still running.
        /// </summary>
        private System.Threading.Thread backgroundThread;

        /// <summary>
        /// Only stores the data source and the user and wires events; the document itself is loaded
        /// later, in MainDoc_Loaded. With versioningEnabled false the compare, changes and
        /// sync-zoom buttons are collapsed.
        /// </summary>
        public MainWindow(Visualizer.IFullScreenData data, string login, string fio,
            bool showAnnotations = false, bool showBarcodeOnLoad = false,
            bool versioningEnabled = true)
        {
            this.dataInterface = data;
            this.login = login;
            this.fio = fio;

            InitializeComponent();

            this.actionPreviewTimer = new System.Windows.Threading.DispatcherTimer();
            // Every 100 ms while the helper toggle is on, the action indicator is refreshed;
            // OnShowHelperChecked and OnShowHelperUnchecked start and stop the timer.
            this.actionPreviewTimer.Interval = System.TimeSpan.FromMilliseconds(100);
            this.actionPreviewTimer.Tick += this.ActionPreviewTimerTick;

            // Both viewers share one handler, which tells them apart by sender.
            this.CurrentVersionVisualizer.RequestGoToHistory
				+= this.VisualizerRequestGoToHistory;
            this.PreviousVersionVisualizer.RequestGoToHistory
              += this.VisualizerRequestGoToHistory;

            this.ShowAnnotationsOnLoad = showAnnotations;
            this.ShowBarcodeOnLoad = showBarcodeOnLoad;
            Visibility enabled = versioningEnabled ? Visibility.Visible : Visibility.Collapsed;
            this.btCompare.Visibility = enabled;
            this.btnChanges.Visibility = enabled;
            this.btSyncZoom.Visibility = enabled;
            this.CurrentVersionVisualizer.isVersioningEnabled = versioningEnabled;
            this.PreviousVersionVisualizer.isVersioningEnabled = versioningEnabled;

            this.btProperty.IsChecked = Visualizer.Properties.Settings.Default.IsExtraPropertiesVisible;
            // An unchanged (unchecked) state raises no event, so the panel is set here as well.
            if (this.btProperty.IsChecked != true)
                this.btProperty_CheckedChanges(this.btProperty, null);
        }

        private void ActionPreviewTimerTick(object sender, System.EventArgs e)
        {
            // Обновим индикатор с запросом актуальных данных о действии.
            this.ActionIndicator.Update(true);
        }

        /// <summary>
        /// Opens the document picker. On the first open it builds a DocumentItem for each file on
        /// the UI thread and starts a thread that fills in their thumbnails.
        /// </summary>
        private void btSelectDocument_Click(object sender, RoutedEventArgs e)
        {
            this.BorderDocument.Visibility = Visibility.Visible;
            this.BorderDocumentGrid.Visibility = Visibility.Visible;
            // While the loader still runs, the list it fills is kept.
            if (this.isDocumentListLoaded || (this.backgroundThread != null && this.backgroundThread.IsAlive)) return;
            try
            {
                var items = new System.Collections.ObjectModel.ObservableCollection<DocumentItem>();
                // The list is bound before it is filled; the ObservableCollection reports each
                // added item to the control.
                this.lstDoc.ItemsSource = items;
                backgroundThread = new System.Threading.Thread(this.LoadFiles);
                // STA is needed because LoadFiles can create WPF elements (Grid, TextBlock,
                // RenderTargetBitmap) on this thread when it draws a fallback thumbnail.
                backgroundThread.SetApartmentState(System.Threading.ApartmentState.STA);
                // Names and read-only flags are read synchronously here; only the thumbnails are
                // produced in the background.
                int totalCount = this.dataInterface.GetFileCount();
                for (int i = 0; i < totalCount; i++)
                {
                    string uri = "";
                    bool readOnly = true;
                    this.dataInterface.GetFileInfo(i, ref uri, ref readOnly);
                    items.Add(new DocumentItem(i) { Name = uri, IsReadOnly = readOnly });
                }

                // The collection is complete before the thread starts to enumerate it, so the loop
                // in LoadFiles sees no further additions.
                backgroundThread.Start(items);
            }
            // Если данные получить не удалось, сообщим об ошибке.
            catch (System.Exception exc)
            {
                Dialog.ShowMessage(exc, null);
            }
        }

        /// <summary>
        /// Runs on the background thread. For each item it gets the file path through the UI
        /// dispatcher, makes sure a cache.png thumbnail in the file's folder is newer than the
        /// file, and then reads that PNG, freezes it and assigns it on the UI thread. Any exception
        /// for one item is swallowed, so the next item is still processed.
        /// </summary>
        private void LoadFiles(object parameter)
        {
            System.Collections.ObjectModel.ObservableCollection<DocumentItem> items = (System.Collections.ObjectModel.ObservableCollection<DocumentItem>)parameter;
            foreach (DocumentItem documentItem in items)
            {
                try
                {
                    string cacheFilePath = string.Empty;
                    string filePath = string.Empty;
                    // Invoke is synchronous, so filePath is filled before the next line reads it,
                    // and GetFile runs on the UI thread.
                    this.lstDoc.Dispatcher.Invoke(new System.Threading.ThreadStart(delegate
                                              {
                                                  this.dataInterface.GetFile(documentItem.Index, ref filePath);
                                              }), System.Windows.Threading.DispatcherPriority.Background);
                    // An item without a path keeps no thumbnail.
                    if (string.IsNullOrEmpty(filePath)) continue;
                    cacheFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filePath), "cache.png");
                    try
                    {
                        // Regenerated when it is missing or not newer than the document (see
                        // IsCacheFileNonActual); the size is 285 by 200.
                        if (!System.IO.File.Exists(cacheFilePath) || IsCacheFileNonActual(cacheFilePath, filePath))
                        {
                            XpsThumbnailExtractor.GenerateThumbnailToFile(filePath, cacheFilePath, 285, 200);
                        }
                    }
                    catch (System.Exception)
                    {
                        // Fallback thumbnail: the extension without its dot, for example
                        // "report.xps" gives "xps", drawn at 20 pt in the centre of a white 285 by
                        // 200 image. With no extension nothing is written, and the existence check
                        // below skips the item.
                        string extension = System.IO.Path.GetExtension(filePath);
                        if (!string.IsNullOrEmpty(extension))
                        {
                            extension = extension.Remove(0, 1);
                            var run = new System.Windows.Documents.Run(extension);
                            run.FontSize = 20;
                            var textBlock = new System.Windows.Controls.TextBlock(run);
                            textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                            textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                            var grid = new System.Windows.Controls.Grid() { Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White) };
                            grid.Children.Add(textBlock);
                            // The grid is never placed in a window, so it is measured and arranged
                            // by hand to the bitmap size; without this it would render with no
                            // size.
                            grid.Measure(new System.Windows.Size(285, 200));
                            grid.Arrange(new System.Windows.Rect(0, 0, 285, 200));
                            // Cause the WPF framework to arrange the control.
                            grid.UpdateLayout();
                            // At 96 dpi one pixel equals one device-independent unit, so the
                            // bitmap matches the 285 by 200 layout exactly.
                            var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(285,
                                200, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                            bmp.Render(grid);

                            var bitmapEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                            bitmapEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));

                            // FileMode.Create replaces an older cache file.
                            using (var fs = new System.IO.FileStream(cacheFilePath, System.IO.FileMode.Create))
                            {
                                bitmapEncoder.Save(fs);
                            }
                        }
                    }
                    // Reached when generating the thumbnail failed and no fallback could be drawn.
                    if (!System.IO.File.Exists(cacheFilePath)) { continue; }

                    // The bytes are copied into memory first, so the decoded frame does not keep
                    // the cache file open.
                    var frameBytes = System.IO.File.ReadAllBytes(cacheFilePath);
                    var stream = new System.IO.MemoryStream(frameBytes);
                    var bitmapFrame = System.Windows.Media.Imaging.BitmapFrame.Create(stream);
                    // Freezing lets the frame built on this thread be used by the UI thread.
                    bitmapFrame.Freeze();
                    // The item is bound to the list, so its thumbnail is set on the UI thread.
                    this.lstDoc.Dispatcher.Invoke(new System.Threading.ThreadStart(delegate
                    {
                        documentItem.Thumbnail = bitmapFrame;
                    }), System.Windows.Threading.DispatcherPriority.Background);

                }
                catch (System.Exception) { }
            }

            // Set only after all items are processed; while loading, the running thread keeps the
            // list from being built again.
            this.isDocumentListLoaded = true;
        }

        /// <summary>
        /// True when the cache was created at or before the document's last write, both in UTC.
        /// Example: document written at 10:00 and cache created at 09:59 gives a negative Compare,
        /// so the result is true and the thumbnail is rebuilt; equal times also count as stale.
        /// </summary>
        private bool IsCacheFileNonActual(string cacheFilePath, string filePath)
        {
            var cacheFileCreationTime = System.IO.File.GetCreationTimeUtc(cacheFilePath);
            var fileDate = System.IO.File.GetLastWriteTimeUtc(filePath);
            return System.DateTime.Compare(cacheFileCreationTime, fileDate) <= 0;
        }

        /// <summary>
        /// Only hides the picker; the list and any running loader stay as they are.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.BorderDocument.Visibility = Visibility.Hidden;
            this.BorderDocumentGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// List positions match data indexes, because the items were added in order 0 to n-1.
        /// SelectedIndex is reset to -1 so the same file can be picked again, and the guard at the
        /// top ignores the SelectionChanged that this reset raises.
        /// </summary>
        private void lstDoc_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (lstDoc.SelectedIndex == -1) return;
            SaveAnnotations(() =>
            {
                this.currentFileIndex = this.lstDoc.SelectedIndex;
                this.LoadCurrentDocument();
                this.lstDoc.SelectedIndex = -1;
                this.BorderDocument.Visibility = Visibility.Hidden;
                this.BorderDocumentGrid.Visibility = Visibility.Hidden;
                this.RefreshNavigationButtons();
            });
        }

        private void btExit_Click(object sender, RoutedEventArgs e)
        {
            this.StartClose();
        }

        /// <summary>
        /// Document loading waits for the current viewer's MainDocLoaded event, wired here.
        /// </summary>
        private void FullScreenWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.CurrentVersionVisualizer.MainDocLoaded += MainDoc_Loaded;
            this.CurrentVersionVisualizer.ShowAnnotationChanged += this.CurrentVersionVisualizer_ShowAnnotationChanged;
            this.PreviousVersionVisualizer.ShowAnnotationChanged += this.PreviousVersionVisualizer_ShowAnnotationChanged;

            this.PreviousVersionVisualizer.MainDocLoaded += (a, b) =>
            {
                this.btCompare.IsChecked = false;
            };
		}

        /// <summary>
        /// A toggle made in the previous viewer is applied to the current viewer, and to the
        /// previous viewer's AnnotationVisible only while a compare version is loaded.
        /// </summary>
        private void PreviousVersionVisualizer_ShowAnnotationChanged(bool isVisible)
        {
            this.CurrentVersionVisualizer.AnnotationsVisible = isVisible;
            this.CurrentVersionVisualizer.AnnotationVisible = isVisible;
            if (isPrevVersionLoaded)
            {
                this.PreviousVersionVisualizer.AnnotationVisible = isVisible;
            }
        }

        /// <summary>
        /// A toggle in the current viewer is carried over to the previous viewer's
        /// AnnotationsVisible only while a compare version is loaded.
        /// </summary>
        private void CurrentVersionVisualizer_ShowAnnotationChanged(bool isVisible)
        {
            this.CurrentVersionVisualizer.AnnotationVisible = isVisible;

            if (isPrevVersionLoaded)
            {
                this.PreviousVersionVisualizer.AnnotationsVisible = isVisible;
            }
        }

        /// <summary>
        /// First load: sets the user on the viewer, reads the start index and the file count,
        /// allocates one state slot per file and loads the start file fitted to the page.
        /// </summary>
        private void MainDoc_Loaded(object sender, System.EventArgs e)
        {
            this.CurrentVersionVisualizer.SetLogin(this.login);
            this.CurrentVersionVisualizer.SetFIO(this.fio);

            currentFileIndex = this.dataInterface.GetFileStartIndex();
            totalFilesCount = this.dataInterface.GetFileCount();

            _documentsState = new DocumentState[totalFilesCount];

            // Only the previous button is collapsed for a single file; RefreshNavigationButtons
            // returns early in that case, so neither button is changed there.
            this.prevDocumentButton.Visibility = totalFilesCount == 1 ? Visibility.Collapsed : Visibility.Visible;

            this.LoadCurrentDocument();
            this.CurrentVersionVisualizer.MainDoc.FitPage();

            if (this.ShowAnnotationsOnLoad)
            {
                this.CurrentVersionVisualizer.AnnotationsVisible = true;
                this.CurrentVersionVisualizer.AnnotationVisible = true;
            }

            // Полностью закончим предыдущие задачи, затем отобразим штрихкод
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                     (System.Action)(() =>
                            {
                                this.CurrentVersionVisualizer.BarcodeVisible = this.ShowBarcodeOnLoad;
                                this.CurrentVersionVisualizer.SetBarcodeVisible(this.ShowBarcodeOnLoad);

                            }));
        }

        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            // Print runs as the follow-up of SaveAnnotations: after pending edits are saved, or at
            // once when there are none.
            this.SaveAnnotations(this.CurrentVersionVisualizer.Print);
        }

        /// <summary>
        /// Rotates the page chosen with the right mouse button; the button's Tag says whether
        /// clockwise.
        /// </summary>
        private void ButtonRotate_Click(object sender, RoutedEventArgs e)
        {
            // Only a Tag equal to the string "True" selects clockwise; any other Tag, null
            // included, passes false.
            this.CurrentVersionVisualizer.Rotate(Equals(((System.Windows.Controls.Button)sender).Tag, "True"));
        }
		
		/// <summary>
		/// Сохраняет изменения, внесенные в разметку, в базу данных.
		/// </summary>
		/// <param name="folowUpAction">
		/// Дополнительное действие, которое необходимо выполнить после сохранения, если изменений не было, то действие выполняется сразу
		/// </param>
		private void SaveAnnotations(System.Action folowUpAction)
		{
			// Если данные не менялись - ничего не делаем
			if (!this.CurrentVersionVisualizer.IsAnnotationsChanged && !this.CurrentVersionVisualizer.IsDirty)
			{
			    // With nothing to save, the follow-up runs synchronously, before SaveAnnotations
			    // returns.
			    if (folowUpAction != null)
			    {
			        folowUpAction();
			    }
			    return;
			}
			
			// The overlay is shown first and the save is queued at Background priority, so the
			// overlay can appear before the save blocks the UI thread. In this branch the
			// follow-up runs later, so callers must not expect it to have run when SaveAnnotations
			// returns.
			this.CurrentVersionVisualizer.MainDoc.ShowLoading(
				Visualizer.Properties.Resources.SaveData,
				true);
			this.Dispatcher.BeginInvoke(
				new System.Action(() =>
				{
					// StartSaveProcess catches its own exceptions, so the overlay is hidden and
					// the follow-up runs even when saving fails.
					this.StartSaveProcess();
					this.CurrentVersionVisualizer.MainDoc.HideLoading();
					if (folowUpAction != null)
					{
					    folowUpAction();
					}
				}),
				System.Windows.Threading.DispatcherPriority.Background);
		}
		
		/// <summary>
		/// Запускает процесс сохранения данных.
		/// </summary>
		private void StartSaveProcess()
		{
			// The save is bracketed by StartSaveFile and FinishSaveFile for the current file
			// index; any failure on the way ends in CancelSaveFile and a message, never an
			// exception to the caller.
			try
			{
				bool wasChanged = false;
				if (!this.dataInterface.StartSaveFile(this.currentFileIndex, ref wasChanged))
				{
					// Если блокировка не получена, определяем последнюю причину ошибки и генерируем исключение
					string error = this.dataInterface.GetLastError();
					this.dataInterface.CancelSaveFile(this.currentFileIndex);
					throw new System.ApplicationException(error);
				}
				// Устанавливаем данные для визуализатора
				this.CurrentVersionVisualizer.SaveData();
				// Завершаем процесс сохранения
				this.dataInterface.FinishSaveFile(this.currentFileIndex);
			}
			// Если данные установить не удалось, сообщим об ошибке.
			catch (System.Exception ex)
			{
				this.dataInterface.CancelSaveFile(this.currentFileIndex);
                Dialog.ShowMessage(ex, null);
			}
		}

		private void btAnnotations_Click(object sender, RoutedEventArgs e)
		{
			// The previous viewer is given the new value only when a compare version is loaded;
			// otherwise only the current viewer changes.
			this.CurrentVersionVisualizer.AnnotationsVisible = !this.CurrentVersionVisualizer.AnnotationsVisible;
			try
			{
				if (isPrevVersionLoaded)
				{
					this.PreviousVersionVisualizer.AnnotationsVisible = CurrentVersionVisualizer.AnnotationsVisible;
				}
			}
            // Если действие выполнить не удалось, сообщим об ошибке.
            catch (System.Exception ex)
            {
                Dialog.ShowMessage(ex, null);
            }
		}

        private void OnShowBarcodeChecked(object sender, RoutedEventArgs e)
        {
            // The previous viewer is updated only when a compare version is loaded.
            this.CurrentVersionVisualizer.SetBarcodeVisible(true);
            try
            {
                if (isPrevVersionLoaded)
                {
                    this.PreviousVersionVisualizer.SetBarcodeVisible(true);
                }
            }
            // Если действие выполнить не удалось, сообщим об ошибке.
            catch (System.Exception ex)
            {
                Dialog.ShowMessage(ex, null);
            }
        }

        private void OnShowBarcodeUnchecked(object sender, RoutedEventArgs e)
        {
            // As when checked: the previous viewer follows only while a compare version is loaded.
            this.CurrentVersionVisualizer.SetBarcodeVisible(false);
            try
            {
                if (isPrevVersionLoaded)
                {
                    this.PreviousVersionVisualizer.SetBarcodeVisible(false);
                }
            }
            // Если действие выполнить не удалось, сообщим об ошибке.
            catch (System.Exception ex)
            {
                Dialog.ShowMessage(ex, null);
            }
        }

		/// <summary>
		/// Handled in the preview phase, so the window sees Escape before the viewers. The first
		/// Escape turns red pencil mode off in both viewers; only when neither is in that mode does
		/// Escape close the window.
		/// </summary>
		private void FullScreenWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyboardDevice.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
			{
                if (this.CurrentVersionVisualizer.MainDoc.MainDoc.IsRedPencilModeEnabled
                    || this.PreviousVersionVisualizer.MainDoc.MainDoc.IsRedPencilModeEnabled)
                {
                    this.CurrentVersionVisualizer.MainDoc.MainDoc.IsRedPencilModeEnabled = false;
                    this.PreviousVersionVisualizer.MainDoc.MainDoc.IsRedPencilModeEnabled = false;

                    e.Handled = true;
                }
                else
                {
                    this.StartClose();
                    e.Handled = true;
                }
			}
		}

        private void NextDocumentButtonClick(object sender, RoutedEventArgs e)
        {
            // On the last file the view state is still stored, but no save or load happens.
            if (currentFileIndex == totalFilesCount - 1)
            {
                this.SaveCurrDocZoomAndOffsets();
                return;
            }
            // Сохраним данные перед переходом к следующему документу.
            this.SaveAnnotations(() =>
            {
                // Inside the follow-up, so the view state is stored and the index advanced only
                // after pending edits are saved.
                SaveCurrDocZoomAndOffsets();
                currentFileIndex++;
                this.LoadCurrentDocument();
            });
        }

        /// <summary>
        /// Stores the current viewer's zoom and offsets in the slot of currentFileIndex, creating
        /// the slot on the first visit and updating it later.
        /// </summary>
        private void SaveCurrDocZoomAndOffsets()
        {
            if (currentFileIndex == -1) return;

            if (_documentsState[currentFileIndex] == null)
            {
                _documentsState[currentFileIndex] =
                    new DocumentState
                    {
                        VerticalOffset = CurrentVersionVisualizer.MainDoc.MainDocument.VerticalOffset,
                        HorizontalOffset = CurrentVersionVisualizer.MainDoc.MainDocument.HorizontalOffset,
                        Zoom = CurrentVersionVisualizer.MainDoc.MainDocument.Zoom
                    };
            }
            else
            {
                _documentsState[currentFileIndex].Zoom = CurrentVersionVisualizer.MainDoc.MainDocument.Zoom;
                _documentsState[currentFileIndex].VerticalOffset = CurrentVersionVisualizer.MainDoc.MainDocument.VerticalOffset;
                _documentsState[currentFileIndex].HorizontalOffset = CurrentVersionVisualizer.MainDoc.MainDocument.HorizontalOffset;
            }
        }

        /// <summary>
        /// What remains in each dictionary after the call is passed to SetPathList as that page's
        /// differing paths.
        /// </summary>
        private void RemoveEqualPathsFromDictionaries()
        {
            PathHelper.RemoveEqualitiesFromDictionaries(this.firstDocumentDictionary, this.secondDocumentDictionary);
        }

        /// <summary>
        /// Refreshes the data source, then reads the file URI, its info and its history count; a
        /// failure of any of these throws ApplicationException with GetLastError, which this method
        /// does not catch. A failure inside the viewer's LoadFile is only shown, and the viewer is
        /// cleared. The current viewer always gets the latest version, index historyCount - 1.
        /// </summary>
        private void LoadCurrentDocument()
        {
            // Определим URI файла и загрузим его, если URI получен
            string URI = "";
            this.dataInterface.Refresh();
            if (!this.dataInterface.GetFile(this.currentFileIndex, ref URI))
            {
                throw new System.ApplicationException(this.dataInterface.GetLastError());
            }
            string currentFileNameFull = "";
            bool readOnly = true;
            if (!this.dataInterface.GetFileInfo(this.currentFileIndex, ref currentFileNameFull, ref readOnly))
            {
                throw new System.ApplicationException(this.dataInterface.GetLastError());
            }
            this.historyItems = new System.Collections.ObjectModel.ObservableCollection<HistoryItem>();
            this.historyCount = 0;
            if (!this.dataInterface.GetHistoryCount(this.currentFileIndex, ref historyCount))
            {
                throw new System.ApplicationException(this.dataInterface.GetLastError());
            }
            try
            {
                this.CurrentVersionVisualizer.LoadFile(URI, readOnly, dataInterface, this.currentFileIndex, historyCount - 1);
            }
            catch (System.Exception ex)
            {
                this.ShowLoadXpsError(this.CurrentVersionVisualizer, ex);
            }
            // History entries are read after the file is loaded; each keeps its position i as
            // Index.
            for (int i = 0; i < historyCount; i++)
            {
                string fio = "";
                System.DateTime date = new System.DateTime();
                string reason = "";
                if (!this.dataInterface.GetHistoryInfo(this.currentFileIndex, i, ref fio, ref date, ref reason))
                {
                    throw new System.ApplicationException(this.dataInterface.GetLastError());
                }
                this.historyItems.Add(
                    new HistoryItem()
                    {
                        Fio = fio,
                        Date = date,
                        Reason = reason,
                        Index = i
                    });
            }
            this.CurrentVersionVisualizer.FillHistoryTab(this.historyItems);

            this.CurrentVersionVisualizer.CurrentHistoryIndex = historyCount - 1;
            RefreshNavigationButtons();

            // The flag is reset so LoadCompareDocument does not skip loading for the newly opened
            // document, now or when compare is turned on later.
            isPrevVersionLoaded = false;
            try
            {
                // The compare version is loaded only while the compare button is checked.
                if (this.PreviousVersionVisualizer != null && btCompare.IsChecked != null)
                    if (btCompare.IsChecked.Value)
                    {
                        LoadCompareDocument();
                    }
            }
            catch (System.Exception ex)
            {
                Dialog.ShowMessage(ex, null);
            }

            // First visit: scroll to the top left and fit the page, then sync the compare viewer's
            // zoom once the dispatcher is idle and layout has run.
            if (_documentsState[currentFileIndex] == null)
            {
                this.CurrentVersionVisualizer.MainDoc.MainDocument.VerticalOffset = 0;
                this.CurrentVersionVisualizer.MainDoc.MainDocument.HorizontalOffset = 0;

               this.CurrentVersionVisualizer.MainDoc.FitPage();

               this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                                   new System.Action(() => this.SyncZoom(this.CurrentVersionVisualizer)));


            }
            else
            {
				 // Return visit: restores the stored view; Zoom is nullable, and without a value
				 // the viewer's current zoom is kept.
				 if (_documentsState[currentFileIndex].Zoom != null)
                {
                    this.CurrentVersionVisualizer.MainDoc.MainDocument.Zoom = _documentsState[currentFileIndex].Zoom.Value;
                }
                CurrentVersionVisualizer.MainDoc.MainDocument.VerticalOffset = _documentsState[currentFileIndex].VerticalOffset;
                CurrentVersionVisualizer.MainDoc.MainDocument.HorizontalOffset = _documentsState[currentFileIndex].HorizontalOffset;
            }
        }

        private void PreviousDocumentButtonClick(object sender, RoutedEventArgs e)
        {
            // On the first file the view state is stored and nothing is loaded.
            if (currentFileIndex == 0)
            {
                this.SaveCurrDocZoomAndOffsets();
                return;
            }

            this.SaveAnnotations(() =>
            {
                // Same order as in NextDocumentButtonClick: save, store the view, step back, load.
                SaveCurrDocZoomAndOffsets();
                currentFileIndex--;
                this.LoadCurrentDocument();
            });
        }

        /// <summary>
        /// Enables the buttons for the ends of the list. Example with 3 files: index 0 gives prev
        /// off and next on, index 2 gives next off and prev on, index 1 gives both on.
        /// </summary>
        private void RefreshNavigationButtons()
        {
            if (totalFilesCount == 1) return;
            if (currentFileIndex == 0)
            {
                this.prevDocumentButton.IsEnabled = false;
                this.nextDocumentButton.IsEnabled = totalFilesCount != 1;
                
            }
            else if (currentFileIndex == totalFilesCount - 1)
            {
                this.nextDocumentButton.IsEnabled = false;
                this.prevDocumentButton.IsEnabled = true;
            }
            else
            {
                this.nextDocumentButton.IsEnabled = true;
                this.prevDocumentButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Shows or hides the adorners in both viewers together, so the two sides never differ.
        /// </summary>
        private void SetAdornersVisibility(bool isVisible)
        {
            this.CurrentVersionVisualizer.SetAdornersVisible(isVisible);
            this.PreviousVersionVisualizer.SetAdornersVisible(isVisible);
        }

        private void btCompare_Checked(object sender, RoutedEventArgs e)
        {
            // Adorners follow the changes button; then the compare version is loaded, which does
            // nothing if it is already loaded for this file.
            if (this.btnChanges != null)
                this.SetAdornersVisibility(this.btnChanges.IsChecked != null && this.btnChanges.IsChecked.Value);

            this.LoadCompareDocument();
        }

        private void btCompare_Unchecked(object sender, RoutedEventArgs e)
        {
            // A default GridLength is Auto. The compare version stays loaded and
            // isPrevVersionLoaded stays true, so checking compare again does not reload it.
            previousVersionColumn.Width = new GridLength();
            this.SetAdornersVisibility(false);
        }

        private void btChanges_Checked(object sender, RoutedEventArgs e)
        {
            // Runs a comparison that was skipped while changes were hidden; otherwise the marks
            // already computed are just shown.
            if (this.isCompareNeeded)
            {
                this.CompareDocuments();
            }
            else
            {
                this.SetAdornersVisibility(true);
            }
        }

        private void btChanges_Unchecked(object sender, RoutedEventArgs e)
        {
            SetAdornersVisibility(false);
        }

        /// <summary>
        /// Nothing is computed while the changes button is off; the request is only remembered in
        /// isCompareNeeded.
        /// </summary>
        private void CompareDocuments()
        {
            bool isPagesCountFinish = false;
            int pageNumber = 1;
            bool isVisible = this.btnChanges.IsChecked != null && this.btnChanges.IsChecked.Value;
            if (!isVisible)
            {
                this.isCompareNeeded = true;
                return;
            }
            string message = Visualizer.Properties.Resources.ComparingDocuments;
            this.PreviousVersionVisualizer.MainDoc.ShowLoading(message, true);
            this.CurrentVersionVisualizer.MainDoc.ShowLoading(message, true);

            // Invoke returns only after the action has run, so HideLoading below always follows
            // the comparison. The first pass marks paths that differ and the second marks glyph
            // text that differs; each starts at page 1 and ends at the first page for which either
            // viewer returns null, so pages beyond the shorter document are not compared.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
            new System.Action(() =>
            {
                isCompareNeeded = false;
                while (!isPagesCountFinish)
                {
                    firstDocumentDictionary = CurrentVersionVisualizer.GetPathDictionary(pageNumber);
                    secondDocumentDictionary = PreviousVersionVisualizer.GetPathDictionary(pageNumber);
                    if (firstDocumentDictionary == null || secondDocumentDictionary == null)
                    {
                        isPagesCountFinish = true;
                    }
                    else
                    {
                        this.RemoveEqualPathsFromDictionaries();
                        this.CurrentVersionVisualizer.SetPathList(firstDocumentDictionary, pageNumber);
                        this.PreviousVersionVisualizer.SetPathList(secondDocumentDictionary, pageNumber);
                    }
                    pageNumber++;
                }

                isPagesCountFinish = false;
                pageNumber = 1;
                while (!isPagesCountFinish)
                {
                    System.Collections.Generic.List<System.Windows.Documents.Glyphs> currentGlyphs = CurrentVersionVisualizer.GetGlyphsList(pageNumber);
                    System.Collections.Generic.List<System.Windows.Documents.Glyphs> previousGlyphs = PreviousVersionVisualizer.GetGlyphsList(pageNumber);
                    if (currentGlyphs != null && previousGlyphs != null)
                    {
                        // Called twice with the lists swapped, so each version gets the rectangles
                        // of its own text that the other lacks.
                        System.Collections.Generic.List<System.Windows.Rect> firstDocumentDifferentsRects = this.GetGlyphsDifferentsRects(currentGlyphs, previousGlyphs);
                        System.Collections.Generic.List<System.Windows.Rect> secondDocumentDifferentsRects = this.GetGlyphsDifferentsRects(previousGlyphs, currentGlyphs);
                        // Page heights are used by GetRectsInPage to drop rectangles that lie
                        // below the page.
                        double currentPageHeight = this.CurrentVersionVisualizer.MainDoc.MainDoc.GetPage(pageNumber).Size.Height;
                        double previousPageHeight =
                            this.PreviousVersionVisualizer.MainDoc.MainDoc.GetPage(pageNumber).Size.Height;
                        firstDocumentDifferentsRects = this.GetRectsInPage(firstDocumentDifferentsRects, currentPageHeight);
                        secondDocumentDifferentsRects = this.GetRectsInPage(secondDocumentDifferentsRects, previousPageHeight);
                        this.CurrentVersionVisualizer.SetGlyphsRectList(firstDocumentDifferentsRects, pageNumber);
                        this.PreviousVersionVisualizer.SetGlyphsRectList(secondDocumentDifferentsRects, pageNumber);
                    }
                    else
                    {
                        isPagesCountFinish = true;
                    }
                    pageNumber++;
                }

                this.SetAdornersVisibility(isVisible);

            }));

            this.PreviousVersionVisualizer.MainDoc.HideLoading();
            this.CurrentVersionVisualizer.MainDoc.HideLoading();
        }

        /// <summary>
        /// Keeps a rectangle unless its bottom lies at least half its height below the page.
        /// Example: pageHeight 1000 and Height 20; Bottom 1009 gives -0.45 and is kept, Bottom 1011
        /// gives -0.55 and is dropped. With Height 0 the ratio is infinite or NaN: above the page
        /// it is kept, below it or exactly at the edge it is dropped.
        /// </summary>
        private System.Collections.Generic.List<System.Windows.Rect> GetRectsInPage(System.Collections.Generic.List<System.Windows.Rect> rects, double pageHeight)
        {
            return rects.Where(rect => ((pageHeight - rect.Bottom) / rect.Height) > -0.5).ToList();
        }

        /// <summary>
        /// For each glyph run in the first list, the first run in the second list with the same
        /// full render transform and the same origin is taken as its twin, and the two texts are
        /// diffed. Each span with a SourceIndex other than -1 becomes a rectangle over characters
        /// SourceIndex to SourceIndex + Length of the run. A run with no twin is marked whole; for
        /// example, a run "Total 15" gives one rectangle over characters 0 to 8.
        /// </summary>
        private System.Collections.Generic.List<System.Windows.Rect> GetGlyphsDifferentsRects(
            System.Collections.Generic.List<System.Windows.Documents.Glyphs> currentGlyphs,
            System.Collections.Generic.List<System.Windows.Documents.Glyphs> previousGlyphs)
        {
            System.Collections.Generic.List<System.Windows.Rect> result = new System.Collections.Generic.List<System.Windows.Rect>();
            foreach (System.Windows.Documents.Glyphs glyphs in currentGlyphs)
            {
                System.Collections.Generic.IEnumerator<string> en = previousGlyphs.Where(prevGlyph => PathHelper.GetFullRenderTransform(prevGlyph).Value.Equals(PathHelper.GetFullRenderTransform(glyphs).Value)
                                                           && (prevGlyph.OriginX == glyphs.OriginX)
                                                           && (prevGlyph.OriginY == glyphs.OriginY)).Select(prevGlyph => prevGlyph.UnicodeString).GetEnumerator();
                if (en.MoveNext())
                {
                    DifferenceEngine.DiffResultSpan[] differents = PathHelper.GetDifferents(glyphs.UnicodeString, en.Current);
                    foreach (DifferenceEngine.DiffResultSpan diff in differents)
                    {
                        if (diff.SourceIndex != -1)
                        {
                            result.Add(PathHelper.ComputeDesignRect(glyphs, diff.SourceIndex, diff.SourceIndex + diff.Length));
                        }
                    }
                }
                else
                {
                    result.Add(PathHelper.ComputeDesignRect(glyphs, 0, glyphs.UnicodeString.Length));
                }
            }
            return result;
        }

        /// <summary>
        /// Loads history version historyCount - 2 read-only into the compare viewer and compares
        /// it. It does nothing when the current viewer is not loaded yet or the version is already
        /// loaded, and it queues a zoom sync for when the dispatcher is idle.
        /// </summary>
        private void LoadCompareDocument()
        {
            if (!CurrentVersionVisualizer.IsLoaded || isPrevVersionLoaded) return;

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
             new System.Action(() => this.SyncZoom(this.CurrentVersionVisualizer)));

            string URI = string.Empty;

            // With a single history entry there is no older version, so the compare viewer is
            // cleared and hidden.
            if (historyCount == 1)
            {
                this.PreviousVersionVisualizer.MainDoc.ClearXPS();
                this.PreviousVersionVisualizer.Visibility = Visibility.Hidden;
                isPrevVersionLoaded = false;
                return;
            }

            if (!this.dataInterface.GetHistoryFile(this.currentFileIndex, this.historyCount - 2, ref URI))
                throw new System.ApplicationException(this.dataInterface.GetLastError());

            // An empty URI shows a message and clears the viewer; isPrevVersionLoaded stays false,
            // so a later call tries again.
            if (URI == null || URI == string.Empty)
            {
                MessageBox.Show(this, Visualizer.Properties.Resources.FileNotFoundInDb, Visualizer.Properties.Resources.Ixletor, MessageBoxButton.OK, MessageBoxImage.Error);
                this.PreviousVersionVisualizer.MainDoc.ClearXPS();
                return;
            }

            this.PreviousVersionVisualizer.Visibility = Visibility.Visible;
            this.PreviousVersionVisualizer.LoadFile(URI, true, dataInterface, this.currentFileIndex, this.historyCount - 2);
            this.CompareDocuments();

            // The history index and tab are set after the comparison; isPrevVersionLoaded is set
            // last.
            this.PreviousVersionVisualizer.CurrentHistoryIndex = historyCount - 2;
            this.PreviousVersionVisualizer.FillHistoryTab(this.historyItems);
            isPrevVersionLoaded = true;

        }

        /// <summary>
        /// Width follows the visibility of the compare grid, not of the sender: half the window
        /// width when visible, with synced zoom applied if it is on, and Auto when hidden.
        /// </summary>
        private void PreviousVersionVisualizer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (GridCompareDoc.IsVisible)
            {
                previousVersionColumn.Width = new GridLength(this.ActualWidth / 2);
                if (btSyncZoom.IsChecked == true) SyncZoom(CurrentVersionVisualizer);
            }
            else
            {
                previousVersionColumn.Width = new GridLength();
            }

        }

        /// <summary>
        /// SyncZoom returns false when it copied the zoom to the other viewer. The event is then
        /// marked handled and the scroll sync is deferred to ContextIdle, where isZooming is
        /// cleared; scroll events raised by the zoom change in between are ignored.
        /// </summary>
        private void Visualizer_ZoomChanged(object sender, RoutedEventArgs e)
        {
            isZooming = true;
            if (!SyncZoom(sender))
            {
                e.Handled = true;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                                     new System.Action(() =>
                                     {
                                         this.isZooming = false;
                                         MainWindow.SyncScroll(sender as VisualizerControl,
                                                       (sender as VisualizerControl) == this.CurrentVersionVisualizer ? this.PreviousVersionVisualizer : this.CurrentVersionVisualizer);
                                     }));
            }
            else
            {
                isZooming = false;
            }
        }

        /// <summary>
        /// Returns true when nothing was synced (sync or compare off, or an unknown sender) and
        /// false after the target got the source's zoom and vertical offset, with the horizontal
        /// offset mapped by GetHorizontalOffsetValue.
        /// </summary>
        private bool SyncZoom(object sender)
        {
            if (btSyncZoom.IsChecked != true || btCompare.IsChecked != true)
                return true;

            Visualizer.DocumentViewerEx targetViewer;
            Visualizer.DocumentViewerEx sourceViewer;
            double horizontalOffsetValue;
            if (sender == CurrentVersionVisualizer)
            {
                targetViewer = PreviousVersionVisualizer.MainDoc.MainDoc;
                sourceViewer = CurrentVersionVisualizer.MainDoc.MainDoc;
                horizontalOffsetValue = MainWindow.GetHorizontalOffsetValue(CurrentVersionVisualizer, PreviousVersionVisualizer);
            }
            else if (sender == PreviousVersionVisualizer)
            {
                targetViewer = CurrentVersionVisualizer.MainDoc.MainDoc;
                sourceViewer = PreviousVersionVisualizer.MainDoc.MainDoc;
                horizontalOffsetValue = MainWindow.GetHorizontalOffsetValue(PreviousVersionVisualizer, CurrentVersionVisualizer);
            }
            else
                return true;
            targetViewer.SetScaleInternal(sourceViewer.Zoom, sourceViewer.VerticalOffset, horizontalOffsetValue);
            return false;
        }

        private void StartClose()
        {
            // Close is a follow-up of the save, so with pending edits the window closes later,
            // after the lines below have already run.
            this.SaveAnnotations(this.Close);
            if (backgroundThread != null)
            {
                // ThreadState is compared for equality, so the thread is aborted only when its
                // state is exactly Running.
                if (backgroundThread.ThreadState == System.Threading.ThreadState.Running)
                    backgroundThread.Abort();
            }

            this.ShowAnnotationsOnLoad = this.CurrentVersionVisualizer.AnnotationsVisible;
            this.ShowBarcodeOnLoad = this.CurrentVersionVisualizer.BarcodeVisible;
        }

        /// <summary>
        /// A request for the latest version in the current viewer saves and then reloads the whole
        /// file through LoadCurrentDocument; the previous viewer, or any older index, loads the
        /// version read-only into the requesting viewer. CompareDocuments is called afterwards, and
        /// only records a pending comparison while changes are hidden.
        /// </summary>
        private void VisualizerRequestGoToHistory(object sender, RequestGoToHistoryEventArgs e)
        {
            VisualizerControl vis = (VisualizerControl)sender;
            if ((historyCount - 1) == e.RequestedHistoryIndex)
            {
                if (vis == CurrentVersionVisualizer)
                {
                    SaveAnnotations(LoadCurrentDocument);
                }
                else if (vis == PreviousVersionVisualizer)
                {
                    LoadHistoryFile(e, vis);
                }
            }
            else
            {
                LoadHistoryFile(e, vis);
            }

            CompareDocuments();
        }

        /// <summary>
        /// Errors from the data source throw; an empty URI shows a message and leaves the viewer
        /// unchanged. A failed LoadFile clears the viewer, but CurrentHistoryIndex is still set to
        /// the requested index.
        /// </summary>
        private void LoadHistoryFile(RequestGoToHistoryEventArgs e, VisualizerControl visualizerControl)
        {
            string URI = string.Empty;

            if (!this.dataInterface.GetHistoryFile(currentFileIndex, e.RequestedHistoryIndex, ref URI))
                throw new System.ApplicationException(this.dataInterface.GetLastError());

            if (URI == null || URI == string.Empty)
            {
                MessageBox.Show(this, Visualizer.Properties.Resources.FileNotFoundInDb, Visualizer.Properties.Resources.Ixletor, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                visualizerControl.LoadFile(URI, true, dataInterface, this.currentFileIndex, e.RequestedHistoryIndex);
            }
            catch (System.Exception ex)
            {
                ShowLoadXpsError(visualizerControl, ex);
            }

            visualizerControl.CurrentHistoryIndex = e.RequestedHistoryIndex;
        }

        /// <summary>
        /// Shows the full exception text, then clears the viewer's document.
        /// </summary>
        private void ShowLoadXpsError(VisualizerControl visualizerControl, System.Exception ex)
        {
            MessageBox.Show(this, ex.ToString(), Visualizer.Properties.Resources.Ixletor, MessageBoxButton.OK, MessageBoxImage.Error);
            visualizerControl.MainDoc.ClearXPS();
        }

        /// <summary>
        /// Mirrors scrolling only while both sync and compare are checked and no zoom sync is
        /// pending.
        /// </summary>
        private void Visualizer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            if (btSyncZoom.IsChecked != true || btCompare.IsChecked != true) return;
            if (isZooming) return;
            if (sender == this.CurrentVersionVisualizer)
            {
            MainWindow.SyncScroll(this.CurrentVersionVisualizer, this.PreviousVersionVisualizer);
            }
            else if (sender == this.PreviousVersionVisualizer)
            {
            MainWindow.SyncScroll(this.PreviousVersionVisualizer, this.CurrentVersionVisualizer);
            }
        }

        /// <summary>
        /// The vertical offset is copied as is; the horizontal one is mapped so both viewers centre
        /// on the same fraction of their width.
        /// </summary>
        private static void SyncScroll(VisualizerControl originVisualizerControl, VisualizerControl visualizerControl)
        {
            visualizerControl.VerticalOffset = originVisualizerControl.VerticalOffset;
            visualizerControl.HorizontalOffset = MainWindow.GetHorizontalOffsetValue(originVisualizerControl, visualizerControl);
        }

        /// <summary>
        /// Maps the origin's horizontal centre to the target by its fraction of the total width.
        /// Example: origin offset 100, viewport 400, extent 1000 gives a centre of 0.3; a target
        /// with extent 2000 and viewport 500 gets 0.3 * 2000 - 250 = 350. The result is clamped at
        /// 0, and a target whose content fits its viewport gets 0. An origin extent of 0 gives a
        /// NaN or capped centre, which also ends in 0.
        /// </summary>
        private static double GetHorizontalOffsetValue(VisualizerControl originVisualizerControl, VisualizerControl visualizerControl)
        {
            DocumentViewerEx originViewer = originVisualizerControl.MainDoc.MainDoc;
            double relativeCentre = (originViewer.HorizontalOffset + originViewer.ViewportWidth / 2.0) / originViewer.ExtentWidth;
			if (relativeCentre > 1)
				relativeCentre = 1;
            DocumentViewerEx targetViewer = visualizerControl.MainDoc.MainDoc;
            if (targetViewer.ExtentWidth > targetViewer.ViewportWidth)
            {
                double offset = relativeCentre * targetViewer.ExtentWidth - targetViewer.ViewportWidth / 2.0;
                return offset > 0.0 ? offset : 0.0;
            }
            return 0.0;
        }

        /// <summary>
        /// Applies the sync at once from the current viewer, but only while compare is on.
        /// </summary>
        private void btSyncZoom_Checked(object sender, RoutedEventArgs e)
        {
            if (btCompare.IsChecked != true)
                return;
            this.SyncZoom(this.CurrentVersionVisualizer);
        }

        /// <summary>В случае включения опции просмотра индикатора запускает таймер.</summary>
        private void OnShowHelperChecked(object sender, RoutedEventArgs e)
        {
            this.actionPreviewTimer.Start();
        }

        /// <summary>В случае отключения опции просмотра индикатора останавливает таймер.</summary>
        private void OnShowHelperUnchecked(object sender, RoutedEventArgs e)
        {
            this.actionPreviewTimer.Stop();
        }

        /// <summary>
        /// Stores a non-null checked state in the settings and shows or hides the extra information
        /// in both viewers. Each viewer's viewport size is recalculated when the dispatcher is
        /// idle, after the changed panel has been laid out.
        /// </summary>
        private void btProperty_CheckedChanges(object sender, RoutedEventArgs e)
        {
            if (btProperty.IsChecked != null) Visualizer.Properties.Settings.Default.IsExtraPropertiesVisible = (bool)btProperty.IsChecked;
            Visibility extraInformation = btProperty.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            this.CurrentVersionVisualizer.ExtraInformationVisibility = extraInformation;
            this.PreviousVersionVisualizer.ExtraInformationVisibility = extraInformation;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
             new System.Action(() =>
             {
                 if (this.CurrentVersionVisualizer != null)
                 {
                     this.CurrentVersionVisualizer.ChangeViewportSize();
                 }
                 if (this.PreviousVersionVisualizer != null)
                 {
                     this.PreviousVersionVisualizer.ChangeViewportSize();
                 }
             }));
        }


    }
}
