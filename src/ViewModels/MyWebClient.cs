using System.Net;

namespace Map.AddIn.WFS.ViewModels
{
    /// <summary>
    /// The web client that the layer, tile and filter downloads use.
    /// </summary>
    public class MyWebClient : WebClient
    {
    }
}
