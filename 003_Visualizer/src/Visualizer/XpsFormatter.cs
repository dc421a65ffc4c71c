/*
 * Writes a copy of an XPS file whose fixed pages keep only the FixedPage root, canvases,
 * resources, glyphs and matrix transforms, together with text, comments and processing
 * instructions, and drop every other element with its contents. FormatFile works from a temporary
 * copy of the source, has XpsWorkflow.CopyFile produce the destination from it, then walks the
 * parts of both packages side by side and replaces each fixed-page part of the destination with
 * the filtered XML of the matching source part. DeletePictures does the filtering and WriteElement
 * copies one start tag. Errors are shown in a dialog rather than thrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;
using PeldaLin;
using System.Collections.Generic;

namespace Visualizer
{
    class XpsFormatter
    {
        public static void FormatFile(string filename, string destFileName)
        {
            // Declared before the try, so the finally block can clean up whatever was created
            // before a failure.
            System.IO.FileInfo xmlFile = null;
            System.IO.Packaging.Package packIn = null;
            System.IO.Packaging.Package packOut = null;

            // The source is copied to a temporary file first and read from there, so the source
            // file itself is never opened. The copy is deleted afterwards.
            string sourceCopy = System.IO.Path.GetTempFileName();
            // Overwrite is needed because GetTempFileName has already created that file with zero
            // bytes.
            File.Copy(filename, sourceCopy, true);
            try
            {
                // A scratch file of this call in the temp folder holds each rewritten page before
                // it is copied into the output part.
                string xmlFileName = Path.GetTempFileName();
                // GetTempFileName already creates the file; this reopens and closes it, leaving it
                // empty.
                File.Create(xmlFileName).Close();
                xmlFile = new FileInfo(xmlFileName);

                string sourceCopyPath = Path.GetFullPath(sourceCopy);
                // Runs before either package is opened; the part pairing below expects the
                // destination to hold the same parts in the same order as the copy.
                XpsWorkflow.CopyFile(sourceCopyPath, destFileName);

                // The input opens read-only with shared read; the output with OpenOrCreate, so the
                // existing destination package is edited in place.
                packIn = System.IO.Packaging.Package.Open(sourceCopyPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                packOut = System.IO.Packaging.Package.Open(destFileName, FileMode.OpenOrCreate);

                System.IO.Packaging.PackagePartCollection partsIn = packIn.GetParts();
                System.IO.Packaging.PackagePartCollection partsOut = packOut.GetParts();

                IEnumerator<System.IO.Packaging.PackagePart> partsInEnumerator = partsIn.GetEnumerator();
                IEnumerator<System.IO.Packaging.PackagePart> partsOutEnumerator = partsOut.GetEnumerator();

                // Both enumerators advance together, one output part per input part, so the nth
                // input part is paired with the nth output part whatever its type.
                while (partsInEnumerator.MoveNext())
                {
                    partsOutEnumerator.MoveNext();

                    System.IO.Packaging.PackagePart partIn = partsInEnumerator.Current;
                    // Only fixed-page parts are rewritten; fonts, images, relationships and other
                    // parts are left untouched in the destination.
                    if (partIn.ContentType == "application/vnd.ms-package.xps-fixedpage+xml")
                    {
                        System.IO.Packaging.PackagePart partOut = partsOutEnumerator.Current;
                        // FileMode.Create truncates the output part, so the filtered XML fully
                        // replaces the page content.
                        using (Stream outputStream = partOut.GetStream(FileMode.Create))
                        {
                            XmlReader pageReader = XmlReader.Create(partIn.GetStream());
                            // FileInfo.Create truncates the scratch file, so each page starts from
                            // an empty file.
                            FileStream scratchOutput = xmlFile.Create();
                            XmlWriter pageWriter = XmlWriter.Create(scratchOutput);

                            DeletePictures(pageReader, pageWriter);

                            pageReader.Close();
                            // Writer and scratch stream are flushed and closed before the file is
                            // reopened for reading, so buffered output is in the file when it is
                            // copied.
                            pageWriter.Flush();
                            pageWriter.Close();
                            scratchOutput.Flush();
                            scratchOutput.Close();

                            FileStream scratchInput = xmlFile.Open(FileMode.Open);
                            
                            XpsWorkflow.CopyStream(scratchInput, outputStream);
                            scratchInput.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user instead of being thrown; the cleanup in finally
                // still runs.
                Dialog.ShowMessage(ex);

            }
            finally
            {
                if (xmlFile != null)
                    xmlFile.Delete();
                if (packIn != null)
                    packIn.Close();
                // The input package is closed first, since it holds the source copy open until
                // Close.
                TempFileCleaner.ScheduleDeletion(sourceCopy);
                if (packOut != null)
                    packOut.Close();
            }
        }

        /// <summary>
        /// Streams the page XML node by node. The FixedPage root keeps its attributes except xmlns;
        /// elements named with Canvas, and FixedPage.Resources, stay open until their end tag;
        /// Glyphs, ResourceDictionary and MatrixTransform are closed at once; any other non-empty
        /// element is skipped with its whole subtree. Whitespace and node types not listed in the
        /// switch are not written.
        /// </summary>
        private static void DeletePictures(XmlReader reader, XmlWriter writer)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:

                        if (reader.Name.Equals("FixedPage"))
                        {
                            // Written with the XPS 2005/06 namespace as default, so the unprefixed
                            // children written later by WriteElement fall into that namespace.
                            writer.WriteStartElement(reader.Name, "http://schemas.microsoft.com/xps/2005/06");

                            while (reader.MoveToNextAttribute())
                            {
                                // The source's default-namespace declaration is not copied; the
                                // start element above already sets the namespace.
                                if (!reader.Name.Equals("xmlns"))
                                {
                                    if (reader.Name.Contains(":"))
                                    {
                                        // A prefixed name such as xml:lang is split at the colon
                                        // and written as prefix xml plus local name lang, leaving
                                        // the writer to resolve the namespace from the prefix.
                                        writer.WriteAttributeString(
                                            reader.Prefix,
                                            reader.Name.Split(":".ToCharArray())[1],
                                            null,
                                            reader.Value);
                                    }
                                    else
                                    {
                                        writer.WriteAttributeString(reader.Name, reader.Value);
                                    }
                                }
                            }
                        }
                        else if (
                            reader.Name.Contains("Canvas") ||
                            reader.Name.Equals("FixedPage.Resources"))
                        {
                            // An empty element has no end tag to read, so it is closed here.
                            var isEmptyElement = reader.IsEmptyElement;
                            // IsEmptyElement is read before WriteElement moves the reader onto the
                            // attributes, where it would report false.
                            WriteElement(reader, writer);
                            if (isEmptyElement)
                                writer.WriteEndElement();
                        }
                        else if (
                            reader.Name.Equals("Glyphs") ||
                            reader.Name.Equals("ResourceDictionary") ||
                            reader.Name.Equals("MatrixTransform")
                            )
                        {
                            // Closed at once; any end tags of their own reach the EndElement case,
                            // which writes nothing for these names.
                            WriteElement(reader, writer);
                            writer.WriteEndElement();
                        }
                        else if (!reader.IsEmptyElement)
                        {
                            // Reads up to the element's end tag without writing its children;
                            // the loop's next read moves past it.
                            var depth = reader.Depth;
                            while (reader.Read() && reader.Depth > depth) { }
                        }
                        break;
                    case XmlNodeType.Text:
                        writer.WriteString(reader.Value);
                        break;
                    case XmlNodeType.ProcessingInstruction:
                        writer.WriteProcessingInstruction(reader.Name, reader.Value);
                        break;
                    case XmlNodeType.Comment:
                        writer.WriteComment(reader.Value);
                        break;
                    case XmlNodeType.EndElement:
                        // Names containing FixedPage also match FixedPage.Resources, so this
                        // closes the root and the resources element as well as every Canvas-named
                        // element left open above.
                        if (reader.Name.Contains("FixedPage") ||
                            reader.Name.Contains("Canvas"))
                            writer.WriteEndElement();
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the current element's start tag and leaves it open for the caller. Attributes
        /// whose name contains xmlns or a colon are dropped, so namespace declarations and prefixed
        /// attributes such as x:Key do not reach the output.
        /// </summary>
        private static void WriteElement(XmlReader reader, XmlWriter writer)
        {
            writer.WriteStartElement(reader.Name);

            while (reader.MoveToNextAttribute())
            {
                if (!reader.Name.Contains("xmlns") && !reader.Name.Contains(":"))
                {
                    writer.WriteAttributeString(reader.Name, reader.Value);
                }
            }
        }
    }
}
