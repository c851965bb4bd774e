/*
 * Checks that the factory loads definition files of each kind, and that WriteXml saves them. It
 * builds each file by hand in a temporary folder, passes it to
 * TileServerInfo.TileServerInfoFactory, and checks the type, paths and values it returns. The save
 * test saves a definition and then reloads it. The last test expects the named exceptions, or
 * null, for files and calls that are broken.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml.Schema;
using TeltaTro.Geometry;
using Xunit;

namespace TeltaTro.TileServer.Tests
{
    /// <summary>
    /// Loading definition files through the factory, saving them with WriteXml, and the errors of
    /// both.
    /// </summary>
    public class DefinitionFileTests : IDisposable
    {
        /// <summary>
        /// These are the four elements that WmtsInfo reads for its GetTile request. If Layer is
        /// left out, loading fails schema validation, as BrokenDefinitionsAreRefused shows.
        /// </summary>
        private const string _wmtsElements = "<Layer>roads</Layer><Style>default</Style><TileMatrixSet>web</TileMatrixSet><Format>image/png</Format>";
        /// <summary>
        /// Each test instance gets its own folder, and Dispose removes it along with every file in
        /// it.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The definition holds only Url, MaxLevel 18 and a TileSize with Height alone. An empty
        /// typeAttribute writes a file with no Type attribute.
        /// </summary>
        private string WriteDefinition(string typeAttribute, string url, string elements)
        {
            string file = Path.Combine(_folder, "definition.xml");
            File.WriteAllText(file, String.Format("<TileServerInfo {0}><Url>{1}</Url><MaxLevel>18</MaxLevel><TileSize Height=\"256\" />{2}</TileServerInfo>", typeAttribute, url, elements));
            return file;
        }

        /// <summary>
        /// The third case shows that a QuadKey Type whose Url contains virtualearth.net still loads
        /// as BingTileServerInfo. The fourth case shows that Type Bing loads as Bing without that
        /// host.
        /// </summary>
        [Theory]
        [InlineData("LevelRowColumn", "http://tiles.example/{LEVEL}/{COL}/{ROW}.png", "", typeof(LevelRowColumnTileServerInfo))]
        [InlineData("QuadKey", "http://qk.example/{QUADKEY}.png", "", typeof(QuadKeyTileServerInfo))]
        [InlineData("QuadKey", "http://ecn.t0.tiles.virtualearth.net/tiles/r{QUADKEY}", "", typeof(BingTileServerInfo))]
        [InlineData("Bing", "http://bing.example/{QUADKEY}", "", typeof(BingTileServerInfo))]
        [InlineData("cyberjapan", "http://cj.example/{LEVEL}/{TILE}.png", "", typeof(LevelRowColumnJapaneseTileServerInfo))]
        [InlineData("WMTS", "http://wmts.example/service", _wmtsElements, typeof(WmtsInfo))]
        public void FactoryLoadsEachKind(string type, string url, string elements, Type kind)
        {
            string file = WriteDefinition("Type=\"" + type + "\"", url, elements);

            ITileServerInfo tsi = TileServerInfo.TileServerInfoFactory(IntPtr.Zero, file, "cache");

            Assert.IsType(kind, tsi);
            Assert.Equal(AppContext.BaseDirectory, TileServerInfo.ApplicationDirectory);
            // CacheName is the shared TempDirectory joined with the cache name passed to the
            // factory.
            Assert.Equal(Path.Combine(TileServerManager.TileServerSetting.TempDirectory, "cache"), tsi.CacheName);
            // The base filename is the loaded file's name without its extension, so definition.xml
            // gives definition.
            Assert.Equal("definition", tsi.GetBaseFilename());
        }

        [Theory]
        [InlineData("LevelRowColumn")]
        [InlineData("QuadKey")]
        [InlineData("Bing")]
        [InlineData("cyberjapan")]
        [InlineData("WMTS")]
        public void WrittenDefinitionLoadsBack(string type)
        {
            TileServerInfo tsi = (TileServerInfo)TileServerInfo.TileServerInfoFactoryByType(type, "http://wmts.example/service");
            // Every kind except WMTS gets one Url that holds all the placeholders. Each kind's
            // GetUrl then fills only its own placeholders, and the rest stay as written.
            tsi.TileServerUrl = tsi is WmtsInfo ? tsi.TileServerUrl : "http://tiles.example/{LEVEL}/{QUADKEY}/{TILE}?mkt={CULTURE}";
            tsi.MaxLevel = 18;
            tsi.MinLevel = 2;
            tsi.TileSize = new Size(256, 512);
            tsi.IgnoreExceptions = true;
            tsi.ReadTimeout = 5000;
            // This sets attribution for levels 2 to 18 over the whole world.
            tsi.SetAttributionText("(c) tiles", 2, 18, new DRect(-180, -90, 180, 90));
            tsi.AttributionFont = "Arial";
            tsi.TestLevel = 3;
            tsi.TestRow = 5;
            tsi.TestColumn = 3;
            tsi.Locale = "en-US";
            if (tsi is WmtsInfo wmts)
            {
                wmts.Layer = "roads";
                wmts.Style = "default";
                wmts.TileMatrixSet = "web";
                wmts.Format = "image/png";
            }
            string file = Path.Combine(_folder, "saved.xml");

            Assert.True(tsi.WriteXml(file));
            ITileServerInfo loaded = TileServerInfo.TileServerInfoFactory(IntPtr.Zero, file, "cache");

            Assert.IsType(tsi.GetType(), loaded);
            Assert.Equal(new Size(256, 512), loaded.TileSize);
            // Both sides call GetAttributionText and GetUrl in the same way, so only equality is
            // checked. Including the test tile's URL means TestLevel, TestColumn, TestRow and
            // Locale must also survive the save.
            Assert.Equal(Describe(tsi), Describe(loaded));
        }

        private static string Describe(ITileServerInfo tsi)
        {
            return String.Join("|", tsi.TileServerType, tsi.TileServerUrl, tsi.MinLevel, tsi.MaxLevel, tsi.TileSize,
                               tsi.IgnoreExceptions, tsi.RequestTimeout, tsi.ReadTimeout,
                               tsi.GetAttributionText(0, new DRect()), tsi.AttributionFont,
                               tsi.GetUrl(tsi.TestLevel, tsi.TestColumn, tsi.TestRow));
        }

        [Fact]
        public void BrokenDefinitionsAreRefused()
        {
            string noMaxLevel = Path.Combine(_folder, "nomaxlevel.xml");
            File.WriteAllText(noMaxLevel, "<TileServerInfo Type=\"QuadKey\"><Url>http://qk.example/</Url><TileSize Height=\"256\" /></TileServerInfo>");
            XmlSchemaException schemaError = Assert.Throws<XmlSchemaException>(() => TileServerInfo.TileServerInfoFactory(IntPtr.Zero, noMaxLevel, "cache"));
            // Formatting the message with an empty argument leaves its fixed text, so StartsWith
            // checks the message without the argument.
            Assert.StartsWith(String.Format(TileServerResourceManager.GetString("TeltaTro.TileServer.SchemaValidationFailed"), ""), schemaError.Message);

            string wmtsWithoutLayer = WriteDefinition("Type=\"WMTS\"", "http://wmts.example/", "<Style>default</Style><TileMatrixSet>web</TileMatrixSet><Format>image/png</Format>");
            Assert.Throws<XmlSchemaException>(() => TileServerInfo.TileServerInfoFactory(IntPtr.Zero, wmtsWithoutLayer, "cache"));

            // A new definition that has never been given a MaxLevel is used for the next two
            // checks.
            ITileServerInfo tsi = TileServerInfo.TileServerInfoFactoryByType("LevelRowColumn", null);
            // MaxLevel is required, so reading it when it is missing throws
            // TileServerLoadException naming the element.
            TileServerInfo.TileServerLoadException loadError = Assert.Throws<TileServerInfo.TileServerLoadException>(() => tsi.MaxLevel);
            Assert.Equal(String.Format(TileServerResourceManager.GetString("TeltaTro.TileServer.RequiredElementMissing"), "MaxLevel"), loadError.Message);

            ArgumentNullException nullError = Assert.Throws<ArgumentNullException>(() => tsi.WriteXml(null));
            Assert.Equal(TileServerResourceManager.GetString("TeltaTro.TileServer.InvalidConfigurationFile"), nullError.Message);

            // A file with no Type attribute and no virtualearth.net host makes the factory return
            // null rather than throw.
            Assert.Null(TileServerInfo.TileServerInfoFactory(IntPtr.Zero, WriteDefinition("", "http://tiles.example/", ""), "cache"));
        }
    }
}
