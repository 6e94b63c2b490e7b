/*
 * Sets the supported exchanges from a single required string of comma-separated exchange codes.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class SetSupportedExchangesRequest
{
    [ContractField("Comma-separated list of exchange codes to mark as supported", true)]
    public string Codes { get; set; } = default!;
}
