/*
 * Records one requested run of a simulation with its status and its start and finish times.
 * Account, simulation and request time form the key, so the same simulation can be run repeatedly
 * as separate records.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.WhaleRider.Types.Schema;
using SELDANOR.WhaleRider.Types.RunTime;

namespace SELDANOR.WhaleRider.Types.Backtest;

public class SimulationRunDto : OrganizationBaseDto{
    
    [UniqueKey()]
    public string AccountId  { get; set; }
    
    [UniqueKey()]
    public string SimulationId  { get; set; }
    
    public SimulationRunStatus Status { get; set; }
    
    [UniqueKey()]
    public DateTime RequestedAt { get; set; }
    
    public DateTime? StartedAt { get; set;}
    
    public DateTime? FinishedAt { get; set;}
    
     
    

}
