/*
 * Echoes the deleted principal's identifier with an Ok flag that defaults to false.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class DeletePrincipalResponse
{
    public bool Ok { get; set; }
    public string PrincipalId { get; set; } = default!;
}
