/*
 * Exposes the pair of streams an LSP runtime uses as its transport.
 */
using System.Net.Sockets;
using System.Net.WebSockets;
using Nerdbank.Streams;

namespace SELDANOR.WhaleRider.Lang.Lsp;

public interface ILspChannel
{
    Stream Input { get; }
    Stream Output { get; }
}
