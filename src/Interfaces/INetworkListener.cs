/*
 * Defines one callback that receives a completed download's stream, its connection type and an
 * untyped data object.
 */
using System.IO;
using ConnectionType = Belvizo.ThreadNetwork.ConnectionType;

namespace Belvizo.Interfaces
{
    public interface INetworkListener
    {
        void DownloadComplete(Stream stream, ConnectionType type, object data);
    }
}
