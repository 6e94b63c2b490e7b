namespace SELDANOR.WhaleRider.Lang.Core;

using OmniSharp.Extensions.LanguageServer.Protocol;

/// <summary>
/// Supplies the global schema and the schema root for a given document URI.
/// </summary>
public interface ISchemaRootProvider
{
    // Global schema 
    SchemaNode GetGlobalRoot();
    // Schema root for a request 
    SchemaNode GetDocumentRoot(DocumentUri documentUri);
}
