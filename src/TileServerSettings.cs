using System;
using System.IO;

namespace TeltaTro.TileServer
{
    /// <summary>
    /// The settings shared by every tile server definition: the default timeouts, the folder that
    /// holds the caches of loaded definitions, and the kinds of definition that are supported.
    /// </summary>
    internal sealed class TileServerSettings
    {
        #region variables
        private const int _defaultRequestTimeout = 30000;
        private const int _defaultReadTimeout = 30000;

        private static readonly Type[] _supportedTypes =
        {
            typeof(LevelRowColumnTileServerInfo),
            typeof(LevelRowColumnJapaneseTileServerInfo),
            typeof(QuadKeyTileServerInfo),
            typeof(BingTileServerInfo),
            typeof(WmtsInfo)
        };

        private string _tempDirectory = Path.GetTempPath();
        #endregion

        #region properties
        /// <summary>
        /// Timeout, in milliseconds, for establishing a connection when a definition sets none.
        /// </summary>
        public int RequestTimeout
        {
            get { return _defaultRequestTimeout; }
        }

        /// <summary>
        /// Timeout, in milliseconds, for reading a tile when a definition sets none.
        /// </summary>
        public int ReadTimeout
        {
            get { return _defaultReadTimeout; }
        }

        /// <summary>
        /// The folder in which the cache names of loaded definitions are placed; the system's
        /// temp folder until a caller sets it.
        /// </summary>
        public string TempDirectory
        {
            get { return _tempDirectory; }
            set { _tempDirectory = value; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Throws NotSupportedException unless the type is one of the five kinds of tile server.
        /// </summary>
        /// <param name="type">the TileServerInfo type being constructed</param>
        public void DetermineIfSupported(Type type)
        {
            if (Array.IndexOf(_supportedTypes, type) < 0)
                throw new NotSupportedException(String.Format(TileServerResourceManager.GetString("TeltaTro.TileServer.TileServerTypeNotSupported"), type));
        }
        #endregion
    }
}
