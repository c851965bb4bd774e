using System.IO;
using System.Text;
using System.Xml;

namespace TeltaTro.TileServer
{
    /// <summary>
    /// A tile server whose tiles are addressed by quadkey: {QUADKEY} in the Url becomes one digit
    /// per level, each the column's bit plus twice the row's bit, from the highest bit down.
    /// </summary>
    internal class QuadKeyTileServerInfo : TileServerInfo
    {
        #region constructors
        /// <summary>
        /// A new definition of this kind
        /// </summary>
        public QuadKeyTileServerInfo()
        {
            TileServerType = "QuadKey";
        }

        /// <summary>
        /// A definition loaded from a file
        /// </summary>
        /// <param name="xmlFile">the file the definition was loaded from</param>
        /// <param name="xmlDoc">the validated xml document</param>
        /// <param name="cachename">the cache filename</param>
        public QuadKeyTileServerInfo(string xmlFile, XmlDocument xmlDoc, string cachename)
            : base(xmlFile, xmlDoc, cachename)
        {
        }
        #endregion

        #region ITileServerInfo Members
        public override string GetUrl(int level, int column, int row)
        {
            StringBuilder quadKey = new StringBuilder();
            for (int bit = level - 1; bit >= 0; bit--)
                quadKey.Append(((column >> bit) & 1) + 2 * ((row >> bit) & 1));
            return TileServerUrl.Replace("{QUADKEY}", quadKey.ToString());
        }

        public override string GetBaseFilename()
        {
            return Path.GetFileNameWithoutExtension(_xmlFile);
        }
        #endregion
    }
}
