/*
 * Names the simulation definition to execute, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class RunSimulationRequest
{
    [ContractField("Unique identifier of the simulation definition to execute", true)]
    public string SimulationId { get; set; } = default!;
}
