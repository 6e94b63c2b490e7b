namespace  SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Represents a language data type in a composable schema.
/// </summary>
public enum LanguageDataType
{
    /// <summary>
    /// Scalar and object types used in the exported schema.
    /// </summary>
    STRING, BOOLEAN, INTEGER, DOUBLE, ENUM, DURATION, DATE, DATETIME,
    GUID, OBJECT
}
