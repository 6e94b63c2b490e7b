/*
 * Carries a deployment bundle in a string that can be set only during object initialization.
 */
namespace SELDANOR.WhaleRider.Contracts;
public sealed class  DeploymentRequest
{
    public string BundleBase64 { get; init; } = default!;
}
