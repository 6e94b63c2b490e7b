/*
 * Exposes the process's standard input and output streams, opened once at construction, as the
 * channel's input and output for a stdio LSP session.
 */
using System;
using System.IO;

namespace SELDANOR.WhaleRider.Lang.Lsp
{
    public sealed class StdioChannel : ILspChannel
    {
        private readonly Stream _input;
        private readonly Stream _output;

        public Stream Input => _input;
        public Stream Output => _output;

        public StdioChannel()
        {
            // Use System.Console streams only
            _input = Console.OpenStandardInput();
            _output = Console.OpenStandardOutput();
        }
    }
}
