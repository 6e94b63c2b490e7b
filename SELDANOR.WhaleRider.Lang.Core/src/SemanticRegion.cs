/*
 * Four semantic cursor regions; NONE comes first, so it is the default(SemanticRegion) value.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public enum SemanticRegion
{
    NONE,
    MAPPING_KEY,
    VALUE,
    SEQUENCE_ITEM
}
