using System.IO;
using System.Xml;

namespace TeltaTro.TileServer
{
    /// <summary>
    /// A tile server whose tiles are addressed by level, row and column: {LEVEL}, {ROW} and {COL}
    /// in the Url are replaced by the numbers the server expects.
    /// </summary>
    internal class LevelRowColumnTileServerInfo : TileServerInfo
    {
        #region constructors
        /// <summary>
        /// A new definition of this kind
        /// </summary>
        public LevelRowColumnTileServerInfo()
        {
            TileServerType = "LevelRowColumn";
        }

        /// <summary>
        /// A definition loaded from a file
        /// </summary>
        /// <param name="xmlFile">the file the definition was loaded from</param>
        /// <param name="xmlDoc">the validated xml document</param>
        /// <param name="cachename">the cache filename</param>
        public LevelRowColumnTileServerInfo(string xmlFile, XmlDocument xmlDoc, string cachename)
            : base(xmlFile, xmlDoc, cachename)
        {
        }
        #endregion

        #region ITileServerInfo Members
        public override string GetUrl(int level, int column, int row)
        {
            return TileServerUrl.Replace("{LEVEL}", GetLevelForUrl(level).ToString())
                                .Replace("{ROW}", GetRowForUrl(row, level).ToString())
                                .Replace("{COL}", GetColumnForUrl(column).ToString());
        }

        public override string GetBaseFilename()
        {
            return Path.GetFileNameWithoutExtension(_xmlFile);
        }
        #endregion
    }
}
