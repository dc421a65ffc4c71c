/*
 * Pulls vector paths and text glyphs out of WPF fixed-page (XPS) content and derives the geometry
 * needed to compare two pages. GetPathDictionary opens an XPS file and streams one page's XAML
 * through GetPathListFromReader. That method parses each Path element on its own, resolves static
 * geometry resources and folds enclosing Canvas transforms into it. The paths are then keyed by
 * their rendered geometry text, and two such dictionaries can be pruned with
 * RemoveEqualitiesFromDictionaries until only differing paths remain. The glyph helpers collect
 * text runs, GetDifferents diffs strings, and ComputeDesignRect maps a character range to a page
 * rectangle that GetRectangles can merge into vertical bands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Xps.Packaging;
using System.Xml;
using DifferenceEngine;
using MessageBox = System.Windows.MessageBox;
using Size = System.Windows.Size;
using Brushes = System.Windows.Media.Brushes;
using Path = System.Windows.Shapes.Path;

namespace PathHash
{
    /// <summary>
    /// Every member is static and works only on its arguments, so no state is shared between calls
    /// and they can be made in any order.
    /// </summary>
    internal static class PathHelper
    {
        /// <summary>
        /// Получить словарь уникальных закодированных путей на странице
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="pageNumber">Номер страницы</param>
        /// <returns>Возвращает словарь путей на указанной странице</returns>
        public static Dictionary<string, Path> GetPathDictionary(string fileName, int pageNumber)
        {
            // Returns null in three cases: no file name, an extension other than xps in any letter
            // case, or no page with the given number. Otherwise it returns every parsed path on
            // that page, keyed by GetPathHash.
            var isDocPage = false;
            if (fileName == null)
            {
                return null;
            }

            string extension = System.IO.Path.GetExtension(fileName);

            // GetExtension keeps the leading dot, so ".Xps" becomes "XPS" once the dot is cut and
            // the text is upper-cased; a name without an extension yields an empty string and is
            // rejected.
            extension = string.IsNullOrEmpty(extension) ? "" : extension.Substring(1).ToUpper();

            if (extension != "XPS")
            {
                return null;
            }

            XpsDocument xpsDocReader = new XpsDocument(fileName, FileAccess.Read);
            List<Path> pathList = new List<Path>();
            
            try
            {
                var fixedDocs = xpsDocReader.FixedDocumentSequenceReader;

                foreach (var fixedDoc in fixedDocs.FixedDocuments)
                {
                    foreach (var page in fixedDoc.FixedPages)
                    {
                        // Only the page whose PageNumber equals the argument is parsed, and the
                        // break below leaves the page loop once that page is done.
                        if (page.PageNumber != pageNumber)
                        {
                            continue;
                        }
                        isDocPage = true;
                        // Only the first resource dictionary of the page is loaded; it supplies
                        // the geometries that Path elements reference through StaticResource.
                        var resourceDictionaryEnumerator = page.ResourceDictionaries.GetEnumerator();
                        if (resourceDictionaryEnumerator.MoveNext())
                        {
                            var resourceDict = resourceDictionaryEnumerator.Current;
                            var staticDict = (ResourceDictionary)XamlReader.Load(resourceDict.GetStream());

                            pathList = GetPathListFromReader(page.XmlReader, staticDict, null);
                            break;
                        }
                        pathList = GetPathListFromReader(page.XmlReader, null, null);
                        break;
                    }
                }
            }
            finally
            {
                // Closing happens before hashing, which works only on the Path objects already
                // parsed.
                xpsDocReader.Close();
            }

            // проверка на существование страницы с указанным идентификатором
            if (!isDocPage)
            {
                return null;
            }

            // Paths with equal geometry text collapse to one entry: the first one read wins and
            // later duplicates are dropped, so the dictionary can hold fewer items than pathList.
            var pathDictionary = new Dictionary<string, Path>();
            foreach (var path in pathList)
            {
                var hash = GetPathHash(path);

                // создадим словарь c key = hash, value = path
                if (!pathDictionary.ContainsKey(hash))
                {
                    pathDictionary.Add(hash, path);
                }
            }
            return pathDictionary;
            
        }

        /// <summary>
        /// Получить список прямоугольников, сгруппированных по сумме интерсекций
        /// </summary>
        /// <param name="rects">Список прямоугольников</param>
        public static List<Rect> GetRectangles(List<Rect> rects)
        {
            // Only the vertical extent of each input counts, because every rectangle is forced to
            // X = 0 and width 10, so two inputs merge whenever their Y ranges overlap. For
            // example, Y 0–10 and Y 5–20 become one rectangle spanning Y 0–20. Each new rectangle
            // absorbs the results it intersects; those results are removed and the grown rectangle
            // is added.
            var result = new List<Rect>();

            for (int i = 0; i < rects.Count; i++)
            {
                // Rect is a struct, so changing newRect never alters the input list.
                var newRect = rects[i];
                newRect.Width = 10;
                newRect.X = 0;
                // Merged results are gathered first and removed after the loop, because removing
                // from result while enumerating it would throw.
                var rectsForRemove = new List<Rect>();
                foreach (var resultRect in result)
                {
                    if (newRect.IntersectsWith(resultRect))
                    {
                        rectsForRemove.Add(resultRect);
                        newRect.Union(resultRect);
                    }

                }
                foreach (var rectForRemove in rectsForRemove)
                {
                    result.Remove(rectForRemove);
                }
                result.Add(newRect);
            }
            return result;
        }

        /// <summary>
        /// Метод, возвращающий трансформацию, собранную из элемента и всех его родителей
        /// </summary>
        /// <param name="element">Элемент</param>
        public static Transform GetFullRenderTransform(FrameworkElement element)
        {
            // The element's own transform comes first in the group and its ancestors' combined
            // transform after it, so a point is moved by the innermost transform first. Recursion
            // stops at the FixedPage or at an element without a parent, and that element's
            // transform alone is returned.
            if (element.Parent == null || element.Parent is FixedPage)
            {
                return element.RenderTransform;
            }

            var transformGroup = new TransformGroup
            {
                Children = 
                    {
                        element.RenderTransform,
                        GetFullRenderTransform((FrameworkElement) element.Parent)
                    }
            };
            return transformGroup;
        }

        /// <summary>
        /// Рекурсивный метод, осуществляющий поиск элемента Glyphs на странице
        /// </summary>
        /// <param name="canvas">Страница</param>
        /// <returns> Список Glyphs</returns>
        /// <remarks>Если текст расположен в фигурных скобках (TextGroup), то Canvas находится внутри Canvas</remarks>
        private static IEnumerable<Glyphs> FindGlyphsOnCanvas(Canvas canvas)
        {
            // Walks nested canvases depth-first and keeps glyphs in document order; elements of
            // any other type are ignored.
            var glyphsList = new List<Glyphs>();
            for (int i = 0; i < canvas.Children.Count; i++)
            {
                if (canvas.Children[i] is Glyphs)
                {
                    var gl = canvas.Children[i] as Glyphs;
                    glyphsList.Add(gl);
                    continue;
                }
                if (canvas.Children[i] is Canvas)
                {
                    glyphsList.AddRange(FindGlyphsOnCanvas(canvas.Children[i] as Canvas));
                }
            }

            return new List<Glyphs>(glyphsList);
        }

        /// <summary>
        /// Получить список с уникальными Glyphs
        /// </summary>
        /// <param name="documentPage">Текущая/необходимая для загрузки страница</param>
        public static List<Glyphs> GetGlyphsList(DocumentPage documentPage)
        {
            // Collects glyphs that sit directly on the fixed page or inside canvases at any depth;
            // the page visual is cast to FixedPage.
            var fixedPage = documentPage.Visual as FixedPage;

            var glyphsList = new List<Glyphs>();
            foreach (UIElement visual in fixedPage.Children)
            {
                if (visual is Glyphs)
                {
                    glyphsList.Add(visual as Glyphs);
                    continue;
                }

                if (visual is Canvas)
                {
                    glyphsList.AddRange(FindGlyphsOnCanvas(visual as Canvas));
                }
            }

            // Удаляем глифсы, текст внутри которых - пустое место
            glyphsList.RemoveAll(glyphs => glyphs.UnicodeString.Trim().Equals(string.Empty));
            return glyphsList;
        }

        /// <summary>
        /// Удалить общие элементы из обоих коллекций
        /// </summary>
        /// <typeparam name="T">Тип элементов коллекции</typeparam>
        /// <param name="dictionary1">Первая коллекция</param>
        /// <param name="dictionary2">Вторая коллекция</param>
        public static void RemoveEqualitiesFromDictionaries<T>(Dictionary<string, T> dictionary1, Dictionary<string, T> dictionary2)
        {
            // Keys are copied into a list before removal, because a dictionary can't be modified
            // while it is enumerated. Only keys are compared, never values: with keys {a, b} and
            // {b, c} the dictionaries end as {a} and {c}.
            var keysInBothDictionaries = dictionary1.Select(keyValuePair => keyValuePair.Key).Where(dictionary2.ContainsKey).ToList();
            foreach (var item in keysInBothDictionaries)
            {
                dictionary1.Remove(item);
                dictionary2.Remove(item);
            }
        }

        /// <summary>
        /// Diffs the two strings character by character with the DifferenceEngine library at its
        /// SlowPerfect level and keeps only spans whose status is not NoChange, so two equal
        /// strings give an empty array.
        /// </summary>
        public static DiffResultSpan[] GetDifferents (string sourceText, string destinationText)
        {
            var source = new DiffList_CharData(sourceText);
            var destination = new DiffList_CharData(destinationText);

            var diffEngine = new DiffEngine();
            diffEngine.ProcessDiff(source, destination, DiffEngineLevel.SlowPerfect);
            ArrayList diffReport = diffEngine.DiffReport();

            return diffReport.Cast<DiffResultSpan>().Where(diff => diff.Status != DiffResultSpanStatus.NoChange).ToArray();
        }

        /// <summary>
        /// Метод для получения хэша
        /// </summary>
        /// <param name="path">Path - элемент</param>
        private static string GetPathHash(Path path)
        {
            // Forces a layout pass on the detached Path, measuring with an unbounded size and
            // arranging at the origin, so that RenderedGeometry is computed. The geometry's string
            // form then serves as the key, so paths with the same geometry text share a hash.
            var size = new Size(double.MaxValue, double.MaxValue);
            path.Measure(size);
            
            path.Arrange(new Rect(new Point(0, 0), size));
            path.UpdateLayout();

            return path.RenderedGeometry.ToString();
        }

        /// <summary>
        /// Streams the page XAML node by node, parsing each Path element on its own and recursing
        /// into every non-empty Canvas with that canvas as parent. A recursive call returns at the
        /// end tag of its canvas, so the caller resumes right after that canvas. Any exception
        /// shows a message box and returns the paths collected so far.
        /// </summary>
        private static List<Path> GetPathListFromReader(XmlReader reader, ResourceDictionary staticDict, UIElement parent)
        {
            var pathList = new List<Path>();
            try
            {
                var canRead = reader.Read();
                while (canRead)
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            {
                                // The name only has to contain Path, and the whole element is
                                // consumed by ReadOuterXml, so its nested content is never visited
                                // separately.
                                if (reader.Name.Contains("Path"))
                                {
                                    var data = reader.GetAttribute("Data");
                                    Path tempPath = null;
                                    if (data != null && data.Contains("Resource"))
                                    {
                                        // The attribute holds a markup extension such as
                                        // {StaticResource K1}: splitting on the space gives "K1}",
                                        // and trimming the brace leaves the dictionary key K1.
                                        var key = data.Split(' ')[1];
                                        key = key.TrimEnd('}');
                                        var dataPath = (PathGeometry)staticDict[key];
                                        // This overload strips the Data attribute before parsing,
                                        // because the standalone fragment can't reach the page
                                        // resources; the looked-up geometry is assigned
                                        // afterwards.
                                        tempPath = GetElementFromReader(reader, key) as Path;
                                        if (tempPath != null)
                                        {
                                            tempPath.Data = dataPath;
                                        }
                                    }
                                    else
                                    {
                                        tempPath = GetElementFromReader(reader) as Path;
                                    }

                                    if (tempPath != null && parent != null)
                                    {
                                        // The path's own transform goes first, then the enclosing
                                        // canvas's, which already carries its ancestors'
                                        // transforms.
                                        var transformGroup = new TransformGroup();
                                        transformGroup.Children.Add(tempPath.RenderTransform);
                                        transformGroup.Children.Add(parent.RenderTransform);
                                        tempPath.RenderTransform = transformGroup;
                                    }

                                    // ReadOuterXml has already moved the reader to the node after
                                    // the element, so these continue statements skip the Read at
                                    // the end of the loop; reading again would step over a node.
                                    if (tempPath == null)
                                    {
                                        continue;
                                    }
                                    pathList.Add(tempPath);
                                    continue;
                                }


                                if (reader.Name.Equals("Canvas"))
                                {
                                    // The base URI and the empty-element flag are read before
                                    // MoveToNextAttribute moves the reader onto the attributes.
                                    var baseUri = reader.BaseURI;
                                    var isEmptyCanvas = reader.IsEmptyElement;
                                    // Only the attributes are copied into an empty Canvas tag, so
                                    // the canvas parses alone while its children stay in the
                                    // reader for the recursive call.
                                    var buffer = new StringBuilder("<Canvas ");
                                    while (reader.MoveToNextAttribute())
                                    {
                                        buffer.Append(reader.Name)
                                            .Append(" = ")
                                            .Append('"')
                                            .Append(reader.Value)
                                            .Append("\" ");
                                    }
                                    buffer.Append("></Canvas>");
                                    var canvas = (UIElement)ParseElementFromString(buffer.ToString(), baseUri);


                                    if (canvas != null && parent != null)
                                    {
                                        var transformGroup = new TransformGroup();
                                        transformGroup.Children.Add(canvas.RenderTransform);
                                        transformGroup.Children.Add(parent.RenderTransform);
                                        canvas.RenderTransform = transformGroup;
                                    }

                                    // A self-closing canvas has no end tag, so a recursive call on
                                    // it would run on until some later Canvas end tag.
                                    if (!isEmptyCanvas)
                                    {
                                        pathList.AddRange(GetPathListFromReader(reader, staticDict, canvas));
                                    }
                                }

                                if (!reader.Name.Equals("Canvas.RenderTransform"))
                                {
                                    break;
                                }
                                

                                // Two reads step from the property element into its content before
                                // the transform is parsed; if the reader runs out, the loop
                                // continues and stops at its next Read.
                                if (!reader.Read())
                                {
                                    continue;
                                }
                                if (!reader.Read())
                                {
                                    continue;
                                }

                                var transform = GetElementFromReader(reader) as Transform;
                                if (transform == null || parent == null)
                                {
                                    continue;
                                }

                                // The transform declared inside the canvas is placed after the
                                // canvas's current combined transform, and paths read later in
                                // this canvas pick up the new value through parent.
                                var combiningTransformGroup = new TransformGroup();
                                combiningTransformGroup.Children.Add(parent.RenderTransform);
                                combiningTransformGroup.Children.Add(transform);
                                parent.RenderTransform = combiningTransformGroup;
                                continue;
                            }
                        case XmlNodeType.EndElement:
                            {
                                // The closing tag of the current canvas ends this recursion level;
                                // all other end tags are passed over.
                                if (reader.Name.Equals("Canvas"))
                                {
                                    return pathList;
                                }
                                break;
                            }
                    }
                    canRead = reader.Read();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return pathList;
        }

        /// <summary>
        /// ReadOuterXml returns the element with all its content and advances the reader past it.
        /// Only the exact text Data="{StaticResource key}" is removed.
        /// </summary>
        private static object GetElementFromReader(XmlReader reader, string key)
        {
            var elementText = reader.ReadOuterXml();
            elementText = elementText.Replace("Data=\"{StaticResource " + key + "}\"", "");
            return ParseElementFromString(elementText.Replace("Canvas.RenderTransform", "RenderTransform"), reader.BaseURI);
        }

        /// <summary>
        /// Returns null for any fragment that mentions ImageBrush, which the caller treats as
        /// nothing to add; otherwise it parses the fragment with its Data attribute kept.
        /// </summary>
        private static object GetElementFromReader(XmlReader reader)
        {
            var elementText = reader.ReadOuterXml();
            
            //исключаем все, что связано с изображениями
            if (elementText.Contains("ImageBrush"))
            {
                return null;
            }
            return ParseElementFromString(elementText.Replace("Canvas.RenderTransform", "RenderTransform"), reader.BaseURI);
        }

        /// <summary>
        /// Fragments carry no xmlns declaration, so the presentation namespace is registered as the
        /// default one, and the base URI lets relative references resolve against the page. Empty
        /// text or any parse failure yields null instead of an exception.
        /// </summary>
        private static object ParseElementFromString(string elementText, string uri)
        {
            if (string.IsNullOrEmpty(elementText))
            {
                return null;
            }
            try
            {
                var nt = new NameTable();

                var nsmgr = new XmlNamespaceManager(nt);
                nsmgr.AddNamespace(string.Empty, @"http://schemas.microsoft.com/winfx/2006/xaml/presentation");

                var context = new XmlParserContext(null, nsmgr, null, XmlSpace.None)
                {
                    BaseURI = uri
                };
                var xmlReader = XmlReader.Create(new StringReader(elementText), null, context);
                return XamlReader.Load(xmlReader);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The run's alignment box supplies the height, caret distances supply the horizontal span
        /// of the characters from beginOffset to endOffset, and GetFullRenderTransform moves the
        /// result into page coordinates.
        /// </summary>
        public static Rect ComputeDesignRect(Glyphs glyphs, int beginOffset, int endOffset)
        {
            var glyphRun = glyphs.ToGlyphRun();
            var rect = glyphRun.ComputeAlignmentBox();
            rect.Offset(glyphs.OriginX, glyphs.OriginY);

            // Index count has no leading edge, so an end offset equal to the character count uses
            // the trailing edge of the last character instead.
            var count = glyphRun.Characters == null ? 0 : glyphRun.Characters.Count;
            var d1 = glyphRun.GetDistanceFromCaretCharacterHit(new System.Windows.Media.TextFormatting.CharacterHit(beginOffset, 0));
            var d2 = glyphRun.GetDistanceFromCaretCharacterHit(endOffset == count
                                            ? new System.Windows.Media.TextFormatting.CharacterHit(count - 1, 1)
                                            : new System.Windows.Media.TextFormatting.CharacterHit(endOffset, 0));

            // The distances are swapped if needed so that d1 <= d2 and the width is never
            // negative.
            if (d2 < d1)
            {
                double temp = d1;
                d1 = d2;
                d2 = temp;
            }
            var width = d2 - d1;
            // An odd bidi level means right-to-left text, measured leftward from the origin. With
            // OriginX 100, d1 5 and d2 20, left-to-right text gives X 105 and right-to-left text
            // gives X 80, both 15 wide.
            if ((glyphRun.BidiLevel & 1) != 0)
            {
                rect.X = glyphs.OriginX - d2;
            }
            else
            {
                rect.X = glyphs.OriginX + d1;
            }
            rect.Width = width;
            // Rect.Transform replaces the rectangle by the bounds of its transformed corners, so
            // rotated text yields an axis-aligned rectangle.
            rect.Transform(GetFullRenderTransform(glyphs).Value);
            return rect;
        }
    }
}
