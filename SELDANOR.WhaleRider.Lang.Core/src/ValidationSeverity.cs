/*
 * Three severities with INFO lowest at 0; Warning and Error alias WARNING and ERROR, sharing
 * values 1 and 2.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public enum ValidationSeverity
{
    INFO,
    WARNING,
    ERROR,
    Warning = WARNING,
    Error = ERROR
}
