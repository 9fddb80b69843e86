// Stand-in for SuperSocket 2, written from the callers: server options and the session.
using System.Net;

namespace SuperSocket.Server.Abstractions
{
    public class ListenOptions
    {
        public string Ip { get; set; }
        public int Port { get; set; }
    }

    public class ServerOptions
    {
        public string Name { get; set; }
        public List<ListenOptions> Listeners { get; } = new();
        public int MaxPackageLength { get; set; }
        public int ReceiveBufferSize { get; set; }

        public void AddListener(ListenOptions listener) => Listeners.Add(listener);
    }

    /// <summary>The peer that sent a package.</summary>
    public interface IAppSession
    {
        EndPoint RemoteEndPoint { get; }
    }
}
