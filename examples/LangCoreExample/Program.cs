// Compiles a WhaleRider document, prints its kind's schema and the completions at a position.
// Usage: LangCoreExample <DOCUMENT_KIND> <file.yaml> [line character]   (0-based position; default: end of file)
using SELDANOR.Framework.Common.Utils;
using SELDANOR.WhaleRider.Contracts;
using SELDANOR.WhaleRider.Lang.Core;

// Parses the kind case-insensitively and reads the file, then compiles the text and prints
// diagnostics and any manifest. Next it prints the kind's schema as an indented tree and the
// completions at one position. Finally it flushes the logger, whose messages are queued, so they
// are written before exit.
var kind = Enum.Parse<DocumentKind>(args[0], ignoreCase: true);
var yaml = File.ReadAllText(args[1]);

var logger = new RSLog4NetLogger(100, 1000, "log4net.config", 1000);
var language = LangCoreServices.GetLanguageService<WhaleRiderSchemaBuilder>(logger, 2);

var compiled = language.Compile(kind, yaml);
Console.WriteLine($"Compile: {compiled.Status}");
foreach (var d in compiled.Diagnostics)
    Console.WriteLine($"  {d.Severity} {d.Code} at {d.Range} ({d.IssuePath}): {d.Message}");
if (compiled.Artifacts?.Manifest is { } manifest)
    Console.WriteLine($"  {manifest.LanguageVersion} {manifest.DocumentKind} sha256 {manifest.ArtifactHash}");

Console.WriteLine($"Schema of {kind}:");
PrintFields(language.GetDocumentSchema(kind).Fields, "  ");

// Normalizing CRLF first keeps a stray carriage return out of each line's length.
var lines = yaml.Replace("\r\n", "\n").Split('\n');
var line = args.Length > 3 ? int.Parse(args[2]) : lines.Length - 1;
var character = args.Length > 3 ? int.Parse(args[3]) : lines[line].Length;
Console.WriteLine($"Completions at {line}:{character}:");
foreach (var item in language.GetCompletionsAt(kind, yaml, line, character))
    Console.WriteLine($"  {item.Label}  [{item.Kind}]");

await logger.FlushAsync();

// Recurses into nested schemas with two more spaces per level; a null Variants list is treated as
// empty.
static void PrintFields(IEnumerable<LanguageField> fields, string indent)
{
    foreach (var f in fields)
    {
        // Enum values are printed only when there is at least one, joined by |.
        var values = f.EnumValues is { Count: > 0 } ? " = " + string.Join("|", f.EnumValues.Select(v => v.Name)) : "";
        Console.WriteLine($"{indent}{f.Name}: {f.Kind} {f.ValueType}{(f.IsRequired ? " required" : "")}{values}");
        if (f.Schema?.Fields != null)
            PrintFields(f.Schema.Fields, indent + "  ");
        foreach (var v in f.Variants ?? [])
            Console.WriteLine($"{indent}  variant {v.Name}");
    }
}
