/*
 * Reports undeployment status, identifier and message, and an unset Status reads as SUCCESS
 * because that is the zero member.
 */
namespace SELDANOR.WhaleRider.Contracts;

public class UndeploymentResponse
{
    public UndeploymentStatus Status { get; init; } = default!;
    public string DeploymentId { get; init; } = default!;
    public string Message { get; init; } = default!;

}
