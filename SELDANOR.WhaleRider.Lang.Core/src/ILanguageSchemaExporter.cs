namespace  SELDANOR.WhaleRider.Lang.Core;

using System.Text.Json.Serialization;
using SELDANOR.WhaleRider.Contracts;

/// <summary>
/// Export composable language schema about given .NET types.
/// </summary>
public interface ILanguageSchemaExporter
{
    /// <summary>
    /// Export language schema
    /// </summary>
    /// <param name="rootType"></param>
    /// <returns></returns>
    LanguageSchema Export(Type rootType);
}
