/*
 * Rebuilds an XPS file page by page into a new file, turning one chosen page a quarter turn
 * clockwise or counter-clockwise and writing the others unchanged. Static tables give, for a
 * quarter-turn index 0 to 3, the angle and the rotation centre as functions of page width and
 * height. RotateAndSave reads only the first document of the source sequence.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using PeldaLin;
using System.IO;
using System.Printing;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Documents.Serialization;

namespace Visualizer
{
    class XpsRotator : MarshalByRefObject
    {
        public static int GetRotationAngleIndex(double angle)
        {
            // Quarter turns of the angle modulo 360, fraction cut off: 450 gives 90 and index 1,
            // 270.5 gives 270 and index 3.
            return (int)(angle % 360) / 90;
        }

        /// <summary>
        /// Paired with CenterY by index. Index 1 turns a 100 by 200 page about (100,100): corner
        /// (0,0) goes to (200,0) and (100,200) to (0,100), filling 200 by 100 from the origin;
        /// index 3 about (50,50) gives the same area.
        /// </summary>
        public static readonly Func<double, double, double>[] CenterX = new Func<double, double, double>[]
        {
            (w,h) => 0,
            (w,h) => h / 2,
            (w,h) => h / 2,
            (w,h) => w / 2
        };

        public static readonly Func<double, double, double>[] CenterY = new Func<double, double, double>[]
        {
            (w,h) => 0,
            (w,h) => h / 2,
            (w,h) => w / 2,
            (w,h) => w / 2
        };

        public static readonly double[] Rotations = new double[]
        {
            0,
            90,
            180,
            270
        };

        /// <summary>
        /// pageNumberToRotate is zero-based; a number outside the page range writes every page
        /// unchanged.
        /// </summary>
        public void RotateAndSave(string filename, 
            int pageNumberToRotate, bool isClockwise, 
            string outputfileName)
        {
            XpsDocument doc = XpsWorkflow.Open(filename);
            FixedDocumentSequence fds = doc.GetFixedDocumentSequence();

            PageContentCollection pages = fds.References[0].GetDocument(true).Pages;
            // An empty first document closes the source and returns before any output file is
            // created.
            if (pages.Count == 0)
            {
                XpsWorkflow.Close(doc);
                return;
            }
            using (XpsDocument brandNewDoc = new XpsDocument(outputfileName, FileAccess.ReadWrite))
            {
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(brandNewDoc);
                SerializerWriterCollator collator = writer.CreateVisualsCollator();

                for (int i = 0; i < pages.Count; i++)
                {
                    FixedPage lastRenderFP = pages[i].GetPageRoot(true);
                    PageContent pageContent = pages[i];
                    bool isTheSamePage = (i == pageNumberToRotate);
                    RotateTransform rotateTransform = null;
                    if (isTheSamePage)
                    {
                        // Clockwise picks index 1, a 90-degree turn; otherwise index 3, 270
                        // degrees, one quarter turn the other way.
                        int index = isClockwise ? 1 : 3;
                        rotateTransform = new RotateTransform()
                            {Angle = Rotations[index]};
                        double width = lastRenderFP.Width;
                        double height = lastRenderFP.Height;
                        rotateTransform.CenterX = CenterX[index](width, height);
                        rotateTransform.CenterY = CenterY[index](width, height);
                        lastRenderFP.RenderTransform = rotateTransform;
                    }
                    FixedPage fp = pageContent.GetPageRoot(true);
                    double w = fp.Width;
                    double h = fp.Height;

                    Size size = new Size(w, h);
                    fp.Measure(size);
                    fp.Arrange(new Rect(new Point(), size));
                    fp.UpdateLayout();
                    //Двухшаговая композиция, чтобы не было проблем с ненужным инкапсулированием
                    ContainerVisual rotated = new ContainerVisual();
                    rotated.Children.Add(fp);
                    PrintTicket pt = new PrintTicket();
                    // The rotated page swaps its media width and height, and so its orientation.
                    pt.PageOrientation = (isTheSamePage ? h > w : w > h)
                                                ? PageOrientation.Landscape
                                                : PageOrientation.Portrait;
                    // The rotated page gets h by w media: a 100 by 200 portrait page is written on
                    // 200 by 100 media, marked Landscape above.
                    pt.PageMediaSize = isTheSamePage ? new PageMediaSize(h, w) : new PageMediaSize(w, h);
                    if (isTheSamePage)
                    {
                        rotated.Transform = rotateTransform;
                    }

                    collator.Write(rotated, pt);
                }
                // All pages go into one batch, which is ended before the new document is closed.
                collator.EndBatchWrite();
                brandNewDoc.Close();
                XpsWorkflow.Close(brandNewDoc);
            }
            XpsWorkflow.Close(doc);
        }
    }
}
