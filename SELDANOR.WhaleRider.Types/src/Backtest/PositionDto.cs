/*
 * Tracks one position of an account: its entry, optional take-profit and stop-loss levels, latest
 * price and exit, plus criteria trees for entering and exiting. Five fields marked as unique keys
 * together identify a record. The same ticker can therefore hold separate positions per account,
 * exchange, strategy and creation time.
 */
using System.ComponentModel;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Backtest;

public class PositionDto : OrganizationBaseDto
{
    [UniqueKey()]
    public string AccountId  { get; set; }
    [UniqueKey()]
    public Exchange Exchange  { get; set; }
    [UniqueKey()]
    public string Ticker  { get; set; }
    [UniqueKey()]
    public DateTime CreatedAt  { get; set; }
    [UniqueKey()]
    public string StrategyId { get; set; } // SimulationId

    public TradeSide TradeSide { get; set; }
    
    [SchemaField("LastPrice", SchemaStructureKind.SCALAR)]
    [Description("Last Price")]
    public double? LastPrice { get; set;}
    
    public DateTime? LastPriceUpdatedAt { get; set;}
    
    public DateTime? EnteredAt { get; set; }

    [SchemaField("EnterPrice", SchemaStructureKind.SCALAR)]
    [Description("Enter Price")]
    public double? EnterPrice { get; set; }

    public DateTime? ExitedAt { get; set; }
    public double? ExitPrice { get; set; }

    [SchemaField("TakeProfitPrice", SchemaStructureKind.SCALAR, false)]
    [Description("Take Profit Price")]
    public double? TakeProfitPrice { get; set; }
    
    [SchemaField("StopLossPrice", SchemaStructureKind.SCALAR, false)]
    [Description("Stop Loss Price")]
    public double? StopLossPrice { get; set; }
    
    /// <summary>
    /// Size is a whole-number count held as a long and may be null.
    /// </summary>
    [SchemaField("Size", SchemaStructureKind.SCALAR)]
    [Description("Size")]
    public long? Size { get; set; }
    
    /// <summary>
    /// Open or closed depends only on ExitedAt; an ExitPrice or DelistedAt without ExitedAt still
    /// counts as open.
    /// </summary>
    public bool IsExited => ExitedAt.HasValue;
    
    // used to detect Exit of a Symbol by other means than TP and SL, e.g. if it has been delisted from index since previous update
    public DateTime? DelistedAt { get; set; }  
    
    /// <summary>
    /// Both trees start as fresh instances, so they are non-null unless a caller assigns null.
    /// </summary>
    public CriteriaTreeMachine EnterTree { get; set; } = new(); 
    public CriteriaTreeMachine ExitTree { get; set; } = new(); 
    
}
