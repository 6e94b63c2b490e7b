/*
 * Echoes the identifier of the deleted simulation run and carries no success flag.
 */
namespace SELDANOR.WhaleRider.Contracts;

public class DeleteSimulationRunResponse
{
    public string SimulationRunId { get; set; } = default!;
}
