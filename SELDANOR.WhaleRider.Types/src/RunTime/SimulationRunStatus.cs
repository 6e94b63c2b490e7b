/*
 * Lists the states of a simulation run; Pending, value 0, is the default.
 */
namespace SELDANOR.WhaleRider.Types.RunTime
{
    public enum SimulationRunStatus
    {
        Pending,
        Running,
        Completed,
        Failed,
        Canceled
    }
}
