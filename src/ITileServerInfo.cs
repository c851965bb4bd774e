using System.Drawing;
using TeltaTro.Geometry;

namespace TeltaTro.TileServer
{
    /// <summary>
    /// A tile server definition, as the factories of TileServerInfo return it: the URL of each tile,
    /// the settings read from and written to its XML document, and its attribution.
    /// </summary>
    internal interface ITileServerInfo
    {
        #region ITileServerInfo Members
        string GetUrl(int level, int column, int row);
        string GetBaseFilename();
        bool WriteXml(string xmlFile);
        string GetAttributionText(int level, DRect mbr);
        bool SetAttributionText(string text, int minLevel, int maxLevel, DRect mbr);
        string AttributionFont { get; set; }
        #endregion

        #region ITileServerInfo Properties
        string TileServerUrl { get; set; }
        string TileServerType { get; set; }
        string CacheName { get; set; }
        int DefaultRequestTimeout { get; }
        int RequestTimeout { get; set; }
        int DefaultReadTimeout { get; }
        int ReadTimeout { get; set; }
        bool IgnoreExceptions { get; set; }
        string TileFileExtension { get; set; }
        Size TileSize { get; set; }
        int DefaultMinLevel { get; }
        int MinLevel { get; set; }
        int MaxLevel { get; set; }
        int TestLevel { get; set; }
        int TestRow { get; set; }
        int TestColumn { get; set; }
        #endregion
    }
}
