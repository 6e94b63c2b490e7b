/*
 * Reports a deployment's status, artifact hash, identifier and message, and an unset Status reads
 * as SUCCESS because that is the enum's zero member.
 */
namespace SELDANOR.WhaleRider.Contracts;
public sealed class DeploymentResponse
{
    public DeploymentStatus Status  { get; init; } = default!;
    public string ArtifactHash { get; init; } = default!;
    public string DeploymentId { get; init; } = default!;

    public string Message { get; init; } = default!;
}
