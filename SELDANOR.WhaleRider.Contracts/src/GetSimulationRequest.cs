/*
 * Identifies the simulation to retrieve, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetSimulationRequest
{
    [ContractField("Unique identifier of the simulation to retrieve", true)]
    public string SimulationId { get; set; } = default!;
}
