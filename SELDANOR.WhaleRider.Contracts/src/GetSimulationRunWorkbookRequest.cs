/*
 * Identifies the simulation run whose workbook is requested, and that identifier is fixed at
 * initialization.
 */
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetSimulationRunWorkbookRequest
{
    public string SimulationRunId { get; init; } = default!;
}
