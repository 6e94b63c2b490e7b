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

            // Every resource goes into one shared temp folder under its full name, e.g.
            // "App.Scripts.init.sql", so two resources never share a file.
            var tempDir = Path.Combine(Path.GetTempPath(), "whalerider");
            Directory.CreateDirectory(tempDir);

            var tempFile = Path.Combine(tempDir, rn);

            // Always write to disk (overwrite = fresh source every start)
            try { if (File.Exists(tempFile)) File.Delete(tempFile); } catch (IOException) { }

            using var fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.Read);
            stream.CopyTo(fs);
            return tempFile;
        });
    }
}
