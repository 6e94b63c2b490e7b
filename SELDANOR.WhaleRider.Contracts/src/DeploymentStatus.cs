/*
 * Lists the two deployment outcomes, and SUCCESS is 0, so it is the default value.
 */
namespace SELDANOR.WhaleRider.Contracts;

public enum DeploymentStatus
{
    SUCCESS,
    FAILED
}
