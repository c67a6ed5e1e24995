/*
 * Contract for testing whether a URL is reachable and building a URL from a network address.
 */
using System.Net.Sockets;

namespace Com.HP.EWSLauncher.IPUtils
{
    public interface IIPUtils
    {
        bool IsURLReachable(string url);
        string GetURLFromNetworkAddr(string ipAddr);
    }
}
