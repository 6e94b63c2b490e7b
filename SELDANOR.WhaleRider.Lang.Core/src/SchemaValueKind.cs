/*
 * Value kinds a schema node can declare; NONE is first, so it is the default value zero.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public enum SchemaValueKind
{
    NONE,
    INTEGER,
    FLOAT,
    ENUM,
    STRING,
    BOOLEAN,
    DURATION,
    TIME,
    EXPRESSION,
    IDENTIFIER
}
