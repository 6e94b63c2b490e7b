namespace  SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Builder of composable language schema
/// </summary>
public interface ISchemaBuilder
{
    /// <summary>
    /// Build language schema from .NET CLR object and its property attributes
    /// </summary>
    /// <returns></returns>
    SchemaNode Build();
}
