/*
 * Draws a text note and a barcode onto the first page of an XPS file, and keeps their saved
 * coordinates in a separate XML part of the same package. That part is reached through a
 * relationship of a custom type on the FixedDocumentSequence part. GetTextBlockStream finds or
 * creates it, GetPositionsFromPackage deserializes TextBlockPositions from it, and
 * RemovePositionsFromFile deletes it together with its relationship. MoveTextBlocksToPage renders
 * every page into a new XPS package in a temporary file, overlays page one with a canvas holding
 * the note and barcode, and copies that file over the original.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml;
using System.Xml.Serialization;
using Proxy.Net;
using PeldaLin;

namespace Visualizer
{
	[Plugin]
	public class XpsTitlePageTextBlockManager : NonVisualPlugin, IXpsTitlePageTextBlockManager
	{
		#region Static fields

		/// <summary>
		/// Part name used when the positions part has to be created.
		/// </summary>
		private const string positionsDataFile = "/TextBlockPositions.xml";
		/// <summary>
		/// Relationship type used to find the positions part from the document sequence part.
		/// </summary>
		private const string positionRelsType = "urn:uuid:df8fae04-3714-4388-8297-92dcf5fd2276";
		private const string textBlockContentType = "application/x-ixletor.textblock+xml";
		/// <summary>
		/// Content type used by GetDocumentPart to locate the FixedDocumentSequence part.
		/// </summary>
		private const string fixedDocumentSequenceContentType = "application/vnd.ms-package.xps-fixeddocumentsequence+xml";

		#endregion

		#region IXpsTitlePageTextBlockManager Members

		public void MoveTextBlockToPage(string fileName, string textBlock)
		{
			// Burns in the note alone, with no barcode and no rotation, skipping signed documents.
			MoveTextBlocksToPage(fileName, textBlock, null, true, 0, true);			
		}

		public void RemoveTextBlock(string fileName)
		{
			// RemoveTextBlock and RemoveBarCode both delete the whole positions part, so either
			// call drops the note and barcode coordinates together.
			RemovePositionsFromFile(fileName);			
		}

		public void RemoveBarCode(string fileName)
		{
			RemovePositionsFromFile(fileName);
		}

		#endregion

		#region Helping methods

		internal void MoveTextBlocksToPage(string fileName, string textBlock, string barcodeTextBlock, bool checkSignatures = false, double barcodeAngle = 0, bool needReadCoords = true)
		{
			XpsDocument document = null;		
			String tempFile = null;
			try
			{
				document = XpsWorkflow.Open(fileName, true);
                // With checkSignatures set, a document that has any signature is left unchanged.
                if (checkSignatures && document.Signatures.Count > 0)
                {
                    return;
                }
				var sourceTextBlock = ParseTextNoteTextBlock(textBlock) as TextBlock;
                // Null or empty XAML parses to null, so the note and the barcode are each
                // optional.
                var barcode = ParseTextNoteTextBlock(barcodeTextBlock) as TextBlock;
                if (barcode != null)
                {
                    barcode.FontFamily = GlobalVariables.FontFamilyBarcode;
                    // The barcode gets the 1.5 scale as its RenderTransform here; the rotation is
                    // added later as its LayoutTransform.
                    barcode.RenderTransform = GetBarcodeTransform();
                }

                Package package;

                // Stored coordinates are applied only where both values exist; otherwise
                // Canvas.Left/Top stay unset and the element sits at the canvas origin.
                if (needReadCoords)
                {
                    package = PackageStore.GetPackage(new Uri(fileName, UriKind.Absolute));

                    var positions = GetPositionsFromPackage(package) as TextBlockPositions;
                    if(positions != null)
                    {
                        if (sourceTextBlock != null && positions.textBlockX.HasValue && positions.textBlockY.HasValue)
                        {
                            Canvas.SetLeft(sourceTextBlock, positions.textBlockX.Value);
                            Canvas.SetTop(sourceTextBlock, positions.textBlockY.Value);
                        }
                        if (barcode != null && positions.barCodeX.HasValue && positions.barCodeY.HasValue)
                        {
                            Canvas.SetLeft(barcode, positions.barCodeX.Value);
                            Canvas.SetTop(barcode, positions.barCodeY.Value);
                        }
                    }
                }

			    var sequenceReader = document.FixedDocumentSequenceReader;
				// Pages are written to a temporary file, and the original is overwritten only
				// after the whole copy has been written.
				tempFile = Path.GetTempFileName();

				// Create a new XPS document.
				using (Package packageCopy = Package.Open(tempFile, FileMode.Create, FileAccess.ReadWrite))
				{
					using (var targetDocument = new XpsDocument(packageCopy, CompressionOption.Maximum))
					{
						XpsDocumentWriter targetWriter = XpsDocument.CreateXpsDocumentWriter(targetDocument);
						SerializerWriterCollator targetWriterCollator = targetWriter.CreateVisualsCollator();
						
						for(int documentIndex = 0; documentIndex < sequenceReader.FixedDocuments.Count; documentIndex++)
						{
							IXpsFixedDocumentReader fixedDocumentReader = sequenceReader.FixedDocuments[documentIndex];
							for(int pageIndex = 0; pageIndex < fixedDocumentReader.FixedPages.Count; pageIndex++)
							{
								IXpsFixedPageReader pageReader = fixedDocumentReader.FixedPages[pageIndex];

								var pageContent = new PageContent();
								((IUriContext)pageContent).BaseUri = PackUriHelper.Create(document.Uri, fixedDocumentReader.Uri);
								pageContent.Source = PackUriHelper.GetRelativeUri(fixedDocumentReader.Uri, pageReader.Uri);
								// Each page is loaded and laid out at its own size before being
								// added to the visual that is written.
								var fixedPage = pageContent.GetPageRoot(false);
								var fixedPageSize = new Size(fixedPage.Width, fixedPage.Height);
								fixedPage.Measure(fixedPageSize);
								fixedPage.Arrange(new Rect(new Point(), fixedPageSize));
								fixedPage.UpdateLayout();
								var containerVisual = new ContainerVisual();
								containerVisual.Children.Add(fixedPage);
								// Only the first page of the first fixed document gets the overlay
								// canvas.
								if (documentIndex == 0 && pageIndex == 0)
								{
									var textBlockCanvas = new Canvas();
									if (sourceTextBlock != null)
									{
										textBlockCanvas.Children.Add(sourceTextBlock);
										sourceTextBlock.Measure(fixedPageSize);
									}
                                    if (barcode != null)
                                    {
                                        textBlockCanvas.Children.Add(barcode);
                                        barcode.Measure(fixedPageSize);

                                        // добавляем поворот штрихкода
                                        barcode.LayoutTransform = new RotateTransform(barcodeAngle);
                                        barcode.UpdateLayout();                                      
                                    }
                                    textBlockCanvas.Measure(fixedPageSize);
									var rect = new Rect(new Point(), fixedPageSize);
									textBlockCanvas.Arrange(rect);
									textBlockCanvas.UpdateLayout();
									containerVisual.Children.Add(textBlockCanvas);
								}

								var printTicket = new PrintTicket();
								// Each page gets its own ticket; e.g. a page 1122 wide and 793
								// high is marked Landscape.
								printTicket.PageOrientation = fixedPage.Width > fixedPage.Height ? PageOrientation.Landscape : PageOrientation.Portrait;
								printTicket.PageMediaSize = new PageMediaSize(fixedPage.Width, fixedPage.Height);
								targetWriterCollator.Write(containerVisual, printTicket);
							}
						}
						// Ends the batch before the document and package are disposed.
						targetWriterCollator.EndBatchWrite();
					}
				}
				// The source is closed before File.Copy overwrites it; setting it to null keeps
				// the finally block from closing it a second time.
				XpsWorkflow.Close(document);
				document = null;
				File.Copy(tempFile, fileName, true);
			}
			finally
			{
				if (document != null)
					XpsWorkflow.Close(document);
				if (tempFile != null)
					TempFileCleaner.ScheduleDeletion(tempFile);
			}
		}

		private void RemovePositionsFromFile(string fileName)
		{
            XpsDocument document = null;
			try
			{
				document = XpsWorkflow.Open(fileName, true);
				var package = PackageStore.GetPackage(new Uri(fileName, UriKind.Absolute));
				PackagePart documentPart = GetDocumentPart(package);
				PackageRelationship packageRelationship = null;

				// If several relationships of this type exist, the last one wins.
				foreach (PackageRelationship rel in documentPart.GetRelationshipsByType(positionRelsType))
				{
					packageRelationship = rel;
				}

				// No positions part means nothing to delete; any error below is swallowed.
				if (packageRelationship == null)
					return;
				PackagePart textBlockPart = package.GetPart(packageRelationship.TargetUri);
				documentPart.DeleteRelationship(packageRelationship.Id);
				package.DeletePart(textBlockPart.Uri);
			}
			catch (Exception)
			{
			}
			finally
			{
				if (document != null)
					XpsWorkflow.Close(document);
			}
		}

		/// <summary>
		/// The XAML presentation namespace is made the default, so short fragments such as
		/// &lt;TextBlock .../&gt; parse without declaring xmlns themselves. Its language is the one
		/// set through SetCultureClass (GlobalVariables.CultureName).
		/// </summary>
		internal static object ParseTextNoteTextBlock(string textBlock)
		{
			// Null or empty input returns null; other XAML errors reach the caller.
			if (string.IsNullOrEmpty(textBlock))
				return null;
			
			var nameTable = new NameTable();
			var namespaceManager = new XmlNamespaceManager(nameTable);
			namespaceManager.AddNamespace(string.Empty,
									 "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
			var context = new XmlParserContext(null, namespaceManager, GlobalVariables.CultureName, XmlSpace.None);
			var textBlockDataReader = XmlReader.Create(new StringReader(textBlock), null, context);
			return XamlReader.Load(textBlockDataReader);
		}

		internal static Stream GetTextBlockStream(Package package, bool createNew)
		{
			PackagePart documentPart = GetDocumentPart(package);
			PackageRelationship packageRelationship = null;
			
			foreach (PackageRelationship rel in documentPart.GetRelationshipsByType(positionRelsType))
			{
				packageRelationship = rel;
			}
			PackagePart textBlockPart = null;

			// Without a relationship, createNew false returns null, while true creates the part
			// and links it from the document part.
			if (packageRelationship == null)
			{
				if (!createNew)
					return null;
				textBlockPart = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(positionsDataFile, UriKind.Relative)),
					textBlockContentType);
				documentPart.CreateRelationship(textBlockPart.Uri, TargetMode.Internal, positionRelsType);
			}
			else
			{
				textBlockPart = package.GetPart(packageRelationship.TargetUri);

				if (textBlockPart == null)
				{
					throw new InvalidOperationException("The Annotations part referenced " + "by the Annotations Relationship TargetURI '" + packageRelationship.TargetUri.ToString() + "' could not be found.");
				}
			}
			return textBlockPart.GetStream();
		}

		internal static object GetPositionsFromPackage(Package package)
		{
			Stream stream = null;

			try
			{
				// Any failure, including malformed XML, makes this return null; the stream is
				// closed in finally either way.
				stream = GetTextBlockStream(package, false);
				if (stream == null)
					return null;
				var serializer = new XmlSerializer(typeof(TextBlockPositions));
				return serializer.Deserialize(stream) as TextBlockPositions;
			}
			catch
			{
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}
			return null;
		}

		private static PackagePart GetDocumentPart(Package package)
		{
			// Takes the first part with the FixedDocumentSequence content type; if there is none,
			// it throws InvalidOperationException.
			Uri fixedDocumentSequenceUri =
				package.GetParts().Where(part => part.ContentType == fixedDocumentSequenceContentType).
					Select(part => part.Uri).FirstOrDefault();
			if (fixedDocumentSequenceUri == null)
				throw new InvalidOperationException("Invalid document file");
			return package.GetPart(fixedDocumentSequenceUri);
		}

		internal static Transform GetBarcodeTransform()
		{
            // Scales both axes by 1.5, so the 30-point barcode text shows at 45 points.
            return new ScaleTransform(1.5, 1.5);
		}

		#endregion
	}
}
