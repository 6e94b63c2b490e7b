namespace  SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Interface for converting a SchemaBinding (which includes the resolved SchemaNode and YamlNode)
/// into a strongly-typed .NET object representing the actual data model.
/// </summary>
public interface ISchemaBindingMaterializer
{
    /// <summary>
    /// Attempts to convert the provided binding into an instance of the specified type.
    /// Returns null if the binding is invalid, unresolved, or contains a kind mismatch.
    /// </summary>
    /// <param name="binding"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    object Materialize(
        SchemaBinding binding, Type type);
}
