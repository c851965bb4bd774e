using System;
using System.IO;
using System.Xml;
using TeltaTro.TileServer.Controllers;

namespace TeltaTro.TileServer
{
    /// <summary>
    /// A WMTS tile server: each tile's URL is a key-value GetTile request on the Url for the
    /// definition's Layer, Style, Format and TileMatrixSet.
    /// </summary>
    internal class WmtsInfo : TileServerInfo
    {
        #region Member Variables
        protected const string _tagLayer = "Layer";
        protected const string _tagStyle = "Style";
        protected const string _tagTileMatrixSet = "TileMatrixSet";
        protected const string _tagFormat = "Format";

        protected IWmtsUtilityController _utilityController;
        #endregion

        #region constructors
        /// <summary>
        /// A new definition for the WMTS service at url
        /// </summary>
        /// <param name="url">the service url</param>
        public WmtsInfo(string url)
        {
            TileServerType = "WMTS";
            TileServerUrl = url;
        }

        /// <summary>
        /// A definition loaded from a file
        /// </summary>
        /// <param name="xmlFile">the file the definition was loaded from</param>
        /// <param name="xmlDoc">the validated xml document</param>
        /// <param name="cachename">the cache filename</param>
        /// <param name="utilityController">the caller's WMTS controller</param>
        public WmtsInfo(string xmlFile, XmlDocument xmlDoc, string cachename, IWmtsUtilityController utilityController)
            : base(xmlFile, xmlDoc, cachename)
        {
            _utilityController = utilityController;
        }
        #endregion

        #region ITileServerInfo Members
        public override string GetUrl(int level, int column, int row)
        {
            string url = TileServerUrl;
            string separator = !url.Contains("?") ? "?" : (url.EndsWith("?") || url.EndsWith("&") ? "" : "&");
            return String.Format("{0}{1}SERVICE=WMTS&REQUEST=GetTile&VERSION=1.0.0&LAYER={2}&STYLE={3}&FORMAT={4}&TILEMATRIXSET={5}&TILEMATRIX={6}&TILEROW={7}&TILECOL={8}",
                                 url, separator,
                                 Uri.EscapeDataString(Layer), Uri.EscapeDataString(Style),
                                 Uri.EscapeDataString(Format), Uri.EscapeDataString(TileMatrixSet),
                                 GetLevelForUrl(level), GetRowForUrl(row, level), GetColumnForUrl(column));
        }

        public override string GetBaseFilename()
        {
            return Path.GetFileNameWithoutExtension(_xmlFile);
        }
        #endregion

        #region WmtsInfo Properties
        public virtual string Layer
        {
            get { return GetElementValue(_root, _tagLayer, false); }
            set { SetElementValue(_root, _tagLayer, value); }
        }

        public virtual string Style
        {
            get { return GetElementValue(_root, _tagStyle, false); }
            set { SetElementValue(_root, _tagStyle, value); }
        }

        public virtual string TileMatrixSet
        {
            get { return GetElementValue(_root, _tagTileMatrixSet, false); }
            set { SetElementValue(_root, _tagTileMatrixSet, value); }
        }

        public virtual string Format
        {
            get { return GetElementValue(_root, _tagFormat, false); }
            set { SetElementValue(_root, _tagFormat, value); }
        }
        #endregion
    }
}
