/*
 * Carries the access key a caller submits in exchange for an identity token.
 */
namespace SELDANOR.WhaleRider.Contracts;

public class AuthRequest
{
    public string AccessKey { get; set; } = default!;
}
