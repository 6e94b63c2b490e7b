/*
 * Lists the two access key kinds, governance and execution, used by AccessKeyDto.Kind.
 */
namespace SELDANOR.WhaleRider.Types.Auth;

public enum AccessKeyKind
{
    GOVERNANCE,
    EXECUTION,
}
