using System;
using TeltaTro.TileServer;

namespace TileServerExample
{
    /// <summary>
    /// Plays the part of the program that uses the library: loads a tile server definition and
    /// prints its settings, the URL of its test tile and the URL of the tile given.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: TileServerExample <definition.xml> <level> <column> <row>");
                return 2;
            }
            try
            {
                ITileServerInfo tsi = TileServerInfo.TileServerInfoFactory(IntPtr.Zero, args[0], "example");
                if (tsi == null)
                {
                    Console.Error.WriteLine("{0} has no known tile server Type.", args[0]);
                    return 1;
                }
                int level = int.Parse(args[1]);
                int column = int.Parse(args[2]);
                int row = int.Parse(args[3]);
                Console.WriteLine("Type: {0}", tsi.TileServerType);
                Console.WriteLine("Levels: {0} to {1}", tsi.MinLevel, tsi.MaxLevel);
                Console.WriteLine("Tile size: {0} x {1}", tsi.TileSize.Width, tsi.TileSize.Height);
                Console.WriteLine("Timeouts: request {0} ms, read {1} ms", tsi.RequestTimeout, tsi.ReadTimeout);
                Console.WriteLine("Test tile: {0}", tsi.GetUrl(tsi.TestLevel, tsi.TestColumn, tsi.TestRow));
                Console.WriteLine("Tile {0}/{1}/{2}: {3}", level, column, row, tsi.GetUrl(level, column, row));
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
