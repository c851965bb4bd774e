using System;
using System.Xml;

namespace TeltaTro.TileServer
{
    /// <summary>
    /// A Bing Maps quadkey tile server: {CULTURE} in the Url becomes the definition's Locale.
    /// </summary>
    internal class BingTileServerInfo : QuadKeyTileServerInfo
    {
        #region constructors
        /// <summary>
        /// A new definition of this kind
        /// </summary>
        public BingTileServerInfo()
        {
            TileServerType = "Bing";
        }

        /// <summary>
        /// A definition loaded from a file
        /// </summary>
        /// <param name="xmlFile">the file the definition was loaded from</param>
        /// <param name="xmlDoc">the validated xml document</param>
        /// <param name="cachename">the cache filename</param>
        public BingTileServerInfo(string xmlFile, XmlDocument xmlDoc, string cachename)
            : base(xmlFile, xmlDoc, cachename)
        {
        }
        #endregion

        /// <summary>
        /// Whether the url names a Bing Maps tile host
        /// </summary>
        /// <param name="url">the tile server url, or null</param>
        /// <returns>true when the url contains virtualearth.net, in any case</returns>
        public static bool IsBing(string url)
        {
            return url != null && url.IndexOf("virtualearth.net", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #region ITileServerInfo Members
        public override string GetUrl(int level, int column, int row)
        {
            return base.GetUrl(level, column, row).Replace("{CULTURE}", Locale ?? String.Empty);
        }
        #endregion
    }
}
