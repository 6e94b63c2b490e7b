/*
 * Completion trigger characters, a space and a newline, registered by the completion handler.
 */
namespace SELDANOR.WhaleRider.Lang.Lsp
{
    public static class LspTriggers
    {
        public static readonly string[] CompletionTriggers = { " ", "\n" };
    }
}
