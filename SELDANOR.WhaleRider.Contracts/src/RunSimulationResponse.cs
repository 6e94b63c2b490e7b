/*
 * Returns a simulation run identifier, which is the key that the run, workbook and delete requests
 * take.
 */
namespace SELDANOR.WhaleRider.Contracts;

public class RunSimulationResponse
{
    public string SimulationRunId { get; set; } = default!;
}
