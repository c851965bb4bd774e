using System.Text;
using System.Xml;

namespace TeltaTro.TileServer
{
    /// <summary>
    /// A level-row-column tile server laid out as the cyberjapan server stores its tiles: {TILE} in
    /// the Url becomes six folders, each of one digit of the column and one of the row, then the
    /// column's and the row's seven digits.
    /// </summary>
    internal class LevelRowColumnJapaneseTileServerInfo : LevelRowColumnTileServerInfo
    {
        #region constructors
        /// <summary>
        /// A new definition of this kind
        /// </summary>
        public LevelRowColumnJapaneseTileServerInfo()
        {
            TileServerType = "cyberjapan";
        }

        /// <summary>
        /// A definition loaded from a file
        /// </summary>
        /// <param name="xmlFile">the file the definition was loaded from</param>
        /// <param name="xmlDoc">the validated xml document</param>
        /// <param name="cachename">the cache filename</param>
        public LevelRowColumnJapaneseTileServerInfo(string xmlFile, XmlDocument xmlDoc, string cachename)
            : base(xmlFile, xmlDoc, cachename)
        {
        }
        #endregion

        #region ITileServerInfo Members
        public override string GetUrl(int level, int column, int row)
        {
            string sColumn = GetColumnForUrl(column).ToString("D7");
            string sRow = GetRowForUrl(row, level).ToString("D7");
            StringBuilder tile = new StringBuilder();
            for (int i = 0; i < 6; i++)
                tile.Append(sColumn[i]).Append(sRow[i]).Append('/');
            tile.Append(sColumn).Append(sRow);
            return base.GetUrl(level, column, row).Replace("{TILE}", tile.ToString());
        }
        #endregion
    }
}
