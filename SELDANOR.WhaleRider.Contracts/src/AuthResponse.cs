/*
 * Holds the identity token returned by authentication; it stays null until assigned.
 */
namespace SELDANOR.WhaleRider.Contracts;

public class AuthResponse
{
    public string IdToken { get; set; } = default!;
}
