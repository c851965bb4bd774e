/*
 * Checks the tile URL of each kind of tile server, that values set back to their defaults are not
 * written to the XML, and that a type outside TileServerSettings' list is refused. Each URL case
 * builds a definition through TileServerInfoFactoryByType, sets its Url, numbering and WMTS
 * elements, and compares GetUrl with a hand-worked result.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace TeltaTro.TileServer.Tests
{
    /// <summary>
    /// The tile URL of each kind of tile server, and the rules it rests on.
    /// </summary>
    public class TileUrlTests
    {
        /// <summary>
        /// The supported list is matched by exact type, so this subclass is refused even though its
        /// base class is supported.
        /// </summary>
        private class OtherTileServerInfo : LevelRowColumnTileServerInfo
        {
        }

        [Theory]
        [InlineData("LevelRowColumn", "http://tiles.example/{LEVEL}/{COL}/{ROW}.png", 1, "sw", 2, 1, 0, typeof(LevelRowColumnTileServerInfo), "http://tiles.example/3/2/4.png")]
        [InlineData("QuadKey", "http://qk.example/{QUADKEY}.png", 0, "nw", 3, 3, 5, typeof(QuadKeyTileServerInfo), "http://qk.example/213.png")]
        [InlineData("quadkey", "http://ecn.t0.tiles.VirtualEarth.net/tiles/r{QUADKEY}?mkt={CULTURE}", 0, "nw", 2, 1, 2, typeof(BingTileServerInfo), "http://ecn.t0.tiles.VirtualEarth.net/tiles/r21?mkt=en-US")]
        [InlineData("cyberjapan", "http://cj.example/latest/{LEVEL}/{TILE}.png", 0, "nw", 16, 58274, 25716, typeof(LevelRowColumnJapaneseTileServerInfo), "http://cj.example/latest/16/00/00/52/85/27/71/00582740025716.png")]
        [InlineData("WMTS", "http://wmts.example/service?map=a", 1, "sw", 2, 1, 0, typeof(WmtsInfo), "http://wmts.example/service?map=a&SERVICE=WMTS&REQUEST=GetTile&VERSION=1.0.0&LAYER=roads%20%26%20rails&STYLE=default&FORMAT=image%2Fpng&TILEMATRIXSET=web&TILEMATRIX=3&TILEROW=4&TILECOL=2")]
        [InlineData("Unknown", "http://tiles.example/", 0, "nw", 0, 0, 0, null, null)]
        public void GetUrlGivesTheTileUrlOfEachKind(string type, string url, int startTileNum, string origin, int level, int column, int row, Type kind, string expected)
        {
            TileServerInfo tsi = (TileServerInfo)TileServerInfo.TileServerInfoFactoryByType(type, url);
            // For the Unknown case both the expected and the actual type are null.
            Assert.Equal(kind, tsi?.GetType());
            if (tsi == null)
                return;
            tsi.TileServerUrl = url;
            tsi.MaxLevel = 18;
            tsi.StartTileNum = startTileNum;
            tsi.Origin = origin;
            tsi.Locale = "en-US";
            if (tsi is WmtsInfo wmts)
            {
                wmts.Layer = "roads & rails";
                wmts.Style = "default";
                wmts.TileMatrixSet = "web";
                wmts.Format = "image/png";
            }

            Assert.Equal(expected, tsi.GetUrl(level, column, row));
        }

        [Fact]
        public void DefaultValuesAreStoredAsMissing()
        {
            TileServerInfo tsi = new LevelRowColumnTileServerInfo();
            Assert.Equal(TileServerManager.TileServerSetting.RequestTimeout, tsi.RequestTimeout);
            Assert.Equal(TileServerManager.TileServerSetting.ReadTimeout, tsi.ReadTimeout);

            tsi.RequestTimeout = 5;
            tsi.ReadTimeout = 7;
            tsi.Origin = "sw";
            tsi.MinLevel = 3;
            tsi.StartTileNum = 1;
            tsi.IgnoreExceptions = true;
            tsi.TileSize = new Size(256, 512);
            Assert.Equal((5, 7, 3), (tsi.RequestTimeout, tsi.ReadTimeout, tsi.MinLevel));

            tsi.RequestTimeout = tsi.DefaultRequestTimeout;
            tsi.ReadTimeout = tsi.DefaultReadTimeout;
            tsi.Origin = tsi.DefaultOrigin;
            tsi.MinLevel = tsi.DefaultMinLevel;
            tsi.StartTileNum = tsi.DefaultStartTileNum;
            tsi.IgnoreExceptions = false;
            tsi.TileSize = new Size(256, 256);

            string file = Path.GetTempFileName();
            tsi.WriteXml(file);
            string xml = File.ReadAllText(file);
            File.Delete(file);
            // Each value put back to its default, and a Width equal to Height, must leave no trace
            // in the written XML.
            Assert.DoesNotMatch("Timeouts|Origin|MinLevel|StartTileNum|IgnoreExceptions|Width", xml);
            Assert.Contains("<TileSize Height=\"256\" />", xml);
        }

        [Fact]
        public void UnsupportedKindIsRefused()
        {
            NotSupportedException e = Assert.Throws<NotSupportedException>(() => new OtherTileServerInfo());
            Assert.Contains(typeof(OtherTileServerInfo).FullName, e.Message);
        }
    }
}
