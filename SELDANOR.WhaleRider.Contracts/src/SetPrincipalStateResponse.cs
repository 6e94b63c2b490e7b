/*
 * Echoes the principal's identifier together with its resulting active state.
 */
namespace SELDANOR.WhaleRider.Contracts;

public class SetPrincipalStateResponse
{
    public string PrincipalId { get; set; } = default!;
    public bool IsActive { get; set; }
}
