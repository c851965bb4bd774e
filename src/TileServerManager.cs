namespace TeltaTro.TileServer
{
    /// <summary>
    /// Holds the single shared TileServerSettings used for default timeouts, the temp directory and
    /// the supported-type check.
    /// </summary>
    internal sealed class TileServerManager
    {
        #region variables
        private static TileServerSettings _tsSettings;
        private static readonly object _tsSettingsLock = new object();
        #endregion
    
        #region constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public TileServerManager() { }
    
        /// <summary>
        /// Static constructor set up the static variables.
        /// </summary>
        static TileServerManager() {}
        #endregion
    
        /// <summary>
        /// Allow users to set the cache directory
        /// </summary>
        public static TileServerSettings TileServerSetting
        {
            get
            { 
                // Created once on first use; the lock keeps two threads from each building their own.
                lock (_tsSettingsLock)
                {
                    if (_tsSettings == null)
                        _tsSettings = new TileServerSettings() ;
                    return _tsSettings;
                }
            }
        }
    }
}
