/*
 * Names a deployment to remove together with its document kind, which defaults to TRADE_PLAN.
 */
namespace SELDANOR.WhaleRider.Contracts;

public class UndeploymentRequest
{
    public DocumentKind documentKind { get; init; } = default!;
    public string DeploymentId { get; init; } = default!;
}
