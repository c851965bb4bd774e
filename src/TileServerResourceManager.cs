/*
 * Looks up localized error message strings by key from the assembly's embedded
 * TileServerErrorStrings resources, using the current culture; a single shared ResourceManager is
 * created once in the static constructor.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace TeltaTro.TileServer
{
    internal sealed class TileServerResourceManager
    {
        private static ResourceManager _rm;
        
        private TileServerResourceManager()
        { }
        static TileServerResourceManager()
        {
            _rm = new ResourceManager("TeltaTro.TileServer.Resources.TileServerErrorStrings", Assembly.GetExecutingAssembly());
        }

        public static string GetString(string key)
        {
            return _rm.GetString(key, CultureInfo.CurrentCulture);
        }
    }
}
