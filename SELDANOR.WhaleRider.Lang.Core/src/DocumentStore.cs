/*
 * Keeps the current text of each open document in a concurrent map keyed by document URI, so
 * language features can read the latest text by URI. Set stores a whole text with a version given
 * by the caller. ApplyChange either replaces the text or splices an incremental line/character
 * edit into it, and counts the stored version up by one. Each stored value is an immutable
 * snapshot holding text, version and a UTC tick stamp, and every update swaps in a new snapshot
 * instead of changing the old one. Readers get empty text or version 0 for URIs that are not
 * stored.
 */
using System.Collections.Concurrent;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public sealed class DocumentStore
    {
        /// <summary>
        /// A concurrent map lets requests and notifications on different threads read and replace
        /// entries without external locking; swapping whole snapshots keeps each text paired with
        /// its own version.
        /// </summary>
        private readonly ConcurrentDictionary<DocumentUri, DocumentSnapshot> _documents =
            new();

        /// <summary>
        /// Overwrites any existing entry whatever its version; a null URI is ignored and a null
        /// text is stored as empty.
        /// </summary>
        public void Set(DocumentUri documentUri, string text, int version = 0)
        {
            if (documentUri is null)
            {
                return;
            }

            _documents[documentUri] = new DocumentSnapshot(
                text ?? string.Empty,
                version,
                DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// A null URI or change does nothing. For a URI that is not stored yet, the change text
        /// becomes the whole document at version 0, even when the change carries a range.
        /// </summary>
        public void ApplyChange(Uri uri, TextDocumentContentChangeEvent? change)
        {
            if (uri == null || change == null)
            {
                return;
            }

            // AddOrUpdate may run the update delegate more than once under contention, so the
            // delegate only builds a new snapshot from the existing one and has no other side
            // effects.
            _documents.AddOrUpdate(
                uri,
                // ADD: new document
                _ => new DocumentSnapshot(change.Text ?? string.Empty, 0, DateTime.UtcNow.Ticks),
                // UPDATE: incremental patch or full replace
                (_, existing) =>
                {
                    // A change without a range carries the full text; the version is counted up
                    // from the stored one, not taken from the client.
                    if (change.Range == null)
                    {
                        // Full document replacement
                        return new DocumentSnapshot(
                            change.Text ?? string.Empty,
                            existing.Version + 1,
                            DateTime.UtcNow.Ticks);
                    }

                    // Incremental patch
                    var patched = ApplyIncrementalEdit(existing.Text, change.Range, change.Text ?? string.Empty);
                    return new DocumentSnapshot(patched, existing.Version + 1, DateTime.UtcNow.Ticks);
                });
        }

        public bool TryGet(Uri uri, out DocumentSnapshot snapshot)
        {
            return _documents.TryGetValue(uri, out snapshot);
        }

        /// <summary>
        /// Returns an empty string both for a null URI and for an unknown document, so this call
        /// cannot tell an empty file from a missing one.
        /// </summary>
        public string Get(Uri uri)
        {
            if (uri == null)
            {
                return string.Empty;
            }

            return _documents.TryGetValue(uri, out var entry)
                ? entry.Text
                : string.Empty;
        }

        /// <summary>
        /// Gives 0 for a null or unknown URI, which is also the version of a document first created
        /// by ApplyChange or by Set with its default version.
        /// </summary>
        public int GetVersion(Uri uri)
        {
            if (uri == null)
            {
                return 0;
            }

            return _documents.TryGetValue(uri, out var entry)
                ? entry.Version
                : 0;
        }

        /// <summary>
        /// Removing a URI that is not stored is a no-op.
        /// </summary>
        public void Remove(Uri uri)
        {
            if (uri == null)
            {
                return;
            }

            _documents.TryRemove(uri, out _);
        }

        // ---------------------------------------------------------------------
        // Internal helpers
        // ---------------------------------------------------------------------

        /// <summary>
        /// Applies an LSP incremental text edit (line/character range) to the existing text.
        /// Uses character offset arithmetic to splice the replacement in correctly.
        /// </summary>
        private static string ApplyIncrementalEdit(string original, Range range, string insertedText)
        {
            if (original == null) original = string.Empty;
            if (insertedText == null) insertedText = string.Empty;

            // Example: original "ab\ncd" with range (1,0)-(1,1) and inserted "X" gives start 3 and
            // end 4, so the result is "ab\n" + "X" + "d" = "ab\nXd".
            int startOffset = GetOffset(original, range.Start.Line, range.Start.Character);
            int endOffset = GetOffset(original, range.End.Line, range.End.Character);

            // GetOffset returns -1 only for a negative line or character, and end before start is
            // a reversed range; in both cases the edit is dropped and the text is returned
            // unchanged.
            if (startOffset < 0 || endOffset < startOffset)
            {
                return original;
            }

            var sb = new System.Text.StringBuilder(original.Length + insertedText.Length);
            sb.Append(original, 0, startOffset);
            sb.Append(insertedText);
            // GetOffset caps offsets at the text length, so when endOffset equals the length there
            // is no tail left to copy.
            if (endOffset < original.Length)
            {
                sb.Append(original, endOffset, original.Length - endOffset);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts a zero-based line + character position into an absolute zero-based
        /// index within <paramref name="text"/>. Returns -1 if out of range.
        /// </summary>
        private static int GetOffset(string text, int line, int character)
        {
            // Negative positions are the only input rejected; every other position is clamped to
            // somewhere in 0..text.Length.
            if (line < 0 || character < 0)
            {
                return -1;
            }

            int currentLine = 0;
            int lineStart = 0;

            // Only '\n' ends a line, so in CRLF text the '\r' counts as the last character of its
            // line; offsets are UTF-16 code units, as string indexing is.
            for (int i = 0; i < text.Length; i++)
            {
                // This test runs before text[i] is examined, so line N is matched at the first
                // character after its N-th newline.
                if (currentLine == line)
                {
                    // The character is added to the line start without checking the line's own
                    // length; only the end of the text caps it.
                    return Math.Min(lineStart + character, text.Length);
                }

                if (text[i] == '\n')
                {
                    currentLine++;
                    lineStart = i + 1;
                }
            }

            // Handle last line (no trailing newline)
            if (currentLine == line)
            {
                return Math.Min(lineStart + character, text.Length);
            }

            // Position beyond end of document
            return text.Length;
        }

        /// <summary>
        /// Immutable value swapped into the store as a whole; a null text is stored as empty.
        /// </summary>
        public sealed class DocumentSnapshot
        {
            public string Text { get; }
            public int Version { get; }
            public long UpdatedUtcTicks { get; }

            public DocumentSnapshot(string text, int version, long updatedUtcTicks)
            {
                Text = text ?? string.Empty;
                Version = version;
                UpdatedUtcTicks = updatedUtcTicks;
            }
        }
    }
}
