namespace TeltaTro.TileServer.Controllers
{
    /// <summary>
    /// The caller's WMTS controller, handed in through TileServerInfo.TileServerInfoFactory and kept
    /// by WmtsInfo. The caller implements it; WmtsInfo calls nothing on it yet.
    /// </summary>
    internal interface IWmtsUtilityController
    {
    }
}
