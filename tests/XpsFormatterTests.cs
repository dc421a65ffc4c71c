namespace Tests
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Xml;
    using Xunit;

    /// <summary>
    /// The viewer shows a text-only copy of each page that XpsFormatter writes through
    /// DeletePictures; that rewriting is plain XML and runs here, unlike the rest of the viewer.
    /// </summary>
    public class XpsFormatterTests
    {
        [Fact]
        public void TextCopyKeepsTheNodeAfterADroppedPicture()
        {
            var deletePictures = Type.GetType("Visualizer.XpsFormatter, Visualizer")
                .GetMethod("DeletePictures", BindingFlags.NonPublic | BindingFlags.Static);
            const string page = "<FixedPage xmlns=\"http://schemas.microsoft.com/xps/2005/06\">"
                + "<Path Data=\"M 0 0\"><Path.Fill><ImageBrush /></Path.Fill></Path><Glyphs UnicodeString=\"a\" /></FixedPage>";
            var output = new StringWriter();

            using (var writer = XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                deletePictures.Invoke(null, new object[] { XmlReader.Create(new StringReader(page)), writer });
            }

            Assert.Equal("<FixedPage xmlns=\"http://schemas.microsoft.com/xps/2005/06\">"
                + "<Glyphs UnicodeString=\"a\" /></FixedPage>", output.ToString());
        }
    }
}
