using System.Collections.Concurrent;

namespace SELDANOR.Framework.Common.Utils;

public static class EmbeddedResourceUtils
{
    /// <summary>
    /// Maps a resource name to its extracted path, so each resource is written at most once per
    /// process unless two first calls race.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> _cache = [];

    public static string GetOrExtractEmbeddedResourceFile(string resourceName)
    {
        return _cache.GetOrAdd(resourceName, rn =>
        {
            var assembly = System.Reflection.Assembly.GetEntryAssembly()
                ?? throw new Exception("Entry assembly not found");

            using var stream = assembly.GetManifestResourceStream(rn)
                ?? throw new Exception($"Embedded resource not found: {rn}. Available: {string.Join(", ", assembly.GetManifestResourceNames())}");

            // Every resource goes into one shared temp folder, so two resources whose last two
            // name segments match overwrite each other.
            var tempDir = Path.Combine(Path.GetTempPath(), "whalerider");
            Directory.CreateDirectory(tempDir);

            var parts = rn.Split('.');
            // Keeps only the last two dot-separated segments, e.g. "App.Scripts.init.sql" becomes
            // "init.sql".
            var tempFileName = parts.Length >= 2 ? $"{parts[^2]}.{parts[^1]}" : rn;
            var tempFile = Path.Combine(tempDir, tempFileName);

            // Always write to disk (overwrite = fresh source every start)
            try { if (File.Exists(tempFile)) File.Delete(tempFile); } catch (IOException) { }

            using var fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.Read);
            stream.CopyTo(fs);
            return tempFile;
        });
    }
}
