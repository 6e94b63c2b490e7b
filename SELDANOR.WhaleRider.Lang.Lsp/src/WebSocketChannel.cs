/*
 * Wraps a WebSocket as one duplex stream and returns it as both input and output, so reads and
 * writes share it.
 */
using System.IO;
using System.Net.WebSockets;
using Nerdbank.Streams;

namespace SELDANOR.WhaleRider.Lang.Lsp
{
    public sealed class WebSocketChannel : ILspChannel
    {
        private readonly Stream _duplex;

        public Stream Input => _duplex;
        public Stream Output => _duplex;

        public WebSocketChannel(WebSocket socket)
        {
            _duplex = socket.AsStream();
        }
    }
}
