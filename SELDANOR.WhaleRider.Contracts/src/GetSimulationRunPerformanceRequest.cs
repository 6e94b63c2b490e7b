/*
 * Asks for a simulation run's performance grouped by interval, and both values can be set only at
 * initialization.
 */
using SELDANOR.WhaleRider.Types.Definitions;

namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetSimulationRunPerformanceRequest
{
    public string SimulationRunId { get; init; } = default!;

    public PerformanceInterval GroupInterval { get; init; } 
}
