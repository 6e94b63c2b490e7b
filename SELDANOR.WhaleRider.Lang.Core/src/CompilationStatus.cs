namespace  SELDANOR.WhaleRider.Lang.Core;
/// <summary>
/// Outcome of a compile; FAILED covers both YAML parse errors and schema validation errors.
/// </summary>
public enum CompilationStatus
{
    /// <summary>
    /// Document validated successfully.
    /// </summary>
    SUCCESS,
    /// <summary>
    /// Document parsing / Schema validation issue.
    /// </summary>
    FAILED
}
