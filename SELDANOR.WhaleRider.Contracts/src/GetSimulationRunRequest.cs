/*
 * Identifies the simulation run to retrieve, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetSimulationRunRequest
{
    [ContractField("Unique identifier of the simulation run to retrieve", true)]
    public string SimulationRunId { get; set; } = default!;
}
