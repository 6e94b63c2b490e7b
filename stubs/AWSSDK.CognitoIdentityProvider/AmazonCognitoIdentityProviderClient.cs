// Stand-in for the AWSSDK.CognitoIdentityProvider package (not served by the registry). Cognito is a
// sign-in service and is not rebuilt: this plain client only lets SELDANOR.Framework.Service.Utils register one per region.
using Amazon;

namespace Amazon.CognitoIdentityProvider;

public interface IAmazonCognitoIdentityProvider
{
}

public class AmazonCognitoIdentityProviderClient : IAmazonCognitoIdentityProvider
{
    public AmazonCognitoIdentityProviderClient(RegionEndpoint region)
    {
        Region = region;
    }

    public RegionEndpoint Region { get; }
}
