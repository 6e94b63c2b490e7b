/*
 * Identifies the simulation run to delete, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class DeleteSimulationRunRequest
{
    [ContractField("Unique identifier of the simulation run to delete", true)]
    public string SimulationRunId { get; set; } = default!;
}
