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
                // Created on first use without locking, so calls from two threads at once may each
                // build their own settings.
                if (_tsSettings == null)
                    _tsSettings = new TileServerSettings() ;
                return _tsSettings;
            }
        }
    }
}
